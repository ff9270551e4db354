using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using InControl;
#if UNITY_STANDALONE
using Steamworks;
#endif

public class Menu : MonoBehaviour
{
    private static Menu instance;

    public static Menu Instance
    {
        get => instance;
    }

    CustomCursor cursor { get => CustomCursor.Instance; }

    public MenuPanel TopModalPanel()
    {
        if (modalMenuStack.Count == 0)
        {
            return null;
        }
        return modalMenuStack[modalMenuStack.Count - 1];
    }

    public RectTransform menuRectTransform;

    public GraphicRaycaster graphicRaycaster;
    public Canvas canvas;

    public CanvasScaler canvasScaler;

    public AudioSource audioSource;

    public SelectionPanel selectionPanel;
    public ActionButtonPanel actionButtonPanel;

    public BuildActionPanel buildActionPanel;

    public BuildMenu buildMenu;

    public InventoryPanel inventoryPanel;
    public BaseLevelPanel baseLevelPanel;
    public ResearchPanel researchPanel;
    public EconomyPanel economyPanel;
    public GoodsSupplyPanel goodsSupplyPanel;
    public HouseHappinessPanel houseHappinessPanel;
    public PlayerInventoryPanel playerInventoryPanel;
    public ContextInventoryPanel contextInventoryPanel;

    public CursorDisplay cursorDisplay;

    public NotificationPanel notificationPanel;
    public FilterConfigPanel filterConfigPanel;
    public NumberInputPanel numberInputPanel;
    public PowerNetworkInspectorPanel powerNetworkInspectorPanel;
    public GameObject inspectorPanelParent;

    public GameObject agentAlertParent;
    
    public GameObject lineRendererParent;
    public PlayerMessagePanel playerMessagePanel;
    public GuideMenu guideMenu;
    public FileMenu fileMenu;
    public PausePanel pausePanel;

    public ItemFilterPanel itemFilterPanel;
    public ItemSlotDetailPanel itemSlotDetailPanel;
    public DebugPanel debugPanel;


    public BasicMenu basicMenu;
    public HomePanel homePanel;
    public ModalMessagePanel modalMessagePanel;
    public ControlsMenu controlsMenu;
    public TutorialPanel tutorialPanel;
    public VictoryPanel victoryPanel;
    public TerrainGenMenu terrainGenMenu;
    public ItemPickerPanel itemPickerPanel;
    public CreateGameMenu createGameMenu;
    public VideoPreferencesMenu videoPreferencesMenu;
    public ContextTipMenu contextTipMenu;
    public ItemTooltipPanel itemTooltipPanel;
    public HotbarPanel hotbarPanel;
    public AudioControlsPanel audioControlsPanel;
    public LinkedResourcePanel linkedResourcePanel;
    public RecipeSelectPanel recipeSelectPanel;
    public WorkerOverviewPanel workerOverviewPanel;
    public ProductionChartPanel productionChartPanel;
    public CreditsPanel creditsPanel;

    public Image selectionCursorImage;
    public RectTransform selectionCursorRect;

    ItemListMessagePanel itemListMessagePanel;

    public GameObject disclaimerPanel;
    public Text disclaimerLabel;

    static List<GameObject> tempDestroyObjectList = new List<GameObject>();

    public List<MenuPanel> modalMenuStack;

    public GameObject playerInventoryItemPrefab;
    public GameObject inhabitantGridItemPrefab;
    public GameObject costIconPrefab;
    public GameObject craftArrowPrefab;
    public GameObject cursorIconPrefab;
    public GameObject lockedIconPrefab;
    public GameObject entitySelectionPanelPrefab;
    public GameObject buttonAlertPrefab;
    public GameObject statusBarItemPrefab;
    public GameObject entityAlertPrefab;
    public GameObject temporaryAlertPrefab;
    public GameObject targetInventoryPanelPrefab;
    public GameObject terrainPurchasePanelPrefab;
    public GameObject itemListMessagePanelPrefab;
    public GameObject targetItemIconPrefab;
    public GameObject targetPanelRowPrefab;
    public GameObject happinessAlertPrefab;
    public GameObject entityHighlightIconPrefab;
    public GameObject itemIconPrefab;

