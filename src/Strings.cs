/*
 * Holds the game's fixed text keys as compile-time string constants, grouped by use: status words,
 * UI labels, happiness levels, input and hotbar actions, highlight and unlock messages, tutorial
 * popups and tooltips. The class derives from MonoBehaviour, but every member is const and
 * therefore static, so callers read them as Strings.Name without an instance. Most values equal
 * the constant's own name, and the few exceptions are noted where they occur. Because a const
 * value is copied into each place that uses it, changing a value changes every lookup that relies
 * on that text.
 */
using UnityEngine;
using Unity.Collections.LowLevel.Unsafe;
using System.Runtime.CompilerServices;

public class Strings : MonoBehaviour
{
    /// <summary>
    /// Status words for idle, finished research and the maximum base level; each value is the same
    /// as its name.
    /// </summary>
    public const string Idle = "Idle";
    public const string ResearchComplete = "ResearchComplete";
    public const string MaxBaseLevel = "MaxBaseLevel";

    /// <summary>
    /// Generic button and state labels.
    /// </summary>
    public const string Back = "Back";
    public const string Cancel = "Cancel";
    /// <summary>
    /// Loading and Creating are exceptions: their values end with three dots, so they are not equal
    /// to their names, and any comparison must use the full value.
    /// </summary>
    public const string Loading = "Loading...";
    public const string Creating = "Creating...";
    public const string OK = "OK";
    public const string Off = "Off";
    public const string On = "On";
    public const string Locked = "Locked";
    public const string Available = "Available";

    /// <summary>
    /// Short words for absent or inactive values; here too each value matches its name.
    /// </summary>
    public const string Empty = "Empty";
    public const string None = "None";
    public const string Inactive = "Inactive";

    /// <summary>
    /// Property and panel labels; the values match the constant names.
    /// </summary>
    public const string Inventory = "Inventory";
    public const string ItemFilter = "ItemFilter";
    public const string Offset = "Offset";
    public const string Research = "Research";
    public const string Power = "Power";
    public const string Production = "Production";
    public const string Trigger = "Trigger";
    public const string AccessType = "AccessType";
    public const string LogicType = "LogicType";
    public const string MathFunction = "MathFunction";
    public const string MessageNew = "MessageNew";
    public const string MaxTier = "MaxTier";
    public const string MarketStatus = "MarketStatus";
    public const string SatisfactionCategory = "SatisfactionCategory";
    public const string LinkedTo = "LinkedTo";
    public const string PerSecond = "PerSecond";
    /// <summary>
    /// These two keys drop the Property prefix, so their values are ActiveState and BoolValue, not
    /// the constant names.
    /// </summary>
    public const string PropertyActiveState = "ActiveState";
    public const string PropertyBoolValue = "BoolValue";
    public const string PopulationCap = "PopulationCap";
    /// <summary>
    /// Five happiness levels in ascending order, VeryLow through Neutral to VeryHigh, after the
    /// general happiness label and its production multiplier.
    /// </summary>
    public const string Happiness = "Happiness";
    public const string HappinessProductionMultiplier = "HappinessProductionMultiplier";
    public const string HappinessVeryLow = "HappinessVeryLow";
    public const string HappinessLow = "HappinessLow";
    public const string HappinessNeutral = "HappinessNeutral";
    public const string HappinessHigh = "HappinessHigh";
    public const string HappinessVeryHigh = "HappinessVeryHigh";

    /// <summary>
    /// Generic hotbar labels; the numbered ActivateHotbarItem and ActivateHotbarGroup keys further
    /// down are separate constants without the Input prefix.
    /// </summary>
    public const string InputActivateHotbarItem = "InputActivateHotbarItem";
    public const string InputActivateHotbarGroup = "InputActivateHotbarGroup";
    /// <summary>
    /// Path placement modes, automatic or specified, followed by the build and remove verbs.
    /// </summary>
    public const string PathModeAuto = "PathModeAuto";
    public const string PathModeSpecified = "PathModeSpecified";
    public const string Build = "Build";
    public const string Remove = "Remove";

    /// <summary>
    /// Rate labels for production, house goods supply, water intake and baseline fishing speed.
    /// </summary>
    public const string ProductionSpeed = "ProductionSpeed";
    public const string HouseGoodsSupply = "HouseGoodsSupply";
    public const string WaterIntakeSpeed = "WaterIntakeSpeed";
    public const string FishingBaselineSpeed = "FishingBaselineSpeed";

    /// <summary>
    /// A level requirement label and its abbreviated form.
    /// </summary>
    public const string HouseLevelRequired = "HouseLevelRequired";
    public const string FormattedLevelAbbreviation = "FormattedLevelAbbreviation";

    /// <summary>
    /// Removal modes that act on everything or only on the selection.
    /// </summary>
    public const string RemoveModeAll = "RemoveModeAll";
    public const string RemoveModeSelected = "RemoveModeSelected";

