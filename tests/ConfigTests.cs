using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// A placed building set up by the player: its recipes chosen in the recipe panel, workers assigned,
// item filters picked from the selection panel, and settings copied from one building to another.
// A hover moves the pointer there and the cursor's own ray picks the target.
[Collection("Game")]
public class ConfigTests : LoggedTest
{
    // The worker buttons the tests add to the scene go with them.
    public override void Dispose()
    {
        foreach (WorkerAssignmentButton b in UnityEngine.Object.FindObjectsOfType<WorkerAssignmentButton>())
            UnityEngine.Object.Destroy(b.gameObject);
        EngineLoop.RunFrame();
        base.Dispose();
    }

    static CustomCursor c => CustomCursor.Instance;

    static void Select(Component target)
    {
        TestWorld.Hover(target);
        c.OnActionDown(c.primaryAction);
        c.OnActionRelease(c.primaryAction);
        Program.Run("wait 1");
    }

    // A click on a recipe's checkbox: the toggle flips itself, then the game hears the click.
    static void PressCheckbox(RecipeSelectItem row)
    {
        row.toggle.toggle.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        TestWorld.Press(row.toggle);
    }

    static void CtrlKey(string key)
    {
        Input.SetKey(KeyCode.LeftControl, true);
        Program.Run("key " + key);
        Input.SetKey(KeyCode.LeftControl, false);
        Program.Run("wait 1");
    }

    static Building NewGameWith(BuildingType type, int dx, int dz)
    {
        TestWorld.NewGame();
        c.RevertToSelect();
        Building b = TestWorld.Place(type, dx, dz);
        Program.Run("call NotificationPanel.OnClosePressed");
        return b;
    }

    static RecipeSelectPanel RecipePanel => Menu.Instance.recipeSelectPanel;

    static RecipeSelectItem Row(RecipeType t) => RecipePanel.listItems.OfType<RecipeSelectItem>().Single(r => r.recipe.type == t);

    static RecipeType[] Assigned(Building b) => b.currentlyAssignedRecipes.Select(r => r.type).ToArray();

    // The item filter cell of the selection panel, pressed, and the item picked from the list.
    static TriggerTypeGridItem PickFilter(ItemType item)
    {
        TriggerTypeGridItem cell = Menu.Instance.selectionPanel.GetComponentsInChildren<TriggerTypeGridItem>().Single(i => i.configurableProperty is ConfigurableItem);
        TestWorld.Press(cell);
        Assert.True(Menu.Instance.itemFilterPanel.IsVisible());
        TestWorld.Press(Menu.Instance.itemFilterPanel.listItems.Single(r => Equals(r.loadedObject, item)));
        Assert.False(Menu.Instance.itemFilterPanel.IsVisible());
        return cell;
    }

    // A worker button of its own in the scene, pointed at the building as the selection panel
    // points the one it shows.
    static WorkerAssignmentButton WorkerButtons(Building b)
    {
        var buttons = EngineLoop.CreateSceneObject<WorkerAssignmentButton>("Worker Assignment");
        buttons.parentBuilding = b;
        buttons.UpdateDisplay();
        return buttons;
    }

    [Fact]
    public void RecipeChosenInThePanelIsProducedAndAWorkerSpeedsItUp()
    {
        Building mill = NewGameWith(BuildingType.LumberMill, 4, 0);
        Select(mill);
        Assert.True(Menu.Instance.selectionPanel.IsShowing(mill));
        Program.Run("call ActionButtonPanel.OnRecipeSelectPressed");
        Assert.True(RecipePanel.IsVisible());
        Assert.True(Row(RecipeType.SawPlank).isSelected);

        TestWorld.Press(Row(RecipeType.MakeWoodWheel));
        Assert.Equal(new[] { RecipeType.MakeWoodWheel }, Assigned(mill));
        Assert.True(Row(RecipeType.MakeWoodWheel).isSelected);
        Assert.False(Row(RecipeType.SawPlank).isSelected);
        Program.Run("wait 1");
        Assert.Equal(RecipeType.MakeWoodWheel, Menu.Instance.actionButtonPanel.buttonGrid.GetComponentsInChildren<CraftButton>().Single().recipeInstance.type);

        // two planks a wheel, six seconds each at the plain speed
        mill.inventory.AddItem(ItemType.Plank, 4);
        mill.OnInventoryChanged(InventoryChangeMode.Add);
        TestWorld.Simulate(6.5f);
        Assert.Equal(1, mill.inventory.Count(ItemType.WoodWheel));

        // a worker adds a quarter to the speed: the next wheel is done within five seconds
        WorkerAssignmentButton workers = Menu.Instance.selectionPanel.GetComponentInChildren<WorkerAssignmentButton>();
        Program.Run("call WorkerAssignmentButton.OnAddButtonPressed");
        Assert.Equal(1, mill.workersAssigned);
        Assert.Equal(0.25f, mill.productionModifierFinal);
        Assert.Contains("1", workers.workerLabel.text);
        TestWorld.Simulate(5f);
        Assert.Equal(2, mill.inventory.Count(ItemType.WoodWheel));
        Assert.Equal(0, mill.inventory.Count(ItemType.Plank));
    }

