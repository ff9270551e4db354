/*
 * Singleton component that turns SoundEffectType values into audio clips and plays them as
 * one-shots through the menu's audio source. Awake registers the instance, and every static entry
 * point dereferences it, so calling one before Awake throws. Effects play either through
 * PlaySoundEffect at sound-effect volume or through PlayInterfaceSoundEffect at interface volume
 * with a per-effect multiplier. Structure types map to effects through EffectForBuildStructure and
 * EffectForRemoveStructure, and an effect can be queued with QueueSound and played later by
 * PlayQueuedSound. Both play paths share a short duplicate guard: after an effect plays, the same
 * type is ignored until Update counts its 0.05 window down in menu time.
 */
using System.Collections.Generic;

using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public AudioClip buttonPressDown;
	public AudioClip buttonPressUp;
    public AudioClip closeMenu;
    public AudioClip completeTutorialStep;
    public AudioClip objectHover;
    public AudioClip openMenu;
    public List<AudioClip> rotateCursor;

    public AudioClip activateSwitch;
    public AudioClip barrierGateDown;
    public AudioClip barrierGateUp;
    public List<AudioClip> buildBlock;
    public List<AudioClip> buildBuilding;
    public AudioClip destroyBlock;
    public List<AudioClip> destroyBuilding;
    public List<AudioClip> destroyWoodBlock;
    public AudioClip placeBuildingError;
    public List<AudioClip> placeFootPath;
    public List<AudioClip> placeRoad;
    public List<AudioClip> placeWoodStructure;
    public AudioClip removeWorker;
    public AudioClip spawnWorker;
    public AudioClip terrainDig;
    public AudioClip upgradeBuilding;

    // unique sound per building
    public List<AudioClip> sellGoods;
    public AudioClip crusher;
    public AudioClip market;
    public AudioClip house;
    public AudioClip confirmCommand;

    /// <summary>
    /// Static, so it applies to whichever instance is registered; when false, neither play path
    /// records the last effect, but an effect recorded earlier still blocks repeats until its
    /// countdown ends.
    /// </summary>
    public static bool suppressDuplicateSounds = true;

    /// <summary>
    /// Holds at most one pending effect: a newer QueueSound call overwrites an older one, and None
    /// means nothing is pending.
    /// </summary>
    SoundEffectType queuedType;

    /// <summary>
    /// Set in Awake; a later SoundManager's Awake replaces it.
    /// </summary>
    static SoundManager instance;
	public static SoundManager Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Shared by both play paths, so a sound effect blocks the same interface effect, and the
    /// reverse, while the window is open.
    /// </summary>
    SoundEffectType lastPlayedMenuEffect;
    /// <summary>
    /// Seconds of menu time left in the duplicate window; reset to 0.05 after each play while
    /// suppression is on.
    /// </summary>
    float lastPlayedCountdown;

    void Update()
    {	
		// Counting only while positive keeps the reset from running every frame. Example: 0.05
		// with 0.02 steps gives 0.03, 0.01, then -0.01 on the third frame, which clears
		// lastPlayedMenuEffect.
		if (lastPlayedCountdown > 0)
		{
			lastPlayedCountdown -= TimeManager.deltaMenuTime;
			if (lastPlayedCountdown <= 0 )
			{
				lastPlayedMenuEffect = SoundEffectType.None;
			}
		}
    }

    /// <summary>
    /// Call this if a sound can't be played immediately i.e. because the DataCache isn't populated yet
    /// </summary>
    public static void QueueSound(SoundEffectType type)
    {
        // Without this check, queuing None would wipe out an effect that is already pending.
        if (type == SoundEffectType.None)
            return;

        instance.queuedType = type;
    }

    public static void QueueBuildSound(StructureType type)
    {
        // A None structure maps to SoundEffectType.None, which QueueSound then drops.
        QueueSound(EffectForBuildStructure(type));
    }

    public static void QueueRemoveSound(StructureType type)
    {
        QueueSound(EffectForRemoveStructure(type));
    }

    /// <summary>
    /// The queue is cleared after the call even if the duplicate guard suppresses the sound, so a
    /// queued effect plays at most once.
    /// </summary>
    public static void PlayQueuedSound()
    {
        if (instance.queuedType != SoundEffectType.None)
        {
            PlaySoundEffect(instance.queuedType);
            instance.queuedType = SoundEffectType.None;
        }
    }

    public static void PlaySoundEffect(SoundEffectType type)
    {
        // Several calls for the same effect inside the 0.05 window produce one sound; the first
        // records the type, and the rest return here.
        if (type == instance.lastPlayedMenuEffect)
        {
            return;
        }

        // The clip can be null for an unmapped type or an empty list; the guard below is still
        // armed in that case.
        AudioClip clip = instance.ClipForEffect(type);
        if(null != clip)
        {
            // Volume is the product of two preferences, e.g. 0.5 effect volume with 0.8 master
            // gives 0.4.
            Menu.Instance.audioSource.PlayOneShot(clip, Preferences.soundEffectVolume * Preferences.masterVolume);
        }
        
        if (suppressDuplicateSounds)
        {
            instance.lastPlayedMenuEffect = type;
            instance.lastPlayedCountdown = 0.05f;
        }
    }

    public static void PlayInterfaceSoundEffect(SoundEffectType type)
    {
        if (type == instance.lastPlayedMenuEffect)
        {
            return;
        }

        // Example: ConfirmCommand at interface volume 1 and master 0.5 plays at 1 × 0.5 × 0.3 =
        // 0.15.
        float adjustment = VolAdjustment(type);
        AudioClip clip = instance.ClipForEffect(type);
        PlayInterfaceClip(clip, adjustment);

        if (suppressDuplicateSounds)
        {
            instance.lastPlayedMenuEffect = type;
            instance.lastPlayedCountdown = 0.05f;
        }
    }

    /// <summary>
    /// Plays any clip at interface volume times the caller's multiplier; a null clip is skipped
    /// without error.
    /// </summary>
    public static void PlayInterfaceClip(AudioClip clip, float adj)
    {
        if (null != clip)
        {
            Menu.Instance.audioSource.PlayOneShot(clip, Preferences.interfaceVolume * Preferences.masterVolume * adj);
        }
    }

    /// <summary>
    /// This multiplier is applied only on the interface path; PlaySoundEffect does not use it.
    /// </summary>
    static float VolAdjustment(SoundEffectType type)
    {
        switch (type)
        {
            case SoundEffectType.ConfirmCommand:
                return 0.3f;
            case SoundEffectType.CompleteTutorialStep:
                return 0.4f;
            default:
                return 1;
        }
    }

    /// <summary>
    /// Effects backed by a list pick a random entry on each call, so repeated plays can differ; any
    /// type not listed returns null, which both callers skip.
    /// </summary>
    AudioClip ClipForEffect(SoundEffectType type)
    {
        switch(type)
        {
            case SoundEffectType.ButtonPressDown:
                return buttonPressDown;
            case SoundEffectType.ButtonPressUp:
                return buttonPressUp;
            case SoundEffectType.CloseMenu:
                return closeMenu;
            case SoundEffectType.OpenMenu:
                return openMenu;
            case SoundEffectType.ObjectHover:
                return objectHover;
            case SoundEffectType.RotateCursor:
                return RandomClip(rotateCursor);

            // Starting a path reuses the foot-path placement clips.
            case SoundEffectType.BeginPlacePath:
                return RandomClip(placeFootPath);
            case SoundEffectType.ConfirmCommand:
                return confirmCommand;
            case SoundEffectType.CompleteTutorialStep:
                return completeTutorialStep;

            case SoundEffectType.ActivateSwitch:
                return activateSwitch;
            case SoundEffectType.BarrierGateDown:
                return barrierGateDown;
            case SoundEffectType.BarrierGateUp:
                return barrierGateUp;
            case SoundEffectType.BuildBlock:
                return RandomClip(buildBlock);
            case SoundEffectType.BuildBuilding:
                return RandomClip(buildBuilding);
            case SoundEffectType.DestroyBlock:
                return destroyBlock;
            case SoundEffectType.DestroyBuilding:
                return RandomClip(destroyBuilding);
            case SoundEffectType.DestroyWoodBlock:
                return RandomClip(destroyWoodBlock);
            case SoundEffectType.PlaceFootPath:
                return RandomClip(placeFootPath);
            case SoundEffectType.PlaceRoad:
                return RandomClip(placeRoad);
            case SoundEffectType.PlaceWoodStructure:
                return RandomClip(placeWoodStructure);
            case SoundEffectType.PlaceBuildingError:
                return placeBuildingError;
            case SoundEffectType.RemoveWorker:
                return removeWorker;
            case SoundEffectType.SpawnWorker:
                return spawnWorker;
            case SoundEffectType.SellGoods:
                return RandomClip(sellGoods);
            case SoundEffectType.TerrainDig:
                return terrainDig;
            case SoundEffectType.UpgradeBuilding:
                return upgradeBuilding;

            // Logic connections reuse the block build and destroy clips rather than clips of their
            // own.
            case SoundEffectType.ConnectLogic:
                return RandomClip(buildBlock);
            case SoundEffectType.DisconnectLogic:
                return destroyBlock;

            default:
                return null;
        }
    }

    /// <summary>
    /// Returns null for a missing or empty list; the integer Random.Range excludes its upper bound,
    /// so the index stays within 0 to count-1.
    /// </summary>
    AudioClip RandomClip(List<AudioClip> clipList)
    {
        if (null == clipList)
            return null;
        int count = clipList.Count;
        if (count == 0)
            return null;
        if (count == 1)
            return clipList[0];
        return clipList[Random.Range(0, count)];
    }

    /// <summary>
    /// Only these three building types have their own clip; any other returns null.
    /// </summary>
    public static AudioClip ClipForBuilding(BuildingType type)
    {
        switch(type)
        {
            case BuildingType.Lodge:
                return instance.house;
            case BuildingType.Market:
                return instance.market;
            case BuildingType.Crusher:
                return instance.crusher;
            default:
                return null;
        }
    }

    /// <summary>
    /// Apart from None, FootPath and Road, every structure type, listed or not, falls through to
    /// BuildBlock.
    /// </summary>
    public static SoundEffectType EffectForBuildStructure(StructureType type)
    {
        switch(type)
        {
            case StructureType.None:
                return SoundEffectType.None;
            case StructureType.FootPath:
                return SoundEffectType.PlaceFootPath;
            case StructureType.Road:
                return SoundEffectType.PlaceRoad;
            case StructureType.Support:
            case StructureType.Stairs:
            case StructureType.Chute:
            case StructureType.WoodWall:
            case StructureType.HalfStairs:
            case StructureType.SupportRamp:
            case StructureType.HalfSupportRamp:
            case StructureType.SupportHalf:
            case StructureType.WoodBridge:
            case StructureType.PillarScaffold:
            default:
                return SoundEffectType.BuildBlock;
        }
    }

    /// <summary>
    /// Unlike the build mapping, removal splits the listed wood structures, which get
    /// DestroyWoodBlock, from any other type, which gets DestroyBlock; paths and roads reuse their
    /// placement effects.
    /// </summary>
    public static SoundEffectType EffectForRemoveStructure(StructureType type)
    {
        switch (type)
        {
            case StructureType.None:
                return SoundEffectType.None;
            case StructureType.FootPath:
                return SoundEffectType.PlaceFootPath;
            case StructureType.Road:
                return SoundEffectType.PlaceRoad;
            case StructureType.Support:
            case StructureType.Stairs:
            case StructureType.Chute:
            case StructureType.WoodWall:
            case StructureType.HalfStairs:
            case StructureType.SupportRamp:
            case StructureType.HalfSupportRamp:
            case StructureType.SupportHalf:
            case StructureType.WoodBridge:
            case StructureType.PillarScaffold:
                return SoundEffectType.DestroyWoodBlock;
            default:
                return SoundEffectType.DestroyBlock;
        }
    }

    /// <summary>
    /// The item type is not read, so every spawn yields SpawnWorker.
    /// </summary>
    public static SoundEffectType EffectForSpawn(ItemType spawnedItemType)
    {
        return SoundEffectType.SpawnWorker;
    }

}