    /// <summary>
    /// Abbreviation key for seconds.
    /// </summary>
    public const string TimeSecondsAbbreviation = "TimeSecondsAbbreviation";

    public const string IssueCommand = "IssueCommand";

    /// <summary>
    /// Seven highlight message keys, each value equal to its name, covering crops, nearby resources
    /// and water, and placement hints.
    /// </summary>
    public const string HighlightMessageNoCropPlanted = "HighlightMessageNoCropPlanted";
    public const string HighlightMessageNoNearbyResource = "HighlightMessageNoNearbyResource";
    public const string HighlightMessagePlaceFarm = "HighlightMessagePlaceFarm";
    public const string HighlightMessagePlaceForester = "HighlightMessagePlaceForester";
    public const string HighlightMessagePlaceMine = "HighlightMessagePlaceMine";
    public const string HighlightMessageNearbyWater = "HighlightMessageNearbyWater";
    public const string HighlightMessagePlaceFishery = "HighlightMessagePlaceFishery";

    /// <summary>
    /// Message keys for a missing recipe and for newly available unlocks.
    /// </summary>
    public const string MessageNoRecipeAssigned = "MessageNoRecipeAssigned";
    public const string MessageNewUnlocksAvailable = "MessageNewUnlocksAvailable";

    // Unlock notifications
    public const string UnlockNotificationNewRecipe = "UnlockNotificationNewRecipe";
    /// <summary>
    /// Six notification keys share the UnlockNotification prefix: recipe, research, item, building,
    /// structure and a raised house maximum.
    /// </summary>
    public const string UnlockNotificationNewResearch = "UnlockNotificationNewResearch";
    public const string UnlockNotificationNewItem = "UnlockNotificationNewItem";
    public const string UnlockNotificationNewBuilding = "UnlockNotificationNewBuilding";
    public const string UnlockNotificationNewStructure = "UnlockNotificationNewStructure";
    public const string UnlockNotificationHouseMaxIncreased = "UnlockNotificationHouseMaxIncreased";

    // Tutorials
    public const string TutorialPopupSteamGenerator = "TutorialPopupSteamGenerator";
    /// <summary>
    /// Nine keys carry the TutorialPopup prefix; the welcome header and message at the end of this
    /// group do not.
    /// </summary>
    public const string TutorialPopupFarming = "TutorialPopupFarming";
    public const string TutorialPopupManaTransmission = "TutorialPopupManaTransmission";
    public const string TutorialPopupManaPower = "TutorialPopupManaPower";
    public const string TutorialPopupChutes = "TutorialPopupChutes";
    public const string TutorialPopupConveyorBelts = "TutorialPopupConveyorBelts";
    public const string TutorialPopupLogisticBlocks = "TutorialPopupLogisticBlocks";
    public const string TutorialPopupRails = "TutorialPopupRails";
    public const string TutorialPopupWorkerDragCommand = "TutorialPopupWorkerDragCommand";
    public const string WelcomeHeader = "WelcomeHeader";
    public const string WelcomeMessage = "WelcomeMessage";

    /// <summary>
    /// Six tooltip keys, all sharing the Tooltip prefix.
    /// </summary>
    public const string TooltipItemFilter = "TooltipItemFilter";
    public const string TooltipTrashItem = "TooltipTrashItem";
    public const string TooltipSlotActivityToggle = "TooltipSlotActivityToggle";
    public const string TooltipSlotMode = "TooltipSlotMode";
    public const string TooltipPctConsumingHouses = "TooltipPctConsumingHouses";
    public const string TooltipPctHappyHouses = "TooltipPctHappyHouses";

