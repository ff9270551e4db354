/*
 * Rebuilds a grid of build buttons on each Show, one per offered object: building types, structure
 * types, a fixed list of terrain tools, farming actions, and items listed as placeable. Each
 * object goes through UnlockManager availability, so entries reported Hidden or None get no button
 * while locked ones still do. LoadBuildObject fills a button by checking the runtime type of the
 * object, and the hotbar reuses it for the same purpose. Selecting a button hands its loaded
 * object to the cursor as the primary action and closes the menu. The kept button list lets
 * UpdateBuildAffordability refresh cost displays without a rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Everything the player can build or place: buildings, structures, terrain tools, farming actions
/// and workers, each with its cost. Locked entries show their lock; picking one hands it to the
/// cursor.
/// </summary>
public class BuildMenu : MenuPanel
{
    public LayoutGroup buttonGrid;
    public GameObject buildButtonPrefab;

    // Hotkeys shown in category labels.
    [NonSerialized]
    public Dictionary<BuildCategoryType, KeyCode> buildCategoryHotkeys;

    /// <summary>
    /// Only these cursor tools get buttons. They appear in this order, after the structures.
    /// </summary>
    static readonly CursorTool[] terrainTools = {
        CursorTool.BlockUp, CursorTool.BlockDown, CursorTool.FlattenUp, CursorTool.FlattenDown,
        CursorTool.CutGrass, CursorTool.GrowGrass, CursorTool.Water, CursorTool.PaintTerrain, CursorTool.RemoveResource };

    /// <summary>
    /// Holds the buttons from the latest Show. It is cleared along with the grid, so affordability
    /// updates only reach buttons that are currently shown.
    /// </summary>
    List<BuildButton> buttons = new List<BuildButton>();

    void Awake()
    {
        // Created in Awake with BuildCategoryComparer for key comparison. HotkeyForCategory checks
        // for null, so it still works if called before this runs.
        buildCategoryHotkeys = new Dictionary<BuildCategoryType, KeyCode>(new BuildCategoryComparer());
    }

    public KeyCode HotkeyForCategory(BuildCategoryType t)
    {
        KeyCode key;
        // Gives KeyCode.None when the dictionary does not exist yet or the category has no hotkey.
        if (null != buildCategoryHotkeys && buildCategoryHotkeys.TryGetValue(t, out key))
        {
            return key;
        }
        return KeyCode.None;
    }

    public override void Show()
    {
        // Old buttons are removed before rebuilding. The loops that follow set the grid order:
        // buildings, structures, terrain tools, farming actions, then items.
        Menu.ClearGrid(buttonGrid);
        buttons.Clear();
        foreach (BuildingType t in Enum.GetValues(typeof(BuildingType)))
        {
            // The None member of each enum is skipped. Every other value still goes through the
            // availability check in AddButton.
            if (t != BuildingType.None) { AddButton(t); }
        }
        foreach (StructureType t in Enum.GetValues(typeof(StructureType)))
        {
            if (t != StructureType.None) { AddButton(t); }
        }
        foreach (CursorTool t in terrainTools)
        {
            AddButton(t);
        }
        foreach (FarmingAction t in Enum.GetValues(typeof(FarmingAction)))
        {
            if (t != FarmingAction.None) { AddButton(t); }
        }
        foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
        {
            // Items take enum order, but only those contained in Data.Instance.placeableItems get
            // a button.
            if (Data.Instance.placeableItems.Contains(t)) { AddButton(t); }
        }
        base.Show();
    }

    void AddButton(object buildObject)
    {
        BuildObjectAvailability availability = UnlockManager.GetAvailability(buildObject);
        // Hidden and None produce no button. LockedByRequirements still produces one, which shows
        // its lock.
        if (availability == BuildObjectAvailability.Hidden || availability == BuildObjectAvailability.None)
        {
            return;
        }
        GameObject go = Instantiate(buildButtonPrefab, buttonGrid.transform);
        // Scale is reset to one after parenting under the grid.
        go.transform.localScale = Vector3.one;
        go.SetActive(true);
        BuildButton button = go.GetComponent<BuildButton>();
        LoadBuildObject(button, buildObject);
        // Only buttons created here subscribe OnSelectedButton, which is why it can cast the
        // element to BuildButton.
        button.onSelectedDelegate += OnSelectedButton;
        buttons.Add(button);
    }

    /// <summary>
    /// Loads any buildable object into a build button; the hotbar uses it for its slots.
    /// </summary>
    public static void LoadBuildObject(BuildButton button, object buildObject)
    {
        // Types are tested in this order. Any object that matches none of them falls to the
        // generic branch, which takes its label and icon from the object itself.
        if (buildObject is BuildingType b) { button.LoadBuilding(b); }
        else if (buildObject is StructureType s) { button.LoadStructure(s); }
        else if (buildObject is CursorTool c) { button.LoadCursorTool(c); }
        else if (buildObject is FarmingAction f) { button.LoadFarmingAction(f); }
        else if (buildObject is ItemType i) { button.LoadResourceItem(i); }
        else
        {
            button.loadedObject = buildObject;
            button.buttonText.text = TextDisplay.GetLabel(buildObject);
            button.ConfigureBuildIcon(buildObject);
        }
    }

    void OnSelectedButton(InteractiveMenuElement element)
    {
        // The cursor receives the raw loaded object, whichever of the five kinds it is, and the
        // menu hides right afterwards.
        CustomCursor.Instance.AssignPrimaryActionFromObject(((BuildButton)element).loadedObject);
        Hide();
    }

    public void UpdateBuildAffordability()
    {
        foreach (BuildButton button in buttons)
        {
            // Buttons already destroyed are skipped.
            if (null != button)
            {
                button.costGrid.UpdatePlayerAffordability();
            }
        }
    }

    public override void CheckModalHotkeys()
    {
        // Pressing the build-menu action again while the menu is open closes it.
        if (CustomCursor.Instance.userInput.gameActionSet.BuildMenu.WasPressed)
        {
            Hide();
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