    // The grabber stands on the cell in front of a crate, facing it.
    [Fact]
    public void ItemFilterPickedForAGrabberDecidesWhatItTakes()
    {
        Building crate = NewGameWith(BuildingType.Crate, 4, 0);
        GridPos front = BlockManager.Instance.GetTerrainPos(crate.block.Position.x, crate.block.Position.z + 1);
        var grabber = (Grabber)BlockManager.Instance.CreateStructure(StructureType.Grabber, front, GridData.dirS);
        Select(grabber);
        Assert.True(Menu.Instance.selectionPanel.IsShowing(grabber));
        TriggerTypeGridItem cell = PickFilter(ItemType.Plank);
        Assert.Equal(ItemType.Plank, grabber.itemFilter.value);
        Assert.Equal(TextDisplay.LabelForItem(ItemType.Plank), cell.buttonText.text);

        crate.inventory.AddItem(ItemType.Wood, 3);
        crate.inventory.AddItem(ItemType.Plank, 3);
        crate.OnInventoryChanged(InventoryChangeMode.Add);
        for (int i = 0; i < 120 && crate.inventory.Count(ItemType.Plank) == 3; i++)
            EngineLoop.RunFrame();
        Assert.Equal(2, crate.inventory.Count(ItemType.Plank));
        Assert.Equal(3, crate.inventory.Count(ItemType.Wood));
        ItemConveyor mover = UnityEngine.Object.FindObjectsOfType<ItemConveyor>().Single(m => m.type == ItemType.PhysicalItemMover);
        Assert.Equal(1, mover.inventory.Count(ItemType.Plank));
    }

    [Fact]
    public void CopiedRecipesAndFilterArePastedOnlyOntoTheSameType()
    {
        Building workshop = NewGameWith(BuildingType.Workshop, -3, 0);
        Building other = TestWorld.Place(BuildingType.Workshop, -3, 4);
        Building crate = TestWorld.Place(BuildingType.Crate, 4, 0);
        Building emptyCrate = TestWorld.Place(BuildingType.Crate, 4, 2);
        Program.Run("call NotificationPanel.OnClosePressed");
        workshop.SetActiveRecipe(RecipeType.SmeltGear);
        workshop.SetActiveRecipe(RecipeType.MakeNails, true);
        crate.itemFilter.ChangeValue(ItemType.Plank);

        TestWorld.Hover(workshop);
        CtrlKey("C");
        TestWorld.Hover(emptyCrate);
        CtrlKey("V");
        Assert.Equal(ItemType.None, emptyCrate.itemFilter.value);
        TestWorld.Hover(other);
        CtrlKey("V");
        Assert.Equal(new[] { RecipeType.SmeltGear, RecipeType.MakeNails }, Assigned(other));

        TestWorld.Hover(crate);
        CtrlKey("C");
        TestWorld.Hover(emptyCrate);
        CtrlKey("V");
        Assert.Equal(ItemType.Plank, emptyCrate.itemFilter.value);
        Assert.All(emptyCrate.inventory.itemSlotList.itemSlots, s => Assert.Equal(ItemType.Plank, s.designatedItemType));
    }

    // A building that runs several recipes: checkboxes turn one off, a plain click keeps one,
    // shift-click toggles one, and auto-manage brings the defaults back. Any manual change ends
    // auto-management; locked research can't be picked.
    [Fact]
    public void RecipePanelTogglesKeepsOrRestoresRecipes()
    {
        Building workshop = NewGameWith(BuildingType.Workshop, -3, 0);
        int defaults = workshop.currentlyAssignedRecipes.Count;
        Select(workshop);
        Program.Run("call ActionButtonPanel.OnRecipeSelectPressed");
        CheckboxListItem autoManage = RecipePanel.listItems.OfType<CheckboxListItem>().Single();
        Assert.False(autoManage.toggle.toggle.isOn);

        PressCheckbox(Row(RecipeType.SmeltGear));
        Assert.Equal(defaults - 1, workshop.currentlyAssignedRecipes.Count);
        Assert.False(workshop.IsRecipeTypeAssigned(RecipeType.SmeltGear));
        Assert.False(Row(RecipeType.SmeltGear).isSelected);

        TestWorld.Press(Row(RecipeType.SmeltIronPlate));
        Assert.Equal(new[] { RecipeType.SmeltIronPlate }, Assigned(workshop));
        Assert.Single(RecipePanel.listItems.OfType<RecipeSelectItem>(), r => r.isSelected);

        TestWorld.Press(autoManage);
        Assert.True(workshop.isAutoManagingRecipes);
        Assert.True(autoManage.toggle.toggle.isOn);
        Assert.Equal(defaults, workshop.currentlyAssignedRecipes.Count);

        Input.SetKey(KeyCode.LeftShift, true);
        Program.Run("wait 1");
        TestWorld.Press(Row(RecipeType.SmeltGear));
        Input.SetKey(KeyCode.LeftShift, false);
        Assert.Equal(defaults - 1, workshop.currentlyAssignedRecipes.Count);
        Assert.False(workshop.isAutoManagingRecipes);

        Building school = TestWorld.Place(BuildingType.School, -3, 4);
        Program.Run("call NotificationPanel.OnClosePressed");
        RecipePanel.ShowBuilding(school);
        RecipeSelectItem locked = Row(RecipeType.ResearchPasture);
        Assert.True(locked.isDisabled);
        Assert.NotNull(locked.GetComponentInChildren<LockedIcon>());
        TestWorld.Press(locked);
        Assert.Empty(school.currentlyAssignedRecipes);
        TestWorld.Press(Row(RecipeType.ResearchFarming));
        Assert.Equal(new[] { RecipeType.ResearchFarming }, Assigned(school));
    }