    public EntityHighlightPanel entityHighlightPanel;
    public EntityHighlightPanel entitySelectionPanel;
    public EntityHighlightPanel entityTargetingPanel;
    public TargetInventoryPanel buildingInventoryTargetPanel;
    public TerrainPurchasePanel terrainPurchasePanel;
    public List<EntityHighlightPanel> debugPanels;
    LineRenderer agentTargetLine;
    public Image selectionCursor;
    public InventoryGridItem draggedInventoryItem;
    public GameObject currentDropTarget;
    
    public InputField debugInput;
    public static bool isCursorOverMenu;
    
    public bool isAltMenuVisible = false;
    
    bool didMenuStateChange;
    public static bool IsInTextInputField = false;
    public static bool DidExitTextInputField = false;

    bool hasAppliedLatePrefs;

    [System.NonSerialized]
    public bool hideHotbarOnDragEnd;


    private StructureOverlayLayer _targetOverlayState;                                                                        
    public float overlayTransition;

    public float manaPlaneAnimation;
    public float steamPlaneAnimation;
    public float omniPlaneAnimation;

    public DynamicPool<TemporaryAlert> temporaryAlertPool;

    public Transform entityAlertRoot;
    public Transform pooledAlertRoot;
    public Transform dynamicMenuRoot;

    List<EntityHighlightPanel> tempHighlightPanels;

    [System.NonSerialized]
    public StructureOverlayLayer lastOverlayView;

    private void Awake()
    {
        instance = this;

        debugInput.gameObject.SetActive(false);

        debugPanels = new List<EntityHighlightPanel>();
        modalMenuStack = new List<MenuPanel>();
        tempHighlightPanels = new List<EntityHighlightPanel>();

        playerMessagePanel.ShowMessage(null);

        selectionCursor.enabled = false;

        entityHighlightPanel = AddHighlightPanel("Highlighted Entity");
        entitySelectionPanel = AddHighlightPanel("Selected Entity");
        entityTargetingPanel = AddHighlightPanel("Targeted Entity");

        ResetToDefaultDisplayState();

        temporaryAlertPool = new DynamicPool<TemporaryAlert>(temporaryAlertPrefab, 4, pooledAlertRoot);
        
        lastOverlayView = StructureOverlayLayer.Steam;

        debugPanel.Hide();

        buildActionPanel.Init();

        disclaimerLabel.text = $"Factory Town (Pre-Release Version {ChangeNotes.VersionString}) www.studio.example";
    }

    void ResetToDefaultDisplayState()
    {
        hotbarPanel.Hide();
        researchPanel.Hide();
        buildMenu.Hide();
        guideMenu.Hide();
        notificationPanel.Hide();
        inventoryPanel.Hide();
        playerInventoryPanel.Hide();
        contextInventoryPanel.Hide();
        fileMenu.Hide();
        itemFilterPanel.Hide();
        pausePanel.Hide();
        filterConfigPanel.Hide();
        powerNetworkInspectorPanel.Hide();
        buildActionPanel.actionStatusBar.gameObject.SetActive(false);
        modalMessagePanel.Hide();
    }

    public bool IsShowingModalMenu()
    {
        return ModalMenuState() != MenuClassification.None;
    }

    public MenuClassification ModalMenuState()
    {
        MenuPanel top = TopModalPanel();
        if (null == top)
        {
            return MenuClassification.None;
        }
        return top.IsModal();
    }

    public void HideAllModalPanels()
    {
        List<MenuPanel> menuStack = new List<MenuPanel>(modalMenuStack);
        foreach (MenuPanel mp in menuStack)
        {
            mp.Hide();
        }
        modalMenuStack.Clear();
    }

    EntityHighlightPanel AddHighlightPanel(string name)
    {
        GameObject ps = Instantiate(entitySelectionPanelPrefab);
        EntityHighlightPanel era = ps.GetComponent<EntityHighlightPanel>();
        ps.name = name;
        era.transform.SetParent(this.transform);
        era.transform.SetAsFirstSibling();
        era.rectTransform.localScale = Vector3.one;
        era.gameObject.SetActive(false);
        return era;
    }

    void UpdateAnimation(ref float value, bool dir)
    {
        float speed = dir ? 3.0f : -3.0f;
        value = Mathf.Clamp01(value + TimeManager.deltaMenuTime * speed);
    }

    public void UpdateCursor()
    {
        isCursorOverMenu = EventSystem.current.IsPointerOverGameObject(-1);
    }


