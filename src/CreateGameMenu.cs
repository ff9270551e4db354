/*
 * Drives the new-game setup screen, which has a column of category buttons, one per setting, and
 * an option list whose entries depend on the chosen category. ShowInitial must run first: it
 * creates the biome list, builds the built-in scenarios, applies the first scenario and generates
 * a preview map before showing the panel. Choosing a category fills the option list through
 * ShowCategory. Choosing an option goes through OnSelectedItem, which updates a private field,
 * regenerates or rebuilds the preview when the setting affects terrain, and refreshes that
 * category's value label. ApplyParameters and OnCreatePressed push these fields out to
 * BlockManager and GameManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu panel that holds every new-game setting in private fields until the game is created.
/// </summary>
public class CreateGameMenu : MenuCategoryListPanel
{
    public override void Show()
    {
        // A null categoryItems means the category buttons were never built, so the first Show
        // builds them. Later calls only relabel the existing buttons from the current fields and
        // reset them.
        if (categoryItems == null)
        {
            // load the first time
            LoadCategories();
        }
        else
        {
            ReloadAllCategories();
            ResetCategoryItems();
        }
        // Empties the option list so a reopened panel shows no options left over from the last
        // visit.
        ClearListItems();

        base.Show();
    }

    public override void Hide()
    {
        ClearListItems();
        base.Hide();
    }

    #region Scenarios

    /// <summary>
    /// Linear search of the biome template cache by generator display name, where the first match
    /// wins. With no match it logs an error and returns null, and callers add that null to their
    /// lists unchanged.
    /// </summary>
    private Biome BiomeWithName(string displayName)
    {
        foreach(Biome b in BlockManager.Instance.biomeTemplateCache)
        {
            if(b.genFunction.displayName == displayName)
            {
                return b;
            }
        }
        Debug.LogError("No biome with name " + displayName);
        return null;
    }

    /// <summary>
    /// Builds the scenario list only once, and later calls keep the existing list. Index 0, the
    /// default scenario, is the one ShowInitial applies.
    /// </summary>
    void LoadScenarios()
    {
        if (scenarios == null)
        {
            scenarios = new List<Scenario>();

            Scenario s1 = new Scenario();
            s1.localizationKey = "ScenarioDefault";
            s1.primaryBiome = BiomeWithName("Plains And Rivers");
            s1.availableBiomes.Add(BiomeWithName("Plains And Rivers"));
            s1.availableBiomes.Add(BiomeWithName("Mountain Lakes"));
            s1.availableBiomes.Add(BiomeWithName("Foothill Canyons"));
            s1.availableBiomes.Add(BiomeWithName("Swamp Forest"));
            s1.availableBiomes.Add(BiomeWithName("Desert Cliffs"));
            s1.availableBiomes.Add(BiomeWithName("Grand Canyons"));
            s1.availableBiomes.Add(BiomeWithName("High Foothills"));
            s1.availableBiomes.Add(BiomeWithName("Islands"));
            s1.availableBiomes.Add(BiomeWithName("Lakeland"));
            s1.availableBiomes.Add(BiomeWithName("Craters"));
            s1.creativeMode = false;
            s1.sizeLimit = MapSizeType.Medium;

            scenarios.Add(s1);

            Scenario s2 = new Scenario();
            s2.localizationKey = "ScenarioAdvanced";
            // The advanced scenario's primary biome also appears in its own available list below.
            s2.primaryBiome = BiomeWithName("Foothill Canyons");
            s2.availableBiomes.Add(BiomeWithName("Mountain Lakes"));
            s2.availableBiomes.Add(BiomeWithName("Plateaus"));
            s2.availableBiomes.Add(BiomeWithName("Volcanic Islands"));
            s2.availableBiomes.Add(BiomeWithName("Archipelago"));
            s2.availableBiomes.Add(BiomeWithName("Foothill Canyons"));
            s2.availableBiomes.Add(BiomeWithName("Swamp Forest"));
            s2.availableBiomes.Add(BiomeWithName("Desert Cliffs"));
            s2.availableBiomes.Add(BiomeWithName("Grand Canyons"));
            s2.availableBiomes.Add(BiomeWithName("High Foothills"));
            s2.availableBiomes.Add(BiomeWithName("Islands"));
            s2.availableBiomes.Add(BiomeWithName("Craters"));
            s2.availableBiomes.Add(BiomeWithName("High Ridges"));
            s2.creativeMode = false;
            s2.sizeLimit = MapSizeType.Medium;

            scenarios.Add(s2);

            // The creative scenario adds no available biomes, so applying it leaves the menu's
            // available list empty. None of the three scenarios sets startState, so ApplyScenario
            // copies whatever Scenario holds by default.
            Scenario s3 = new Scenario();
            s3.localizationKey = "ScenarioCreative";
            s3.primaryBiome = BiomeWithName("Empty");
            s3.creativeMode = true;
            s3.sizeLimit = MapSizeType.Infinite;

            scenarios.Add(s3);
        }
    }

    #endregion

    /// <summary>
    /// Entry point for the screen. availableBiomes must exist before ApplyScenario clears it, and
    /// LoadScenarios must run before scenarios[0] is indexed.
    /// </summary>
    public void ShowInitial()
    {
        if (availableBiomes == null)
        {
            availableBiomes = new List<Biome>();
        }
        LoadScenarios();
        ApplyScenario(scenarios[0]);

        // make sure this matches the terrain size in the main scene, or we will have bogged down creation errors
        TerrainManager.terrainSize = Data.DefaultChunkSize;

        // The default of 1 means auto-positioning is on when the preference was never saved.
        // OnSelectedItem writes this key.
        autoPositionBase = PlayerPrefs.GetInt("autoPositionBase", 1) == 1;

        OnRegeneratePressed();
        Show();
    }

    /// <summary>
    /// Copies the scenario's values into the menu's fields. availableBiomes is cleared and refilled
    /// rather than replaced, so later toggling changes only the menu's list and never the
    /// scenario's own list. flattenOrigin, infiniteMarkets and autoPositionBase are left as they
    /// were.
    /// </summary>
    void ApplyScenario(Scenario s)
    {
        currentScenario = s;

        primaryBiome = s.primaryBiome;
        creativeMode = s.creativeMode;
        currentStartState = s.startState;
        currentMapSize = s.sizeLimit;
        availableBiomes.Clear();
        availableBiomes.AddRange(s.availableBiomes);

        OnRegeneratePressed();
    }

	void LoadCategories()
	{
        AddCategory(CreateGameProperty.Scenario);
        AddCategory(CreateGameProperty.Biome);
        AddCategory(CreateGameProperty.AvailableBiomes);
        AddCategory(CreateGameProperty.MapSize);
        AddCategory(CreateGameProperty.CreativeMode);
        AddCategory(CreateGameProperty.InfiniteMarkets);
        AddCategory(CreateGameProperty.AutoBase);
        AddCategory(CreateGameProperty.FlattenOrigin);
        AddCategory(CreateGameProperty.StartState);

		// None means the option list is not tied to any category until the player selects one.
		currentDisplayedCategory = CreateGameProperty.None;
	}

	void AddCategory(CreateGameProperty category)
	{
		// The cast assumes the base panel's category prefab carries a CreateGameCategoryItem.
		CreateGameCategoryItem newItem = (CreateGameCategoryItem)GetCategoryItem();
		newItem.loadedObject = category;
		ConfigureCategoryItem(newItem);
	}

    /// <summary>
    /// Turns the bool into its preference string and then looks up that string's localized text.
    /// </summary>
    string LocalizedBool(bool underlyingValue)
    {
        return TextDisplay.Text(Preferences.StringValueForBool(underlyingValue));
    }

    /// <summary>
    /// Writes the button's title and its current value, reading the value from the field that
    /// matches the CreateGameProperty stored in loadedObject.
    /// </summary>
    public void ConfigureCategoryItem(CreateGameCategoryItem categoryItem)
    {
        CreateGameProperty propertyType = (CreateGameProperty)categoryItem.loadedObject;
        categoryItem.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(propertyType);

        if (propertyType == CreateGameProperty.AutoBase)
        {
			categoryItem.valueLabel.text = LocalizedBool(autoPositionBase);
        }
        else if (propertyType == CreateGameProperty.CreativeMode)
        {
            categoryItem.valueLabel.text = LocalizedBool(creativeMode);
        }
        else if (propertyType == CreateGameProperty.FlattenOrigin)
        {
			categoryItem.valueLabel.text = LocalizedBool(flattenOrigin);
        }
        else if (propertyType == CreateGameProperty.InfiniteMarkets)
        {
			categoryItem.valueLabel.text = LocalizedBool(infiniteMarkets);
        }
        else if (propertyType == CreateGameProperty.Biome)
        {
            categoryItem.valueLabel.text = TextDisplay.LabelForBiome(primaryBiome);
        }
        else if (propertyType == CreateGameProperty.AvailableBiomes)
        {
            // Available biomes is a multi-select with no single value to show, so the label only
            // points into the list.
            categoryItem.valueLabel.text = ">>>";
        }
        else if (propertyType == CreateGameProperty.StartState)
        {

            categoryItem.valueLabel.text = TextDisplay.GetLabel(currentStartState);
        }
        else if(propertyType == CreateGameProperty.MapSize)
        {
            categoryItem.valueLabel.text = TextDisplay.GetLabel(currentMapSize);
        }
        else if(propertyType == CreateGameProperty.Scenario)
        {
            // Relies on currentScenario being set, which ApplyScenario in ShowInitial guarantees.
            categoryItem.valueLabel.text = TextDisplay.Text(currentScenario.localizationKey);
        }
    }

    /// <summary>
    /// Rebuilds the option list for one category and marks the item that matches the current value.
    /// listItems is created lazily on the first call.
    /// </summary>
    public void ShowCategory(CreateGameProperty type)
    {
        if(listItems == null)
        {
            listItems = new List<ListButton>();
        }
        else
        {
            ClearListItems();
        }

        currentDisplayedCategory = type;

        if(type == CreateGameProperty.MapSize)
        {
            AddItem(MapSizeType.Small);
            AddItem(MapSizeType.Medium);
            AddItem(MapSizeType.Large);
            AddItem(MapSizeType.Infinite);
            SelectItemWithObject(currentMapSize);
        }
        else if(type == CreateGameProperty.Biome)
        {
            foreach(Biome b in BlockManager.Instance.biomeTemplateCache)
            {
                AddBiome(b);
            }
            SelectItemWithObject(primaryBiome);
        }
        else if(type == CreateGameProperty.AvailableBiomes)
        {
            // The string entry "None" sits before the biomes, and choosing it empties the
            // available list.
            AddItem("None");
            foreach(Biome b in BlockManager.Instance.biomeTemplateCache)
            {
                AddBiome(b);
            }
            SelectAvailableBiomes();
        }
        else if(type == CreateGameProperty.StartState)
        {
            Debug.Log(" is start state");
            // Offers one entry per key in Data.Instance.startConditions. No entry is preselected.
            foreach (KeyValuePair<StartState, StartConditions> item in Data.Instance.startConditions)
            {
                AddItem(item.Key);
            }
        }
        else if (type == CreateGameProperty.AutoBase)
        {
            AddItem("On");
            AddItem("Off");
            // Items carry the strings "On" and "Off", so the preselection only matches when
            // StringValueForBool yields those same strings.
            SelectItemWithObject(Preferences.StringValueForBool(autoPositionBase) );
        }
        else if (type == CreateGameProperty.FlattenOrigin)
        {
            AddItem("On");
            AddItem("Off");
            SelectItemWithObject(Preferences.StringValueForBool(flattenOrigin));
        }
        else if (type == CreateGameProperty.CreativeMode)
        {
            AddItem("On");
            AddItem("Off");
            SelectItemWithObject(Preferences.StringValueForBool(creativeMode));

        }
        else if (type == CreateGameProperty.InfiniteMarkets)
        {
            AddItem("On");
            AddItem("Off");
            SelectItemWithObject(Preferences.StringValueForBool( infiniteMarkets));
        }
        else if(type == CreateGameProperty.Scenario)
        {
            foreach(Scenario s in scenarios)
            {
                AddScenario(s);
                SelectItemWithObject(currentScenario);
            }
        }
        ResetBounds();
    }

    /// <summary>
    /// Syncs every biome button's selection with membership in availableBiomes. The type check
    /// skips the "None" string button.
    /// </summary>
    void SelectAvailableBiomes()
    {
        foreach(ListButton listButton in listItems)
        {
            if(listButton.loadedObject.GetType() == typeof(Biome))
            {
                Biome currentBiome = (Biome)listButton.loadedObject;

                bool selectionState = availableBiomes.Contains(currentBiome);
                listButton.SetSelectionState(selectionState);
            }
        }
    }

    public GameObject editBiomeButton;

    void AddScenario(Scenario scenario)
    {
        ListButton newItem = GetListItem();
        newItem.loadedObject = scenario;
        newItem.buttonText.text = TextDisplay.Text(scenario.localizationKey);
    }

    void AddBiome(Biome biome)
    {
        ListButton newItem = GetListItem();
        newItem.loadedObject = biome;
        newItem.buttonText.text = TextDisplay.LabelForBiome( biome );
    }

    /// <summary>
    /// Generic entry labelled by TextDisplay.GetLabel. It is used for enum values and the On/Off
    /// strings.
    /// </summary>
    void AddItem(object itemObject)
    {
        ListButton newItem = GetListItem();
        newItem.loadedObject = itemObject;
        newItem.buttonText.text = TextDisplay.GetLabel(itemObject);
    }

    public override void OnSelectedCategory(ListButton selectedItem)
    {
        base.OnSelectedCategory(selectedItem);
        // Category buttons carry the CreateGameProperty that AddCategory stored in loadedObject.
        CreateGameProperty propertyType = (CreateGameProperty)selectedItem.loadedObject;

        ShowCategory(propertyType);
    }

    /// <summary>
    /// Applies the chosen option to the field for whichever category the list currently shows.
    /// </summary>
    public override void OnSelectedItem(ListButton selectedItem)
	{
        base.OnSelectedItem(selectedItem);

        if(currentDisplayedCategory == CreateGameProperty.Biome)
        {
            primaryBiome = (Biome)selectedItem.loadedObject;
            // Changing the primary biome regenerates a whole new random map.
            OnRegeneratePressed();
        }
        else if(currentDisplayedCategory == CreateGameProperty.AvailableBiomes)
        {
            // A string item can only be "None", which clears the list. A biome item toggles that
            // biome's membership.
            if( selectedItem.loadedObject is string)
            {
                if( ((string)selectedItem.loadedObject) == "None")
                {
                    availableBiomes.Clear();
                }
            }
            else if(selectedItem.loadedObject.GetType() == typeof(Biome))
            {
                Biome b = (Biome)selectedItem.loadedObject;
                if(availableBiomes.Contains(b))
                {
                    Debug.Log("   toggle off");
                    selectedItem.SetSelectionState(false);
                    availableBiomes.Remove(b);
                }
                else
                {
                    Debug.Log("   toggle on");
                    selectedItem.SetSelectionState(true);
                    availableBiomes.Add(b);
                }
            }
            // Resyncs all buttons, which matters after "None" because clearing the list does not
            // touch the buttons' selection states.
            SelectAvailableBiomes();
            OnRegeneratePressed();
        }
        else if(currentDisplayedCategory == CreateGameProperty.MapSize)
        {
            // Only stored here. It takes effect at the next regeneration or through maxChunkRadius
            // in OnCreatePressed.
            currentMapSize = (MapSizeType)selectedItem.loadedObject;
        }
        else if(currentDisplayedCategory == CreateGameProperty.AutoBase)
        {
            // The only setting saved across sessions. The existing map is then rebuilt rather than
            // a new random one generated.
            autoPositionBase = selectedItem.loadedObject.Equals("On");
			PlayerPrefs.SetInt("autoPositionBase", autoPositionBase ? 1 : 0);
			RedisplayExistingMap();
        }
        else if (currentDisplayedCategory == CreateGameProperty.FlattenOrigin)
        {
            flattenOrigin = selectedItem.loadedObject.Equals("On");
			RedisplayExistingMap();
        }
        else if(currentDisplayedCategory == CreateGameProperty.CreativeMode)
        {
            // Stored only, and pushed to GameManager by the next ApplyParameters or by
            // OnCreatePressed.
            creativeMode = selectedItem.loadedObject.Equals("On");
        }
        else if(currentDisplayedCategory == CreateGameProperty.InfiniteMarkets)
        {
            infiniteMarkets = selectedItem.loadedObject.Equals("On");

        }
        else if(currentDisplayedCategory == CreateGameProperty.Scenario)
        {
            Scenario s = (Scenario)selectedItem.loadedObject;
            // Overwrites several fields and regenerates the map.
            ApplyScenario(s);
        }
        else if(currentDisplayedCategory == CreateGameProperty.StartState)
        {
            StartState newState = (StartState)selectedItem.loadedObject;
            currentStartState = newState;
        }


        // A scenario changes several categories at once, so every label is refreshed. Any other
        // option changes only its own category's label.
        if(currentDisplayedCategory == CreateGameProperty.Scenario)
        {
            ReloadAllCategories();
        }
        else
        {
            // The null check covers the case where no category button carries this property.
            CreateGameCategoryItem currentItem = (CreateGameCategoryItem)CategoryButtonWithObject(currentDisplayedCategory);
            if (null != currentItem)
            {
                ConfigureCategoryItem(currentItem);
                currentItem.highlightAnimator.highlightProgress = 1;
            }
        }
	}

	/// <summary>
	/// Precondition: categoryItems must already be built by LoadCategories.
	/// </summary>
	public void ReloadAllCategories()
	{
		foreach(CreateGameCategoryItem item in categoryItems)
		{
			ConfigureCategoryItem(item);
            item.highlightAnimator.highlightProgress = 1;
        }
	}
    #region Biomes
    /// <summary>
    /// Mirrors the autoPositionBase PlayerPrefs key.
    /// </summary>
    bool autoPositionBase;

    bool flattenOrigin;

    #endregion

    #region Input

    public void OnBackPressed()
    {
        Hide();
        Menu.BackToRoot();
    }

    #endregion

    #region Biome Controls

    /// <summary>
    /// Stays null until ShowInitial creates it.
    /// </summary>
    private List<Biome> availableBiomes;
    public void OnMapEditPressed()
    {
        Hide();
        // Hands the current primary biome to the terrain generation menu before showing that menu.
        Menu.Instance.terrainGenMenu.displayedBiome = primaryBiome;
        Menu.Instance.terrainGenMenu.ShowRoot();
    }

    /// <summary>
    /// Pushes the toggles and then calls BuildMapWithCurrentParameters instead of generating a new
    /// random map.
    /// </summary>
    public void RedisplayExistingMap()
    {
        ApplyParameters();
        BlockManager.Instance.BuildMapWithCurrentParameters();
    }

    public void OnRegeneratePressed()
    {
        ApplyParameters();
        // After generation, every terrain container in TerrainManager redraws its procedural
        // textures.
        BlockManager.Instance.GenerateRandomMap(primaryBiome, availableBiomes, currentMapSize );

        foreach (KeyValuePair<Coord, TerrainContainer> kvp in TerrainManager.Instance.terrainDictionary)
        {
            kvp.Value.DrawProceduralTerrainTextures();
        }
    }

    /// <summary>
    /// Pushes four settings only. The start state and map size are applied elsewhere.
    /// </summary>
    void ApplyParameters()
    {
        BlockManager b = BlockManager.Instance;
        b.flattenOrigin = flattenOrigin;
        b.generateMapWithBaseRegion = autoPositionBase;
        GameManager.Instance.creativeMode = creativeMode;
        GameManager.Instance.infiniteMarkets = infiniteMarkets;
    }

    #endregion
    #region Game Creation
    private Biome primaryBiome;
    private MapSizeType currentMapSize;
    private CreateGameProperty currentDisplayedCategory;
    private StartState currentStartState;
    private bool creativeMode;
    private bool infiniteMarkets;

    List<Scenario> scenarios;
    Scenario currentScenario;

    /// <summary>
    /// The start state and chunk radius reach the game only here, just before the game begins.
    /// </summary>
    public void OnCreatePressed()
    {
        Hide();
        GameManager.Instance.creativeMode = creativeMode;
        GameManager.Instance.infiniteMarkets = infiniteMarkets;
        GameManager.Instance.startState = currentStartState;

        BlockManager.Instance.maxChunkRadius = BlockManager.MaxChunkRadiusForMapSizeType(currentMapSize);
        GameManager.Instance.FinalizeCreatedMapAndBeginGame();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }
    #endregion

}