    // Three workers at most to a building, each taking a place in the population.
    [Fact]
    public void WorkersAreCappedPerBuildingAndByThePopulation()
    {
        Building mill = NewGameWith(BuildingType.LumberMill, 4, 0);
        Building other = TestWorld.Place(BuildingType.LumberMill, 4, 3);
        GameManager gm = GameManager.Instance;
        int free = gm.populationMax - gm.populationCurrent;
        Assert.True(free >= Building.maxWorkersPerBuilding);
        WorkerAssignmentButton buttons = WorkerButtons(mill);
        Assert.False(buttons.removeButton.interactable);
        for (int i = 0; i < 4; i++)
            buttons.OnAddButtonPressed();
        Assert.Equal(Building.maxWorkersPerBuilding, mill.workersAssigned);
        Assert.False(buttons.addButton.interactable);
        Assert.Equal(0.75f, mill.productionModifierFinal);

        // the rest of the population goes to the other mill, then there is no one left
        WorkerAssignmentButton otherButtons = WorkerButtons(other);
        for (int i = 0; i < free - Building.maxWorkersPerBuilding; i++)
            otherButtons.OnAddButtonPressed();
        Assert.Equal(gm.populationMax, gm.populationCurrent);
        int placed = other.workersAssigned;
        otherButtons.OnAddButtonPressed();
        Assert.Equal(placed, other.workersAssigned);
        Assert.Equal(gm.populationMax, gm.populationCurrent);

        buttons.OnRemoveButtonPressed();
        Assert.Equal(0.5f, mill.productionModifierFinal);
        Assert.Equal(gm.populationMax - 1, gm.populationCurrent);
        Assert.True(buttons.addButton.interactable);
    }

    // A storage takes only its filter's items (anything without one); a grabber without a filter
    // takes any rollable item, but never a building's inputs.
    [Fact]
    public void FiltersOfStorageAndGrabberWithoutAndWithAChoice()
    {
        Building crate = NewGameWith(BuildingType.Crate, 4, 0);
        Assert.Equal(new[] { ItemType.FilterAnything }, crate.ItemsAccepted());
        Select(crate);
        PickFilter(ItemType.Plank);
        Assert.Equal(new[] { ItemType.Plank }, crate.ItemsAccepted());
        Assert.All(crate.inventory.itemSlotList.itemSlots, s => Assert.Equal(ItemType.Plank, s.designatedItemType));
        Assert.False(crate.inventory.HasSpaceForItem(ItemType.Wood, 1, SlotFilter.ExcludeOutput));

        Building mill = TestWorld.Place(BuildingType.LumberMill, -3, 0);
        mill.inventory.AddItem(ItemType.Wood, 2);
        mill.OnInventoryChanged(InventoryChangeMode.Add);
        Program.Run("wait 1");
        GridPos front = BlockManager.Instance.GetTerrainPos(mill.block.Position.x, mill.block.Position.z + 1);
        BlockManager.Instance.CreateStructure(StructureType.Grabber, front, GridData.dirS);
        Program.Run("wait 70");
        Assert.Equal(0, mill.inventory.Count(ItemType.Wood));
        Assert.Equal(0, mill.inventory.Count(ItemType.Plank));
    }

    // The selected building's panel shows its worker count; its add and remove buttons, clicked,
    // move workers between the population and the building.
    [Fact]
    public void WorkerButtonsOfTheSelectionPanelAssignWorkers()
    {
        Building mill = NewGameWith(BuildingType.LumberMill, 4, 0);
        Select(mill);
        WorkerAssignmentButton buttons = Menu.Instance.selectionPanel.GetComponentInChildren<WorkerAssignmentButton>();
        int population = GameManager.Instance.populationCurrent;
        var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        buttons.addButton.OnPointerClick(click);
        buttons.addButton.OnPointerClick(click);
        buttons.removeButton.OnPointerClick(click);
        Assert.Equal(1, mill.workersAssigned);
        Assert.Equal(population + 1, GameManager.Instance.populationCurrent);
        Assert.Contains("1", buttons.workerLabel.text);
    }
}
