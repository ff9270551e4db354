/*
 * Models a harvestable world resource that sits on one grid block and holds a single-item
 * inventory. It tracks growth from 0 to 1 and caches empty, full and harvest-when-empty flags from
 * the inventory. Each inventory change feeds these flags into ProcessInventoryChange, which on a
 * flag transition wakes linked buildings and then replants, depletes or removes the source. Growth
 * advances through UpdateGrowth, which reads the growSpeed and farm-tile links set earlier by
 * CalcGrowSpeed and CalcLinkedFarmTile, and ends in CompleteGrowth, which refills the inventory.
 * Visuals are rebuilt by CreateRandomRender whenever growth state changes, using a mesh instancer
 * when one is available and a random prefab otherwise.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[SelectionBase]
public class ItemSource : BehaviorTarget
{
    /// <summary>
    /// The single item type this source yields; it selects the prefabs, the default capacity, the
    /// growth speed and whether a regenerator is attached.
    /// </summary>
    public ItemType item;
    public Block block;
    public int blockY;
    /// <summary>
    /// Advanced by UpdateAnimation and fed to SetAnimationState; reset to 0 once it passes 2, when
    /// isAnimationComplete is set.
    /// </summary>
    public float harvestAnimationProgress;
    public bool isAnimationComplete;
    /// <summary>
    /// Values of 1 or more count as grown (IsGrown). UpdateGrowth can push it past 1 for one tick
    /// before CompleteGrowth sets it back to exactly 1.
    /// </summary>
    public float growProgress;

    /// <summary>
    /// Invoked on every UpdateGrowth call with positive game delta, before the completion check.
    /// </summary>
    public OnGrowthChanged onGrowthChangedDelegate;

    /// <summary>
    /// Progress added per unit of game time before water and fertilizer bonuses; set by
    /// CalcGrowSpeed.
    /// </summary>
    public float growSpeed;

    /// <summary>
    /// These reference the farm tile's own water and fertilizer values, so UpdateGrowth drains the
    /// tile directly; both are null when the block has no farm tile.
    /// </summary>
    private ProgressValue linkedWaterProgress;
    private ProgressValue linkedFertilizerProgress;
    /// <summary>
    /// Created only for Fish in LoadDef. While it is set, the empty-and-grown branch of
    /// ProcessInventoryChange is skipped, so the source is never replanted, depleted or removed on
    /// emptying.
    /// </summary>
    private ResourceRegeneration resourceRegenerator;

    /// <summary>
    /// May be null; every loop over it checks first.
    /// </summary>
    public List<Building> linkedBuildings;

    /// <summary>
    /// These three flags are caches rebuilt by CalcInventoryMetadata; ProcessInventoryChange
    /// compares old and new values to detect transitions.
    /// </summary>
    public bool isEmpty;
    public bool isFull;
    public bool isHarvestableWhenEmpty;

    protected override void Awake()
    {
        base.Awake();
        // Enables the inherited adjacent-transfer flag for every item source once base setup has
        // run.
        isAdjacentTransferAllowed = true;
    }

    // SaveLoad
        // used for player placed resources only
        // other resources are determined relative to a structure by calling GenerateLinkedResources
    public virtual ItemSourceData GetData()
    {
        ItemSourceData data = new ItemSourceData();
        data.targetID = targetID;
        data.item = item;
        data.inventory = inventory.itemSlotList.itemSlots;

        // growProgress is written only while below 1, so a grown source saves no such entry.
        if (growProgress < 1)
        {
            data.AddFloat("growProgress", growProgress);
        }

        if (resourceRegenerator != null)
        {
            data.AddFloat("regenProgress", resourceRegenerator.regenProgress);
        }

        return data;
    }

    /// <summary>
    /// Restricts the inventory to the one item type and blocks its deletion. For Fish it attaches
    /// and links a ResourceRegeneration component. Call this before PerformLoadFromData, or the
    /// saved regenProgress has no regenerator to go into.
    /// </summary>
    public void LoadDef(ItemType itemTypeToLoad)
    {
        item = itemTypeToLoad;
        inventory.singleItemType = itemTypeToLoad;
        inventory.isDeletionPrevented = true;

        if (itemTypeToLoad == ItemType.Fish)
        {
            resourceRegenerator = gameObject.AddComponent<ResourceRegeneration>();
            resourceRegenerator.LinkSource(this, 1f);
        }
        else
        {
            resourceRegenerator = null;
        }
    }

    public void PerformLoadFromData(ItemSourceData data)
    {
        LoadFromData(data);
    }

    /// <summary>
    /// Only regeneration progress is restored here; subclasses override it to read further entries.
    /// </summary>
    protected virtual void LoadFromData(ItemSourceData data)
    {
        if (resourceRegenerator != null)
        {
            resourceRegenerator.regenProgress = data.FloatProperty("regenProgress");
        }
    }

    // StateManagement
    public virtual void OnCreatedFromCursor()
    {
    }

    public override void CalcInventoryMetadata()
    {
        // isEmpty is true when the total item count is zero or below.
        isEmpty = inventory.totalItemCount <= 0;

        // isFull is judged from the first slot only. With no slots it keeps its previous value.
        // Example: a slot holding 60 items with a raw capacity of 60 gives true.
        if (inventory.itemSlotList.itemSlots.Count > 0)
        {
            ItemSlot slot = inventory.itemSlotList.itemSlots[0];
            isFull = slot.itemCount >= slot.rawCapacity;
        }

        // Any item outside the plantable filter counts as harvestable when empty, which changes
        // both Title and IsHarvestable.
        isHarvestableWhenEmpty = !Item.MatchesFilter(item, ItemType.FilterPlantable);

        // any non-empty, non-harvestable-when-empty inventory source (think fruit trees, sugar cane, etc) are _always_ fully grown.
        if (!isEmpty)
        {
            // This means growProgress never stays below 1 while items remain, so IsGrown and Title
            // treat any stocked source as mature.
            growProgress = 1;
        }
    }

    // UX
    public override Vector3 CubeHighlightSize()
    {
        return new Vector3(1.5f, 1, 1.5f);
    }

    public override string Title()
    {
        // When not grown, the title reads "depleted" for harvest-when-empty items and "growing"
        // for plantable ones. When grown, it is just the resource label.
        if (!IsGrown())
        {
            if (isHarvestableWhenEmpty)
            {
                return TextDisplay.FormattedString("FormattedResourceDepleted", TextDisplay.LabelForNaturalResource(item));
            }
            else
            {
                return TextDisplay.FormattedString("FormattedResourceGrowing", TextDisplay.LabelForNaturalResource(item));
            }
        }
        
        return TextDisplay.LabelForNaturalResource(item);
    }

    // ItemSource linking
    public void CalcLinkedFarmTile()
    {
        // The cached references go stale if the block's structure changes or the source moves.
        // Re-run this then, or UpdateGrowth keeps draining the old tile.
        if ((null != block.structure) && (block.structure.type == StructureType.FarmTile))
        {
            linkedWaterProgress = ((FarmTile)block.structure).waterAmount;
            linkedFertilizerProgress = ((FarmTile)block.structure).fertilizerAmount;
        }
        else
        {
            linkedWaterProgress = null;
            linkedFertilizerProgress = null;
        }
    }

    public void CalcGrowSpeed()
    {
        // The debug override skips the type default and the structure doubling. At 0.2 the base
        // rate alone finishes growth in 5 game-time units.
        if (DebugCommands.instantGrowth)
        {
            growSpeed = 0.2f;
            return;
        }
        
        growSpeed = Item.DefaultGrowSpeed(item);

        // The speed doubles only when the block's structure type equals the one the item requires.
        // For example, a default speed of 0.01 becomes 0.02, so full growth takes 50 units instead
        // of 100.
        if ((block.structure != null) && (block.structure.type == Item.RequiredPlantStructure(item)))
        {
            growSpeed *= 2f;
        }
    }

    public virtual void InitializeInventory(ItemType type, int amount)
    {
        item = type;
        inventory.CreateResourceWithCapacity(type, amount);
    }

    public bool IsHarvestableByWorker()
    {
        // A worker needs both stock and maturity. IsHarvestable below also accepts
        // harvest-when-empty sources with zero items.
        return !isEmpty && IsGrown();
    }

    // required because some resources should not be harvested when empty, but also not allow workers to haul themselves
    public bool IsHarvestable()
    {
        return isHarvestableWhenEmpty || (!isEmpty && IsGrown());
    }

    public bool IsGrown()
    {
        return growProgress >= 1f;
    }

    public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange)
    {
        base.ProcessInventoryChange(pendingInventoryChange);

        // The old flags are captured before the recompute; only flips between the two states
        // trigger work below.
        var wasFull = isFull;
        var wasEmpty = isEmpty;
        
        CalcInventoryMetadata();
        
        // it's too delicate to scan each inventory change - on harvest, a harvester might drop off 5 items in an inventory with 4 - free slots, so you get gaps
        // between notifications due to the staggering updates in production recipes.
        // instead, only scan for changes that represent boolean state changes, or change to 0.
        // this allows productive intermittent behavior while keeping cpu down.
        
        if (isFull != wasFull)
        {
            // Only the full-to-not-full transition matters: space has opened, so buildings waiting
            // on a full output rescan.
            if (!isFull)
            {
                ScanLinkedBuildingsForState(ProductionState.LinkableOutputFull);
            }
        }

        if (isEmpty != wasEmpty)
        {
            
            // Runs on both edges, becoming empty and being refilled. In each case growProgress is
            // set to 1 and the render is rebuilt.
            if (isHarvestableWhenEmpty)
            {
                Replenish();
            }

            // A plantable source that gained stock wakes buildings that were starved of external
            // input.
            if (!isEmpty && !isHarvestableWhenEmpty)
            {
                ScanLinkedBuildingsForState(ProductionState.ExternalInputStarved);
            }
            
            // harvest used up, resource needs to deplete or grow back
            if (isEmpty && (growProgress >= 1f) && (resourceRegenerator == null))
            {
                // With linked buildings, plantables are replanted and others depleted; with none,
                // the source is removed entirely. For a non-plantable source that just emptied,
                // Replenish above has already set growProgress to 1, so this branch runs and
                // Deplete resets it to 0.
                if (linkedBuildings != null && linkedBuildings.Count > 0)
                {
                    if (Item.MatchesFilter(item, ItemType.FilterPlantable))
                    {
                        RePlant();
                    }
                    else
                    {
                        Deplete();
                    }
                }
                else
                {
                    RemoveFromGame(true);
                }
            }
        }
    }

    private void ScanLinkedBuildingsForProductionSpeedBonuses()
    {
        // Linked buildings recompute their recipe bonuses for this item, since a grown or depleted
        // source changes what they can draw on.
        if (linkedBuildings == null) return;

        foreach (var building in linkedBuildings)
        {
            building.CalcIndividualRecipeBonuses(item);
        }
    }

    private void ScanLinkedBuildingsForState(ProductionState state)
    {
        if (linkedBuildings == null) return;

        foreach (var building in linkedBuildings)
        {
            building.ScanForRecipeState(state);
        }
    }
    
    // utility function for updating both progress and graphics
    public void Replenish()
    {
        // Marks the source grown, rebuilds its visuals to match, then lets linked buildings
        // recompute their bonuses.
        growProgress = 1;
        CreateRandomRender();
        
        ScanLinkedBuildingsForProductionSpeedBonuses();
    }

    // utility function for updating both progress and graphics
    public void Deplete()
    {
        // Resets growth to 0 and shows the not-grown render, then refreshes linked buildings'
        // bonuses.
        growProgress = 0;
        CreateRandomRender();
        
        ScanLinkedBuildingsForProductionSpeedBonuses();
    } 

    public void RePlant()
    {
        // Growth restarts from 0 and the inventory is rebuilt with a fresh random capacity divided
        // by FarmedResourceFactor. Example: a rolled 62 with a factor of 4 gives 15 through
        // integer division. Re-adding to growingItemSources lets growth ticks resume.
        growProgress = 0;
        inventory.ResetToDefault();
        InitializeInventory(item, GetRandomCapacity(item) / Data.FarmedResourceFactor);
        CreateRandomRender();
        BuildingManager.Instance.growingItemSources.Add(this);
    }
    
    /// <summary>
    /// Types without a case return null. CreateRandomRender then falls back to the adult prefab at
    /// half scale.
    /// </summary>
    public static GameObject GrowingRenderPrefab(ItemType type)
    {
        switch (type)
        {
            case ItemType.Apple: return RandomPrefabFromList(PrefabManager.Instance.growingFruitTrees);
            case ItemType.Grain: return RandomPrefabFromList(PrefabManager.Instance.growingGrain);
            case ItemType.Herb: return RandomPrefabFromList(PrefabManager.Instance.growingBushes);
            case ItemType.Pear: return RandomPrefabFromList(PrefabManager.Instance.growingFruitTrees);
            case ItemType.Berries: return RandomPrefabFromList(PrefabManager.Instance.growingBushes);
            case ItemType.Carrot: return RandomPrefabFromList(PrefabManager.Instance.growingGrain);
            case ItemType.Potato: return RandomPrefabFromList(PrefabManager.Instance.growingGrain);
            case ItemType.Tomato: return RandomPrefabFromList(PrefabManager.Instance.growingTomatoes);
            case ItemType.Cotton: return RandomPrefabFromList(PrefabManager.Instance.growingBushes);
            case ItemType.CactusFruit: return RandomPrefabFromList(PrefabManager.Instance.growingGrain);
            case ItemType.DragonFruit: return RandomPrefabFromList(PrefabManager.Instance.growingGrain);
        }

        return null;
    }
    
    /// <summary>
    /// A detail mesh overlaid on the instanced render; null for types without one.
    /// </summary>
    public static GameObject ResourceDetailPrefab(ItemType type)
    {
        switch (type)
        {
            case ItemType.Apple: return PrefabManager.Instance.detailApples;
            case ItemType.Pear: return PrefabManager.Instance.detailPears;
            case ItemType.Berries: return PrefabManager.Instance.detailBerries;
            case ItemType.Tomato: return PrefabManager.Instance.detailTomatoes;
            case ItemType.Cotton: return PrefabManager.Instance.detailCotton;
            case ItemType.Herb: return PrefabManager.Instance.detailHerbs;
            case ItemType.GoldOre: return PrefabManager.Instance.detailGoldOre;
        }

        return null;
    }

    /// <summary>
    /// Unlisted types return null, in which case the prefab path of CreateRandomRender instantiates
    /// nothing.
    /// </summary>
    public static GameObject RandomRenderPrefab(ItemType type)
    {
        switch (type)
        {
            case ItemType.Wood: return RandomPrefabFromList(PrefabManager.Instance.trees);
            case ItemType.Apple: return RandomPrefabFromList(PrefabManager.Instance.appleTrees);
            case ItemType.Pear: return RandomPrefabFromList(PrefabManager.Instance.pearTrees);
            case ItemType.Sugar: return RandomPrefabFromList(PrefabManager.Instance.sugarcane);
            case ItemType.Berries: return RandomPrefabFromList(PrefabManager.Instance.berryRenders);
            case ItemType.Carrot: return RandomPrefabFromList(PrefabManager.Instance.carrotRenders);
            case ItemType.Potato: return RandomPrefabFromList(PrefabManager.Instance.potatoRenders);
            case ItemType.Tomato: return RandomPrefabFromList(PrefabManager.Instance.tomatoRenders);
            case ItemType.Cotton: return RandomPrefabFromList(PrefabManager.Instance.cottonRenders);
            case ItemType.Fish: return RandomPrefabFromList(PrefabManager.Instance.fishSpawners);
            case ItemType.Grain: return RandomPrefabFromList(PrefabManager.Instance.grainRenders);
            case ItemType.Herb: return RandomPrefabFromList(PrefabManager.Instance.herbRenders);
            case ItemType.Coal: return RandomPrefabFromList(PrefabManager.Instance.coalRenders);
            case ItemType.GoldOre: return RandomPrefabFromList(PrefabManager.Instance.goldRenders);
            case ItemType.Stone: return RandomPrefabFromList(PrefabManager.Instance.rockRenders);
            case ItemType.IronOre: return RandomPrefabFromList(PrefabManager.Instance.ironRenders);
            case ItemType.Mana: return RandomPrefabFromList(PrefabManager.Instance.manaRenders);
            case ItemType.GemRed: return RandomPrefabFromList(PrefabManager.Instance.gemRedRenders);
            case ItemType.GemOrange: return RandomPrefabFromList(PrefabManager.Instance.gemOrangeRenders);
            case ItemType.GemYellow: return RandomPrefabFromList(PrefabManager.Instance.gemYellowRenders);
            case ItemType.GemGreen: return RandomPrefabFromList(PrefabManager.Instance.gemGreenRenders);
            case ItemType.GemAqua: return RandomPrefabFromList(PrefabManager.Instance.gemAquaRenders);
            case ItemType.GemBlue: return RandomPrefabFromList(PrefabManager.Instance.gemBlueRenders);
            case ItemType.GemPurple: return RandomPrefabFromList(PrefabManager.Instance.gemPurpleRenders);
            case ItemType.GemPink: return RandomPrefabFromList(PrefabManager.Instance.gemPinkRenders);
        }

        return null;
    }

    public static GameObject RandomPrefabFromList(List<GameObject> list)
    {
        // A null list would throw here. An empty list yields null, and a single entry is returned
        // without drawing a random number.
        int count = list.Count;

        if (count == 0)
        {
            return null;
        }
        else if (count == 1)
        {
            return list[0];
        }

        int randomIndex = GameManager.Instance.rng.Next(0, count);

        return list[randomIndex];
    }

    public static int GetRandomCapacity(ItemType sourceType)
    {
        var @base = GetDefaultCapacity(sourceType);
        // Uses Unity's random generator rather than GameManager's rng. Example: Grain's 30 is
        // drawn from 24 to 36 and then rounded.
        return Mathf.RoundToInt(UnityEngine.Random.Range(@base * 0.8f, @base * 1.2f));
    }
    
    public static int GetDefaultCapacity(ItemType sourceType)
    {
        switch (sourceType)
        {
            case ItemType.Grain: return 30;
            case ItemType.Apple: return 120;
            case ItemType.Sugar: return 50;
            case ItemType.Fish: return 500;
            case ItemType.Herb: return 60;
            case ItemType.Pear: return 200;
            case ItemType.Berries: return 80;
            case ItemType.Carrot: return 60;
            case ItemType.Potato: return 60;
            case ItemType.Tomato: return 60;
            case ItemType.Cotton: return 60;
            case ItemType.DragonFruit: return 60;
            case ItemType.CactusFruit: return 60;
            case ItemType.Wood: return 40;
            case ItemType.GoldOre: return 1000;
            case ItemType.Stone: return 200;
            case ItemType.Coal: return 400;
            case ItemType.IronOre: return 500;
            case ItemType.Mana: return 300;
            case ItemType.GemRed: return 500;
            case ItemType.GemOrange: return 500;
            case ItemType.GemYellow: return 500;
            case ItemType.GemGreen: return 500;
            case ItemType.GemAqua: return 500;
            case ItemType.GemBlue: return 500;
            case ItemType.GemPink: return 500;
            case ItemType.GemPurple: return 500;

            // Unlisted types get a capacity of 1.
            default: return 1;
        }
    }

    public override NavData TargetNavNode()
    {
        return NavManager.Instance.GetData(block.Position);
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        // The block's back-reference is cleared even when metadata updates are skipped.
        block.itemSource = null;
        
        if (updateMetadata)
        {
            // The instanced mesh, manager registration and building links are torn down before the
            // base removal runs.
            if (instanceHandle != null) instanceHandle.Remove();
            instanceHandle = null;
            
            BuildingManager.Instance.RemoveItemSource(this);
            
            // Passing false makes every linked building unlink this source.
            OnLinkableStateChanged(false);
            
            block.OnComponentRemoved();
        }
        
        base.RemoveFromGame(updateMetadata);
    }
    
    public virtual void CreateRandomRender()
    {
        // The previous detail object and instance are discarded first, so repeated calls never
        // stack renders.
        ClearOutlines();

        if (attachedMeshRender != null)
        {
            Destroy(attachedMeshRender);
        }

        attachedMeshRender = null;
        if (instanceHandle != null) instanceHandle.Remove();
        instanceHandle = null;

        bool grown = IsGrown();
        
        MeshInstancer instance = null;
        // Instancing is used only when enabled globally and when an instancer exists for this item
        // and growth state; otherwise the prefab branch runs.
        if (RenderManager.Instance.useMeshInstancing) 
        {
            instance = RenderManager.Instance.RandomInstancerForItemSource(item, grown);
        }

        if (instance != null)
        {
            var rotation = Utility.RandomRadians();
            var localPosition = RandomLocalPosition();
            if (instanceHandle == null)
            {
                instanceHandle = new InstanceHandle();
                instanceHandle.AddData(instance, transform.position + localPosition, rotation);
            }

            var source = ResourceDetailPrefab(item);
            if (source != null)
            {
                // The detail yaw is converted from the instance's radians so the overlay lines up
                // with it. Berries, Cotton and Herb details are also tilted 20 degrees about X.
                var xRotation = 0f;
                if (item == ItemType.Berries || item == ItemType.Cotton || item == ItemType.Herb)
                {
                    xRotation = 20f;
                }
                var localInstanceRotation = rotation * Mathf.Rad2Deg;
                var instanceRotation = Quaternion.Euler(xRotation, localInstanceRotation, 0);
                
                attachedMeshRender = Instantiate(source, transform);
                attachedMeshRender.transform.rotation = instanceRotation;
                attachedMeshRender.transform.localPosition = localPosition;
                // The instanced path always resets scale, undoing any earlier growing scale.
                transform.localScale = Vector3.one;
            }
        }
        else
        {
            GameObject renderPrefab;
            bool useGrowingScale = false;

            if (grown)
            {
                renderPrefab = RandomRenderPrefab(item);
            }
            else
            {
                renderPrefab = GrowingRenderPrefab(item);

                // no growing prefab, use the adult one at growing scale instead
                if (renderPrefab == null)
                {
                    useGrowingScale = true;
                    renderPrefab = RandomRenderPrefab(item);
                }
            }

            if (renderPrefab != null)
            {
                attachedMeshRender = Instantiate(renderPrefab, transform);
                // The random rotation is replaced below for fish.
                attachedMeshRender.transform.rotation = Utility.RandomRotation();
                
                if (item == ItemType.Fish)
                {
                    // fish have position on the spawners, rotation in the fish
                    attachedMeshRender.transform.localPosition = Vector3.zero;
                    attachedMeshRender.transform.rotation = Quaternion.identity;
                }

                else if (grown)
                {
                    // Grown renders are offset by up to ±0.18 on each axis. Carrot and Potato get
                    // only ±0.02 vertically.
                    float dim = 0.18f;
                    float dimy = 0.18f;
                    if (item == ItemType.Carrot || item == ItemType.Potato)
                    {
                        dimy = 0.02f;
                    }
                    attachedMeshRender.transform.localPosition = new Vector3(UnityEngine.Random.Range(-dim, dim), UnityEngine.Random.Range(-dimy, dimy), UnityEngine.Random.Range(-dim, dim));
                }
                else
                {
                    attachedMeshRender.transform.localPosition = Vector3.zero;
                }

                // growing renders are often wrong scale
                if (useGrowingScale)
                {
                    // Scaling the whole transform to growingItemScale shrinks the adult model to
                    // half size for the growing stage.
                    transform.localScale = growingItemScale;
                }
                else
                {
                    transform.localScale = Vector3.one;
                }
            }
        }
    }

    private Vector3 RandomLocalPosition()
    {
        // Same jitter ranges as the prefab branch, used for the instanced path; not-grown renders
        // stay centred.
        if (IsGrown())
        {
            float dim = 0.18f;
            float dimy = 0.18f;
            if (item == ItemType.Carrot || item == ItemType.Potato)
            {
                dimy = 0.02f;
            }
            return new Vector3(UnityEngine.Random.Range(-dim, dim), UnityEngine.Random.Range(-dimy, dimy), UnityEngine.Random.Range(-dim, dim));
        }
        
        return Vector3.zero;
    }

    public override GridPos TargetPos()
    {
        return block.Position;
    }

    public void MoveToBlock(GridPos nextPos)
    {
        // The old block is released before the new one is claimed. A missing target block is
        // created empty so the source always has one.
        block.itemSource = null;

        Block nextBlock = BlockManager.Instance.GetBlock(nextPos);
        if (null == nextBlock)
        { 
            nextBlock = BlockManager.Instance.CreateEmptyBlock(nextPos);
        }
        nextBlock.itemSource = this;
        block = nextBlock;
        // The instanced mesh is moved too. Farm-tile links and growSpeed are left as they were
        // until CalcLinkedFarmTile and CalcGrowSpeed run again.
        gameObject.transform.position = BlockManager.CreateVectorForPos(nextPos, OffsetType.TerrainAverage);

        if (instanceHandle != null) instanceHandle.UpdatePosition(gameObject.transform.position);
    }

    public void UpdateGrowth()
    {
        float deltaTime = TimeManager.deltaGameTime;
        // A zero or negative game delta, as when paused, leaves growth and tile resources
        // untouched.
        if (deltaTime > 0f)
        {
            growProgress = growProgress + (deltaTime * growSpeed);

            // Each resource present adds its bonus on top of the base rate and drains the tile.
            // Example: growSpeed 0.02 with delta 1 adds 0.02, plus 0.02 times the water bonus rate
            // while water remains.
            if ((linkedWaterProgress != null) && (linkedWaterProgress.currentValue > 0f))
            {
                linkedWaterProgress.ModifyValue(-(deltaTime * Data.FarmWaterDepletionRate));
                growProgress = growProgress + (deltaTime * growSpeed * Data.FarmWaterBonusRate);
            }

            if ((linkedFertilizerProgress != null) && (linkedFertilizerProgress.currentValue > 0f))
            {
                linkedFertilizerProgress.ModifyValue(-(deltaTime * Data.FarmFertilizerDepletionRate));
                growProgress = growProgress + (deltaTime * growSpeed * Data.FarmFertilizerBonusRate);
            }

            if (onGrowthChangedDelegate != null)
            {
                onGrowthChangedDelegate();
            }

            // Completion fires on the first tick reaching 1, even if bonuses overshoot.
            if (growProgress >= 1f)
            {
                CompleteGrowth();
            }
        }        
    }

    public void CompleteGrowth()
    {
        growProgress = 1f;

        // The debug path adds 2 items instead of resizing slots.
        if (DebugCommands.quickHarvest)
        {
            inventory.AddItem(item, 2, SlotFilter.None);
        }
        else
        {
            // Capacity is the random capacity divided by FarmedResourceFactor and rounded up. A
            // research yield level then scales it, for example 15 at level 2 with a bonus factor
            // of 0.1 becomes ceil(15 × 1.2) = 18.
            var factor = Mathf.CeilToInt((GetRandomCapacity(item) / Data.FarmedResourceFactor));
            var yieldLevel = Research.LevelOfKnowledge(ItemType.KnowledgeCropYield);
            if (yieldLevel > 0)
            {
                factor = Mathf.CeilToInt(factor * (1f + yieldLevel * Data.CropYieldBonusFactor));
            }
            
            // Both raw and item capacity are set on every slot before filling, so
            // FillDesignatedSlotsToCapacity fills to the new size.
            foreach (var slot in inventory.itemSlotList.itemSlots)
            {
                slot.rawCapacity = factor;
                slot.itemCapacity = factor;
            }
            
            inventory.FillDesignatedSlotsToCapacity();
        }
            
        CreateRandomRender();
        if (Menu.Instance.selectionPanel.IsShowing(this)) 
        {
            Menu.Instance.selectionPanel.Refresh();
        } 
        // An Add change is raised so the regular inventory-change handling runs with the refilled
        // stock.
        OnInventoryChanged(InventoryChangeMode.Add);
    }

    public void UnlinkBuilding(Building b)
    {
        if (linkedBuildings != null) 
        {
            linkedBuildings.Remove(b);
        }
        // Called even when linkedBuildings is null.
        CalcLinkedBuildingMetadata();
    }

    public override void HighlightAllEntityLinks()
    {
        base.HighlightAllEntityLinks();
        if (linkedBuildings != null)
        {
            foreach (var building in linkedBuildings)
            {
                TileHighlightManager.HighlightExistingLink(building);
            }
        }
    }
    
    public delegate void OnGrowthChanged();

    /// <summary>
    /// The half-size scale applied when a growing stage borrows the adult prefab.
    /// </summary>
    static Vector3 growingItemScale = new Vector3(0.5f, 0.5f, 0.5f);
    
    // maturity

    public void UpdateAnimation(float delta)
    {
        if (delta > 0f)
        {
            harvestAnimationProgress = harvestAnimationProgress + delta;
            SetAnimationState(harvestAnimationProgress);

            // Once accumulated progress passes 2, the animation is flagged complete and progress
            // is reset for the next harvest.
            if (harvestAnimationProgress > 2f)
            {
                isAnimationComplete = true;
                harvestAnimationProgress = 0f;
            }          
        }
    }

    public void SetAnimationState(float p)
    {
        // The first 0.3 of progress is a delay. After it, a sine at 5.5π per unit with a 3.5
        // degree amplitude decays linearly by (2 − p). Example: input 0.4 gives p 0.1, so
        // sin(0.55π) ≈ 0.988 × 3.5 × 1.9 ≈ 6.6 degrees.
        p = Mathf.Clamp(p - 0.3f, 0f, 2f);
        float progress = Mathf.Sin(p * Mathf.PI * 5.5f) * 3.5f;
        progress *= (2f - p);
        // This sets the whole rotation, keeping only the Z tilt.
        transform.rotation = Quaternion.Euler(0f, 0f, progress);
    }

    public void AnimateHarvest()
    {
        // Fish never wobble.
        if (item == ItemType.Fish)
        {
            return;
        }
            
        // A source already animating is not restarted, so repeated harvests don't reset the
        // wobble.
        if (!BuildingManager.Instance.animatingItemSources.Contains(this))
        {
            harvestAnimationProgress = 0f;
            isAnimationComplete = false;
            BuildingManager.Instance.animatingItemSources.Add(this);
        }
    }
    
    // linkable buildings

    public void OnLinkableStateChanged(bool nextState)
    {
        if (nextState)
        {
            // Going linkable queues nearby linkable buildings at this position for a metadata
            // pass. Going unlinkable asks each linked building to drop this source.
            BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(item, block.Position);
        }
        else
        {
            if (linkedBuildings != null)
            {
                for (int i = 0; i < linkedBuildings.Count; i++)
                {
                    linkedBuildings[i].UnlinkItemSource(this);
                }

                CalcLinkedBuildingMetadata();
            }   
        }
    }

    public void CalcLinkedBuildingMetadata()
    {
    }

    // this is kind of a lazy place, but remove any lingering fish that are out of water
    public override void AssessValidityOnMetadataChange()
    {
        base.AssessValidityOnMetadataChange();
        
        // Fish whose block has no nav data or is not ocean surface are removed.
        if (item == ItemType.Fish)
        {
            var data = NavManager.Instance.GetData(block.Position);
            if (data == null || data.navPathType != NavPathType.OceanSurface)
            {
                RemoveFromGame(true);
            }
        }
    }

    public bool TryRegenerate()
    {
        // only regen things that are empty but regrown or regrowable or full
        if (isFull)
        {
            return false;
        }

        // if harvestable while empty, we require itemsources to track their own regrowth
        if (!isHarvestableWhenEmpty)
        {
            // otherwise, we require them to be fully grown before we regen stock
            if (!IsGrown())
            {
                return false;
            }
        }
        
        // A successful call adds items through one AddItem call and raises an Add change.
        inventory.AddItem(item, SlotFilter.None);
        OnInventoryChanged(InventoryChangeMode.Add);
        return true;
    }
    
    
    // cursor operations

    public override bool IsDeletable()
    {
        // Item sources report as not deletable by cursor.
        return false;
    }

    public override void DeleteFromCursor()
    {
        // Removal with metadata updates runs before the base cursor handling.
        RemoveFromGame(true);
        
        base.DeleteFromCursor();
    }
}
