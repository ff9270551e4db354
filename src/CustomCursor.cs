/*
 * Drives the in-game mouse cursor as a singleton MonoBehaviour. Each frame, Update raycasts either
 * the UI or the world under the mouse. SetHighlightFromCursorHit decides whether the hit changed,
 * and OnHighlightChanged recomputes the previews of the primary and secondary CursorAction, the
 * agent command targets, the linked-resource highlights, the dragged path plan and the validity,
 * then refreshes the menus. Mouse input arrives through OnActionDown, OnActionHold and
 * OnActionRelease, which perform, confirm or cancel an action using the selectionResult set by the
 * last highlight pass. Selection, highlight and the behavior start target are shared objects
 * created in Awake. Assigning a new primary action resets selection, highlight and the paired
 * secondary action.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Says where a command drag points relative to behaviorStartTarget. It is None when no start
/// target is stored, TargetingOrigin while the highlight still matches the start, and
/// TargetingOther once the highlight is elsewhere. CalcTargetDragDirection derives it on each
/// highlight change.
/// </summary>
public enum TargetDragDirection
{
    None, TargetingOrigin, TargetingOther
};

/// <summary>
/// Awake stores the component in the static instance, so Instance returns the last one to wake.
/// Several methods reach that same object through CustomCursor.Instance or the static instance
/// field instead of this.
/// </summary>
public class CustomCursor : MonoBehaviour
{
    /// <summary>
    /// Starting value for doubleClickTimer. Update subtracts TimeManager.deltaMenuTime from the
    /// timer each frame, and IsDoubleClick only reports a double click while the timer is still
    /// above zero.
    /// </summary>
    private const float       DoubleClickFrames = 1;
    /// <summary>
    /// Distance in the units of userInput.mouseDownPosition and lastMouse that a held press must
    /// move on either axis before it becomes a marquee drag. A move of 16 or less on both axes
    /// stays a click.
    /// </summary>
    private const float       DragSelectionThreshold = 16f;

    // Physics layers used for cursor raycasts
    private const int         LayerPath      = 8;
    private const int         LayerRail      = 9;
    private const int         LayerLogic     = 10;
    private const int         LayerHighlight = 11;
    private const int         LayerLiquid    = 12;

    /// <summary>
    /// Remaining double-click window. It becomes positive only through OnSelectionChanged and stays
    /// so until Update drains it.
    /// </summary>
    private       float       doubleClickTimer  = 0;
    static private CustomCursor     instance;
    static public CustomCursor Instance { get { return instance; } }
    #region Non-Editor variables

    public bool isOverMenus;                    // will return true if on a UI element
    public UserInput userInput;                 // reference to the UserInput that updates this cursor

    public LayerMask currentSelectionMask;  // bit mask to raycast kMousePickRaycastCache against

    // Cursor target information - see classes in CustomCursors folder for references. It is best to read through the "CursorTarget.cs" file first.

    public CursorTarget         highlightedTarget;      // Refreshed every frame - may be invalid
    public CursorTarget         behaviorStartTarget;    // Stored when clicking, not modified until released
    public CursorTarget         ignoreTarget;           // Set when some action takes place, allows immediate cancellation
    public CursorTarget         previousTarget;         // Stored immediately after starting a behavior

    public TargetData           suggestedTarget;        // If no target, displays what dragging target would be
    public TargetData           actualStartTarget;      // Calculated every frame, based on highlight and start target
    public TargetData           actualEndTarget;        // Calculated every frame, based on highlight and start target

    public PreviewType          displayedPreviewType;   // Displayed to player
    public HashList<ItemType>   transferItemTypes;      // For supply/distribute command - default type (and/or)

    public CursorPreview        cursorPreview;          // Manages the cursor and tile highlight meshes


    // Cursor tools  - classes used for action assigned to left click. See classes in the Cursor folder for more information.
    public RemoveResourceTool   removeResourceTool;     // used for removing resources
    public FarmingActionTool    farmingActionTool;      // used for instant farming operations
    public TerrainModificationTool terrainModificationTool; // used to raise or lower the terrain
    public PlaceResourceTool    placeResourceTool;      // used to place resources or workers
    public CopyPropertiesTool   copyPropertiesTool;     // used to copy button settings

    // Variables used in cursor tools
    public float                targetCreateTerrainHeight;
    public float                targetRemoveTerrainHeight;
    public float                debugWorldCornerAvg;

    // Cursor hit/target information - most information is refreshed every frame. Note that highlight is mixture of selection mask raycast and other bulletpoints

    public Vector3              cursorHitVector;       // Where in the world the cursor is pointing
    public Vector3              cursorHitNormal;       // Normal of object (used to know face direction of structures)

    public GridPos              cursorHitOffset;        // Offset for targeting (neighbor targeting)
    public GameObject           cursorHitObject;        // Object the cursor is pointing at
    public GameObject           cursorHitMenuObject;    // Menu panel the cursor is pointing at 
    public GameObject           highlightedMenuObject;  // Current highlighted menu panel - may be invalid

    public InteractiveMenuElement cursorHitMenuElement;       // Clickable menu element the cursor is pointing at
    public InteractiveMenuElement highlightedMenuElement;      // Current highlighted clickable menu element
    public MenuPanel            highlightedMenuPanel;   // allows us to preserve world entity when hovering over selection panel
    public bool                 preserveWorldEntityHighlight; // flag set when roll over selection panel

    public int                  cursorHitDir;           // the direction of the normal (0 - 8)
    public int                  cursorHitGridHeight;    // the height of the cursor hit block

    public LogicPlane           pipePlane;              // The grid for pipe placement

    public CursorTargetGroup    highlightedWorldEntities;   // Units being selected for command
    public CursorTargetGroup    selectedWorldEntities;      // Units selected for command

    // Cursor action - the things to do when clicking
    //  - null represents no action to be performed when clicked

    public CursorAction         primaryAction;      // What happens on left click - always set
    public CursorAction         secondaryAction;    // For example, holding shift with select targets selection panel inventory
    public bool canRotateToAltAction;

    // misc public vars
    [NonSerialized]
    public EnumObject   draggedItem;        // referenced when dragging between inventory panels
    [NonSerialized]
    public InteractiveMenuElement draggedMenuElement;      // really meant for if you steal from a crumbs inventory - when dropping, create a panel based on item type

    public bool         isWorkerSelected;   // used for inventory hotkeys

    private object      toggleBuildType;    // stored build type for toggling back
    [SerializeField]
    private PreviewType _previewType;

    public bool         isCurrentBuildingWaterConsumer;
    public bool         isBuildPlacementWaterAdjacent;
    public GameObject   _selectedEntity;

    /// <summary>
    /// Placement facing, set by RotateCursor, ApplyDir and EvaluateSpecifiedPath. Each of them also
    /// copies it into derivedPlacementDir, which CalculateHighlightActions passes to the
    /// water-adjacency test.
    /// </summary>
    public int          cursorDir;
    public int          derivedPlacementDir;
    public AutoPathType pathType;
    /// <summary>
    /// Path direction picked by rotation for structures that use a specified path direction. A
    /// value of -1 means none is picked, and RotateCursor then calls AltCursor instead of stepping
    /// pathDirIndex.
    /// </summary>
    public int          pathDir;
    /// <summary>
    /// Position in the rotation cycle that PathDirForRotationIndex turns into pathDir. With drag
    /// auto-path it runs 0 to 7. Without it the cycle is 1 to 8, and 0 stands for pathDir -1.
    /// </summary>
    public int          pathDirIndex;

    public bool         forceDragToTarget;
    /// <summary>
    /// When true, IsDuplicateCursorHit reports a change even if the hit is unchanged, so
    /// SetHighlightFromCursorHit does not stop at its duplicate check; that method then clears the
    /// flag.
    /// </summary>
    public bool         forceTargetRefresh;
    private GameObject  lastCursorWorldEntity;

    /// <summary>
    /// Axis of a structure drag. It is None when no drag is active, and Origin while the cursor is
    /// on the start block or the chosen axis equals plannerLockedAxis. Otherwise it is X, Y or Z as
    /// chosen by AssignDragDirection. OnActionRelease and Escape set it back to None.
    /// </summary>
    public StructureDragDirection structureDragDirection;
    /// <summary>
    /// Axis the path planner holds fixed, taken from the camera angle by AssignPlannerLockedAxis;
    /// None means no lock. CalcPathPreviewPath copies the start's coordinate on this axis into the
    /// end position, and OnActionRelease clears it.
    /// </summary>
    public StructureDragDirection plannerLockedAxis;
    public TargetDragDirection    targetDragDirection;

    /// <summary>
    /// Set by BeginDragSelectionTest while the button is down. UpdateHighlight measures the drag
    /// box only while it is true, and EndDragSelection or a double click clears it.
    /// </summary>
    public bool         isSelectionHeld;
    public bool         isDraggingHighlight;    // true when selecting with a marquee
    public DragBounds   dragBounds;
    public float        holdHeightRestriction;
    /// <summary>
    /// Start block of a drag. CalcStructureDragDirection, CalcPathPreviewPath,
    /// CalculateHighlightActions and the pipe plane code in Update all measure the current
    /// highlight against it.
    /// </summary>
    public GridPos      firstBlockPosition;

    /// <summary>
    /// These three flags limit which highlight positions keep a valid action during a drag (see
    /// CalculateHighlightActions). OnActionRelease clears all three, and restrictSelectionAxis is
    /// also cleared after a performed structure drag.
    /// </summary>
    public bool         restrictSelectionDepth;
    public bool         restrictSelectionAxis;
    public bool         restrictSelectionStraightLine;

    [SerializeField]
    private bool        ignoreNextSelection;
    /// <summary>
    /// Lets OnActionRelease swallow exactly one release after a single-click menu command has
    /// already run on mouse down.
    /// </summary>
    private bool        ignoreNextRelease;
    /// <summary>
    /// True while a pipe-cursor structure is chosen with no overlay showing; OnPrimaryActionChanged
    /// uses it to show or hide pipePlane.
    /// </summary>
    private bool        drawPipeGrid;
    private float       clickCountdown;

    /// <summary>
    /// Axis lock state read by BreaksAxisLock. Once hasEstablishedAxis is set, lockX requires a
    /// tested position to keep firstBlockPosition.x and lockZ to keep its z. ClearAxisLock resets
    /// all three flags.
    /// </summary>
    private bool        hasEstablishedAxis;
    private bool        lockX;
    private bool        lockZ;
    private Vector3     lockNormal;

    public bool         didClickOnInventoryItem;
    /// <summary>
    /// True when the secondary action's position equals the highlighted action position;
    /// CalculateHighlightActions recomputes it.
    /// </summary>
    public bool         isBuildOverlappingSelection;

    public const bool   ClearSelectionAfterCommand = true;

    /// <summary>
    /// Scratch results of the link preview. CalcPotentialCursorLinks empties all of these on each
    /// highlight change, then the primary action and the two-argument overload refill them for the
    /// current cursor position.
    /// </summary>
    public HashSet<GridPos>             potentialWaterLinks;
    public HashSet<GridPos>             highlightedPositions;
    public HashSet<GridPos>             potentialLinkedPositions;
    public DictionarySet<BuildingType, Building> potentialLinkedBuildings;
    public HashSet<WorldEntity>         ancillaryHighlightedEntities;
    public ItemList                     potentialLinkedResources;
    /// <summary>
    /// One entry per path position, built by CalcPathPreviewPath. CalcCursorValidity reports the
    /// first entry with an invalid reason, and Escape empties the list.
    /// </summary>
    public List<PathPlannerItem>        pathPlannerItems;

    /// <summary>
    /// Brush radius for cursor tools. ModifyToolSize keeps it within 0 to 4, and it is reset to 0
    /// whenever the primary action changes.
    /// </summary>
    public int          cursorToolRadius;
    public static bool  debugPathTool;
    /// <summary>
    /// Cleared at the start of OnActionDown and the end of OnActionRelease. ConfirmTargetingAction
    /// passes it to IncludesEntityOtherThan to decide whether a targeting drag is confirmed.
    /// </summary>
    public BehaviorTarget mouseDownTarget;

    #endregion

    #region Non-Editor Public Properties

    // Action convenience methods

    public StructureCursorType  cursorStructureCursorType { get { return !(primaryAction is CursorActionCreateStructure) ? StructureCursorType.None : (primaryAction as CursorActionCreateStructure).structureCursorType; } }
    /// <summary>
    /// Each of these getters type-tests primaryAction and returns the matching field. When the
    /// action is of another kind or null, the `is` test fails and the None value of the type is
    /// returned, so callers can compare with None without casting.
    /// </summary>
    public BuildingType         cursorBuildingType { get { return !(primaryAction is CursorActionCreateBuilding) ? BuildingType.None : (primaryAction as CursorActionCreateBuilding).buildingType; } }
    public StructureType        cursorStructureType { get { return !(primaryAction is CursorActionCreateStructure) ? StructureType.None : (primaryAction as CursorActionCreateStructure).structureType; } }
    public FarmingAction        cursorFarmingAction { get { return !(primaryAction is CursorActionFarming) ? FarmingAction.None : (primaryAction as CursorActionFarming).farmingAction; } }
    public ItemType             cursorPlaceWorkerType { get { return !(primaryAction is CursorActionPlaceWorker) ? ItemType.None : (primaryAction as CursorActionPlaceWorker).itemType; } }
    public ItemType             cursorPlaceAdminResourceType { get { return !(primaryAction is CursorActionPlaceAdminResources) ? ItemType.None : (primaryAction as CursorActionPlaceAdminResources).itemType; } }
    public CursorTool           cursorTool { get { return !(primaryAction is CursorActionTool) ? CursorTool.None : (primaryAction as CursorActionTool).cursorTool; } }

    /// <summary>
    /// Both getters dereference the action directly, so they need that action to be assigned;
    /// OnPrimaryActionChanged can leave secondaryAction null.
    /// </summary>
    public SelectionResult primarySelectionResult { get { return primaryAction.selectionResult;} }
    public SelectionResult secondarySelectionResult { get { return secondaryAction.selectionResult; } }

    // Singleton things
    private BlockManager blockManager    { get { return BlockManager.Instance; } }
    private Menu menu   { get { return Menu.Instance; } }

    /// <summary>
    /// Moves the start target into previousTarget and empties behaviorStartTarget before calling
    /// OnBehaviorStartRemoved. The callback therefore runs on a copy while the start slot already
    /// reads as unassigned, and previousTarget is emptied afterwards. Nothing happens when no start
    /// target is assigned.
    /// </summary>
    public void ClearBehaviorStartTarget()
    {
        if (behaviorStartTarget.isAssigned)
        {
            previousTarget.CopyFrom(behaviorStartTarget);
            behaviorStartTarget.Clear();

            previousTarget.OnBehaviorStartRemoved();
            previousTarget.Clear();
        }
    }

    /// <summary>
    /// Ends any command in progress: drops the start target, forgets the item types chosen for
    /// transfer and clears the drop-off highlights in TileHighlightManager.
    /// </summary>
    public void ResetTarget()
    {
        ClearBehaviorStartTarget();
        transferItemTypes.Clear();
        TileHighlightManager.Instance.validDropoffTargets.Clear();
        forceDragToTarget = false;
    }

    public ItemAgent selectedAgent { get { return selectedWorldEntities.GetAnyAgent(); } }

    // convenience getters for action state

    public BehaviorTarget highlightedBehaviorTarget { get { return highlightedTarget.behaviorTarget; } }
    public Block highlightedBlock { get { return highlightedTarget.GetHitBlock(); } }

    private static GameManager gm { get { return GameManager.Instance; } }

    #endregion # region Non-Editor Functions

    /// <summary>
    /// Runs the selection-change handler only when something was selected. It always clears the
    /// cached validity of both actions and the command preview.
    /// </summary>
    public void ClearSelection()
    {
        if (selectedWorldEntities.isAssigned)
        {
            selectedWorldEntities.Clear();
            OnSelectionChanged();
        }

        ClearActionCache();
        displayedPreviewType = PreviewType.None;
    }

    /// <summary>
    /// Clears style then updates dependent selection state
    /// </summary>
    /// <param name="next"></param>
    public void SetSelection(BehaviorTarget next)
    {
        // A null target goes through ClearSelection, so the change handler runs only if a
        // selection existed; any other target always runs it.
        if (null == next)
        {
            ClearSelection();
            return;
        }
        selectedWorldEntities.SetTarget(next);
        OnSelectionChanged();
    }

    /// <summary>
    /// On shift click - can remove
    /// </summary>
    public void ToggleSelectionFromHighlight()
    {
        // Shift-click only toggles when the highlight is on a primary highlight object. Otherwise
        // the selection is untouched and no change handler runs.
        if (highlightedTarget.IsTargetingPrimaryHighlightObject())
        {
            selectedWorldEntities.ToggleFromTarget(highlightedTarget);
            OnSelectionChanged();
        }
    }

    /// <summary>
    /// On drag box selcetion
    /// </summary>
    public void SetSelectionFromHighlight()
    {
        // A click counts as a double click while the double-click window is open and the highlight
        // is on the one entity already selected. That entity gets OnDoubleClick, and the marquee
        // is cancelled instead of the selection being replaced. Otherwise the hovered group
        // becomes the selection, or the selection is emptied when the highlight is not on a
        // selectable object.
        if (IsDoubleClick())
        {
            var target = selectedWorldEntities.SingleSelectedEntity();
            if (target)
            {
                target.OnDoubleClick();
            }
            isSelectionHeld = false; // cancel the drag box
        }
        else
        {
            if ( highlightedTarget.IsTargetingPrimaryHighlightObject() )
            {
                selectedWorldEntities.CopyFromGroup(highlightedWorldEntities);
            }
            else
            {
                selectedWorldEntities.Clear();
            }
            OnSelectionChanged();
        }
    }

    /// <summary>
    /// Compares the highlighted behavior target, then its overlay structure, with the single
    /// selected entity. A null on the highlight side never matches, and an expired window always
    /// gives false.
    /// </summary>
    bool IsDoubleClick()
    {
        if (doubleClickTimer <= 0)
        {
            return false;
        }
        if (null != highlightedTarget.behaviorTarget 
            && highlightedTarget.behaviorTarget == selectedWorldEntities.SingleSelectedEntity())
        {
            return true;
        }
        if (null != highlightedTarget.overlayStructure && highlightedTarget.overlayStructure == selectedWorldEntities.SingleSelectedEntity())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Handler for selection chain
    /// </summary>
    void OnSelectionChanged()
    {
        // Every selection change reopens the double-click window, which is how
        // SetSelectionFromHighlight recognises a second click on the same entity.
        doubleClickTimer = DoubleClickFrames;
        // evaluate reset on selection
        if (IsAgentSelected() || null != selectedWorldEntities.GetAnyLogicStructure())
        {
            // With an agent or logic structure selected, exactly one of the two actions becomes
            // the targeting action, chosen by Preferences.IsSecondaryTargeting. With neither
            // selected, neither action targets.
            primaryAction.isTargetingAction = !Preferences.IsSecondaryTargeting;
            secondaryAction.isTargetingAction = Preferences.IsSecondaryTargeting;
        }
        else
        {
            primaryAction.isTargetingAction = false;
            secondaryAction.isTargetingAction = false;
        }

        // The secondary action is rebuilt as Select when it targets and as CameraLook otherwise.
        // AssignSecondaryActionFromObject replaces secondaryAction with what CursorAction.Assign
        // returns, so the targeting flag is set again on that new value.
        if (secondaryAction.isTargetingAction)
        {
            AssignSecondaryActionFromObject(CursorTool.Select);
            secondaryAction.isTargetingAction = true;
        }
        else
        {
            AssignSecondaryActionFromObject(CursorTool.CameraLook);
        }

        // A selection change abandons any command in progress, so the stored start target and the
        // transfer item types are dropped.
        ResetTarget();

        if ( null != Menu.Instance )
        {
            Menu.Instance.filterConfigPanel.Hide();
            Menu.ShowPlayerMessage(null);

            // test selection panel for all selected objects agreement
            Menu.Instance.TestSelectionPanel();
            Menu.Instance.contextTipMenu.isStale = true;
        }

        // Flags the build preview for rebuilding and recomputes the water need.
        // CalcCursorWaterDetection reads the new selection when the Move tool is active.
        cursorPreview.isBuildPreviewStale = true;

        // Show colored
        CalcCursorWaterDetection();

    }

    public GridPos  highlightedActionPos { get { return highlightedTarget.actionPosition; } }

    /// <summary>
    /// Clears style then updates dependent highlight state
    /// </summary>
    public void ClearHighlight()
    {
        // Only a non-empty highlight group triggers OnHighlightChanged; an empty one is left as it
        // is.
        if (highlightedWorldEntities.isAssigned)
        {
            highlightedWorldEntities.Clear();
            OnHighlightChanged();
        }
    }

    /// <summary>
    /// Decides whether the current raycast result equals the last one handled. A forced refresh
    /// always counts as new. Over menus, the menu object under the cursor is compared with the
    /// highlighted one. In the world, the highlighted target compares itself with this cursor's hit
    /// fields.
    /// </summary>
    bool IsDuplicateCursorHit()
    {
        if ( forceTargetRefresh )
        {
            return false;
        }

        if ( isOverMenus )
        {
            return cursorHitMenuObject == highlightedMenuObject;
        }

        return highlightedTarget.MatchesPotentialTarget( this );
    }

    public void SetHighlightFromCursorHit()
    {
        // Early outs
        if ( IsDuplicateCursorHit() )
        {
            return;
        }
        
        // Consumed here, so one forced refresh gets past the duplicate check once, even if a later
        // check returns early.
        forceTargetRefresh = false;

        // While the cursor stays on the target recorded by ProcessIgnoreCursor, action validity
        // stays cleared and the highlight is not rebuilt. As soon as the hit differs, the ignore
        // target is dropped.
        if ( ignoreTarget.isAssigned && ignoreTarget.MatchesPotentialTarget( this ) )
        {
            ClearActionCache();
            return;
        }
        ignoreTarget.Clear();

        // Camera look, camera pan and the alt menu freeze the highlight where it was.
        if ( userInput.isInCameraLookMode || userInput.isInCameraPanMode || Menu.Instance.isAltMenuVisible )
        {
            return;
        }

        // Nothing under the cursor: the world highlight is dropped, the menu element gets a
        // hover-out, both menu references are forgotten, and validity and the preview are cleared.
        if ( null == cursorHitObject )
        {
            ClearHighlight();
            HoverOutHighlightedMenuElement();
            highlightedMenuObject = null;
            highlightedMenuElement = null;
            ClearActionCache();
            displayedPreviewType = PreviewType.None;
            return;
        }
            
        // While the Move tool carries a single entity, hovering that entity's own object is
        // ignored, so the carried entity never becomes its own target.
        if ( null != SinglePickedUpTarget() && 
             SinglePickedUpTarget().gameObject == cursorHitObject )
        {
            return;
        }
        
        // Hover events fire only when the menu element changes: the old element gets a hover-out
        // first, then the new one a hover-in.
        if ( highlightedMenuElement != cursorHitMenuElement )
        {
            HoverOutHighlightedMenuElement();
            if ( null != cursorHitMenuElement )
            {
                cursorHitMenuElement.OnCursorHover();
            }
            highlightedMenuElement = cursorHitMenuElement;
        }
        highlightedMenuObject = cursorHitMenuObject;

        // Hovering the selection panel keeps the world highlight as it was, so the panel keeps
        // describing the entity it shows. Only the cursor icons are refreshed and the world target
        // is not rebuilt.
        preserveWorldEntityHighlight = false;
        if (isOverMenus && cursorHitMenuObject != null)
        {
            highlightedMenuPanel = cursorHitMenuObject.GetComponentInParent<MenuPanel>();
            if (highlightedMenuPanel == Menu.Instance.selectionPanel)
            {
                preserveWorldEntityHighlight = true;
            }
        }
        else
        {
            highlightedMenuPanel = null;
        }

        if ( preserveWorldEntityHighlight )
        {
            Menu.Instance.cursorDisplay.UpdateCursorIcons();
            return;
        }

        // Rebuilds the single target and the hovered group from this frame's hit fields, then runs
        // the full recalculation.
        highlightedTarget.SetFromCursor(this);
        highlightedWorldEntities.SetFromCursorHover(this);
        OnHighlightChanged();
    }

    /// <summary>
    /// The element's click responder also gets a hover-out, unless the responder is the element the
    /// cursor has just moved onto.
    /// </summary>
    void    HoverOutHighlightedMenuElement()
    {
        if ( highlightedMenuElement )
        {
            highlightedMenuElement.OnCursorHoverOut();
            if ( highlightedMenuElement.clickResponder &&
                 highlightedMenuElement.clickResponder != cursorHitMenuElement )
            {
                highlightedMenuElement.clickResponder.OnCursorHoverOut();
            }
        }
    }

    /// <summary>
    /// Only the Move tool carries an entity; for any other tool this returns null even when one
    /// entity is selected.
    /// </summary>
    public WorldEntity      SinglePickedUpTarget()
    {
        if ( cursorTool == CursorTool.Move )
        {
            return selectedWorldEntities.SingleSelectedEntity();
        }
        return null;
    }

    /// <summary>
    /// Modifies highlight based on cursor hit
    /// </summary>
    public void SetHighlight(BehaviorTarget next)
    {
        // A null target clears the highlight. Any other target replaces the highlight and always
        // reruns OnHighlightChanged.
        if (null == next)
        {
            ClearHighlight();
            return;
        }

        highlightedTarget.SetTarget(next);
        highlightedWorldEntities.SetFromTarget(highlightedTarget);
        OnHighlightChanged();
    }

    /// <summary>
    /// Handler for highlight cahgne
    /// </summary>
    private void OnHighlightChanged()
    {
        // No cursor calculations run on the launch menus, with no game state, or in the map
        // editor.
        if ( GameManager.Instance.gameState == GameState.LaunchMenus ||
            GameManager.Instance.gameState == GameState.None ||
            GameManager.Instance.gameState == GameState.MapEditor)
        {
            return;
        }
        // Heights for the terrain tools. Raising targets the highlighted action block's vector y
        // plus GridPos.CornerMax. Lowering targets the hit block's grid y times
        // GridPos.blockHeight.
        targetCreateTerrainHeight = BlockManager.CreateVectorForPos(highlightedActionPos, OffsetType.None).y + GridPos.CornerMax;
        targetRemoveTerrainHeight = highlightedTarget.hitPos.y * GridPos.blockHeight;

        // Clear action calc cache
        if ( primaryAction != null )
        {
            // Cached data of each action is cleared before its preview type and action position
            // are recalculated for the new target. The primary action starts with a preview count
            // of 1, which CalcPathPreviewPath overwrites when it plans a drag path.
            primaryAction.DerivedDataClear();
            primaryAction.structurePreviewCount = 1;
            primaryAction.CalcPreviewType();
            primaryAction.CalcPrimaryActionPos( highlightedTarget );
        }

        if (secondaryAction != null)
        {
            secondaryAction.DerivedDataClear();
            secondaryAction.CalcPreviewType();
            secondaryAction.CalcSecondaryActionPos( highlightedTarget );
        }

        if ( null != Menu.Instance )
        {
            menu.contextTipMenu.CalcVisibility();
        }

        // The preview shown depends first on camera state, then on the secondary action when it is
        // the targeting action, and otherwise on the primary action. If neither action exists and
        // no camera mode is on, the previous value stays.
        if ( userInput.isInCameraLookMode || userInput.isInCameraPanMode )
        {
            displayedPreviewType = PreviewType.None;
        }
        else if ( secondaryAction != null && secondaryAction.isTargetingAction )
        {
            displayedPreviewType = secondaryAction.derivedPreviewType;
        }
        else if ( primaryAction != null )
        {
            displayedPreviewType = primaryAction.derivedPreviewType;
        }

        // The drag direction is computed before the start and end targets below, because
        // CalcActualStartAndEnd and the message text branch on it.
        targetDragDirection = CalcTargetDragDirection();

        // Reset Preview, Start, and End target
        // Lots of edge cases - let's piggyback preview type
        suggestedTarget.Clear();
        actualStartTarget.Clear();
        actualEndTarget.Clear();

        // Agent commands only. With agents selected, the Select tool and a preview, the start and
        // end targets, the transfer item types and the walking preview path are recomputed. Any
        // other state empties the transfer list.
        if (IsAgentSelected() && cursorTool == CursorTool.Select && displayedPreviewType != PreviewType.None)
        {
            CalcActualStartAndEnd();
            CalcActualItemTransferList();
            cursorPreview.previewPath.Clear();
            CalcPreviewPath();
        }
        else
        {
            // -------- Clear data because not a command -------------
            transferItemTypes.Clear();
        }

        // Recomputed before CalcPathPreviewPath further down, which appends its own supports and
        // ramps to the same primaryAction.additionalStructures list.
        primaryAction.CalcAdditionalStructures();

        // Classic selection panels
        if (!selectedWorldEntities.isAssigned && highlightedTarget.pathStructure && null != highlightedTarget.pathStructure.powerConduit)
        {
            // The power network inspector opens only when nothing is selected and the hovered path
            // structure has a power conduit; otherwise it is hidden on every highlight change.
            Menu.Instance.powerNetworkInspectorPanel.ShowNetwork(highlightedTarget.pathStructure.powerConduit.parentPowerNetwork);
        }
        else
        {
            Menu.Instance.powerNetworkInspectorPanel.Hide();
        }

        // Show selection panel when targeting another entity
        if (cursorTool == CursorTool.Select || cursorTool == CursorTool.Move)
        {
            // With Select or Move and nothing selected, the selection panel follows the hover:
            // shown for a primary highlight object, hidden otherwise. With a selection, the panel
            // is left alone.
            if ( !selectedWorldEntities.isAssigned )
            {
                if (highlightedTarget.IsTargetingPrimaryHighlightObject())
                {
                    Menu.Instance.selectionPanel.Show(highlightedTarget);
                }
                else
                {
                    Menu.Instance.selectionPanel.Hide();
                }
            }
        }

        // ------------------ Path Cursor on hover must correct path dir -----------------

        if (IsPlacingSingleSpecifiedPathDir())
        {
            // A specified-direction path piece placed on its own re-evaluates its shape on each
            // hover, setting pathType and the facing from the current pathDir.
            EvaluateSpecifiedPath();
        }

        // The link preview is computed after the action positions above, which it depends on
        // through the primary action.
        CalcPotentialCursorLinks();

        // ------------------ Conveyor pick up action reset --------------
        var carried = SinglePickedUpTarget();
        // A carried conveyor is moved onto the hovered node when that node is free and walkable
        // for its type, so it follows the cursor while held.
        if (carried && carried is ItemConveyor )
        {
            var conveyor = (ItemConveyor)carried;

            var attempt = highlightedTarget.TargetNode();
            if (null != attempt && !attempt.isOccupied && attempt.IsPotentiallyWalkable(conveyor.type))
            {
                conveyor.RepositionToNode(attempt);
            }
        }

        // ------------------- Structure Drag For Path Cursor ---------
        CalcStructureDragDirection(); 
        // The path is only replanned while a structure drag exists. In Origin, CalcPreviewPath
        // leaves an empty path unless its agent branch applies, because only X, Y and Z build one.
        if (structureDragDirection != StructureDragDirection.None)
        {
            CalcPreviewPath();
        }

        // ---- After Preview Path is known, we can figure stuff out like Total Build Cost ----
        if (primaryAction != null)
        {
            primaryAction.CalcAdditionalStructureValidity();
            primaryAction.CalcTotalBuildCost();
        }
        if (secondaryAction != null)
        {
            secondaryAction.CalcAdditionalStructureValidity();
            secondaryAction.CalcTotalBuildCost();
        }
        // Validity comes last because CalcCursorValidity reads totalBuildCost, the validity of the
        // additional structures and the pathPlannerItems produced above.
        CalculateHighlightActions();

        // ---- Update cursor icons based on calculations from above ---
        Menu.Instance.cursorDisplay.UpdateCursorIcons();
        // Menus are refreshed from the finished results; the context inventory lists the primary
        // action's total build cost.
        Menu.Instance.buildActionPanel.actionStatusBar.UpdateForCursor();
        Menu.Instance.CalcEntityPanels();
        Menu.Instance.contextInventoryPanel.ShowItemList(primaryAction.totalBuildCost);
        Menu.Instance.DisplayManaConsumerHighlight(cursorStructureType, highlightedTarget.actionPosition);
        // ------ Update player message -----------
        if (!isOverMenus)
        {
            // The tooltip is only replaced while the cursor is over the world, so a menu hover
            // leaves the current tooltip in place.
            Menu.Instance.ShowTooltip(HighlightTooltip());
        }
        Menu.ShowPlayerMessage(HighlightMessage());

        // Tells CursorPreview to rebuild its highlight meshes on its next update.
        cursorPreview.isHighlightStale = true;
    }

    /// <summary>
    /// Acts only while a structure drag is active. With a planner lock, the full 3D start and
    /// highlight positions are compared. Without one, only x and z are compared and the end is
    /// moved to the start's height, so a drag over uneven ground is judged on the horizontal plane.
    /// Returning to the start block puts the drag back into Origin, which lets the next move choose
    /// an axis again.
    /// </summary>
    private void CalcStructureDragDirection()
    {
        if (structureDragDirection != StructureDragDirection.None)
        {
            int calculatedDir;
            if (plannerLockedAxis != StructureDragDirection.None)
            {
                if (firstBlockPosition.Equals(highlightedActionPos))
                {
                    structureDragDirection = StructureDragDirection.Origin;
                    return;
                }
                calculatedDir = firstBlockPosition.DirTo(highlightedActionPos);
                AssignDragDirection(calculatedDir, firstBlockPosition, highlightedActionPos);
            }
            else
            {
                if (firstBlockPosition.GetCoord().Equals(highlightedActionPos.GetCoord()))
                {
                    structureDragDirection = StructureDragDirection.Origin;
                    return;
                }

                var firstCoord = new Coord(firstBlockPosition.x, firstBlockPosition.z);
                var secondCoord = new Coord(highlightedActionPos.x, highlightedActionPos.z);
                calculatedDir = firstCoord.DirTo(secondCoord);

                var adjustedSecond = new GridPos(highlightedActionPos.x, firstBlockPosition.y, highlightedActionPos.z);

                AssignDragDirection(calculatedDir, firstBlockPosition, adjustedSecond);
            }

        }
    }

    /// <summary>
    /// Maps a grid direction to a drag axis: 0 and 2 give Z, 1 and 3 give X, 8 and 9 give Y. Any
    /// other direction decides an axis only while the drag is in Origin. In any other state the
    /// current axis is kept and the lock check below is skipped.
    /// </summary>
    private void  AssignDragDirection(int calculatedDir, GridPos start, GridPos end)
    {
        // XZ
        if (calculatedDir == 0 || calculatedDir == 2)
        {
            structureDragDirection = StructureDragDirection.Z;
        }
        // XZ
        else if (calculatedDir == 1 || calculatedDir == 3)
        {
            structureDragDirection = StructureDragDirection.X;
        }
        // Y
        else if (calculatedDir == 8 || calculatedDir == 9)
        {
            structureDragDirection = StructureDragDirection.Y;
        }
        else
        {
            // Manual determination given drag movement directly
            if (structureDragDirection == StructureDragDirection.Origin)
            {
                // Picks the axis with the largest change: yDiff holds the x change, zDiff the y
                // change and xDiff the z change. From (0,0,0) to (3,1,2) x wins and the axis is X;
                // with a y change of 5 it becomes Y. When the x and z changes tie, Z is chosen
                // unless the y change is larger.
                var yDiff = Mathf.Abs(start.x - end.x);
                var zDiff = Mathf.Abs(start.y - end.y);
                var xDiff = Mathf.Abs(start.z - end.z);

                if (yDiff > xDiff)
                {
                    if (zDiff > yDiff)
                    {
                        structureDragDirection = StructureDragDirection.Y;
                    }
                    else
                    {
                        structureDragDirection = StructureDragDirection.X;
                    }
                }
                else{
                    if (zDiff > xDiff)
                    {
                        structureDragDirection = StructureDragDirection.Y;
                    }
                    else
                    {
                        structureDragDirection = StructureDragDirection.Z;
                    }
                }
            }
            else
            {
                return;
            }
        }

        // A drag along the planner's locked axis falls back to Origin and waits for movement on
        // another axis.
        if (structureDragDirection == plannerLockedAxis)
        {
            structureDragDirection = StructureDragDirection.Origin;
        }
    }

    /// <summary>
    /// Takes the lock from the camera angle and turns on the pipe plane's collider. A disabled
    /// collider is not hit by Physics.Raycast, so the plane only catches raycasts while the lock is
    /// in force; OnActionRelease turns the collider off again.
    /// </summary>
    public void AssignPlannerLockedAxis()
    {
        plannerLockedAxis = LockedAxisForCurrentCamera();
        if (pipePlane != null)
        {
            pipePlane.attachedCollider.enabled = true;
        }
    }

    /// <summary>
    /// This is more complicated than meets the eye, because we want to check linked structures without checking neighbors while not adding highlightedBlock unless shift is down.
    /// When shift is down, we want the list to contain the highlightedBlock so it needs to be calculated BEFORE linked structures are considered.
    /// </summary>
    private void CalcPotentialCursorLinks()
    {
        // All six collections are emptied first, so each highlight change starts from a blank link
        // preview that primaryAction.CalcPotentialLinks refills.
        potentialLinkedPositions.Clear();
        potentialWaterLinks.Clear();
        potentialLinkedBuildings.Clear();
        potentialLinkedResources.Clear();
        highlightedPositions.Clear();
        ancillaryHighlightedEntities.Clear();

        if (primaryAction != null)
        {
            primaryAction.CalcPotentialLinks();
        }

        // The building type shown in the links panel is the one being placed, or for a tool the
        // type of building it moves; anything else leaves None.
        BuildingType buildingType = BuildingType.None;
        if (primaryAction is CursorActionCreateBuilding)
        {
            buildingType = ((CursorActionCreateBuilding)primaryAction).buildingType;
        }
        else if (primaryAction is CursorActionTool)
        {
            buildingType = ((CursorActionTool)primaryAction).MovedBuildingType();
        }

        // Building links take priority, then resource links or a water-connecting placement type
        // (shown even with zero links); otherwise the panel is hidden. The water test uses
        // cursorBuildingType, so a moved building does not qualify through that test alone.
        if (potentialLinkedBuildings.dictionary.Count > 0)
        {
            Menu.Instance.linkedResourcePanel.ShowBuildingLinks(buildingType, potentialLinkedBuildings);
        }
        else if (potentialLinkedResources.Count() > 0 || Building.CanConnectToWater(cursorBuildingType) )
        {
            Menu.Instance.linkedResourcePanel.ShowLinkedResources(buildingType, potentialLinkedResources);
        }
        else
        {
            Menu.Instance.linkedResourcePanel.Hide();
        }
    }

    /// <summary>
    /// Fills the link collections for one building type centred at centerPos. Water counts are
    /// added as utility items so the panel can list them beside ordinary resources. For example, a
    /// fishery with 5 connected water positions adds 5 UtilityNearbyFishingTiles.
    /// </summary>
    public void CalcPotentialCursorLinks(BuildingType buildingType, GridPos centerPos)
    {
        if (buildingType == BuildingType.Fishery)
        {
            Building.LoadConnectedWater(buildingType, potentialWaterLinks, centerPos);
            potentialLinkedResources.AddItem(ItemType.UtilityNearbyFishingTiles, potentialWaterLinks.Count);
        }
        else if ( Building.CanConnectToWater(buildingType) )
        {
            Building.LoadConnectedWater(buildingType, potentialWaterLinks, centerPos);
            potentialLinkedResources.AddItem(ItemType.UtilityNearbyWater, potentialWaterLinks.Count);
        }

        // Positions the building would cover or reach go into highlightedPositions, which the
        // branches below read.
        Building.LoadPotentialLinkedPositions(highlightedPositions, buildingType, centerPos);

        // Markets link to houses, lodges link to markets, and every other type links single
        // positions. A house is listed when GridPos.IsSetInSet holds for its cached nav footprint
        // against the highlighted positions. A market is listed when it holds for the market's
        // influence network against them.
        if (Building.IsMarket(buildingType))
        {

            foreach (House house in BuildingManager.Houses())
            {
                if ( GridPos.IsSetInSet(highlightedPositions, house.cachedNavFootprint))
                {
                    potentialLinkedBuildings.Add(house.type, house);
                }
            }
        }
        else if ( buildingType == BuildingType.Lodge )
        {
            foreach (BuildingType type in Data.Instance.marketTypes )
            {
                var markets = BuildingManager.Instance.buildings.GetList(type);
                if (null != markets)
                {
                    foreach(Market market in markets )
                    {
                        if ( GridPos.IsSetInSet(market.cachedInfluenceNetwork, highlightedPositions) )
                        {
                            potentialLinkedBuildings.Add(market.type, market);
                        }
                    }
                }
            }
        }
        else
        {
            // Each linked position adds one of its block's source item, so three linked tiles of
            // the same resource count as 3 of that item.
            foreach (GridPos p in highlightedPositions)
            {
                if (Building.ShouldLinkPosition(p, buildingType, centerPos))
                {
                    potentialLinkedPositions.Add(p);
                    Block block = blockManager.GetBlock(p);
                    if (null != block && null != block.itemSource)
                    {
                        potentialLinkedResources.AddItem(block.itemSource.item, 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds cursorPreview.previewPath from scratch. With agents selected and a command preview,
    /// it holds the navigation path between the actual start and end nodes, which is only searched
    /// when a start target is stored. Otherwise, during an X, Y or Z structure drag, it holds the
    /// planned build path.
    /// </summary>
    private void CalcPreviewPath()
    {
        cursorPreview.previewPath.Clear();

        if (IsAgentSelected() && displayedPreviewType != PreviewType.None)
        {
            NavData startNode = null;
            NavData endNode = null;

            if (behaviorStartTarget.isAssigned)
            {
                startNode = actualStartTarget.TargetNavNode();
                endNode = actualEndTarget.TargetNavNode();
            }

            // Equal nodes give no path, and that includes both being null when no start target is
            // stored.
            if (startNode == endNode)
            {
                return;
            }

            if (startNode != null && endNode != null)
            {
                // The shared preview search condition is reused, and its target, agent type and
                // origin are overwritten before each search.
                NavSearchCondition condition = NavManager.Instance.searchConditionPreviewPath;
                condition.targetNode = endNode;
                var agent = selectedWorldEntities.GetAnyAgent();
                if (null != agent)
                {
                    condition.agentWalkabilityFilter = agent.type;
                    condition.origin = startNode.position;

                    List<NavData> previewPath = NavManager.Instance.NavPathWithCondition(startNode, condition, agent);
                    if (previewPath != null)
                    {
                        for (int i = 0; i < previewPath.Count; i++)
                        {
                            NavData navData = previewPath[i];
                            // Null entries in the returned list are skipped.
                            if (navData != null)
                            {
                                cursorPreview.previewPath.Add(navData.position);
                            }
                        }

                        return;
                    }
                }
            }
        }
        else if (structureDragDirection != StructureDragDirection.None && structureDragDirection != StructureDragDirection.Origin)
        {
            CalcPathPreviewPath();
        }
    }


    /// <summary>
    /// Pipe-cursor structures ignore the ground. Other structures need a valid foundation state;
    /// footpaths and roads need nothing more. A turning piece (dirIn differs from dirOut) needs
    /// ground that is empty but supported. A straight piece needs no ramp or a ramp along its own
    /// axis: with dirIn 1, a ramp direction of 1 or its inverse passes and any other fails.
    /// </summary>
    private bool IsFoundationValid(StructureType structureType, int dirIn, int dirOut, GroundFillData fillData)
    {
        if (Structure.UsesPipeCursor(structureType))
        {
            return true;
        }
        if(Structure.CalcFoundationStateForStructure(structureType, fillData.fillState) != PathValidity.Valid)
        {
            return false;                
        }

        if (structureType == StructureType.FootPath || structureType == StructureType.Road)
        {
            return true;
        }

        // Special cases for slopes, trivial for flats where in == out
        if (dirIn != dirOut)
        {
            return fillData.fillState == GroundFillState.EmptyButSupported;
        }
        else
        {
            // Empty or steep ramp that matches our direction in
            return fillData.rampDir == -1 || dirIn == fillData.rampDir || GridData.Inverse(dirIn) == fillData.rampDir;
        }
    }

    /// <summary>
    /// When a road or footpath drag ends on a building, the path is cut at the first block that
    /// building obstructs, dropping that block and everything after it. For a path of 6 whose block
    /// at index 4 is obstructed, 2 entries are removed and 4 remain.
    /// </summary>
    private void ProcessBuildPathForTargetBuilding( List<GridPos> buildPath)
    {
        // Specific to road and footpath only
        if (!IsDraggingPathTool())
        {
            return;
        }

        Building target = highlightedTarget.building;
        if ( null == target )
        {
            return;
        }

        for (int i = 0; i < buildPath.Count; i++)
        {
            var scan = blockManager.GetBlock(buildPath[i]);
            if (null != scan && scan.obstructingBuilding == target)
            {
                buildPath.RemoveRange(i, buildPath.Count - i);
                return;
            }
        }
    }

    /// Cursors generally allow the user to create structures by left click dragging, and what is dragged is the Preview Path
    /// - if the user cancels by hitting "Q", the preview path is purged
    /// - this applies even for simple non-drag mouse
    /// - CalcPreviewPath is called every frame that the cursor changes position



    private void CalcPathPreviewPath()
    {
        // Plans a dragged structure run. It first lays out grid positions from firstBlockPosition
        // to the highlight, then walks them in order, carrying the current height y forward. Each
        // piece gets a rotation, a height, an optional support or ramp, a layer result and an
        // invalid reason. The results replace cursorPreview.previewPath and pathPlannerItems, and
        // supports are appended to primaryAction.additionalStructures.
        StructureType cursorType = cursorStructureType; // We don't want to call it a LOT, let's cache the value sometimes
        var outPath = cursorPreview.previewPath;
        pathPlannerItems.Clear();

        GridPos first = firstBlockPosition;
        GridPos last = highlightedActionPos;
        bool isPipeType = Structure.UsesPipeCursor(cursorType);

        // The end keeps the start's coordinate on the locked axis, so the drag never leaves the
        // locked plane. With X locked, a highlight at (7,2,4) and a start at (3,1,1) give an end
        // of (3,2,4).
        if ( plannerLockedAxis == StructureDragDirection.X)
        {
            last = new GridPos(first.x, last.y, last.z);
        }

        if (plannerLockedAxis == StructureDragDirection.Y)
        {
            last = new GridPos(last.x, first.y, last.z);
        }

        if (plannerLockedAxis == StructureDragDirection.Z)
        {
            last = new GridPos(last.x, last.y, first.z);
        }
        // shared initial build path
        if (structureDragDirection == StructureDragDirection.X)
        {
            // The path is an L: along the drag axis from first to a pivot, then along a second
            // axis to last, using the axis that is not locked. From (0,0,0) to (3,0,2), dragging X
            // with no lock, x runs from 0 toward 3, the pivot is (3,0,0), and z then runs toward
            // 2.
            GridPos.AddDeltaXToList(first, last, outPath);
            var pivot = new GridPos(last.x, first.y, first.z);
            if(plannerLockedAxis == StructureDragDirection.Z)
            {
                GridPos.AddDeltaYToList(pivot, last, outPath);
            }else{
                GridPos.AddDeltaZToList(pivot, last, outPath);
            }
        }
        else if (structureDragDirection == StructureDragDirection.Z)
        {
            GridPos.AddDeltaZToList(first, last, outPath);
            var pivot = new GridPos(first.x, first.y, last.z);

            if (plannerLockedAxis == StructureDragDirection.X)
            {
                GridPos.AddDeltaYToList(pivot, last, outPath);
            }else{
                GridPos.AddDeltaXToList(pivot, last, outPath);
            }
        }
        else if (structureDragDirection == StructureDragDirection.Y)
        {
            GridPos.AddDeltaYToList(first, last, outPath);
            var pivot = new GridPos(first.x, last.y, first.z);

            if(plannerLockedAxis == StructureDragDirection.Z)
            {
                GridPos.AddDeltaXToList(pivot, last, outPath);
            }else{
                GridPos.AddDeltaZToList(pivot, last, outPath);
            }

        }
        // last is appended on its own after both legs.
        outPath.Add(last);

        ProcessBuildPathForTargetBuilding(outPath);


        if (debugPathTool)
        {
            Debug.Log("-----BEGIN NEW PATH drag " + structureDragDirection + " lock " + plannerLockedAxis + " FROM " + first + " TO " + last);
        }

        if (debugPathTool)
        {
            foreach (var p in outPath)
            {
                Debug.Log("   path: " + p);
            }
        }

        // individuated path piece calculation
        // pass - create drag path
        StructureType addStructureType = StructureType.SupportHalf;
        // prevDir -1 marks the first piece. y starts at the first block's height and takes each
        // piece's computed next height as the loop moves on.
        int   prevDir = -1;
        int   y = first.y;
        for (int index = 0; index < outPath.Count; index++)
        {
            GridPos curPos = outPath[index];
            // Non-pipe pieces are flattened to the carried height, so following the ground comes
            // from y, not from the heights in the list.
            if (!Structure.UsesPipeCursor(cursorType))
            {
                curPos = new GridPos( curPos.x, y, curPos.z );
            }
            // lastIsFirst marks the first piece and nextIsLast the final one.
            bool lastIsFirst = (prevDir == -1);
            bool nextIsLast = (index == outPath.Count - 1);
            // Height limit for building flat supports instead of stepping down. It is the end's
            // height but never below 0, or the start's height while Control is held; an end at y =
            // -2 gives a limit of 0.
            int autopathYMax = Mathf.Max(0, last.y);
            if (userInput.isControlButtonDown)
            {
                autopathYMax = first.y; // Snap up/down to initial height when holding control
            }
            GridPos next;
            // The final piece has no successor, so the neighbour one step further in the previous
            // direction is used, which keeps its direction equal to that of the piece before it.
            if (nextIsLast)
            {
                next = curPos.Offset(prevDir);
            }
            else
            {
                next = outPath[index + 1];
            }
            int nextDir;
            
            // Pipes measure direction in 3D; everything else uses x and z only, so a height change
            // does not turn a ground piece.
            if (isPipeType)
            {
                nextDir = curPos.FuzzyDirTo(next);
            }
            else
            {
                nextDir = new Coord(curPos.x, curPos.z).FuzzyDirTo(new Coord(next.x, next.z));
            }

            if (debugPathTool)
            {
                Debug.Log("Got dir " + nextDir + " for " + curPos + " to " + next);
            }
            // The first piece uses its outgoing direction as its incoming one too, so it counts as
            // straight.
            if (prevDir == -1)
            {
                prevDir = nextDir;
            }
            // Roads and footpaths never count as corners; for other types any change of direction
            // does.
            bool isCorner = prevDir != nextDir && cursorType != StructureType.FootPath && cursorType != StructureType.Road;


            int   addDir = 0;
            int resultRotIndex = -1;

            MoveDir dragInDir = MoveDir.None;
            MoveDir dragOutDir = MoveDir.None;

            AdditionalStructure addStruct = null;

            switch (cursorType)
            {
                case StructureType.FootPath:
                case StructureType.Road:
                    break;
                default:
                    // Pipes record their entry and exit moves, with no exit on the last piece and
                    // no entry on the first. Conveyor belts face their outgoing direction.
                    if (isPipeType)
                    {
                        if (!nextIsLast)
                        {
                            dragOutDir = GridPos.MoveDirForGlobalDir(nextDir);
                        }
                        if (!lastIsFirst)
                        {
                            dragInDir = GridData.InverseMove(GridPos.MoveDirForGlobalDir(prevDir));
                        }
                    }
                    else if (Structure.IsConveyorBelt(cursorType))
                    {
                        addDir = nextDir;
                    }
                    else if ( prevDir == nextDir)
                    {
                        // Rotation index for other structures: 0 for straight north-south
                        // (directions 0 and 2), 1 for east-west, and 2 to 5 for turns, chosen from
                        // the in and out directions. Coming in with prevDir 1 and leaving with
                        // nextDir 0 gives 5; prevDir 3 into nextDir 0 gives 2.
                        resultRotIndex = (nextDir == 0 || nextDir == 2) ? 0 : 1;
                    }
                    else if (nextDir == 0)
                    {
                        // N out
                        resultRotIndex = (prevDir == 1) ? 5 : 2;
                    }
                    else if (nextDir == 1)
                    {
                        // E out
                        resultRotIndex = (prevDir == 0) ? 3 : 2;
                    }
                    else if (nextDir == 2)
                    {
                        // S out
                        resultRotIndex = (prevDir == 1) ? 4 : 3;
                    }
                    else if (nextDir == 3)
                    {
                        // W out
                        resultRotIndex = (prevDir == 0) ? 4 : 5;
                    }
                    break;
            }

            // Calculating path with ramps
            GridPos finalPos = new GridPos(curPos.x, curPos.y, curPos.z);
                
                
            // Simplest logic - Determine the Y based on autopathing maximum - we don't do ramps, the player can manually add these
            int finalX = curPos.x;
            int finalY = curPos.y;
            int finalZ = curPos.z;
            // Pipe height: with above-ground pipes and no overlay, the piece keeps curPos's
            // coordinates. With an overlay showing, it takes that overlay's grid height. Without
            // above-ground pipes, it takes the height of the structure's own overlay layer.
            if (isPipeType)
            {
                if (GameManager.allowAboveGroundPipes)
                {
                    var overlay = Menu.Instance.OverlayState();
                    if (overlay == StructureOverlayLayer.None)
                    {
                        if (plannerLockedAxis == StructureDragDirection.X)
                        {
                            finalX = curPos.x;
                        }
                        
                        if (plannerLockedAxis == StructureDragDirection.Y)
                        {
                            finalY = curPos.y;
                        }
                        else if (plannerLockedAxis == StructureDragDirection.Z)
                        {
                            finalZ = curPos.z;
                        }



                    }
                    else
                    {
                        finalY = GridPos.GridHeightForOverlayLayer(Menu.Instance.OverlayState());
                    }
                }
                else
                {
                    finalY = GridPos.GridHeightForOverlayLayer(Structure.OverlayLayerForStructure(cursorType));

                }
                GridPos placeholder = new GridPos(curPos.x, finalY, curPos.z);
                
                // Only the two ends of a pipe run look for an automatic connector. The first end
                // points opposite its exit and the last end along its entry, each only for
                // directions below 4; in a one-piece run the last-end rule overrides. Bridging is
                // allowed only at the first end.
                if (lastIsFirst || nextIsLast)
                {
                    int resultDir = -1;

                    if (lastIsFirst && nextDir < 4)
                    {
                        resultDir = GridData.Inverse(nextDir);
                    }
                    if (nextIsLast && prevDir < 4)
                    {
                        resultDir = prevDir;
                    }
                    bool bridgeAllowed = lastIsFirst;
                    addStruct = BlockManager.Instance.CalcAutoConnector( cursorType, placeholder, resultDir, bridgeAllowed);
                }
            }
            else
            {
                // If the ground here suits the piece at the carried height, it stays at that
                // height. On supported empty ground, a structure below with an internal anchor in
                // local direction 8 becomes the type used for later flat supports in this run.
                GroundFillData fillData = BlockManager.Instance.FoundationDataForPos(finalPos);
                if (IsFoundationValid(cursorType, prevDir, nextDir, fillData))
                {
                    if ( debugPathTool ) Debug.Log("   Initial is valid!");

                    // candidate is valid 
                    finalY = y; 
                    if (fillData.fillState == GroundFillState.EmptyButSupported)
                    {
                        var supportScan = BlockManager.Instance.GetBlock(finalPos.Down);
                        if (null != supportScan && null != supportScan.structure)
                        {
                            if (Structure.HasInternalAnchorInLocalDir(supportScan.structure.type, 8))
                            {
                                addStructureType = supportScan.structure.type;
                            }
                        }
                    }
                }
                else
                {
                    if ( debugPathTool ) Debug.Log("   Initial is invalid. fill=" + fillData.fillState);

                    // Walk downward - if it's flat, we complete the fill, otherwise it should be a ramp, and we look at the NEXT tile to make it work
                    // -- determine some other way if the next is right empty, then start there
                    // something is accesible if ANY of its corners match

                    // Candidate is outside operating bounds, just go with preferred candidate
                    if (fillData.GetGlobalMax() > y * GridPos.blockHeight)
                    {
                        // Invalid ground is handled in three ways. If the terrain rises above the
                        // carried height, a half-support ramp facing the inverse of the next
                        // direction is placed at this height. If the carried height is within
                        // autopathYMax, a flat support goes in the block below. Otherwise the run
                        // tries to step down.
                        if (debugPathTool) Debug.Log("     seek up");
                        finalY = y;
                        addStruct = new AdditionalStructure(StructureType.HalfSupportRamp, finalPos, GridData.Inverse(nextDir));
                    }
                    else if (y <= autopathYMax)
                    {
                        finalY = y;
                        addStruct = new AdditionalStructure(addStructureType, finalPos.Down, 0);
                    }
                    else
                    {
                        // We rule out flat immediately - scan through ramps
                        if(debugPathTool ) Debug.Log("     seek down");
                            
                        // Stepping down is not tried on a corner, which gets a flat support block
                        // below instead.
                        if (isCorner)
                        {
                            // Flat ground only for a turn - so jump to the flat block
                            if (debugPathTool) Debug.Log("      corner requires flat support");
                            finalY = y;
                            addStruct = new AdditionalStructure(addStructureType, finalPos.Down, 0);
                        }
                        else
                        {
                            // Additional check prevents going down if the block before is accesible still
                            // avoids ramps with two heights in adjacent blocks.
                            // Prefer to not build lower unless a ramp is needed
                            int y2 = y - 1;
                            // The step-down target is one block lower, or two when that block is a
                            // cliff side above a steep ramp running in the next direction.
                            var prevScan = BlockManager.Instance.FoundationDataForPos(new GridPos(curPos.x, y2, curPos.z));

                            if (prevScan.fillState == GroundFillState.CliffSide)
                            {
                                GroundFillData prev2Scan = BlockManager.Instance.FoundationDataForPos(new GridPos(curPos.x, y2 - 1, curPos.z));
                                if (prev2Scan.fillState == GroundFillState.SteepRamp && prev2Scan.rampDir == nextDir)
                                {
                                    y2 = y - 2;
                                }
                            }
                                
                            finalY = y2;
                            if (debugPathTool) Debug.Log("      try ramp at y=" + finalY);
                            GridPos   try2 = new GridPos(curPos.x, y2, curPos.z);

                            fillData = BlockManager.Instance.FoundationDataForPos(try2);

                            // The lower block is used bare if it is valid and its lowest corner
                            // toward the previous piece is at least the old height times
                            // blockHeight. If its highest corner toward the next piece rises above
                            // the lower height, the step is undone and a flat support is used.
                            // Otherwise a half-support ramp at the lower block is tested; if even
                            // that fails, the run keeps the old height with a flat support.
                            if (IsFoundationValid(cursorType, prevDir, nextDir, fillData) && 
                                fillData.MinCornerInDirection(GridData.Inverse(prevDir)) >= y * GridPos.blockHeight) 
                            {
                                if (debugPathTool) Debug.Log("      valid with no structure");
                                // for complicated diagonals with funky unbuildable things we need a valid check
                                // OK
                            }
                            else if (fillData.MaxCornerInDirection(nextDir) > y2 * GridPos.blockHeight)
                            {
                                finalY = y;
                                addStruct = new AdditionalStructure(addStructureType, finalPos.Down, 0);
                            }
                            else
                            {
                                if (debugPathTool) Debug.Log("         not valid, needs structure");
                                // Check validity with additional structure
                                AdditionalStructure sampleRamp = new AdditionalStructure(StructureType.HalfSupportRamp, try2, nextDir);
                                var sampleData = BlockManager.Instance.CombinedFoundationDataForPosAndProposedStructure(try2, sampleRamp);

                                if (IsFoundationValid(cursorType, prevDir, nextDir, sampleData))
                                {
                                    addStruct = sampleRamp;
                                }
                                else
                                {
                                    if (debugPathTool) Debug.Log("         not valid with ramp either, use flat block");
                                    // alright, we can't use a ramp so it'll be a flat block for a dead-end like turn
                                    finalY = y;
                                    addStruct = new AdditionalStructure(addStructureType, finalPos.Down, 0);
                                }
                            }
                        }
                    }
                }
            }
            // A support or ramp chosen for this piece joins the primary action's additional
            // structures, whose validity CalcCursorValidity checks.
            if (null != addStruct)
            {
                primaryAction.additionalStructures.Add(addStruct);
            }
            GridPos fp = new GridPos(finalX, finalY, finalZ);
            if (debugPathTool)
            {
                Debug.Log("FINAL PATH POS: " + fp);
            }
            int nextY;
            // Get fill for next
            if (isPipeType)
            {
                // Pipes keep their height for the next piece. Ground pieces take the next height
                // from the lowest corner toward the next piece, with the proposed support
                // included, floored to whole blocks: a corner at 2.5 block heights gives a next y
                // of 2. Directions outside 0 to 3 keep the current height and log an error.
                nextY = finalY;
            }
            else
            {
                var scan = BlockManager.Instance.CombinedFoundationDataForPosAndProposedStructure(fp, addStruct);
                if (nextDir >= 0 && nextDir <= 3)
                {
                    nextY = Mathf.FloorToInt(scan.MinCornerInDirection(nextDir) / GridPos.blockHeight);

                    if (debugPathTool) Debug.Log("     - setting nextY to " + nextY);
                }
                else
                {
                    nextY = finalY;
                    Debug.LogError("!!! INVALID DIR TO NEXT! " + nextDir);
                    Debug.LogError("!!! CUR COORD " + curPos);
                    Debug.LogError("!!! NEXT COORD " + next);
                }
            }

            // The layer result says how this piece relates to whatever already occupies its block;
            // with no block it stays DefaultValid.
            StructureLayerResult sourceValidity = StructureLayerResult.DefaultValid;
            Block moveToScan = BlockManager.Instance.GetBlock(fp);
            if( null != moveToScan)
            {
                sourceValidity = moveToScan.LayerResultForPotentialStructure(cursorType);
            }

            // At either end of a specified-path-direction run, a piece that would append to an
            // existing multi-path is re-examined. If that path already opens toward this run, the
            // piece is ignored. If the path has at most one connected neighbour, it is replaced
            // and turned to the pivot direction that joins it to this run, when such a direction
            // exists.
            if (( lastIsFirst || nextIsLast ) && 
                Structure.UsesSpecifiedPathDirCursor( cursorType ) && 
                sourceValidity == StructureLayerResult.Append)
            {
                // Change to pivot if the next structure is appendable AND we do not face the same direction
                var existingOcc = BlockManager.Instance.GetBlock(fp);
                if (null != existingOcc && null != existingOcc.pathStructure && existingOcc.pathStructure is MultiPath)
                {
                    MultiPath existingMulti = (MultiPath)existingOcc.pathStructure;
                    MoveDir outDir = GridPos.MoveDirForGlobalDir(nextDir);

                    // At the last end the test looks back toward the previous piece (the inverse
                    // of the exit); at the first end it looks along the exit.
                    if (nextIsLast)
                    {
                        // endcase - need to pivot if we face toward opposite of nextDir

                        // Check if we force an override on the path we're trying to bisect
                        if (existingMulti.HasPathOutletFacing(GridData.InverseMove(outDir)))
                        {
                            sourceValidity = StructureLayerResult.Ignore;
                        }
                        else if (existingMulti.numConnectedNeighbors <= 1)
                        {

                            sourceValidity = StructureLayerResult.Replace;
                            int pivotDir = existingMulti.PathDirForAppendingNeighbor((int)GridData.InverseMove(outDir));
                            if (pivotDir != -1)
                            {
                                resultRotIndex = pivotDir;
                            }
                        }
                    }
                    else
                    {
                        if (existingMulti.HasPathOutletFacing(outDir))
                        {
                            sourceValidity = StructureLayerResult.Ignore;
                        }
                        else if (existingMulti.numConnectedNeighbors <= 1)
                        {
                            sourceValidity = StructureLayerResult.Replace;
                            int pivotDir = existingMulti.PathDirForAppendingNeighbor(nextDir);
                            if (pivotDir != -1)
                            {
                                resultRotIndex = pivotDir;
                            }
                        }
                    }
                }
            }

            // At this step prevDir, curPos etc have been updated with the validity. We add in the temporary preview item and continue
            // down a different path if it is not valid
            var pathPlannerItem = new PathPlannerItem(cursorType, fp, addDir, resultRotIndex, true, sourceValidity, dragInDir, dragOutDir );
            // The invalid reason is evaluated with the same in and out directions and the same
            // support used to place the piece.
            pathPlannerItem.invalidReason = PlannerBuildResult(pathPlannerItem, addStruct, prevDir, nextDir);

            if (debugPathTool)
            {
                Debug.Log("   - invalid reason: " + pathPlannerItem.invalidReason + " for addl: " + addStruct + " at " + pathPlannerItem.position);
            }

            pathPlannerItems.Add(pathPlannerItem);

            // Carries the computed height and direction on to the next piece.
            y = nextY;
            prevDir = nextDir;
        }



        // The preview path is rebuilt from the items' final positions, whose heights can differ
        // from the raw list. The preview count includes only DefaultValid and Replace pieces;
        // other layer results are not counted.
        primaryAction.structurePreviewCount = 0;
        outPath.Clear();
        foreach (var pi in pathPlannerItems)
        {
            outPath.Add(pi.position);
            if (pi.layerResult == StructureLayerResult.DefaultValid || pi.layerResult == StructureLayerResult.Replace)
            {
                ++primaryAction.structurePreviewCount;
            }
        }
    }

    /// <summary>
    /// The checks run in this order and the first failure is returned: terrain not yet purchased, a
    /// blocked layer, a position below the terrain's lowest y, an unsuitable foundation with the
    /// support included (both of the last two give SteepTerrain), then what the nav node says about
    /// building there.
    /// </summary>
    private InvalidReason   PlannerBuildResult(PathPlannerItem testItem, AdditionalStructure additionalStructure, int prevDir, int dirToNext)
    {
        if (!TerrainManager.HasPurchased(testItem.position.x, testItem.position.z))
        {
            return InvalidReason.TerrainNotPurchasedYet;
        }

        if (testItem.layerResult == StructureLayerResult.Block)
        {
            return InvalidReason.BuildingBlocked;
        }

        // Type restrictions
        int minY = BlockManager.Instance.GetTerrainGlobalMinY(testItem.position.x, testItem.position.z);
        if (testItem.position.y < minY)
        {
            return InvalidReason.SteepTerrain;
        }

        var fillData = BlockManager.Instance.CombinedFoundationDataForPosAndProposedStructure(testItem.position, additionalStructure);

        if (!IsFoundationValid(testItem.type, prevDir, dirToNext, fillData))
        {
            if (debugPathTool)
            {
                Debug.LogWarning("  found invalid fill. pD:" + prevDir + " nD:" + dirToNext + " fD: " + fillData);
            }
            return InvalidReason.SteepTerrain;
        }

        var result = BuildOnOccupiedNodeResult(testItem.type, testItem.position);
        if (result != InvalidReason.None)
        {
            return result;
        }

        return InvalidReason.None;
    }

    #region  user interface methods

    /// <summary>
    /// Creates every shared target, group and scratch collection before other methods run, since
    /// the rest of the class reads them directly. The highlight group is wired to its highlight
    /// handlers and the selection group to its selection handlers.
    /// </summary>
    private void Awake()
    {
        instance = this;

        highlightedTarget       = new CursorTarget();
        behaviorStartTarget     = new CursorTarget();
        ignoreTarget            = new CursorTarget();
        previousTarget          = new CursorTarget();

        suggestedTarget         = new TargetData();
        actualStartTarget       = new TargetData();
        actualEndTarget         = new TargetData();
        transferItemTypes       = new HashList<ItemType>();

        highlightedPositions    = new HashSet<GridPos>();
        potentialWaterLinks     = new HashSet<GridPos>();
        potentialLinkedBuildings= new DictionarySet< BuildingType, Building >();

        potentialLinkedPositions= new HashSet<GridPos>();
        potentialLinkedResources= new ItemList();
        ancillaryHighlightedEntities = new HashSet<WorldEntity>();
        pathPlannerItems        = new List<PathPlannerItem>();

        draggedItem             = new EnumObject();

        highlightedWorldEntities    = new CursorTargetGroup();
        highlightedWorldEntities.onEntityStateChanged   += highlightedWorldEntities.HighlightChangeDelegate;
        highlightedWorldEntities.onGroupStateChanged    += highlightedWorldEntities.OnGroupHighlightChanged;
        
        selectedWorldEntities       = new CursorTargetGroup();
        selectedWorldEntities.onEntityStateChanged      += selectedWorldEntities.SelectionChangeDelegate;
        selectedWorldEntities.onGroupStateChanged       += selectedWorldEntities.OnGroupSelectionChanged;
        removeResourceTool          = new RemoveResourceTool();
        terrainModificationTool     = new TerrainModificationTool();
        placeResourceTool           = new PlaceResourceTool();
        farmingActionTool = new FarmingActionTool();
        copyPropertiesTool = new CopyPropertiesTool();
    }

    /// <summary>
    /// Starts the cursor in the Select tool. RevertToSelect uses Menu.Instance, so the menu must
    /// exist by then.
    /// </summary>
    public void Initialize()
    {
        RevertToSelect();
    }

    /// <summary>
    /// Stores the hovered target as the start of a command drag. forceTargetRefresh makes the next
    /// pass recompute previews for the new start, and the drag begins as TargetingOrigin.
    /// </summary>
    public void BeginTargetAtHighlightedBehavior()
    {
        ClearBehaviorStartTarget();
        behaviorStartTarget.CopyFrom(highlightedTarget);
        if (behaviorStartTarget.behaviorTarget != null)
        {
            behaviorStartTarget.behaviorTarget.CalcOutlineDisplay();
        }
        Menu.Instance.CalcEntityPanels();
        BuildingManager.CalcValidDropoffTargets();
        forceTargetRefresh = true;
        targetDragDirection = TargetDragDirection.TargetingOrigin;
        BlockManager.Instance.PlayTargetingParticles(behaviorStartTarget.behaviorTarget);
    }

    public bool isResourceTargeting    { get { return behaviorStartTarget.itemSource != null; } }

    /// <summary>
    /// Reports false only when the cursor holds nothing beyond Select (or no tool): no structure,
    /// building, farming action, admin resource or worker type. Escape uses it to decide whether to
    /// revert to Select.
    /// </summary>
    public bool IsAnyActionAssigned()
    {
        if (cursorStructureType == StructureType.None && (cursorTool == CursorTool.None || cursorTool == CursorTool.Select))
        {
            if (cursorBuildingType == BuildingType.None && 
                cursorFarmingAction == FarmingAction.None && 
                cursorPlaceAdminResourceType == ItemType.None &&
                cursorPlaceWorkerType == ItemType.None )
            {
                return false;
            }
        }
        return true;
    }

    // Called when new action is assigned from some external object (most commonly a button)
    private void OnPrimaryActionChanged()
    {
        // Resets everything tied to the old action: forced refresh, cleared validity and tool
        // radius, axis lock, highlight and selection. Menus are then synced, the pipe plane is
        // shown or hidden, and a matching secondary action is chosen. userInput is told last,
        // after both actions are in place.
        forceTargetRefresh = true;
        cursorPreview.isBuildPreviewStale = true;
        ClearActionCache();
        cursorToolRadius = 0;

        didClickOnInventoryItem = false;
        ClearAxisLock();

        ClearHighlight();
        ClearSelection();

        CalcCursorWaterDetection();
        // Without drag auto-path, a new action starts with no path direction picked.
        if (!GameManager.useDragAutoPath)
        {
            pathDir = -1;
            pathDirIndex = 0;
        }

        if (null != menu)
        {
            menu.hotbarPanel.DeselectAll();
            menu.buildActionPanel.isStale = true;
            menu.buildActionPanel.SetBuildItem(primaryAction);
            menu.itemTooltipPanel.Hide();
            menu.contextTipMenu.isStale = true;

            // Adjust layer to target building type
            if (cursorStructureType != StructureType.None)
            {
                // When an overlay is already showing and the new structure belongs to an overlay,
                // the view switches to that structure's overlay; with no overlay showing, the view
                // is left alone.
                var overlayForBuild = Data.GetStructureDef(cursorStructureType).overlayLayer;
                if (Menu.Instance.OverlayState() != StructureOverlayLayer.None && overlayForBuild != StructureOverlayLayer.None)
                {
                    Menu.Instance.SetTargetOverlayState(overlayForBuild);
                }
            }

            // The pipe plane is created on first need with its collider off until
            // AssignPlannerLockedAxis enables it; after that it is only shown or hidden.
            drawPipeGrid = Structure.UsesPipeCursor(cursorStructureType) && Menu.Instance.OverlayState() == StructureOverlayLayer.None;
            if (drawPipeGrid)
            {
                if (null == pipePlane)
                {
                    GameObject planeGO = (GameObject)Instantiate(PrefabManager.Instance.pipePlanePrefab, Vector3.zero, Quaternion.identity);

                    pipePlane = planeGO.GetComponent<LogicPlane>();
                    pipePlane.attachedCollider.enabled = false;
                }
                pipePlane.gameObject.SetActive(true);
            }
            else
            {
                if (null != pipePlane)
                {
                    pipePlane.gameObject.SetActive(false);
                }
            }

            if (cursorBuildingType != BuildingType.None)
            {
                // Snap back when clicking on an aboveground building
                Menu.Instance.SetTargetOverlayState( StructureOverlayLayer.Terrain );
            }
        }

        TileHighlightManager.Instance.areStaticHighlightsStale = true;

        CalcCursorWaterDetection();

        // Secondary action pairs: camera look for Select, Move, PaintTerrain, GrowGrass and
        // CutGrass; the opposite tool for block up/down and flatten up/down; block filter removal
        // for structures; Cancel for buildings and farming; none otherwise.
        if (cursorTool == CursorTool.Select)
        {
            AssignSecondaryActionFromObject(CursorTool.CameraLook);
        }
        else if (cursorTool == CursorTool.Move)
        {
            AssignSecondaryActionFromObject(CursorTool.CameraLook);
        }
        else if (cursorTool == CursorTool.PaintTerrain)
        {
            AssignSecondaryActionFromObject(CursorTool.CameraLook);
        }
        else if (cursorTool == CursorTool.GrowGrass)
        {
            AssignSecondaryActionFromObject(CursorTool.CameraLook);
        }
        else if (cursorTool == CursorTool.CutGrass)
        {
            AssignSecondaryActionFromObject(CursorTool.CameraLook);
        }
        else if (cursorTool == CursorTool.BlockUp)
        {
            AssignSecondaryActionFromObject(CursorTool.BlockDown);
        }
        else if (cursorTool == CursorTool.BlockDown)
        {
            AssignSecondaryActionFromObject(CursorTool.BlockUp);
        }
        else if (cursorTool == CursorTool.FlattenUp)
        {
            AssignSecondaryActionFromObject(CursorTool.FlattenDown);
        }
        else if (cursorTool == CursorTool.FlattenDown)
        {
            AssignSecondaryActionFromObject(CursorTool.FlattenUp);
        }else if (cursorStructureType != StructureType.None)
        {
            AssignSecondaryActionFromObject(CursorTool.RemoveBlockFilter);
        }
        else if (cursorBuildingType != BuildingType.None)
        {
            AssignSecondaryActionFromObject(CursorTool.Cancel);
        }
        else if (cursorFarmingAction != FarmingAction.None)
        {
            AssignSecondaryActionFromObject(CursorTool.Cancel);
        }
        else
        {
            secondaryAction = null;
        }
        canRotateToAltAction = false;
        userInput.OnCursorModeChanged();
    }

    /// <summary>
    /// Sets primary action based on values or nil to clear.
    /// </summary>
    /// <param name="value"></param>
    public void AssignPrimaryActionFromObject(object value)
    {
        // The full reset in OnPrimaryActionChanged always follows, even when the same object is
        // assigned again.
        primaryAction = CursorAction.Assign( value );
        OnPrimaryActionChanged();
    }

    /// <summary>
    /// Sets secondary action based on values or nil to clear.
    /// </summary>
    /// <param name="value"></param>
    public void AssignSecondaryActionFromObject(object value)
    {
        // Unlike the primary setter, no reset or refresh follows.
        secondaryAction = CursorAction.Assign(value);
    }

    #region Structure Placement Methods

    /// <summary>
    /// Used to check whether or not build cursor will require adjacent/contained water to be placeable
    /// </summary>
    private void CalcCursorWaterDetection()
    {
        // Only three cases need water: placing a building that can connect to water, placing a
        // farm tile, or moving a single selected building that can connect to water.
        isCurrentBuildingWaterConsumer = false;
        if (cursorBuildingType != BuildingType.None)
        {
            isCurrentBuildingWaterConsumer = Building.CanConnectToWater(cursorBuildingType);
        }
        else if (cursorStructureType == StructureType.FarmTile)
        {
            isCurrentBuildingWaterConsumer = true;
        }
        else
        {
            if (cursorTool == CursorTool.Move)
            {
                Building selectedBuilding = selectedWorldEntities.SingleBuilding();
                if (selectedBuilding != null && Building.CanConnectToWater(selectedBuilding.type))
                {
                    isCurrentBuildingWaterConsumer = true;
                }
            }
        }
    }

    #endregion

    #region Entity Targeting

    /// <summary>
    /// Issues the previewed command to every selected agent that passes AgentCommandInvalidReason.
    /// The save file is marked stale first, even when nothing is issued. If the primary action is
    /// not valid, a non-rollable item opens the chute item list and drops the start target, while
    /// any other reason is shown as a timed message.
    /// </summary>
    public void EndTargetAtCurrent()
    {
        GameManager.Instance.isSaveFileStale = true;
        // ------------------ Gatekeeping -----------------

        if (primarySelectionResult != SelectionResult.Valid)
        {
            if (TargetingAction().invalidReason == InvalidReason.NotRollableItem)
            {
                Menu.Instance.ShowChuteItems();
                ClearBehaviorStartTarget();
            }
            else
            {
                Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(TargetingAction().invalidReason));
            }
            return;
        }

        // ------------------ Assignment of behavior -----------------

        bool clearSelection = true;

        foreach( WorldEntity entity in selectedWorldEntities.worldEntities)
        {
            var agent = entity as ItemAgent;
            if (null != agent)
            {
                if ( AgentCommandInvalidReason(displayedPreviewType, agent, highlightedTarget) == InvalidReason.None)
                {
                    if (displayedPreviewType == PreviewType.Supply)
                    {
                        agent.AssignAndRunSupply(actualStartTarget, actualEndTarget);
                    }
                    else if (displayedPreviewType == PreviewType.Move)
                    {
                        clearSelection = true;
                        agent.AssignAndRunMove(highlightedActionPos);
                    }
                    else if (displayedPreviewType == PreviewType.ItemDropoff)
                    {
                        agent.AssignAndRunDeliverAll(actualEndTarget);
                    }
                    else if (displayedPreviewType == PreviewType.Harvest)
                    {
                        // A harvest goes only to agents that can harvest the start item; the
                        // others in the selection are skipped.
                        if (agent.CanHarvest(actualStartTarget.specifiedItem))
                        {
                            agent.AssignAndRunHarvest(actualStartTarget.specifiedItem, actualStartTarget.TargetNavNode(), actualEndTarget);
                        }
                    }
                    else if (displayedPreviewType == PreviewType.ItemPickup)
                    {
                        agent.AssignAndRunDistribute(actualStartTarget, actualEndTarget);

                        clearSelection = true; // force this to true for now, for consistency.
                    }
                }
            }
        }

        // Feedback particles go to the end target's entity if there is one, else to its node
        // position.
        if (actualEndTarget.behaviorTarget != null)
        {
            BlockManager.Instance.PlayTargetingParticles(actualEndTarget.behaviorTarget);
        }
        else if (actualEndTarget.nodeTarget != null)
        {
            BlockManager.Instance.PlayTargetingParticles(actualEndTarget.nodeTarget.position);
        }
        SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ConfirmCommand);

        displayedPreviewType = PreviewType.None;
        suggestedTarget.Clear();
        cursorPreview.isBuildPreviewStale = true;
        // -------------- Clear everything --------
        ResetTarget();

        // clearSelection starts true and is only ever set to true, so after a command the
        // selection is cleared and the cursor reverts to Select.
        if (clearSelection)
        {
            ClearSelection();
            RevertToSelect();
        }
    }

    /// <summary>
    /// Maps supply, pick-up and harvest behaviors to their previews; every other behavior gets
    /// none.
    /// </summary>
    public static PreviewType PreviewTypeForBehaviorType(BehaviorType behaviorType)
    {
        switch (behaviorType)
        {
            case BehaviorType.SupplyItem:
                return PreviewType.Supply;
            case BehaviorType.PickUpItem:
                return PreviewType.ItemPickup;
            case BehaviorType.HarvestItem:
                return PreviewType.Harvest;
            default:
                return PreviewType.None;
        }
    }

    public bool IsDraggingToTarget()
    {
        return targetDragDirection != TargetDragDirection.None;
    }

    public bool IsAgentSelected()
    {
        return selectedWorldEntities.containsBehaviorAgent;
    }

    /// <summary>
    /// Derives a targeting preview from the selection. Selected agents defer to AgentTargetingType.
    /// A selected logic structure keeps a sensor-offset preview, offers link removal when hovering
    /// a different structure it is already linked to, and offers link creation otherwise.
    /// </summary>
    public PreviewType TargetingActionFromHighlight()
    {
        if (!highlightedTarget.isAssigned)
        {
            return PreviewType.None;
        }

        if (IsAgentSelected())
        {
            return AgentTargetingType();
        }

        LogicStructure selectedLogic = selectedWorldEntities.GetAnyLogicStructure();
        if (null != selectedLogic)
        {
            if (displayedPreviewType == PreviewType.SelectSensorOffset)
            {
                return PreviewType.SelectSensorOffset;
            }

            LogicStructure targetLogic = highlightedTarget.GetLogicStructure();
            if (null != targetLogic && selectedLogic != targetLogic && selectedLogic.IsLinkedToOther(targetLogic))
            {
                return PreviewType.RemoveLogicLink;
            }
            return PreviewType.AddLogicLink;
        }

        if (TerrainManager.Instance.logicPlaneState && null != selectedWorldEntities.GetAnyLogicStructure())
        {
            return PreviewType.AddLogicLink;
        }
        return PreviewType.None;
    }

    /// <summary>
    /// Chooses the command preview for selected agents. Hovering an agent, or carrying an entity,
    /// gives none. With a start target stored, the start decides: an action icon gives its own
    /// action, buildings and physical item path structures give pick-up. A node gives Move for
    /// water with a boat selected, Harvest for any other resource, and Move when it has none.
    /// </summary>
    private PreviewType AgentTargetingType()
    {
        if (null != highlightedTarget.agent)
        {
            return PreviewType.None;
        }

        if (null != SinglePickedUpTarget())
        {
            return PreviewType.None;
        }

        if (behaviorStartTarget.isAssigned)
        {
            if (behaviorStartTarget.isActionIconTarget)
            {
                return behaviorStartTarget.actionIconAction;
            }
            if (null != behaviorStartTarget.building)
            {
                return PreviewType.ItemPickup;
            }
            if (null != behaviorStartTarget.pathStructure && Structure.IsPhysicalItemPathStructure(behaviorStartTarget.pathStructure.type))
            {
                return PreviewType.ItemPickup;
            }

            NavData startNode = behaviorStartTarget.TargetNode();
            if (null != startNode)
            {
                if (startNode.resourceItem == ItemType.Water && selectedWorldEntities.HasBoatSelected())
                {
                    return PreviewType.Move;
                }
                if (startNode.resourceItem != ItemType.None)
                {
                    return PreviewType.Harvest;
                }
                return PreviewType.Move;
            }
        }
        else
        {
            // Without a start target the hover decides the same way, except that a physical item
            // path structure gives drop-off when any selected agent carries items, and pick-up
            // when none does.
            if (highlightedTarget.isActionIconTarget)
            {
                return highlightedTarget.actionIconAction;
            }

            if (null != highlightedTarget.pathStructure && Structure.IsPhysicalItemPathStructure(highlightedTarget.pathStructure.type))
            {
                // Carrying agents drop off, empty ones pick up
                foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
                {
                    var agent = entity as ItemAgent;
                    if (null != agent && agent.inventory.totalItemCount > 0)
                    {
                        return PreviewType.ItemDropoff;
                    }
                }
                return PreviewType.ItemPickup;
            }

            NavData targetNode = highlightedTarget.TargetNode();
            if (null != targetNode)
            {
                // Any selected boat turns a water node into Move instead of Harvest. The first
                // test covers the agent selectedAgent returns, and the loop covers the rest.
                if (null != selectedAgent && Item.IsBoat(selectedAgent.type) && targetNode.resourceItem == ItemType.Water)
                {
                    return PreviewType.Move;
                }

                foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
                {
                    var agent = entity as ItemAgent;
                    if (null != agent && Item.IsBoat(agent.type) && targetNode.resourceItem == ItemType.Water)
                    {
                        return PreviewType.Move;
                    }
                }

                if (targetNode.resourceItem != ItemType.None)
                {
                    return PreviewType.Harvest;
                }
                return PreviewType.Move;
            }
        }
        return PreviewType.None;
    }

    /// <summary>
    /// Returns Y when the x component of the camera's vertical rotator quaternion is 0.3 or more.
    /// Otherwise the yaw is rounded to the nearest 90 degrees, the pipe plane is turned to match,
    /// and the result is taken modulo 180. A yaw of 130 becomes 90, giving X; a yaw of 170 becomes
    /// 180, then 0, giving Z.
    /// </summary>
    private StructureDragDirection LockedAxisForCurrentCamera()
    {
        if (CameraManager.Instance.verticalRotator.transform.localRotation.x < 0.3f)
        {
            float snappedRotation = Mathf.Round(CameraManager.Instance.playerRotation / 90f) * 90f;
            if (pipePlane != null)
            {
                pipePlane.transform.rotation = Quaternion.Euler(-90f, snappedRotation, 0f);
            }
            snappedRotation %= 180f;
            if (snappedRotation == 0f || snappedRotation == 180f)
            {
                return StructureDragDirection.Z;
            }
            return StructureDragDirection.X;
        }
        return StructureDragDirection.Y;
    }

    /// <summary>
    /// Each frame: ticks the double-click window and positions the pipe plane. Then, unless a
    /// selection is being ignored or the window lacks focus, it refreshes the highlight, the
    /// preview meshes and user input, in that order.
    /// </summary>
    private void Update()
    {
        if (doubleClickTimer > 0)
        {
            doubleClickTimer -= TimeManager.deltaMenuTime;
        }

        if (null != pipePlane && pipePlane.gameObject.activeInHierarchy)
        {
            // The plane's mesh is hidden when locked to Y. During a path drag it passes through
            // firstBlockPosition on the locked axis and the action position on the others. For X
            // the yaw is rounded to an odd multiple of 90 (yaw 100 gives 90, yaw -30 gives -90);
            // for Z it is rounded to a multiple of 180.
            pipePlane.meshRenderer.enabled = plannerLockedAxis != StructureDragDirection.Y;
            if (IsDraggingPathTool())
            {
                if (plannerLockedAxis == StructureDragDirection.X)
                {
                    float rotation = Mathf.Round((CameraManager.Instance.playerRotation + 90f) / 180f) * 180f - 90f;
                    pipePlane.transform.rotation = Quaternion.Euler(-90f, rotation, 0f);
                    GridPos planePos = new GridPos(firstBlockPosition.x, primaryAction.actionPos.y, primaryAction.actionPos.z);
                    pipePlane.transform.position = planePos.WorldVector;
                }
                else if (plannerLockedAxis == StructureDragDirection.Y)
                {
                    pipePlane.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                    GridPos planePos = new GridPos(primaryAction.actionPos.x, firstBlockPosition.y, primaryAction.actionPos.z);
                    pipePlane.transform.position = planePos.WorldVector;
                }
                else if (plannerLockedAxis == StructureDragDirection.Z)
                {
                    float rotation = Mathf.Round(CameraManager.Instance.playerRotation / 180f) * 180f;
                    pipePlane.transform.rotation = Quaternion.Euler(-90f, rotation, 0f);
                    GridPos planePos = new GridPos(primaryAction.actionPos.x, primaryAction.actionPos.y, firstBlockPosition.z);
                    pipePlane.transform.position = planePos.WorldVector;
                }
            }
            else
            {
                // Outside a drag the plane follows the action position and faces the camera's
                // snapped yaw, or is hidden when the camera angle would give a Y lock.
                pipePlane.transform.position = primaryAction.actionPos.WorldVector;
                StructureDragDirection cameraAxis = LockedAxisForCurrentCamera();
                if (cameraAxis == StructureDragDirection.X || cameraAxis == StructureDragDirection.Z)
                {
                    float rotation = Mathf.Round(CameraManager.Instance.playerRotation / 90f) * 90f;
                    pipePlane.transform.rotation = Quaternion.Euler(-90f, rotation, 0f);
                }
                else
                {
                    pipePlane.meshRenderer.enabled = false;
                }
            }
        }

        // The ignore flag skips the rest of this frame; LateUpdate handles it.
        if (ignoreNextSelection)
        {
            return;
        }

        // A marquee drag stays in world mode even when the pointer crosses UI, so menus do not
        // interrupt the drag box.
        isOverMenus = EventSystem.current.IsPointerOverGameObject();
        if (isDraggingHighlight)
        {
            isOverMenus = false;
        }

        if (!Application.isFocused)
        {
            return;
        }

        UpdateHighlight();
        cursorPreview.UpdatePreview();
        userInput.UpdateInput();
    }

    /// <summary>
    /// Runs after Update in the same frame, so the hit recorded as ignoreTarget is where the cursor
    /// is after the click; clearing the flag lets normal updates resume next frame.
    /// </summary>
    private void LateUpdate()
    {
        if (ignoreNextSelection)
        {
            ProcessIgnoreCursor();
            ignoreNextSelection = false;
        }
    }

    /// <summary>
    /// Fills the cursorHit fields from a UI raycast or a world raycast. Over menus or a modal menu,
    /// the hit is lifted to its enclosing InteractiveMenuElement when one exists, and the world
    /// fields get neutral values. In the world, the menu fields are cleared and the grid height and
    /// direction come from the hit point and normal.
    /// </summary>
    private void LoadCursorHitInfo()
    {
        // While capturing a trailer in game the cursor hits nothing, which clears the highlight.
        if (DebugCommands.isCapturingTrailer && GameManager.Instance.gameState == GameState.InGame)
        {
            cursorHitObject = null;
            cursorHitMenuObject = null;
            return;
        }

        if (isOverMenus || Menu.Instance.ModalMenuState() != MenuClassification.None)
        {
            cursorHitObject = UIEntityAtCursor();
            if (null != cursorHitObject)
            {
                cursorHitMenuElement = cursorHitObject.GetComponentInParent<InteractiveMenuElement>();
                if (null != cursorHitMenuElement)
                {
                    cursorHitObject = cursorHitMenuElement.gameObject;
                }
            }
            else
            {
                cursorHitMenuElement = null;
            }
            cursorHitMenuObject = cursorHitObject;
            cursorHitVector = Vector3.up;
            cursorHitNormal = Vector3.up;
            cursorHitGridHeight = 0;
            cursorHitOffset = GridPos.Zero;
            cursorHitDir = -1;
            return;
        }

        cursorHitObject = WorldEntityAtCursor(out cursorHitVector, out cursorHitNormal);
        cursorHitMenuElement = null;
        cursorHitMenuObject = null;

        if (null == cursorHitObject)
        {
            cursorHitGridHeight = 0;
            cursorHitOffset = GridPos.Zero;
            cursorHitDir = -1;
            return;
        }

        // Grid height of the block the hit lies in. With a block height of 1, a hit at y 2.3 gives
        // ceil(2.3) - 1 = 2, while a hit at exactly 2.0 gives 1.
        cursorHitGridHeight = Mathf.CeilToInt(cursorHitVector.y / GridPos.blockHeight) - 1;
        // The normal becomes a grid offset and a direction index for neighbour targeting.
        cursorHitOffset = new GridPos(cursorHitNormal);
        cursorHitDir = cursorHitOffset.CalcDir();
    }

    /// <summary>
    /// While the button is held, the drag box is measured from the press point. Once the box passes
    /// DragSelectionThreshold on either axis, the marquee starts and clears the selection unless
    /// Shift is held. During a marquee the hit info is not reloaded, so the highlight is computed
    /// from the last hit.
    /// </summary>
    private void UpdateHighlight()
    {
        if (isSelectionHeld)
        {
            dragBounds = new DragBounds(userInput.mouseDownPosition, userInput.lastMouse);
            if (!isDraggingHighlight)
            {
                if (Mathf.Abs(dragBounds.deltaX) > DragSelectionThreshold || Mathf.Abs(dragBounds.deltaY) > DragSelectionThreshold)
                {
                    isDraggingHighlight = true;
                    if (!userInput.isShiftButtonDown)
                    {
                        ClearSelection();
                    }
                }
            }
        }

        if (isDraggingHighlight)
        {
            Menu.Instance.selectionCursorImage.enabled = true;
            // The box position is divided by the canvas scale factor and its size is scaled
            // through localScale. At a factor of 2, a 100-pixel drag gets sizeDelta 100 and scale
            // 0.5, i.e. 50 canvas units. A factor of zero or less keeps scale 1.
            float scale = 1f;
            if (Menu.Instance.canvas.scaleFactor > 0f)
            {
                scale = 1f / Menu.Instance.canvas.scaleFactor;
            }
            Menu.Instance.selectionCursorRect.anchoredPosition = new Vector2(dragBounds.minX * scale, dragBounds.minY * scale);
            Menu.Instance.selectionCursorRect.sizeDelta = new Vector2(dragBounds.deltaX, dragBounds.deltaY);
            Menu.Instance.selectionCursorRect.localScale = new Vector3(scale, scale, scale);
        }
        else
        {
            Menu.Instance.selectionCursorImage.enabled = false;
            LoadCursorHitInfo();
        }

        SetHighlightFromCursorHit();
    }

    /// <summary>
    /// Only sets a flag; Update then skips its pass and LateUpdate records the ignore target.
    /// </summary>
    public void SetCursorEntityAsIgnore()
    {
        ignoreNextSelection = true;
    }

    /// <summary>
    /// Reloads the hit and stores it as ignoreTarget; SetHighlightFromCursorHit then keeps validity
    /// cleared until the cursor leaves that target.
    /// </summary>
    private void ProcessIgnoreCursor()
    {
        LoadCursorHitInfo();
        ignoreTarget.SetFromCursor(this);
    }

    /// <summary>
    /// Resets both actions to no invalid reason and no selection result; null actions are skipped.
    /// </summary>
    private void ClearActionCache()
    {
        if (primaryAction != null)
        {
            primaryAction.invalidReason = InvalidReason.None;
            primaryAction.selectionResult = SelectionResult.None;
        }
        if (secondaryAction != null)
        {
            secondaryAction.invalidReason = InvalidReason.None;
            secondaryAction.selectionResult = SelectionResult.None;
        }
    }

    /// <summary>
    /// Final validity step of a highlight change. An out-of-bounds position clears validity and
    /// forces another refresh. The drag restrictions compare the highlight with firstBlockPosition:
    /// the axis restriction fails when x and z both changed, the depth restriction when y changed,
    /// and the straight-line restriction when any two coordinates changed. Any failure clears
    /// validity instead of computing it.
    /// </summary>
    private void CalculateHighlightActions()
    {
        isBuildOverlappingSelection = secondaryAction != null && secondaryAction.hasActionPos && secondaryAction.actionPos.Equals(highlightedTarget.actionPosition);

        if (!blockManager.InBounds(highlightedActionPos))
        {
            ClearActionCache();
            forceTargetRefresh = true;
            return;
        }

        GridPos pos = highlightedActionPos;
        bool xChanged = pos.x != firstBlockPosition.x;
        bool yChanged = pos.y != firstBlockPosition.y;
        bool zChanged = pos.z != firstBlockPosition.z;

        if (restrictSelectionAxis && xChanged && zChanged)
        {
            ClearActionCache();
            return;
        }

        if (restrictSelectionDepth && yChanged)
        {
            ClearActionCache();
            return;
        }

        if (restrictSelectionStraightLine && ((xChanged && zChanged) || (xChanged && yChanged) || (zChanged && yChanged)))
        {
            ClearActionCache();
            return;
        }

        // Both actions are checked against the same hovered target; CalcSelectionResult skips a
        // null action.
        CalcSelectionResult(primaryAction, highlightedTarget);
        CalcSelectionResult(secondaryAction, highlightedTarget);

        // Water adjacency is only tested when the current placement needs water, using the
        // placement direction derived from rotation.
        isBuildPlacementWaterAdjacent = isCurrentBuildingWaterConsumer && BlockManager.Instance.IsWaterAdjacent(highlightedActionPos, cursorBuildingType, derivedPlacementDir);
    }

    /// <summary>
    /// The secondary action is the targeting one only when it exists and is flagged; in any other
    /// case the primary is returned, flagged or not.
    /// </summary>
    public CursorAction TargetingAction()
    {
        if (secondaryAction != null && secondaryAction.isTargetingAction)
        {
            return secondaryAction;
        }
        return primaryAction;
    }
    #endregion

    /// <summary>
    /// Tooltip priority: the title of the highest building at the position for mana consumer or
    /// omni connector placement, then the add or remove logic link hint when valid, then a building
    /// alert in Select mode. Null is returned when none applies.
    /// </summary>
    private string  HighlightTooltip()
    {
        if (cursorStructureType == StructureType.ManaConsumer)
        {
            Building building = BlockManager.HighestBuilding(highlightedActionPos);
            if (building != null)
            {
                return building.Title();
            }
        }
        if (cursorStructureType == StructureType.OmniConnector)
        {
            Building building = BlockManager.HighestBuilding(highlightedActionPos);
            if (building != null)
            {
                return building.Title();
            }
        }
        if ( displayedPreviewType == PreviewType.RemoveLogicLink )
        {
            if ( TargetingAction().invalidReason == InvalidReason.None )
            {
                return TextDisplay.Text( "HighlightMessageRemoveLogicLink" );
            }
        }
        else if ( displayedPreviewType == PreviewType.AddLogicLink )
        {
            if ( TargetingAction().invalidReason == InvalidReason.None )
            {
                return TextDisplay.Text("HighlightMessageAddLogicLink");
            }
        }

        if ( cursorTool == CursorTool.Select  )
        {
            if ( null != highlightedTarget.building && 
                 null != highlightedTarget.building.entityAlert)
            {
                return highlightedTarget.building.entityAlert.GetAlertTooltip();
            }
        }
        return null;
    }
    /// <summary>
    /// Player message priority: in Select mode, warnings about an empty farm tile or a producer
    /// with no linked resources. Then the primary action's invalid reason, then building placement
    /// hints, nothing for block and pipe cursors, and last a description of the agent command being
    /// previewed.
    /// </summary>
    private string HighlightMessage()
    {
        if ( cursorTool == CursorTool.Select )
        {
            // No crop planted, nothing will be harvested.
            if ( highlightedTarget.structure != null && 
                 highlightedTarget.structure.type == StructureType.FarmTile && 
                 null == highlightedTarget.itemSource)
            {
                return TextDisplay.Text("HighlightMessageNoCropPlanted");
            }

            // No nearby fishing tiles
            if ( highlightedTarget.building != null && 
                 highlightedTarget.building.type == BuildingType.Fishery && 
                 highlightedTarget.building.linkedWaterPositions.Count == 0)
            {
                return TextDisplay.Text("HighlightMessageNoNearbyResource");
            }

            // No nearby resource for connection
            if (highlightedTarget.building != null )
            {
                if (highlightedTarget.building.type == BuildingType.Farm ||
                    highlightedTarget.building.type == BuildingType.Forester ||
                    highlightedTarget.building.type == BuildingType.Mine)
                {
                    if (highlightedTarget.building.linkedPositions.Count == 0)
                    {
                        return TextDisplay.Text("HighlightMessageNoNearbyResource");
                    }
                }
            }
        }

        // Ignore is not shown, since it marks an action that does not apply here.
        if (primaryAction.invalidReason != InvalidReason.None && primaryAction.invalidReason != InvalidReason.Ignore)
        {
            return TextDisplay.LabelForInvalidReason(primaryAction.invalidReason);
        }

        if (cursorBuildingType != BuildingType.None)
        {
            if (cursorBuildingType == BuildingType.Forester)
            {
                return TextDisplay.Text("HighlightMessagePlaceForester");
            }
            if (cursorBuildingType == BuildingType.Farm)
            {
                return TextDisplay.Text("HighlightMessagePlaceFarm");
            }
            if (cursorBuildingType == BuildingType.Mine)
            {
                return TextDisplay.Text("HighlightMessagePlaceMine");
            }
            if (cursorBuildingType == BuildingType.Fishery)
            {
                return TextDisplay.Text("HighlightMessagePlaceFishery");
            }
            if (isBuildPlacementWaterAdjacent)
            {
                return TextDisplay.Text("HighlightMessageNearbyWater");
            }
            return null;
        }
        if (cursorStructureCursorType == StructureCursorType.Block)
        {
            return null;
        }
        if (cursorStructureCursorType == StructureCursorType.Pipe)
        {
            return null;
        }
        if (displayedPreviewType == PreviewType.Harvest)
        {
            if (actualEndTarget != null)
            {
                return TextDisplay.FormattedString("FormattedBringItemToTarget", TextDisplay.GetLabel(actualStartTarget.specifiedItem), actualEndTarget.DisplayString());
            }
            else
            {
                return TextDisplay.FormattedString("FormattedHarvestItem", TextDisplay.GetLabel(actualStartTarget.specifiedItem));
            }
        }
        else if (displayedPreviewType == PreviewType.Supply)
        {
            if (actualEndTarget.specifiedItem != ItemType.None)
            {
                return TextDisplay.FormattedString("FormattedSupplyTargetWithItem", actualEndTarget.DisplayString(), TextDisplay.GetLabel(actualEndTarget.specifiedItem));
            }
            else
            {
                return TextDisplay.FormattedString("FormattedSupplyTargetWithEverything", actualEndTarget.DisplayString());
            }
        }
        else if (displayedPreviewType == PreviewType.ItemPickup)
        {

            // Without a second target, pick-up reads as delivering from the start; once dragged
            // onto another target the message names both ends.
            if (targetDragDirection != TargetDragDirection.TargetingOther)
            {
                if (actualStartTarget.specifiedItem != ItemType.None)
                {
                    return TextDisplay.FormattedString("FormattedDeliverItem", TextDisplay.LabelForItem(actualStartTarget.specifiedItem));
                }
                else
                {
                    return TextDisplay.Text("DeliverEverything");
                }
            }
            else
            {
                if (actualStartTarget.specifiedItem != ItemType.None)
                {
                    return TextDisplay.FormattedString("FormattedDeliverItemFromTargetToTarget", TextDisplay.LabelForItem(actualStartTarget.specifiedItem), actualStartTarget.DisplayString(), actualEndTarget.DisplayString());
                }
                else
                {
                    return TextDisplay.FormattedString("FormattedDeliverEverythingFromTargetToTarget", actualStartTarget.DisplayString(), actualEndTarget.DisplayString());
                }
            }
        }
        else if (displayedPreviewType == PreviewType.ItemDropoff)
        {

            if (actualEndTarget.specifiedItem != ItemType.None)
            {
                return TextDisplay.FormattedString("FormattedDropOffItemToTarget", TextDisplay.LabelForItem(actualEndTarget.specifiedItem), actualEndTarget.DisplayString());
            }
            else
            {
                return TextDisplay.FormattedString("FormattedDropOffEverythingToTarget", actualEndTarget.DisplayString());
            }
        }
        return null;
    }

    /// <summary>
    /// Lets the primary action switch to its alternate form, then runs the full action-change reset
    /// as if a new action had been assigned.
    /// </summary>
    public void AltCursor()
    {
        CustomCursor.Instance.primaryAction.OnAltCursorPressed();
        forceTargetRefresh = true;
        OnPrimaryActionChanged();
    }

    /// <summary>
    /// Dragging a path requires an X, Y or Z axis, while single placement in
    /// IsPlacingSingleSpecifiedPathDir requires None or Origin, so both cannot be true together.
    /// </summary>
    public bool IsDraggingPathTool()
    {
        return displayedPreviewType == PreviewType.BuildPath && 
            structureDragDirection != StructureDragDirection.None && structureDragDirection != StructureDragDirection.Origin;
    }

    public bool IsPlacingSingleSpecifiedPathDir()
    {
        return displayedPreviewType == PreviewType.BuildPath && 
            Structure.UsesSpecifiedPathDirCursor(cursorStructureType) &&
            ( structureDragDirection == StructureDragDirection.None || structureDragDirection == StructureDragDirection.Origin );
    }

    /// <summary>
    /// Rotation has three modes. With Select and a selection, the selected entities rotate. While
    /// placing a single specified-direction path piece, the path direction steps through its cycle.
    /// Otherwise the placement direction turns one step, except for direction-agnostic structures.
    /// </summary>
    public void RotateCursor(bool reverse)
    {
        if (selectedWorldEntities.worldEntities.Count > 0 && CustomCursor.Instance.cursorTool == CursorTool.Select)
        {
            CustomCursor.Instance.TryRotateSelected(reverse);
            cursorPreview.isHighlightStale = true;

            // potential refresh on active drag
            OnHighlightChanged();
            return;
        }

        if (IsPlacingSingleSpecifiedPathDir())
        {
            if (pathDir == -1)
            {
                AltCursor();
            }
            else
            {
                // Stepping wraps within the cycle. With drag auto-path the index runs 0 to 7, so
                // back from 0 gives 7 and forward from 7 gives 0. Without it the index runs 1 to
                // 8, so back from 1 gives 8, and forward from 8 gives 9 % 9 = 0, which is raised
                // to 1.
                if (reverse)
                {
                    pathDirIndex--;
                    if (GameManager.useDragAutoPath)
                    {
                        if (pathDirIndex == -1)
                        {
                            pathDirIndex = 7;
                        }
                    }
                    else if (pathDirIndex == 0)
                    {
                        pathDirIndex = 8;
                    }
                }
                else
                {
                    if (GameManager.useDragAutoPath)
                    {
                        pathDirIndex = (pathDirIndex + 1) % 8;
                    }
                    else
                    {
                        pathDirIndex = (pathDirIndex + 1) % 9;
                        if (pathDirIndex == 0)
                        {
                            pathDirIndex = 1;
                        }
                    }
                }
                pathDir = PathDirForRotationIndex(pathDirIndex); // Current vs displayed
                cursorPreview.isHighlightStale = true;

                // refresh included
                OnHighlightChanged();
                return;
            }
        }
        else
        {
            if (cursorStructureType != StructureType.None && Structure.IsDirectionAgnostic(cursorStructureType))
            {
                return;
            }

            if (reverse)
            {
                cursorDir = GridData.Rotate(cursorDir, -1);
            }
            else
            {
                cursorDir = GridData.Rotate(cursorDir, 1);
            }
        }

        // Reached by plain rotation and after AltCursor; copies the direction into
        // derivedPlacementDir and forces a refresh.
        derivedPlacementDir = cursorDir;
        forceTargetRefresh = true;
    }

    /// <summary>
    /// Maps a rotation index to a path direction; several indices share a direction, so the cycle
    /// visits some directions twice. With drag auto-path, indices 0 to 7 give 0, 3, 1, 4, 0, 5, 1,
    /// 2. Without it, index 0 gives -1 and indices 1 to 8 give that same sequence. Out-of-range
    /// indices give 0 with auto-path and -1 without.
    /// </summary>
    int PathDirForRotationIndex(int index)
    {
        if (GameManager.useDragAutoPath)
        {
            switch (index)
            {
                case 0:
                    return 0;
                case 1:
                    return 3;
                case 2:
                    return 1;
                case 3:
                    return 4;
                case 4:
                    return 0;
                case 5:
                    return 5;
                case 6:
                    return 1;
                case 7:
                    return 2;
                default:
                    return 0;
            }
        }
        else
        {
            switch (index)
            {
                case 0:
                    return -1;
                case 1:
                    return 0;
                case 2:
                    return 3;
                case 3:
                    return 1;
                case 4:
                    return 4;
                case 5:
                    return 0;
                case 6:
                    return 5;
                case 7:
                    return 1;
                case 8:
                    return 2;
            }
        }
        return -1;
    }

    /// <summary>
    /// Takes the path shape and facing that MultiPath.GetPathEvaluation returns for the hovered
    /// position and the current pathDir, then flags the build preview.
    /// </summary>
    private void EvaluateSpecifiedPath()
    {
        PathEvaluation eval = MultiPath.GetPathEvaluation(cursorStructureType, highlightedTarget.actionPosition, pathDir);

        pathType = eval.pathType;
        cursorDir = eval.placeDir;
        derivedPlacementDir = cursorDir;

        cursorPreview.isBuildPreviewStale = true;
    }

    /// <summary>
    /// An action without a position is logged and not performed. Otherwise it runs, and the
    /// highlight, save file, build preview and main inventory are all flagged for refresh.
    /// </summary>
    public void PerformCursorAction(CursorAction action)
    {
        if (!action.hasActionPos)
        {
            Debug.LogError("No action pos specified!");
            return;
        }

        action.Perform();
        forceTargetRefresh = true;

        GameManager.Instance.isSaveFileStale = true;
        cursorPreview.isBuildPreviewStale = true;

        Menu.Instance.OnMainInventoryChanged();
    }

    /// <summary>
    /// After any action input: plays sounds queued by the action, and recalculates house-market
    /// links and house network metadata only when they are flagged stale.
    /// </summary>
    void FinalizeCursorAction()
    {
        SoundManager.PlayQueuedSound();

        if (BlockManager.Instance.isHouseMarketRoadNetworkStale)
        {
            BuildingManager.CalcAllHouseMarketLinks(true);
        }

        if (BuildingManager.isHouseNetworkMetadataStale)
        {
            BuildingManager.CalcHouseNetworkMetadata();
        }
    }

    /// <summary>
    /// Axis locking decides whenever an action that is dragged is being locked to that axis. It will unlock when the flag is broken, or the tool is cleared.
    /// </summary>
    private void ClearAxisLock()
    {
        hasEstablishedAxis = false;
        lockX = false;
        lockZ = false;
    }

    // Functions and flags shared by highlight state

    public static bool IsTerrainModificationAllowed( GridPos p, bool checkNeighbors )
    {
        // Terrain can change where there is no block, or where a block has neither a building nor
        // a structure.
        Block block = BlockManager.Instance.GetBlock(p);

        if( block == null)
        {
            return true;
        }

        if( block.building)
        {
            return false;
        }
        if( block.structure != null )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Finds a target for the suggested item by preview type. Supply looks for a provider near the
    /// highlighted target, with none for ItemType.None. Harvest and pick-up look for an accepting
    /// target, passing true for the trade-post flag on Harvest and false on pick-up.
    /// </summary>
    private TargetData GetSuggestedTarget(ItemType suggestedItem)
    {
        switch (displayedPreviewType)
        {
            case PreviewType.Supply:

                if (null == highlightedBehaviorTarget)
                {
                    Debug.LogError("Null highlighted behavior target, was wrong preview type selected? " + displayedPreviewType);
                    return null;
                }

                if ( suggestedItem == ItemType.None)
                {
                    return null;
                }

                return BuildingManager.ClosestTargetProviding(suggestedItem, selectedAgent, highlightedTarget.SearchOriginPos(), highlightedBehaviorTarget, true, false, Item.MaxResourceSearchDistance(suggestedItem) );

            case PreviewType.Harvest:
                bool includeTradePostExports = true;
                return BuildingManager.ClosestTargetAccepting(suggestedItem, actualStartTarget.nodeTarget, selectedAgent.type, highlightedBehaviorTarget, includeTradePostExports );
            case PreviewType.ItemPickup:
                bool includeTradePostImports = false;
                return BuildingManager.ClosestTargetAccepting(suggestedItem, highlightedTarget.TargetNode(), selectedAgent.type, highlightedBehaviorTarget, includeTradePostImports );
            default:
                return null;
        }
    }

    /// <summary>
    /// True as soon as one selected agent cannot potentially walk on the proposed node; a null node
    /// or no agents gives false.
    /// </summary>
    private bool AnySelectedAgentNeedsHarvestReplace( NavData proposedNode )
    {
        if (null == proposedNode)
        {
            return false;
        }
        
        foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
        {
            var agent = entity as ItemAgent;
            if (agent != null )
            {
                if (!proposedNode.IsPotentiallyWalkable(agent.type))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Fills actualStartTarget and actualEndTarget for the previewed command. Harvest starts at a
    /// resource node: the stored start while dragging, the hover otherwise. Move runs from the
    /// selected agent's node to the hovered node. Supply and drop-off only set the end. Other cases
    /// take start and end from the stored start and the hover, or only the start from the hover.
    /// </summary>
    private void CalcActualStartAndEnd()
    {
            if ( displayedPreviewType == PreviewType.Harvest)
            {
                NavData harvestNode;
                ItemType harvestedItem;

                if ( IsDraggingToTarget() )
                {
                    harvestNode = behaviorStartTarget.TargetNode();
                    harvestedItem = harvestNode.resourceItem;

                    // Make sure that our selected item is something the target agent would be able to reach - if it is not, replace with node that is
                    // note that this is a SPECIAL case for mixed agents - in general going forward this should be integrated into prev action cost step
                    if (AnySelectedAgentNeedsHarvestReplace( harvestNode ))
                    {
                        // For mixed agents, if one cannot stand on the chosen node, a
                        // reachable-harvest path is searched from the first agent. The target
                        // becomes the resource node that TargetResourceNodeInPath picks from that
                        // path; paths of one node or fewer are not used.
                        ItemAgent firstAgent = selectedWorldEntities.GetAnyAgent();

                        if (null != firstAgent && null != firstAgent.occupiedNode)
                        {
                            NavData fromNode = firstAgent.occupiedNode;

                            NavSearchConditionReachableHarvest pathCondition = new NavSearchConditionReachableHarvest();
                            pathCondition.targetNode = harvestNode;
                            pathCondition.harvestItemType = harvestedItem;
                            pathCondition.agentWalkabilityFilter = selectedAgent.type;

                            List<NavData> pathFound = NavManager.Instance.NavPathWithCondition(fromNode, pathCondition, firstAgent);

                            // always include the last node so we should have a min size set.
                            if (null != pathFound && pathFound.Count > 1)
                            {
                                NavData replaceNode = NavManager.TargetResourceNodeInPath(pathFound, harvestedItem);
                                if (null != replaceNode)
                                {
                                    harvestNode = replaceNode;
                                }
                            }
                        }
                    }
                }
                else
                {
                    harvestNode = highlightedTarget.TargetNode();
                    harvestedItem = harvestNode.resourceItem;
                }

                // Errant sitaution, this prevents an NPE asap
                if (null == harvestNode)
                {
                    Debug.LogError("Null path start node when trying to harvest");
                    return;
                }

                actualStartTarget.nodeTarget = harvestNode;
                // The end is loaded only once the drag is on another target; the harvested item is
                // set on both ends either way.
                if (targetDragDirection == TargetDragDirection.TargetingOther)
                {
                    actualEndTarget.LoadFromCursor(highlightedTarget);
                    actualEndTarget.isSpecified = true;
                }
                actualStartTarget.specifiedItem = harvestedItem;
                actualEndTarget.specifiedItem = harvestedItem;       // For staging - there is no end target right now
            }
            else if (displayedPreviewType == PreviewType.Move)
            {
                ItemAgent firstAgent = selectedWorldEntities.GetAnyAgent();

                // pending confirmation on whether to create a bi directional search - for now use a point
                if (null == firstAgent )
                {
                    // happens when using agent conveyor
                    actualStartTarget.nodeTarget = null;
                }
                else
                {
                    actualStartTarget.nodeTarget = selectedAgent.occupiedNode;    // A less stable version of this gets run before the preview path.
                }
                actualEndTarget.nodeTarget = highlightedTarget.TargetNode();  // Can be null
                actualEndTarget.isSpecified = true;
            }
            // Handles the destructive case - supplying -> then searching -> go to the end node
            else if (displayedPreviewType == PreviewType.Supply)
            {
                actualEndTarget.LoadFromCursor(highlightedTarget);
                actualEndTarget.isSpecified = true;
            }
            else if ( displayedPreviewType == PreviewType.ItemDropoff )
            {
                if ( null == selectedAgent)
                {
                    Debug.LogWarning("Had ItemDropoff specified with no selected agent!" );
                    return;
                }

                actualEndTarget.LoadFromCursor(highlightedTarget);
                actualEndTarget.isSpecified = true;
            }
            // Handles the extended case - where a resource is being delivered
            else if (behaviorStartTarget.isAssigned)
            {
                actualStartTarget.LoadFromCursor(behaviorStartTarget);
                actualEndTarget.LoadFromCursor(highlightedTarget);
                actualStartTarget.isSpecified = true;
                actualEndTarget.isSpecified = true;
            }
            else
            {
                actualStartTarget.LoadFromCursor(highlightedTarget);
                actualStartTarget.isSpecified = true;
            }
    }

    /// <summary>
    /// At most one item type is chosen: the end's item for Supply, or the start's item for harvest,
    /// pick-up and drop-off. ItemType.None adds nothing.
    /// </summary>
    private void CalcActualItemTransferList()
    {
        transferItemTypes.Clear();

        if (displayedPreviewType == PreviewType.Supply )
        {
            if (actualEndTarget.specifiedItem != ItemType.None)
            {
                transferItemTypes.Add(actualEndTarget.specifiedItem);
            }
        }
        else if (displayedPreviewType == PreviewType.Harvest || 
                 displayedPreviewType == PreviewType.ItemPickup ||
                 displayedPreviewType == PreviewType.ItemDropoff
                )
        {
            if (actualStartTarget.specifiedItem != ItemType.None)
            {
                transferItemTypes.Add( actualStartTarget.specifiedItem );
            }
        }
    }

    /// <summary>
    /// The start still counts as targeted when the highlight matches it or shares its behavior
    /// target, so moving onto another part of the same entity is not a new target.
    /// </summary>
    private TargetDragDirection CalcTargetDragDirection()
    {
        if (behaviorStartTarget.isAssigned)
        {
            if (highlightedTarget.Matches(behaviorStartTarget))
            {
                return TargetDragDirection.TargetingOrigin;
            }
            else if (highlightedTarget.behaviorTarget != null && highlightedTarget.behaviorTarget == behaviorStartTarget.behaviorTarget)
            {
                return TargetDragDirection.TargetingOrigin;
            }
            return TargetDragDirection.TargetingOther;
        }
        return TargetDragDirection.None;
    }

    /// <summary>
    /// Ignore gives None (no feedback), any other reason gives Invalid, and no reason gives Valid.
    /// OnActionDown and OnActionHold only act on Valid.
    /// </summary>
    private void CalcSelectionResult( CursorAction action, CursorTarget target )
    {
        if (action == null)
        {
            return;
        }

        action.invalidReason = CalcCursorValidity( action, target );

        if (action.invalidReason == InvalidReason.Ignore)
        {
            action.selectionResult = SelectionResult.None;
        }
        else if (action.invalidReason != InvalidReason.None)
        {
            action.selectionResult = SelectionResult.Invalid;
        }
        else
        {
            action.selectionResult = SelectionResult.Valid;
        }
    }

    /// <summary>
    /// Keeps the radius within 0 to 4: at 3, a delta of +2 gives 4, and at 0, a delta of -1 stays
    /// 0.
    /// </summary>
    public void ModifyToolSize( int delta )
    {
        cursorToolRadius += delta;
        cursorToolRadius = Mathf.Clamp(cursorToolRadius, 0, 4);
        forceTargetRefresh = true;
        cursorPreview.isHighlightStale = true;
    }

    /// <summary>
    /// These five previews are agent commands, and only they go through the per-agent check in
    /// CalcCursorValidity.
    /// </summary>
    public static bool IsCommand( PreviewType testPreviewType )
    {
        switch (testPreviewType)
        {
            case PreviewType.Move:
            case PreviewType.Harvest:
            case PreviewType.Supply:
            case PreviewType.ItemPickup:
            case PreviewType.ItemDropoff:
            return true;
        }
        return false;
    }

    /// <summary>
    /// The first matching reason wins, in this order: no target or action, a non-icon menu target,
    /// an unaffordable cost, an invalid support structure. Then comes either the first failed
    /// planner piece (for the primary action during a path drag), or the action's own target check
    /// followed by the logic-link and agent command checks.
    /// </summary>
    private InvalidReason CalcCursorValidity( CursorAction action, CursorTarget target )
    {
        if ( !target.isAssigned || action == null )
        {
            return InvalidReason.Ignore;
        }

        // Menu targets are ignored except for the special case of an action icon
        if (target.isMenuTarget)
        {
            if (!target.isActionIconTarget)
            {
                return InvalidReason.Ignore;
            }
        }

        // Check Inventory
        ItemList cost = action.totalBuildCost;
        if (!GameManager.CanPlayerAfford(cost))
        {
            // An unaffordable cost that includes population reports NotEnoughPopulation when the
            // total would pass the maximum: needing 3 with 8 of 10 used gives 11 > 10. Otherwise
            // CanNotAfford is reported.
            int pop = cost.Count(ItemType.UtilityPopulationSize);
            if (pop > 0)
            {
                if (pop + gm.populationCurrent > gm.populationMax)
                {
                    return InvalidReason.NotEnoughPopulation;
                }
            }
            return InvalidReason.CanNotAfford;
        }

        GridPos testPos = action.actionPos;
        
        // check primary action support status for disqualification
        for (int i = 0; i < action.additionalStructures.Count; i++)
        {
            if (!action.additionalStructures[i].isValid)
            {
                return InvalidReason.RequiredSupportsAreOccupied;
            }
        }

        if ( action == primaryAction && IsDraggingPathTool())
        {
            foreach( PathPlannerItem item in pathPlannerItems )
            {
                if (item.invalidReason != InvalidReason.None)
                {
                    return item.invalidReason;
                }
            }
            return InvalidReason.None;
        }
        else
        {
            InvalidReason actionResult = action.TargetActionResult(target);
            if (actionResult != InvalidReason.None)
            {
                return actionResult;
            }

            // Logic links: hovering the selected logic structure itself is ignored, any other
            // logic structure is valid, and a target without one needs a trigger.
            if(action.derivedPreviewType == PreviewType.AddLogicLink || action.derivedPreviewType == PreviewType.RemoveLogicLink )
            {
                if ( target.overlayStructure == selectedWorldEntities.GetAnyLogicStructure() )
                {
                    return InvalidReason.Ignore;
                }
                if (null != target.GetLogicStructure())
                {
                    return InvalidReason.None;
                }
                return InvalidReason.RequiresTriggerTarget;

            }else if (IsCommand(action.derivedPreviewType))
            {
                // A command is valid if any selected agent can carry it out. If none can, the
                // first failing agent's reason is reported. Agent A failing with CanNotNavigate
                // and agent B passing gives None, and a selection with no agents gives None.
                InvalidReason reason = InvalidReason.None;
                foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
                {
                    var agent = entity as ItemAgent;
                    if (agent != null)
                    {
                        var invalid = AgentCommandInvalidReason(action.derivedPreviewType, agent, target);
                        if (invalid == InvalidReason.None)
                        {
                            reason = InvalidReason.None;
                            break;
                        }else if (reason == InvalidReason.None)
                        {
                            reason = invalid;
                        }
                    }
                }
                if (reason != InvalidReason.None)
                {
                    return reason;
                }
            }
            return InvalidReason.None;
        }
    }

    #region Cursor validity methods

    /// <summary>
    /// Checks one agent against one command. Move needs a potentially walkable nav node at the
    /// target. Transfers reject the start itself, output-only inventories, chutes that cannot take
    /// a drop-off, and non-rollable items on a chute. Drop-off needs items, matching the icon's
    /// item when set. Harvest needs an able agent, and no blocking water when the start forbids
    /// adjacent transfer.
    /// </summary>
    private InvalidReason   AgentCommandInvalidReason( PreviewType testPreviewType, ItemAgent agent, CursorTarget target)
    {
        if (null == agent)
        {
            return InvalidReason.None;
        }

        GridPos testPos = target.actionPosition;
        if (testPreviewType == PreviewType.Move)
        {
            NavData data = NavManager.Instance.GetData(testPos);
            if (null == data)
            {
                return InvalidReason.CanNotNavigate;
            }
            else if (!data.IsPotentiallyWalkable(agent.type))
            {
                return InvalidReason.CanNotNavigate;
            }
            return InvalidReason.None;
        }
        else if (testPreviewType == PreviewType.Harvest || testPreviewType == PreviewType.Supply || testPreviewType == PreviewType.ItemPickup || testPreviewType == PreviewType.ItemDropoff )
        {
            if ( target.behaviorTarget != null)
            {
                // Don't target self
                if (CustomCursor.Instance.targetDragDirection == TargetDragDirection.TargetingOrigin)
                {
                    return InvalidReason.Ignore;
                }
                // Don't transfer into an agent that has no inventory
                else if (CustomCursor.Instance.targetDragDirection == TargetDragDirection.TargetingOther)
                {
                    if (target.behaviorTarget.inventory.isOutputOnly)
                    {
                        return InvalidReason.CanNotTargetResource;
                    }
                }
            }

            Structure testStructure = target.GetActionStructure();

            if ( testStructure != null && testStructure.type == StructureType.Chute )
            {
                if (!((Chute)testStructure).IsValidDropoff())
                {
                    return InvalidReason.NoChuteDropoff;
                }
                else
                {
                    if (actualStartTarget.specifiedItem != ItemType.None && !Item.MatchesFilterCache(actualStartTarget.specifiedItem, ItemType.FilterRollable))
                    {
                        return InvalidReason.NotRollableItem;
                    }
                }
            }
        }
        if (testPreviewType == PreviewType.ItemDropoff)
        {
            // If no inventory, no can do
            if (agent.inventory.totalItemCount == 0)
            {
                return InvalidReason.TargetNotCompatibleWithAction;
            }
            else if (target.actionIconItem != ItemType.None)
            {
                if (agent.inventory.CountFilter(target.actionIconItem) == 0)
                {
                    return InvalidReason.TargetNotCompatibleWithAction;
                }
            }
        }
        if (testPreviewType == PreviewType.Harvest)
        {
            if ( !agent.CanHarvest( instance.actualStartTarget.specifiedItem ) )
            {
                return InvalidReason.AgentCanNotHarvest;
            }

            // Can't go over it with water blocks if the start is not accessible by water
            NavData data = target.TargetNode();
            if ( data != null && data.navModifier == NavModifier.WaterBlocked && 
                 instance.actualStartTarget.behaviorTarget != null && 
                 !instance.actualStartTarget.behaviorTarget.isAdjacentTransferAllowed)
            {
                return InvalidReason.TargetBlockedByWater;
            }
        }
        return InvalidReason.None;
    }

    /// <summary>
    /// Positions without navigation data impose no restriction; otherwise the node decides whether
    /// the structure type can be built on it.
    /// </summary>
    public static InvalidReason   BuildOnOccupiedNodeResult(StructureType structureType, GridPos assessPos)
    {
        NavData attempt = NavManager.Instance.GetData(assessPos);
        if ( null != attempt )
        {
            return attempt.BuildStructureResult(structureType);
        }
        return InvalidReason.None;
    }

    /// <summary>
    /// Raycasts the menu's GraphicRaycaster at the mouse position and returns the first result, or
    /// null when no graphic of that canvas is hit.
    /// </summary>
    GameObject UIEntityAtCursor()
    {
        PointerEventData pointerData = new PointerEventData(null)
        {
            position = Input.mousePosition
        };

        List<RaycastResult> results = new List<RaycastResult>();
        Menu.Instance.graphicRaycaster.Raycast(pointerData, results);

        if (results.Count > 0)
        {
            return results[0].gameObject;
        }

        return null;
    }

    /// <summary>
    /// Overlay views raycast only the highlight layer, a mask of 1 &lt;&lt; 11 = 2048. Otherwise
    /// the mask starts at 1, Unity's Default layer 0, then adds the rail, path, liquid and logic
    /// layers the primary action accepts, and the highlight layer while the pipe plane is active.
    /// Each bit is added once, so with rail and path allowed and no plane the value is 1 + 512 +
    /// 256 = 769.
    /// </summary>
    void    ConfigureSelectionMask()
    {
        if ( Menu.Instance.IsInOverlayState() )
        {
            currentSelectionMask.value = 1 << LayerHighlight;
            return;
        }

        currentSelectionMask.value = 1;

        if ( primaryAction != null )
        {
            if ( primaryAction.AllowLayerRaycasts( LayerRail ) )
            {
                currentSelectionMask.value += 1 << LayerRail;
            }

            if ( primaryAction.AllowLayerRaycasts( LayerPath ) )
            {
                currentSelectionMask.value += 1 << LayerPath;
            }

            if ( primaryAction.AllowLayerRaycasts( LayerLiquid ) )
            {
                currentSelectionMask.value += 1 << LayerLiquid;
            }

            if ( primaryAction.AllowLayerRaycasts( LayerLogic ) )
            {
                currentSelectionMask.value += 1 << LayerLogic;
            }
        }

        if ( null != pipePlane && pipePlane.gameObject.activeInHierarchy )
        {
            currentSelectionMask.value += 1 << LayerHighlight;
        }
    }

    /// <summary>
    /// Casts a ray of unlimited length from the main camera through the mouse against the current
    /// mask. On a miss both outputs stay zero. The hit height is rounded to two decimals, which
    /// feeds the ceiling in LoadCursorHitInfo: with a block height of 1, a hit at 2.0000001 becomes
    /// 2.00 and gives grid height 1 instead of 2.
    /// </summary>
    GameObject  WorldEntityAtCursor(out Vector3 hitPosition, out Vector3 hitNormal)
    {
        hitPosition = Vector3.zero;
        hitNormal = Vector3.zero;

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit raycastHit;
        
        ConfigureSelectionMask();

        if (Physics.Raycast( ray, out raycastHit, Mathf.Infinity, currentSelectionMask.value ))
        {
            hitNormal = raycastHit.normal;
            hitPosition = new Vector3(raycastHit.point.x, Mathf.Round(raycastHit.point.y * 100) / 100, raycastHit.point.z);
            return raycastHit.collider.gameObject;
        }

        return null;
    }

    private SelectionResult DigCursorResult( )
    {
        return SelectionResult.None;
    }

    /// <summary>
    /// True only when the terrain below pos is completely filled.
    /// </summary>
    bool    CalcSupportState(GroundType groundType, GridPos pos)
    {
        return blockManager.TerrainFillStateForPos(pos.Down).fillState == GroundFillState.Full;
    }

    bool BreaksAxisLock(GridPos testPos)
    {
        if (hasEstablishedAxis)
        {
            if ((lockX && (testPos.x != firstBlockPosition.x)))
            {
                return true;
            }

            if ((lockZ && testPos.z != firstBlockPosition.z))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region window functions

    /// <summary>
    /// Returns the cursor to its idle state: clears the selection, closes modal panels and assigns
    /// Select, which also runs the full action-change reset.
    /// </summary>
    public void RevertToSelect()
    {
        ClearSelection();
        Menu.Instance.HideAllModalPanels();
        AssignPrimaryActionFromObject(CursorTool.Select);
        Menu.Instance.playerMessagePanel.ShowMessage(null);
    }

    /// <summary>
    /// Method ONLY to be used by an admin in debug!  - to convert a structure on the much to an agent
    /// </summary>
    private void AdminCreateChuteObject()
    {
        // this is admin only so it's fine to cheat a little here - in production we will want to ensure this doesn't happen if the game is in release mode
        if (null != highlightedTarget.pathStructure)
        {
            // Spawns a conveyor entity on the hovered block, chosen by the path structure there. A
            // chute gets a stone, a belt gets packed purified mana moving along the node's one-way
            // direction, a rail gets an empty rail cart, and a mana pipe gets purified mana that
            // starts running itself.
            var attempt = BlockManager.Instance.GetBlock(highlightedActionPos);
            if (null != attempt && null != attempt.pathStructure)
            {
                if (attempt.pathStructure.type == StructureType.Chute )
                {
                    ItemConveyor conv = AgentManager.Instance.CreateConveyor(ItemType.PhysicalItemMover, highlightedActionPos);
                    conv.inventory.AddItem(ItemType.Stone, 1, SlotFilter.None);
                    conv.ConfigureForInventory();

                    conv.moveDir = conv.occupiedNode.DefaultMoveDir();
                    conv.moveState = MoveState.PendingPath;
                }
                else if ( attempt.pathStructure.type == StructureType.ConveyorBelt)
                {
                    ItemConveyor conv = AgentManager.Instance.CreateConveyor(ItemType.PhysicalItemMover, highlightedActionPos);
                    conv.inventory.AddItem(Item.PackedItem(ItemType.PurifiedMana), 1, SlotFilter.None);
                    conv.ConfigureForInventory();
                    conv.moveDir = NavManager.Instance.GetData(highlightedActionPos).specifiedOneWayDirection;
                    conv.moveState = MoveState.PendingPath;
                }
                else if ( attempt.pathStructure.type == StructureType.Rail )
                {
                    ItemConveyor conv = AgentManager.Instance.CreateConveyor(ItemType.RailCart, highlightedActionPos);
                    conv.ConfigureForInventory();
                    conv.moveDir = MoveDir.None;
                }
                else if ( attempt.pathStructure.type == StructureType.ManaPipe )
                {
                    ItemConveyor pipe = AgentManager.Instance.CreateConveyor(ItemType.ManaPipeItem, highlightedActionPos);
                    pipe.inventory.AddItem(ItemType.PurifiedMana, 1, SlotFilter.None);
                    pipe.ConfigureForInventory();
                    pipe.moveState = MoveState.PendingPath;
                    
                    ((ManaPipeItem)pipe).RunAutomatically();
                }
            }
        }
    }


    /// <summary>
    /// Clicking an action icon in a menu with agents selected. Single-click commands are issued at
    /// once, and the following selection and release are swallowed so the same click does not act
    /// again. Pick-up and harvest instead start a drag from the icon when the primary action has no
    /// invalid reason.
    /// </summary>
    private void OnMenuActionDown( CursorAction action )
    {
        if (IsAgentSelected() && highlightedTarget.isActionIconTarget)
        {
            if (IsSingleClickAction(displayedPreviewType))
            {
                EndTargetAtCurrent();
                ignoreNextSelection = true;
                ignoreNextRelease = true;
                isOverMenus = false;
                Menu.Instance.buildingInventoryTargetPanel.Hide();
                ClearHighlight();
            }
            else if (primaryAction.invalidReason == InvalidReason.None)
            {
                BeginTargetAtHighlightedBehavior();
                SetCursorEntityAsIgnore();
            }
        }
    }

    /// <summary>
    /// Explains a refused click. For CanNotAfford it lists each cost item the player cannot cover,
    /// comma-separated, such as "Not enough A, B" when two fall short, and bounces the status bar.
    /// Ignore shows nothing; any other reason shows its label.
    /// </summary>
    private void    OnInvalidActionDown( CursorAction action )
    {
        if (action.invalidReason == InvalidReason.CanNotAfford)
        {
            StringBuilder testOut = new StringBuilder("Not enough ");
            ItemList testCost = action.totalBuildCost;
            bool first = true;
            foreach (var pair in testCost.items)
            {
                if (!GameManager.CanPlayerAfford(new ItemCount(pair.Key, pair.Value)))
                {
                    if (first == false)
                    {
                        testOut.Append(", ");
                    }
                    testOut.Append(TextDisplay.LabelForItem(pair.Key));
                    first = false;
                }
            }
            Menu.ShowTimedMessage(testOut.ToString());
            Menu.Instance.buildActionPanel.statusBarBounceEffect.Bounce();
        }
        else if (action.invalidReason != InvalidReason.Ignore)
        {
            Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(action.invalidReason));
        }
    }

    /// <summary>
    /// Pick-up and harvest need a second target, so they are not single-click; every other preview,
    /// including unlisted ones, is.
    /// </summary>
    public static bool IsSingleClickAction(PreviewType type)
    {
        switch (type)
        {
            case PreviewType.ItemPickup:
            case PreviewType.Harvest:
                return false;
            case PreviewType.Move:
            case PreviewType.ItemDropoff:
            case PreviewType.Supply:
            default:
                return true;
        }
    }

    // External Inputs
    public void     OnActionDown( CursorAction action )
    {
        // Mouse-down handling in priority order: a null action does nothing, menus go to
        // OnMenuActionDown, and an open dismissable or overlay modal returns the cursor to Select.
        // An action that is not Valid explains why. Only after all of these is the action
        // performed and the world refreshed.
        if (action == null )
        {
            return;
        }

        mouseDownTarget = null;

        // ------------------ Gatekeeping -----------------


        if ( isOverMenus )
        {

            OnMenuActionDown(action);

            return;
        }

        var modalMenu = Menu.Instance.ModalMenuState();
        if (modalMenu == MenuClassification.ModalExclusiveDismissable || 
            modalMenu == MenuClassification.ModalOverlay)
        {
            RevertToSelect();
        }
        else if (action.selectionResult != SelectionResult.Valid)
        {
            OnInvalidActionDown(action);
        }
        // ---------------------- Perform action ------------------

        else 
        {
            action.OnActionDown();
            forceTargetRefresh = true;
            FinalizeCursorAction();
        }
    }

    /// <summary>
    /// Records the press point from the last mouse position; UpdateHighlight compares later
    /// positions with it.
    /// </summary>
    public void     BeginDragSelectionTest()
    {
        isSelectionHeld = true;
        userInput.mouseDownPosition = new Vector2(userInput.lastMouse.x, userInput.lastMouse.y);
    }

    /// <summary>
    /// Builds a viewport-space box from two screen points, with depth from the near to the far clip
    /// plane. Screen points (100,50) and (20,200) on a 400 by 400 view give x from 0.05 to 0.25 and
    /// y from 0.125 to 0.5.
    /// </summary>
    public static Bounds    GetViewportBounds(Camera camera, Vector3 anchor, Vector3 outer)
    {
        var v1 = camera.ScreenToViewportPoint(anchor);
        var v2 = camera.ScreenToViewportPoint(outer);
        var min = Vector3.Min(v1, v2);
        var max = Vector3.Max(v1, v2);
        min.z = camera.nearClipPlane;
        max.z = camera.farClipPlane;

        var bounds = new Bounds(); // potential alloc
        bounds.SetMinMax(min, max);
        return bounds;
    }

    /// <summary>
    /// The z of WorldToViewportPoint is the distance in front of the camera, so a point behind the
    /// camera falls outside the near-to-far depth range.
    /// </summary>
    bool IsWithinBounds(Camera camera, Bounds viewportBounds, Vector3 position)
    {
        var viewportPosition = camera.WorldToViewportPoint(position);
        return viewportBounds.Contains(viewportPosition);
    }

    /// <summary>
    /// Ends the held state; only a real marquee selects anything. Agents and rail carts whose
    /// selection origin projects into the box are added, already selected ones are skipped, and the
    /// change handler runs once at the end.
    /// </summary>
    private void EndDragSelection()
    {
        isSelectionHeld = false;
        if ( !isDraggingHighlight )
        {
            return;
        }

        var camera = CameraManager.Instance.gameCamera;
        var viewBounds = GetViewportBounds(camera, new Vector3(userInput.mouseDownPosition.x, userInput.mouseDownPosition.y), Input.mousePosition);
        if (!userInput.isShiftButtonDown)
        {
            ClearSelection();
        }

        foreach (ItemAgent agent in AgentManager.Instance.agents)
        {
            if (agent.isSelected || !IsWithinBounds(camera, viewBounds, agent.SelectionOrigin()))
            {
                continue;
            }
            selectedWorldEntities.AddEntity(agent);
        }
        foreach (RailCart agent in AgentManager.Instance.railCarts)
        {
            if (agent.isSelected || !IsWithinBounds(camera, viewBounds, agent.SelectionOrigin()))
            {
                continue;
            }
            selectedWorldEntities.AddEntity(agent);
        }
        OnSelectionChanged();
        isDraggingHighlight = false;
    }

    public void     OnActionHold( CursorAction action )
    {
        // Holding repeats the action only while its last computed result is Valid.
        if (action == null)
        {
            return;
        }

        if (action.selectionResult != SelectionResult.Valid)
        {
            return;
        }

        action.OnActionHold();
        FinalizeCursorAction();
    }

    public void     OnActionRelease( CursorAction action )
    {
        if (action == null)
        {
            return;
        }

        // Check for ignores that leak over from other inputs since actionrelease is a global call
        if (ignoreNextRelease)
        {
            ignoreNextRelease = false;
            return;
        }

        // Release ends whichever drag is active. A structure drag performs the action once if it
        // is still valid, then clears the axis and the preview path. A command dragged onto
        // another target is confirmed when the primary action has no invalid reason. All drag
        // restrictions, the planner lock and the plane collider are reset afterwards.
        action.OnActionRelease();
        

        // Look to stop structure drag
        if (structureDragDirection != StructureDragDirection.None)
        {
            if (action.selectionResult == SelectionResult.Valid)
            {
                PerformCursorAction(action);
                restrictSelectionAxis = false;
                ignoreTarget.Clear();
            }
            structureDragDirection = StructureDragDirection.None;
            cursorPreview.previewPath.Clear();
        }
        else if (targetDragDirection == TargetDragDirection.TargetingOther && primaryAction.invalidReason == InvalidReason.None)
        {
            ConfirmTargetingAction( action );
        }

        forceTargetRefresh = true;
        restrictSelectionAxis = false;
        restrictSelectionDepth = false;
        restrictSelectionStraightLine = false;
        removeResourceTool.Reset();
        this.plannerLockedAxis = StructureDragDirection.None;
        if ( null != pipePlane)
        {
            pipePlane.attachedCollider.enabled = false;
        }

        // only building action has a param for ignoring cursor target 
        if ( !(action is CursorActionCreateBuilding) )
        {
            ignoreTarget.Clear();
        }

        mouseDownTarget = null;

        // Supports planned for this drag are discarded, since they applied only to the previewed
        // path.
        action.additionalStructures.Clear();
        cursorPreview.isBuildPreviewStale = true;

        // Runs even without a marquee, in which case it only clears isSelectionHeld.
        EndDragSelection();
        FinalizeCursorAction();
    }

    /// <summary>
    /// Confirms only for selected agents with a preview, when the action targets or the drag began
    /// on an action icon, and only when the selection includes an entity other than
    /// mouseDownTarget.
    /// </summary>
    private void ConfirmTargetingAction(CursorAction action)
    {
        if (selectedWorldEntities.containsBehaviorAgent && action.derivedPreviewType != PreviewType.None)
        {
            if (action.isTargetingAction || behaviorStartTarget.isActionIconTarget)
            {
                // Only confirm a move if we're not suspciious of a double 
                if (selectedWorldEntities.IncludesEntityOtherThan(mouseDownTarget))
                {
                    EndTargetAtCurrent();
                }
            }
        }
    }

    /// <summary>
    /// With Select and at least one deletable entity, deletes each deletable entity. Undeletable
    /// ones are skipped, with a message for the base building. The cursor then returns to Select.
    /// </summary>
    public void OnDeletePressed()
    {
        if (cursorTool == CursorTool.Select && IsSelectionDeletable())
        {
            foreach( WorldEntity entity in selectedWorldEntities.worldEntities )
            {
                if (!entity.IsDeletable())
                {
                    var building = entity as Building;
                    if (building != null && building.type == BuildingType.Base)
                    {
                        Menu.ShowTimedMessage(TextDisplay.Text("MessageCantDeleteBase"));
                    }
                    continue;
                }
                entity.DeleteFromCursor();
            }
            SoundManager.PlayQueuedSound();

            RevertToSelect();
        }
    }

    /// <summary>
    /// Escape undoes one layer at a time: an active structure drag first, then the top modal panel,
    /// a carried entity, the selection or chosen action, and an overlay view. Last, and only for a
    /// global escape, it opens the game menu. Planned supports are cleared in every case.
    /// </summary>
    public void Escape(bool isGlobalEscape)
    {
        Menu.Instance.itemTooltipPanel.Hide();
        Menu.Instance.itemFilterPanel.Hide();
        Menu.Instance.HideTooltip();

        if (structureDragDirection != StructureDragDirection.None)
        {
            structureDragDirection = StructureDragDirection.None;
            cursorPreview.previewPath.Clear();
            if ( null != pathPlannerItems )
            {
                this.pathPlannerItems.Clear();
            }
        }
        else if (Menu.Instance.ModalMenuState() != MenuClassification.None)
        {
            Menu.Instance.TopModalPanel().Hide();
            Menu.Instance.playerMessagePanel.ShowMessage(null);
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.CloseMenu);
        }
        else if (SinglePickedUpTarget() != null)
        {
            ClearSelection();
        }
        else if (selectedWorldEntities.isAssigned || IsAnyActionAssigned())
        {
            CustomCursor.Instance.RevertToSelect();
        }
        else if (Menu.Instance.IsInOverlayState())
        {
            Menu.Instance.SetTargetOverlayState( StructureOverlayLayer.None );
        }
        else if (isGlobalEscape)
        {
            Menu.Instance.ShowGameMenu();
        }

        primaryAction.additionalStructures.Clear();
        cursorPreview.isBuildPreviewStale = true;
    }

    /// <summary>
    /// True when at least one selected entity is deletable; an empty selection gives false.
    /// </summary>
    public bool IsSelectionDeletable()
    {
        foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
        {
            if (entity.IsDeletable())
            {
                return true;
            }
        }

        return false;
    }

    public bool IsSelectionRotateable()
    {
        foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
        {
            if (entity.IsRotatable())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rotates each rotatable selected entity and plays the rotate sound once per rotated entity.
    /// </summary>
    public void TryRotateSelected(bool reverse)
    {
        foreach (WorldEntity entity in selectedWorldEntities.worldEntities)
        {
            if (entity.IsRotatable())
            {
                entity.Rotate(reverse);
                SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
            }
        }
    }

    public bool AllowCameraDrag()
    {
        return true;
    }

    /// <summary>
    /// Called when build menu button is pressed to deactivate the cursor if the toggle is off
    /// or if the player is not holding down shift
    /// </summary>
    public void TestBuildCursorCancel()
    {
        // The build cursor stays active when the build-multiple preference is on or Shift is held.
        if (!Preferences.GetBoolValue("PrefInterfaceKeyBuildMultiple") && !userInput.isShiftButtonDown)
        {
            Menu.Instance.buildActionPanel.OnSelectPressed();
        }
    }

    public void ApplyDir(int appliedDir)
    {
        cursorDir = appliedDir;
        derivedPlacementDir = appliedDir;
    }

    /// <summary>
    /// Turns the hovered object into the cursor action, with its facing. Candidates are checked in
    /// order: overlay structure, path structure, structure, building, item source, agent, conveyor;
    /// the first present wins. An item source gives its item in creative mode and its farming
    /// action otherwise. An empty hover reverts to Select.
    /// </summary>
    public void CopyCurrentHighlight()
    {
        copyPropertiesTool.CopyFromCurrent();
        // Copy the attributes of the current target onto the cursor.
        if (highlightedTarget.overlayStructure != null)
        {
            ApplyDir(highlightedTarget.overlayStructure.facingDir);
            TrySetCursor(highlightedTarget.overlayStructure.type);
        }
        else if (highlightedTarget.pathStructure != null)
        {
            ApplyDir(highlightedTarget.pathStructure.facingDir);
            TrySetCursor(highlightedTarget.pathStructure.type);
        }
        else if (highlightedTarget.structure != null)
        {
            ApplyDir(highlightedTarget.structure.facingDir);
            TrySetCursor(highlightedTarget.structure.type);
        }
        else if (highlightedTarget.building != null)
        {
            ApplyDir(highlightedTarget.building.facingDir);
            TrySetCursor(highlightedTarget.building.type);
        }
        else if (highlightedTarget.itemSource != null)
        {
            ApplyDir(0);
            if (GameManager.Instance.creativeMode)
            {
                TrySetCursor(highlightedTarget.itemSource.item);
            }
            else
            {
                FarmingAction action = Item.FarmingActionForItemType(highlightedTarget.itemSource.item);
                if (action != FarmingAction.None)
                {
                    TrySetCursor(action);
                }
            }
        }
        else if (highlightedTarget.agent != null)
        {
            ApplyDir(highlightedTarget.conveyor != null ? (int)highlightedTarget.conveyor.moveDir : 0);
            TrySetCursor(highlightedTarget.agent.type);
        }
        else if (highlightedTarget.conveyor != null)
        {
            ApplyDir((int)highlightedTarget.conveyor.moveDir);
            TrySetCursor(highlightedTarget.conveyor.type);
        }
        else
        {
            TrySetCursor(null);
        }
    }

    /// <summary>
    /// Reverts to Select when a structure cursor does not belong to the new layer. It also reverts
    /// whenever a building, any tool other than None, a farming action, an admin resource or a
    /// worker cursor is set; Select counts as such a tool.
    /// </summary>
    public void CheckCompatibilityWithLayer(StructureOverlayLayer layer)
    {
        // If there's a cursorStructure, check if it's compatible with the new layer.
        if (cursorStructureType != StructureType.None
            && Structure.OverlayLayerForStructure(cursorStructureType) != layer)
        {
            RevertToSelect();
        }
        if (cursorBuildingType != BuildingType.None
            || cursorTool != CursorTool.None
            || cursorFarmingAction != FarmingAction.None
            || cursorPlaceAdminResourceType != ItemType.None
            || cursorPlaceWorkerType != ItemType.None)
        {
            RevertToSelect();
        }
    }

    /// <summary>
    /// Assigns the object only when UnlockManager reports it available. A locked object shows a
    /// message first, and every other outcome, including null, ends in Select.
    /// </summary>
    public void TrySetCursor(object obj)
    {
        if (obj != null)
        {
            switch (UnlockManager.GetAvailability(obj))
            {
                case BuildObjectAvailability.Available:
                    AssignPrimaryActionFromObject(obj);
                    return;
                case BuildObjectAvailability.LockedByRequirements:
                    Menu.ShowTimedMessage(TextDisplay.Text("MessageNotUnlockedYet"));
                    break;
            }
        }
        RevertToSelect();
    }

    /// <summary>
    /// StoreBuildType and ToggleBackToBuildType work as a pair: the value saved from the primary
    /// action is later reassigned through the normal primary-action path.
    /// </summary>
    public void StoreBuildType()
    {
        toggleBuildType = primaryAction.Value();
    }

    public void ToggleBackToBuildType()
    {
        AssignPrimaryActionFromObject(toggleBuildType);
    }

    /// <summary>
    /// Applies at most one affordable upgrade recipe to each selected building. A recipe with level
    /// costs charges the cost for the building's current level and is skipped once all levels are
    /// used: with three level costs, level 2 pays the third and level 3 is skipped. Recipes without
    /// level costs charge their inputs.
    /// </summary>
    public void TryUpgradeCurrent()
    {
        foreach( WorldEntity entity in selectedWorldEntities.worldEntities )
        {
            var building = entity as Building;
            if (building != null)
            {
                var upgradeRecipes = building.AvailableRecipeTypes();
                foreach( RecipeType recipeType in upgradeRecipes  )
                {
                    Recipe recipe = Crafting.GetRecipe(recipeType);
                    if ( recipe.category == RecipeCategory.Upgrade)
                    {
                        List<ItemList> upgradeLevelCosts;

                        if (Data.Instance.upgradeLevels.TryGetValue(recipeType, out upgradeLevelCosts))
                        {
                            int oldLevel = building.LevelOfUpgrade(recipeType);
                            if (oldLevel >= upgradeLevelCosts.Count)
                            {
                                continue;
                            }
                            ItemList actualCost = upgradeLevelCosts[oldLevel];

                            if (GameManager.CanPlayerAfford(actualCost))
                            {
                                GameManager.Instance.SubtractFromShared(actualCost);
                                building.OnCrafted(RecipeInstance.Create(recipe));
                                break; // break out of the recipe type search loop
                            }
                        }
                        else if (GameManager.CanPlayerAfford(recipe.inputs))
                        {
                            GameManager.Instance.SubtractFromShared(recipe.inputs);
                            building.OnCrafted(RecipeInstance.Create(recipe));
                            break;
                        }
                    }
                }
                Menu.Instance.actionButtonPanel.isStale = true;
                Menu.Instance.TestSelectionPanel();
            }
        }
    }

    /// <summary>
    /// Only a logic structure under the cursor can be activated by hand; any other hover does
    /// nothing.
    /// </summary>
    public void     TryActivateCurrent()
    {
        if (null != highlightedTarget.overlayStructure && highlightedTarget.overlayStructure is LogicStructure )
        {
            ((LogicStructure)highlightedTarget.overlayStructure).ManuallyActivate();
        }
    }
    #endregion
    #endregion
}