    // Locale Strings
    public const string PlayerActionPrimary = "PlayerActionPrimary";
    /// <summary>
    /// Most action keys start with PlayerAction, so a search by prefix finds them, but the
    /// exceptions noted below would be missed.
    /// </summary>
    public const string PlayerActionSecondary = "PlayerActionSecondary";
    public const string PlayerActionObjectRotate = "PlayerActionObjectRotate";
    public const string PlayerActionAlt = "PlayerActionAlt";
    public const string PlayerActionQuickRemove = "PlayerActionQuickRemove";
    public const string PlayerActionCancel = "PlayerActionCancel";
    public const string PlayerActionDelete = "PlayerActionDelete";
    public const string PlayerActionHelp = "PlayerActionHelp";
    public const string PlayerActionBuildMenu = "PlayerActionBuildMenu";
    public const string PlayerActionResearchMenu = "PlayerActionResearchMenu";
    public const string PlayerActionInventoryMenu = "PlayerActionInventoryMenu";
    public const string PlayerActionProductionMenu = "PlayerActionProductionMenu";
    public const string PlayerActionEconomyMenu = "PlayerActionEconomyMenu";
    public const string PlayerActionGoodsSupplyMenu = "PlayerActionGoodsSupplyMenu";
    public const string PlayerActionWorkerMenu = "PlayerActionWorkerMenu";
    public const string PlayerActionRecipeSelectMenu = "PlayerActionRecipeSelectMenu";
    public const string PlayerActionToggleHotbar = "PlayerActionToggleHotbar";
    public const string PlayerActionToggleRemoveCursor = "PlayerActionToggleRemoveCursor";
    public const string PlayerActionCopyCursorHighlight = "PlayerActionCopyCursorHighlight";
    public const string PlayerActionTogglePause = "PlayerActionTogglePause";
    public const string PlayerActionCameraLookMode = "PlayerActionCameraLookMode";
    public const string PlayerActionCameraPanMode = "PlayerActionCameraPanMode";
    public const string PlayerActionUpgrade = "PlayerActionUpgrade";
    /// <summary>
    /// These two tool-size keys lack the PlayerAction prefix of their neighbours.
    /// </summary>
    public const string IncreaseToolSize = "IncreaseToolSize";
    public const string DecreaseToolSize = "DecreaseToolSize";
    public const string PlayerActionToggleMoveCursor = "PlayerActionToggleMoveCursor";
    public const string PlayerActionDataOverlay = "PlayerActionDataOverlay";
    public const string PlayerActionSteamPipeOverlay = "PlayerActionSteamPipeOverlay";
    public const string PlayerActionGridOverlay = "PlayerActionGridOverlay";

    /// <summary>
    /// The omni and mana overlay values differ from their constant names by an inserted Pipe, as in
    /// PlayerActionManaPipeOverlay, so searching the text for the constant name finds nothing.
    /// </summary>
    public const string PlayerActionOmniOverlay = "PlayerActionOmniPipeOverlay";
    public const string PlayerActionManaOverlay = "PlayerActionManaPipeOverlay";
    /// <summary>
    /// Eight numbered hotbar item keys, 1 to 8, followed by four group keys, 1 to 4; each value
    /// matches its name.
    /// </summary>
    public const string ActivateHotbarItem1 = "ActivateHotbarItem1";
    public const string ActivateHotbarItem2 = "ActivateHotbarItem2";
    public const string ActivateHotbarItem3 = "ActivateHotbarItem3";
    public const string ActivateHotbarItem4 = "ActivateHotbarItem4";
    public const string ActivateHotbarItem5 = "ActivateHotbarItem5";
    public const string ActivateHotbarItem6 = "ActivateHotbarItem6";
    public const string ActivateHotbarItem7 = "ActivateHotbarItem7";
    public const string ActivateHotbarItem8 = "ActivateHotbarItem8";
    public const string ActivateHotbarGroup1 = "ActivateHotbarGroup1";
    public const string ActivateHotbarGroup2 = "ActivateHotbarGroup2";
    public const string ActivateHotbarGroup3 = "ActivateHotbarGroup3";
    public const string ActivateHotbarGroup4 = "ActivateHotbarGroup4";
    /// <summary>
    /// Keys for the game menu, quick save, screenshot, admin console and block activation.
    /// </summary>
    public const string PlayerActionOpenGameMenu = "PlayerActionOpenGameMenu";
    public const string PlayerActionQuickSave = "PlayerActionQuickSave";
    public const string PlayerActionScreenshot = "PlayerActionScreenshot";
    public const string PlayerActionAdminConsole = "PlayerActionAdminConsole";
    public const string PlayerActionActivateBlock = "PlayerActionActivateBlock";
    /// <summary>
    /// Song navigation keys, followed by copying and pasting properties.
    /// </summary>
    public const string PlayerActionPreviousSong = "PlayerActionPreviousSong";
    public const string PlayerActionNextSong = "PlayerActionNextSong";
    public const string PlayerActionCopyProperties = "PlayerActionCopyProperties";
    public const string PlayerActionPasteProperties = "PlayerActionPasteProperties";
    /// <summary>
    /// Camera movement, rotation and zoom keys, declared in opposing pairs.
    /// </summary>
    public const string PlayerActionCameraMoveLeft = "PlayerActionCameraMoveLeft";
    public const string PlayerActionCameraMoveRight = "PlayerActionCameraMoveRight";
    public const string PlayerActionCameraMoveBack = "PlayerActionCameraMoveBack";
    public const string PlayerActionCameraMoveForward = "PlayerActionCameraMoveForward";
    public const string PlayerActionCameraRotateCounterClockwise = "PlayerActionCameraRotateCounterClockwise";
    public const string PlayerActionCameraRotateClockwise = "PlayerActionCameraRotateClockwise";
    public const string PlayerActionCameraZoomIn = "PlayerActionCameraZoomIn";
    public const string PlayerActionCameraZoomOut = "PlayerActionCameraZoomOut";
}
