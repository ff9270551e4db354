/*
 * Drives the per-frame loop. It works out pause-aware game and menu deltas and times autosaves,
 * then updates the cursor, the simulation and the interface in a fixed order. Pause state is
 * static and combines a manual pause with a menu pause, and a single frame step unpauses for one
 * frame, then pauses again on the next.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    /// <summary>
    /// Set every Update from Time.deltaTime even while paused, so it still follows Time.timeScale.
    /// </summary>
    public static float deltaMenuTime;
    /// <summary>
    /// Zero while paused, so anything scaled by it stops.
    /// </summary>
    public static float deltaGameTime;
    public static bool isManuallyPaused;
    public static bool isMenuPaused;
    public static bool unpauseNextFrame;
    public static bool pauseNextFrame;
    /// <summary>
    /// Accumulates menu time only while the save is stale, the interval is positive and no trailer
    /// is being captured.
    /// </summary>
    public static float timeSinceAutosave;
    public static float autosaveIntervalSeconds;
    public HashSet<BehaviorTarget> inventoryChangeQueue;
    public static TimeManager _instance;
    public static TimeManager Instance {  get { return _instance; } }
    void Awake()
    {
        _instance = this;
        if (DebugCommands.isCapturingTrailer)
        {
            // Halving Time.timeScale slows both deltas.
            Time.timeScale = .5f;
        }
        inventoryChangeQueue = new HashSet<BehaviorTarget>();
    }
    void Update()
    {
        // Frame stepping: AdvanceFrame sets unpauseNextFrame, this frame runs unpaused, and
        // pauseNextFrame pauses again on the next frame. Stepping while already unpaused still
        // leaves the game paused.
        if (unpauseNextFrame)
        {
            isManuallyPaused = false;
            unpauseNextFrame = false;
            pauseNextFrame = true;
        }
        else if (pauseNextFrame)
        {
            isManuallyPaused = true;
            pauseNextFrame = false;
        }
        deltaMenuTime = Time.deltaTime;
        if (isPaused)
        {
            deltaGameTime = 0;
        } else
        {
            deltaGameTime = Time.deltaTime;
        }
        
         // The menu-pause check blocks only the save itself, so the timer keeps counting and the
         // save happens on the first frame without a menu pause once the interval has passed.
         if (null != GameManager.Instance && GameManager.Instance.isSaveFileStale && autosaveIntervalSeconds > 0 && !DebugCommands.isCapturingTrailer)
        {
            timeSinceAutosave += deltaMenuTime;
            if(timeSinceAutosave > autosaveIntervalSeconds)
            {
                if (!isMenuPaused)
                {
                    FileManager.AutoSave();
                }
            }
        }

        // The cursor updates first, then the simulation if not paused, then building highlights
        // and the menu, so the interface shows this frame's simulation.
        Menu.Instance.UpdateCursor();
        if (!isPaused)
        {
            UpdateSimulation();
        }
        UpdateInterface();
        Menu.Instance.UpdateInterface(); // Used for size changes and such

    }
    // To prevent frames of buildings with old status
    public void UpdateInterface()
    {

        foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in kvp.Value)
            {
                b.UpdateBuildingHighlight();

            }
        }
    }

    public void UpdateSimulation()
    {
        // All buildings that ask for items or produce them should run on the same frame
        foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in kvp.Value)
            {
                b.UpdateBuildingSimulation();
            }
        }
        foreach (RailCart rc in AgentManager.Instance.railCarts)
        {
            rc.UpdateAutoMoverSimulation();
        }

        foreach (LogicStructure ls in BuildingManager.Instance.logicStructures)
        {
            ls.UpdateLogicSimulation();
        }


        // Actionable forms of items
        AgentManager.Instance.physicalMoverPool.SetObjectLock(true);
        foreach (KeyValuePair<int, PhysicalItemMover> kvp in AgentManager.Instance.physicalMoverPool.inUseObjects)
        {
            kvp.Value.UpdateAutoMoverSimulation();
        }
        AgentManager.Instance.physicalMoverPool.SetObjectLock(false);

        AgentManager.Instance.manaPipeItemPool.SetObjectLock(true);
        foreach (KeyValuePair<int, ManaPipeItem> kvp in AgentManager.Instance.manaPipeItemPool.inUseObjects)
        {
            ManaPipeItem manaItem = kvp.Value;
            manaItem.UpdateAutoMoverSimulation();
        }
        AgentManager.Instance.manaPipeItemPool.SetObjectLock(false);
    }

    /// <summary>
    /// True if either pause is set. ResumeFromMenu clears only the menu pause, so a manual pause
    /// stays on after the menu closes.
    /// </summary>
    public static bool isPaused
    {
        get
        {
            return isManuallyPaused || isMenuPaused;
        }
    }
    public static void AdvanceFrame()
    {
        unpauseNextFrame = true;
    }
    public static void ResumeFromMenu()
    {
        isMenuPaused = false;
        Menu.DisplayPause(isPaused);
    }
    /// <summary>
    /// Ignored while the menu pause is on. During automatic trailer capture, unpausing sets the
    /// music position to the camera override's progress before resuming.
    /// </summary>
    public static void TogglePause()
    {
        if (!isMenuPaused)
        {
            isManuallyPaused = !isManuallyPaused;
            Menu.DisplayPause(isPaused);
            if (DebugCommands.isCapturingAutoTrailer)
            {
                if (isManuallyPaused)
                {
                    MusicPlayer.Instance.Pause();
                }
                else
                {
                    MusicPlayer.Instance.audioSource.time = CameraOverride.Instance.progress;
                    MusicPlayer.Instance.Resume();
                }
            }
        }
    }

    /// <summary>
    /// Moves p by speed per second of menu time and clamps it to 0..1, so it keeps moving while
    /// paused: speed 2 over a 0.016 s frame adds 0.032.
    /// </summary>
    public static void UpdateWithRealTimeRateClamp01(float speed, ref float p)
    {
        p = Mathf.Clamp01(p + speed * deltaMenuTime);
    }
}