    public void UpdateInterface()
    {
        bool previousSteamLayerState = steamPlaneAnimation > 0.0f;
        bool previousManaLayerState = manaPlaneAnimation > 0.0f;
        bool previousOmniLayerState = omniPlaneAnimation > 0.0f;
        float previousOverlayState = overlayTransition;

        UpdateAnimation(ref manaPlaneAnimation, _targetOverlayState == StructureOverlayLayer.Mana);
        UpdateAnimation(ref steamPlaneAnimation, _targetOverlayState == StructureOverlayLayer.Steam);
        UpdateAnimation(ref omniPlaneAnimation, _targetOverlayState == StructureOverlayLayer.Omni);
        UpdateAnimation(ref overlayTransition, _targetOverlayState != StructureOverlayLayer.None);

        if (overlayTransition != previousOverlayState)
        {
            bool wasInLayerView = previousOverlayState > 0.0f;
            MaterialManager.Instance.SetGridPlaneMaterialAnimation(overlayTransition);
            bool inLayerView = overlayTransition > 0.0f;
            if (wasInLayerView != inLayerView)
            {
                TerrainManager.SetLogicPlaneState(inLayerView);
            }
        }


        bool steamPlaneVisibility = steamPlaneAnimation > 0.0f;
        bool manaPlaneVisibility = manaPlaneAnimation > 0.0f;
        bool omniPlaneVisibility = omniPlaneAnimation > 0.0f;

        if (previousSteamLayerState != steamPlaneVisibility)
        {
            UpdateOverlayStructureVisibility(StructureOverlayLayer.Steam, steamPlaneVisibility);
        }

        if (previousManaLayerState != manaPlaneVisibility)
        {
            UpdateOverlayStructureVisibility(StructureOverlayLayer.Mana, manaPlaneVisibility);
        }

        if (previousOmniLayerState != omniPlaneVisibility)
        {
            UpdateOverlayStructureVisibility(StructureOverlayLayer.Omni, omniPlaneVisibility);
        }

        if (didMenuStateChange)
        {
            AssessMenuPauseState();
            didMenuStateChange = false;
        }
    
        if (contextTipMenu.isStale)
        {
            contextTipMenu.ShowForCurrentCursor();
        }

        if (buildActionPanel.isStale)
        {
            buildActionPanel.UpdateDisplay();
        }
        if (contextInventoryPanel.isStale)
        {
            if (contextInventoryPanel.gameObject.activeInHierarchy)
            {
                contextInventoryPanel.UpdateDisplay();
            }
        }

        if (inventoryPanel.isStale)
        {
            inventoryPanel.UpdateDisplay();
        }

        if (goodsSupplyPanel.isStale && goodsSupplyPanel.IsVisible())
        {
            goodsSupplyPanel.UpdateDisplay();
        }

    }

    public void UpdateOverlayStructureVisibility(StructureOverlayLayer affectedLayer, bool visibilityState)
    {
        foreach (StructureType st in Data.Instance.structureTypes)
        {
            BuildingManager.TestOverlayVisbility(st, affectedLayer, visibilityState);
        }
        foreach (ManaPipeItem mpi in AgentManager.Instance.manaPipeItemPool)
        {
            mpi.SetEnabledLayer(affectedLayer, visibilityState);
        }
    }

    public void ToggleLogicPlane()
    {
        if (Instance.OverlayState() == StructureOverlayLayer.None)
        {
            StructureOverlayLayer select = cursor.cursorStructureType.OverlayLayer();
            if (select != StructureOverlayLayer.None)
            {
                SetTargetOverlayState(select);
            }
            else
            {
                SetTargetOverlayState(lastOverlayView);
            }
        }
        else
        {
            SetTargetOverlayState(StructureOverlayLayer.None);
        }
    }

    public bool MatchesCurrentLayer(int gridHeight)
    {
        if (_targetOverlayState == StructureOverlayLayer.Mana)
        {
            return gridHeight == GridPos.manaLayer;
        }
        if (_targetOverlayState == StructureOverlayLayer.Omni)
        {
            return gridHeight == GridPos.omniLayer;
        }
        if (_targetOverlayState == StructureOverlayLayer.Steam)
        {
            return gridHeight == GridPos.steamLayer;
        }
        return gridHeight < GridPos.minOverlayLayer;
    }

    public void ToggleLogicPlane(StructureOverlayLayer layer)
    {
        CustomCursor.Instance.ClearSelection();
        bool isProposal = layer == _targetOverlayState;
        var newState = isProposal ? StructureOverlayLayer.None : layer;
        SetTargetOverlayState(newState);
    }

    public StructureOverlayLayer OverlayState()
    {
        return _targetOverlayState;
    }

    public bool IsInOverlayState()
    {
        return _targetOverlayState != StructureOverlayLayer.None;
    }

    public void SetTargetOverlayState(StructureOverlayLayer layer)
    {
        StructureOverlayLayer actualOverlay = layer;
        if (actualOverlay == StructureOverlayLayer.Terrain)
        {
            actualOverlay = StructureOverlayLayer.None;
        }

        if (_targetOverlayState == actualOverlay)
        {
            return;
        }

        _targetOverlayState = actualOverlay;
        buildActionPanel.isStale = true;

        TerrainManager.SetLogicPlaneColliderState(IsInOverlayState());

        entityAlertRoot.gameObject.SetActive(layer == StructureOverlayLayer.Terrain || layer == StructureOverlayLayer.None);
        if (entityAlertRoot.gameObject.activeInHierarchy)
        {
            EntityAlert[] aa = entityAlertRoot.GetComponentsInChildren<EntityAlert>();
            foreach (EntityAlert ea in aa)
            {
                ea.UpdateDisplay();
            }
        }
        if (_targetOverlayState != StructureOverlayLayer.None)
        {
            lastOverlayView = _targetOverlayState;
        }
        TileHighlightManager.Instance.CreateOverlayPlaneHighlights(_targetOverlayState);

        if (_targetOverlayState != StructureOverlayLayer.None)
        {
            cursor.CheckCompatibilityWithLayer(_targetOverlayState);
        }
    }

    public void ShowMenu(MenuPanel m)
    {
        if (null != m)
        {
            var ms = m.IsModal();
            if (ms == MenuClassification.ModalExclusiveDismissable || ms == MenuClassification.ModalExclusivePermanent)
            {
                HideAllModalPanels();
                CustomCursor.Instance.ClearSelection();
                CustomCursor.Instance.ClearHighlight();
                modalMenuStack.Add(m);
                CustomCursor.Instance.userInput.ClearCameraMoveFlags();
            }
            if (ms == MenuClassification.ModalOverlay)
            {
                if (!modalMenuStack.Contains(m))
                {
                    modalMenuStack.Add(m);
                }
                CustomCursor.Instance.userInput.ClearCameraMoveFlags();
            }
        }

        if (null != m)
        {
            m.gameObject.SetActive(true);
            if (m.IsModal() != MenuClassification.None)
            {
                didMenuStateChange = true;
                buildActionPanel.isStale = true;
            }
        }
    }

    public void ShowDataOverlay()
    {
        CustomCursor.Instance.ClearHighlight();
        CustomCursor.Instance.ClearSelection();
        isAltMenuVisible = true;
        
        foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (var building in kvp.Value)
            {
                building.CalcOverlayState();
            }
        }
        
        foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (var building in kvp.Value)
            {
                var p = AddHighlightPanel("Temp Highlight Panel");
                p.ShowObject(building);
                p.highlightOffset = Vector3.zero;
                p.CalcScreenPosition();
                tempHighlightPanels.Add(p);
            }
        }
    }

    public void HideDataOverlay()
    {
        isAltMenuVisible = false;
        foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (var building in kvp.Value)
            {
                building.CalcOverlayState();
            }
        }
        
        foreach (var p in tempHighlightPanels)
        {
            Destroy(p.gameObject);
        }
        tempHighlightPanels.Clear();
    }

    public void HideMenu(MenuPanel m)
    {
        if (null == m)
        {
            Debug.LogWarning("Can't hide null menu!");
            return;
        }
        if (!m.IsVisible())
        {
            return;
        }
        if (modalMenuStack.Contains(m))
        {
            modalMenuStack.Remove(m);
        }
        m.gameObject.SetActive(false);
        if (m.IsModal() != MenuClassification.None)
        {
            didMenuStateChange = true;
            buildActionPanel.isStale = true;
        }
    }

    public static void ShowImmediateMessage(string message)
    {
        instance.playerMessagePanel.ShowImmediateMessage(message);
    }

    public static void ShowTimedMessage(string message)
    {
        instance.playerMessagePanel.ShowTimedMessage(message);
    }

    public static void ShowPlayerMessage(string message)
    {
        if (null != instance)
        {
            instance.playerMessagePanel.ShowMessage(message);
        }
    }

    public static void ClearGrid(LayoutGroup grid)
    {
        ClearGridExcept(grid, null);
    }

    public static void ClearGridExcept(LayoutGroup grid, GameObject excludeObject)
    {
        foreach (Transform gridChild in grid.transform)
        {
            if (gridChild.gameObject != excludeObject)
            {
                tempDestroyObjectList.Add(gridChild.gameObject);
            }
        }
        tempDestroyObjectList.ForEach((GameObject child) => UnityEngine.Object.Destroy(child));
        tempDestroyObjectList.Clear();
    }

    public static GridItem InstantiatedGridItem(GameObject prefab, StatusGroup parentStatusGroup)
    {
        return parentStatusGroup.AddGridItem(prefab);
    }

    public static PlayerInventoryItem AddPlayerInventoryGridItem(LayoutGroup parentGrid)
    {
        GameObject obj = Instantiate(instance.playerInventoryItemPrefab);
        obj.transform.SetParent(parentGrid.transform);
        obj.transform.localScale = Vector3.one;
        return obj.GetComponent<PlayerInventoryItem>();
    }

    public void HideInterface()
    {
        inventoryPanel.Hide();
        hotbarPanel.Hide();
        buildActionPanel.Hide();
        disclaimerPanel.SetActive(false);
        pausePanel.Hide();

        entityAlertRoot.gameObject.SetActive(false);
    }

    public CostIcon AddCostIcon(Transform parentGrid)
    {
        GameObject obj = Instantiate(costIconPrefab);
        obj.transform.SetParent(parentGrid);
        obj.transform.localScale = Vector3.one;
        return obj.GetComponent<CostIcon>();
    }

    public CostIcon AddCostIcon(Transform parentGrid, ItemCount costToDisplay)
    {
        CostIcon icon = AddCostIcon(parentGrid);
        icon.LoadCost(costToDisplay);
        return icon;
    }

    public CostIcon AddProductionTimeIcon(Transform parentGrid, float time)
    {
        GameObject obj = Instantiate(costIconPrefab);
        obj.transform.SetParent(parentGrid);
        obj.transform.localScale = Vector3.one;
        CostIcon ci = obj.GetComponent<CostIcon>();
        ci.loadedItem = ItemType.UtilityProductionTime;
        ci.itemIcon.sprite = IconManager.Instance.productionTime;
        ci.textLabel.text = TextDisplay.LabelForProductionTime(time);
        return ci;
    }

    public InhabitantGridItem AddInhabitantGridItem(GridLayoutGroup parentGrid)
    {
        GameObject obj = Instantiate(inhabitantGridItemPrefab);
        obj.transform.SetParent(parentGrid.transform);
        obj.transform.localScale = Vector3.one;

        return obj.GetComponent<InhabitantGridItem>();
    }

    public static Vector3 GetScreenPosition(Vector3 worldPos)
    {
        CameraManager cameraManager = CameraManager.Instance;
        if (null == cameraManager)
        {
            return Vector3.zero;
        }
        Camera cam = cameraManager.gameCamera;
        float w = instance.menuRectTransform.sizeDelta.x;
        float h = instance.menuRectTransform.sizeDelta.y;
        Vector3 screenPos = cam.WorldToScreenPoint(worldPos);
        float percentX = screenPos.x / Screen.width;
        float percentY = screenPos.y / Screen.height;

        return new Vector3(w * (percentX - 0.5f), h * (percentY - 0.5f), screenPos.z);
    }

    public static float GetScreenSize(Vector3 origin, float worldWidth)
    {
        CameraManager cm = CameraManager.Instance;
        float menuScreenWidth = instance.menuRectTransform.sizeDelta.x;
        if (null == cm)
        {
            return menuScreenWidth;
        }
        Camera cam = cm.gameCamera;
        Vector3 passageEnd = origin + cam.transform.right * worldWidth;
        Vector3 oPos = cam.WorldToScreenPoint(origin);
        Vector3 nPos = cam.WorldToScreenPoint(passageEnd);
        float ratio = (nPos - oPos).magnitude / Screen.width;
        return menuScreenWidth * ratio;
    }

    public void TestSelectionPanel()
    {
        CustomCursor c = CustomCursor.Instance;

        if (c.cursorTool == CursorTool.Move)
        {
            selectionPanel.Hide();
            actionButtonPanel.Hide();
        }
        else
        {
            bool foundMainTarget = false;
            WorldEntity singleSelection = c.selectedWorldEntities.SingleSelectedEntity();
            if (null != singleSelection && singleSelection.IsPrimaryHighlightObject())
            {
                selectionPanel.Show(singleSelection);
                foundMainTarget = true;
            }
            else if (c.selectedWorldEntities.worldEntities.Count == 2)
            {
                foreach (var we in c.selectedWorldEntities.worldEntities)
                {
                    if (we is ItemSource isrc)
                    {
                        if (null != isrc.block.structure &&
                            c.selectedWorldEntities.worldEntities.Contains(isrc.block.structure) &&
                            isrc.block.structure.type == Item.RequiredPlantStructure(isrc.item))
                        {
                            selectionPanel.Show(isrc);
                            foundMainTarget = true;
                        }
                    }
                }
            }
            if (!foundMainTarget)
            {
                selectionPanel.Hide();
            }

            if (null == singleSelection || !singleSelection.DisplaysSelectionDetails())
            {
                actionButtonPanel.Hide();
            }
            else
            {
                actionButtonPanel.ShowTarget(singleSelection);
            }
        }

        CalcEntityPanels();
    }

    public static ItemIcon AddItemIcon(Transform t)
    {
        GameObject obj = Instantiate(instance.itemIconPrefab, t);
        obj.transform.localScale = Vector3.one;
        return obj.GetComponent<ItemIcon>();
    }

    public void DisplayManaConsumerHighlight(StructureType cursorStructureType, GridPos p)
    {

    }

    public void ShowChuteItems()
    {
        if (null == itemListMessagePanel)
        {
            GameObject obj = Instantiate(itemListMessagePanelPrefab, dynamicMenuRoot);
            itemListMessagePanel = obj.GetComponent<ItemListMessagePanel>();
        }
        itemListMessagePanel.ShowChuteItemList();
    }

    public void CalcEntityPanels()
    {
        CustomCursor c = CustomCursor.Instance;

        entitySelectionPanel.ShowObject(c.selectedWorldEntities.SingleSelectedEntity());
        entityTargetingPanel.Show(c.behaviorStartTarget);

        if (entityHighlightPanel.IsShowingTarget(c.selectedWorldEntities.SingleSelectedEntity()) || 
            entitySelectionPanel.IsShowingTarget(c.highlightedTarget) ||
            entityHighlightPanel.IsShowingTarget(c.behaviorStartTarget) ||
            entityTargetingPanel.IsShowingTarget(c.highlightedTarget))
        {
            entityHighlightPanel.Hide();
        }
        else if (!entityHighlightPanel.IsShowingTarget(c.highlightedTarget)) 
        {
            bool alwaysShowsParent = true;
            if (!c.highlightedTarget.IsTargetingPrimaryHighlightObject())
            {
                alwaysShowsParent = false;
            }

            if (alwaysShowsParent)
            {
                entityHighlightPanel.ShowObject(c.highlightedWorldEntities.GetAnyEntity());
            }
            else
            {
                entityHighlightPanel.Hide();
            }
        }

        if (null == buildingInventoryTargetPanel)
        {
            GameObject obj = Instantiate(targetInventoryPanelPrefab, transform);
            buildingInventoryTargetPanel = obj.GetComponent<TargetInventoryPanel>();
        }

        if (cursor.selectedWorldEntities.containsBehaviorAgent && null != cursor.highlightedTarget.building && !cursor.IsDraggingToTarget() 
            && cursor.cursorTool != CursorTool.Move)
        {
            buildingInventoryTargetPanel.LoadTarget(cursor.highlightedTarget.building);
        }
        else
        {
            buildingInventoryTargetPanel.Hide();
        }

        if (null == terrainPurchasePanel)
        {
            GameObject obj = Instantiate(terrainPurchasePanelPrefab, transform);
            terrainPurchasePanel = obj.GetComponent<TerrainPurchasePanel>();
        }

        if (IsHighlightingPurchaseableTerrain())
        {
            terrainPurchasePanel.gameObject.SetActive(true);
            terrainPurchasePanel.InitializeTrigger(cursor.highlightedTarget.terrainContainer);
        }
        else if (cursor.highlightedTarget.gameObject == instance.terrainPurchasePanel.gameObject)
        {
            terrainPurchasePanel.parentContainer.OnHighlightStateChanged(true);
        }
        else
        {
            terrainPurchasePanel.gameObject.SetActive(false);
        }
    }

    bool IsHighlightingPurchaseableTerrain()
    {
        return cursor.displayedPreviewType == PreviewType.RevealTerrain;
    }


    public void ShowTooltip(string msg)
    {
        if (null == msg || msg.Length == 0)
        {
            HideTooltip();
            return;
        }
        cursorDisplay.tooltipAnchor.gameObject.SetActive(true);
        cursorDisplay.tooltipText.text = msg;
    }

    public void HideTooltip()
    {
        cursorDisplay.tooltipAnchor.gameObject.SetActive(false);
    }

    public void UpdateDropTarget(GameObject currentDropTarget)
    {
        this.currentDropTarget = currentDropTarget;
    }

    public void OnResearchAdded()
    {
        if (researchPanel.gameObject.activeInHierarchy)
        {
            researchPanel.Refresh();
        }
    }

    public void OnMainInventoryChanged()
    {
        buildActionPanel.actionStatusBar.costGrid.UpdatePlayerAffordability();

        if (buildMenu.IsVisible())
        {
            buildMenu.UpdateBuildAffordability();
        }

        if (null != terrainPurchasePanel && terrainPurchasePanel.gameObject.activeInHierarchy)
        {
            terrainPurchasePanel.UpdateAffordability();
        }
    }

    public void OnEnteredDebugCommand()
    {
        IsInTextInputField = false;
        DebugCommands.ExecuteCommand(debugInput.text);
        debugInput.text = string.Empty;
        debugInput.gameObject.SetActive(false);
    }

    public void TestForStateDisplayChange(WorldEntity target)
    {
        if (instance.entityHighlightPanel.IsShowingTarget(target))
        {
            instance.entityHighlightPanel.Refresh();
        }
        if (Instance.selectionPanel.IsShowing(target))
        {
            Instance.entitySelectionPanel.Refresh(); 
            Instance.selectionPanel.Refresh();
            Instance.actionButtonPanel.Refresh();
            if (instance.itemSlotDetailPanel.IsVisible())
            {
                instance.itemSlotDetailPanel.UpdateDisplay();
            }
        }
    }

    public static void DisplayPause(bool show)
    {
        if (show)
        {
            if (DebugCommands.isCapturingTrailer)
            {
                return;
            }
            Instance.pausePanel.Show();
        }
        else
        {
            Instance.pausePanel.Hide();
        }
        Instance.buildActionPanel.UpdatePauseIcon();
        Instance.buildActionPanel.isStale = true;
    }


    public void ShowCurrentDebug()
    {
        debugPanel.Toggle();
    }

    public void ShowWelcome()
    {
        GameState previousGameState = GameManager.Instance.gameState;
        GameManager.Instance.gameState = GameState.LaunchMenus;
        ResetToDefaultDisplayState();
        
        if (previousGameState != GameState.LaunchMenus)
        {
            CameraManager.Instance.welcomeAnimation.JumpToState(true);
            CameraManager.Instance.ResetView();
        }

        basicMenu.ShowMenu(MenuFunction.Welcome);

        if (!GameManager.Instance.isMapDisplayed)
        {
            GameManager.Instance.CreateDummyMap();
        }

        var gsh = GameManager.Instance.cloudParticles.shape;
        gsh.position = Vector3.zero;
        gsh.scale = new Vector3(256, 20, 256);
        Debug.Log("Welcome Menu Displayed");
    }

    public void ShowGameMenu()
    {
        SoundManager.PlayInterfaceSoundEffect(SoundEffectType.OpenMenu);
        basicMenu.ShowMenu(MenuFunction.GameMenu);
    }

    public static void BackToRoot()
    {
        instance.basicMenu.queuedMenuFunction = MenuFunction.None;
        if (GameManager.Instance.gameState == GameState.InGame)
        {
            Instance.basicMenu.ShowMenu(MenuFunction.GameMenu);
        }
        else
        {
            Instance.ShowWelcome();
        }
    }

    public bool IsGameMenuVisible()
    {
        return basicMenu.IsVisible() || audioControlsPanel.IsVisible() || controlsMenu.IsVisible() || guideMenu.IsVisible() ||
            videoPreferencesMenu.IsVisible() || fileMenu.IsVisible();
    }

    public void SetInGameState(GameState nextState)
    {
        basicMenu.Hide();
        modalMessagePanel.Hide();
        pausePanel.Hide();
        tutorialPanel.Hide();
        bool enableClouds = (nextState != GameState.MapEditor);
        GameManager.Instance.cloudParticles.gameObject.SetActive(enableClouds);
        if (nextState == GameState.InGame)
        {
            homePanel.Hide();
            inventoryPanel.Show();
            buildActionPanel.Show();
            playerMessagePanel.gameObject.SetActive(true);
            if (DebugCommands.isCapturingTrailer)
            {
                Instance.HideInterface();
                return;
            }
        }
        else
        {
            hotbarPanel.Hide();
            inventoryPanel.Hide();
            buildActionPanel.Hide();
            playerMessagePanel.gameObject.SetActive(false);
        }
    }

    public void CalcHappinessDisplayState(InteractiveMenuElement sender)
    {
        CustomCursor cc = CustomCursor.Instance;
        SelectionPanel sp = Instance.selectionPanel;

        var singleEntity = cc.selectedWorldEntities.SingleBuilding();
        if (null == singleEntity)
        {
            return;
        }

        GridItem gridItem = Instance.selectionPanel.SelectedGridItem();
        if (singleEntity is House house)
        {
            if (null != gridItem && gridItem is HappinessSummaryItem hm)
            {
                houseHappinessPanel.isPinned = true;
                if (hm.displayCategory != houseHappinessPanel.currentDisplayGroup)
                {
                    houseHappinessPanel.ShowForHouse(house, hm.displayCategory);
                }
                else
                {
                    houseHappinessPanel.Show();
                }
            }
            else if (houseHappinessPanel.isPinned)
            {
                houseHappinessPanel.Show();
            }
            else
            {
                HappinessSummaryItem itemExh = (HappinessSummaryItem)sender;
                if (itemExh.isHighlighted)
                {
                    houseHappinessPanel.ShowForHouse(house, itemExh.displayCategory);
                }
                else
                {
                    houseHappinessPanel.Hide();
                }
            }
        }
        else if (singleEntity is Market market)
        {
            if (null != gridItem && gridItem is HappinessSummaryItem hm)
            {
                goodsSupplyPanel.isPinned = true;
                if (hm.displayCategory != goodsSupplyPanel.filterDisplayCategory)
                {
                    goodsSupplyPanel.ShowMarket(market, hm.displayCategory);
                }
                else
                {
                    goodsSupplyPanel.Show();
                }
            }
            else if (goodsSupplyPanel.isPinned)
            {
                goodsSupplyPanel.Show();
            }
            else
            {
                HappinessSummaryItem itemExh = (HappinessSummaryItem)sender;
                if (itemExh.isHighlighted)
                {
                    goodsSupplyPanel.ShowMarket(market, itemExh.displayCategory);
                }
                else
                {
                    goodsSupplyPanel.Hide();
                }
            }
        }
    }

    public void Clear()
    {
        temporaryAlertPool.Reset();

        inventoryPanel.isShowingStarsInsteadOfBase = false;

        foreach (Transform child in entityAlertRoot)
        {
            Destroy(child.gameObject);
        }
    }

    public static T GetAlert<T>(GameObject prefab)
    {
        GameObject alert = Instantiate(prefab, Instance.entityAlertRoot);
        return alert.GetComponent<T>();
    }

    public void AssessMenuPauseState()
    {
        bool shouldPause = victoryPanel.IsVisible() || basicMenu.IsVisible() || fileMenu.IsVisible() || notificationPanel.IsVisible() || 
            audioControlsPanel.IsVisible() || videoPreferencesMenu.IsVisible() ||
            guideMenu.IsVisible() || controlsMenu.IsVisible() || FileManager.isSaving;
        if (GameManager.Instance.gameState != GameState.InGame)
        {
            shouldPause = false;
        }
        if (shouldPause != TimeManager.isMenuPaused)
        {
            TimeManager.isMenuPaused = shouldPause;
            DisplayPause(TimeManager.isPaused);
        }
    }

    public static void SetFocusOnInputField(InputField field)
    {
        EventSystem.current.SetSelectedGameObject(field.gameObject);
        field.OnPointerClick(new PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Menu.IsInTextInputField = true;
    }
}
