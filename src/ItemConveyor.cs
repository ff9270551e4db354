/*
 * Moves an item carrier across NavData nodes and keeps its node occupancy, terrain speed,
 * inventory slots and saved state consistent. Each frame, UpdateMove acts on moveState: a pending
 * path goes to RecalcPathFromOccupied, and a moving agent gains progressToNextNodePosition from
 * game time and speed. When progress reaches 1, OnFullyArrivedAtOccupiedNode runs, and the
 * transform is then placed by interpolating between lastPathNode and nextPathNode. Every change of
 * occupied node should go through TransitionToOccupiedNode so the old node is released and the
 * leave and enter hooks fire. Placement calls PerformCreateFromCursor and loading calls
 * PerformLoadFromData, which reads back the keys GetData writes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * Base class for REALLY primitive types of movable item conveyors.
 */
public class ItemConveyor : BehaviorTarget  
{

    /// <summary>
    /// Set by OnCreatedFromCursor and LoadFromData, never restored by serialization; it selects
    /// slot layout, speed factors and penalties.
    /// </summary>
    [NonSerialized]
    public ItemType type;

    protected Rigidbody rb;
    public NavData terrainNode; // node that determines speed/terrain multipliers
    public NavData occupiedNode; // node we're physically standing on
    public MoveDir moveDir;
    /// <summary>
    /// Scaled by deltaGameTime in UpdateMoveProgress; while it is zero, SetTerrainNode takes its
    /// update branch even for the same node.
    /// </summary>
    public float currentMoveSpeed;
    
    public int pathIndex;
    public PathfindState pathState;
    public MoveState moveState;
    public NavData lastPathNode;
    public NavData nextPathNode;
    /// <summary>
    /// Fraction of the way from lastPathNode to nextPathNode; crossing 0.5 switches terrainNode,
    /// and reaching 1 counts as arrival. Saved under "prog".
    /// </summary>
    public float progressToNextNodePosition;
    public bool useSubPaths;
    
    public PropertyItem<ItemType> itemFilter;
    public PhysicalInventoryRegion physicalInventoryRegion;
    public AgentDebug agentDebug;
    public float recalcCooldown;
    /// <summary>
    /// One-shot flag: AdvanceOccupiedBlock clears it and then runs the BlockManager metadata queue.
    /// </summary>
    public bool didMovementTriggerMetadataCalc;

    /// <summary>
    /// Vertical offset added to path height when positioning; set per type by LoadDef and left at 0
    /// for types it does not list.
    /// </summary>
    protected float nodeOffset;
    /// <summary>
    /// ItemsAccepted returns this same set, and CalcAcceptedGoodsCache refills it in place, so
    /// holders see updates; it exists only after Awake.
    /// </summary>
    public HashSet<ItemType> acceptedGoodsCache;

    protected override void Awake() {
        base.Awake();
        acceptedGoodsCache = new HashSet<ItemType>();
    }

    #region Description


    public override string Title() {
        return TextDisplay.LabelForItem(type);
    }

    public override Vector3 SelectionOrigin() {
        return new Vector3(transform.position.x, transform.position.y + 0.35f, transform.position.z);
    }


    #endregion



    #region Load

    /// <summary>
    /// Spawns the debug prefab as a child one unit above the agent and binds it to this conveyor.
    /// </summary>
    protected void LoadDebug() {
        GameObject newDebug = Instantiate(PrefabManager.Instance.agentDebug);
        newDebug.transform.SetParent(transform);
        newDebug.transform.localPosition = new Vector3(0,1,0);
        newDebug.GetComponent<AgentDebug>().Load(this);
    }

    /// <summary>
    /// Only four types set nodeOffset; any other type keeps its current value. For example,
    /// CargoBoat gets -0.3, which the ocean branch of PositionForCurrentProgress adds to the node
    /// height.
    /// </summary>
    public virtual void LoadDef(ItemType type) {
        switch (type) {
            case ItemType.ManaPipeItem:
                nodeOffset = 0.1f;
                break;
            case ItemType.PhysicalItemMover:
                nodeOffset = 0.3f;
                break;

            case ItemType.FishingBoat:
                nodeOffset = -0.1f;
                break;

            case ItemType.CargoBoat:
                nodeOffset = -0.3f;
                break;
        }
    }

    /// <summary>
    /// Reads the type field, not a parameter, so type must be set first. Types not listed get no
    /// slots; CargoBoat gets four slots of 20 (80 in all) and FishingBoat one Fish slot of 8.
    /// </summary>
    public void LoadItemSlots() {
        switch (type) {
            case ItemType.Worker:
                inventory.CreateAgentSlot(ItemType.None, 1);
                break;
            
            case ItemType.Harvester:
                inventory.CreateAgentSlot(ItemType.None, 12);
                break;

            case ItemType.Wagon:
                inventory.CreateAgentSlot(ItemType.None, 4);
                break;

            case ItemType.RailCart:
                inventory.CreateAgentSlot(ItemType.None, 20);
                break;

            case ItemType.FishingBoat:
                inventory.CreateAgentSlot(ItemType.Fish, 8);
                break;

            case ItemType.CargoBoat:
                inventory.CreateAgentSlot(ItemType.None, 20);
                inventory.CreateAgentSlot(ItemType.None, 20);
                inventory.CreateAgentSlot(ItemType.None, 20);
                inventory.CreateAgentSlot(ItemType.None, 20);
                break;
            
            case ItemType.Caravan:
            
                inventory.CreateAgentSlot(ItemType.None, 8);
                inventory.CreateAgentSlot(ItemType.None, 8);
                inventory.CreateAgentSlot(ItemType.None, 8);
                inventory.CreateAgentSlot(ItemType.None, 8);
                break;
            
            case ItemType.PhysicalItemMover:
            case ItemType.ManaPipeItem:
                inventory.CreateAgentSlot(ItemType.None, 1);
                break;
        }
    }
    
    /// <summary>
    /// After the base handling, visible items are refreshed, and every InventorySensor on the
    /// occupied node re-evaluates this inventory; the cast relies on the sensor's type field.
    /// </summary>
    public override void ProcessInventoryChange(InventoryChangeMode changeMode) {
        base.ProcessInventoryChange(changeMode);
        ConfigureVisibleItems();

        if (null != occupiedNode && occupiedNode.sensors != null) {
            for (int i = 0; i < occupiedNode.sensors.Count; i++) {
                var sensor = occupiedNode.sensors[i];
                if (sensor.type == StructureType.InventorySensor) {
                    ((InventorySensor)sensor).EvalInventory(inventory);
                }
            }
        }
    }

    protected virtual void ConfigureVisibleItems() {
        if (null != physicalInventoryRegion) {
            physicalInventoryRegion.ConfigureVisibleItems(inventory);
        }
    }
    #endregion

    /// <summary>
    /// Occupancy is recorded before terrain, so the speed recalculation sees the agent already on
    /// the node.
    /// </summary>
    public void SetTerrainAndOccupied(NavData node) {
        SetOccupiedNode(node);
        SetTerrainNode(node);
    }
    
    /// <summary>
    /// Routed through TransitionToOccupiedNode so the old node is released in NavManager and
    /// OnAgentLeft runs.
    /// </summary>
    public virtual void ClearOccupiedNode() {
        TransitionToOccupiedNode(null);
    }

    /// <summary>
    /// Only records the new node; it does not release the previous one, so moving between nodes
    /// should use TransitionToOccupiedNode.
    /// </summary>
    public virtual void SetOccupiedNode(NavData node) {
        occupiedNode = node;
        NavManager.Instance.SetOccupied(occupiedNode, this);
    }

    /// <summary>
    /// Speed is recalculated only if a terrain node existed before, so the first assignment after
    /// creation or removal (terrainNode null) stores the node without a recalculation.
    /// </summary>
    protected virtual void SetTerrainNode(NavData node) {
        if(node != terrainNode || currentMoveSpeed == 0) {
            bool hadTerrainNode = (null != terrainNode);
            terrainNode = node;
            if (hadTerrainNode) {
                RecalcMoveSpeedForTerrain();
            }
        }
    }

    protected virtual void RecalcMoveSpeedForTerrain() {
    } 

    /// <summary>
    /// Sub-nodes defer to their parent, recursively. Results by type: Worker gets 30 on difficult
    /// nodes, 6 on footpath or road and 10 elsewhere; Wagon and Caravan get 10 on road, 16 on
    /// footpath and 20 elsewhere; RailCart gets 10 on rail and 50 elsewhere; all others get 10. A
    /// null node logs an error and yields 10.
    /// </summary>
    public float SpeedFactorForNode(NavData node, MoveDir moveDir) {
        if (null == node) {
            Debug.LogError("Null node");
            return 10;
        }

        if (node.isSubNode) {
            return SpeedFactorForNode(node.parentNode, moveDir);
        }

        bool hasBridge = false;
        
        if (type == ItemType.Worker) {
            if (node.navModifier == NavModifier.Difficult) {
                return 30;
            }
            if (node.navPathType == NavPathType.FootPath) {
                return 6;
            } 
            if (node.navPathType == NavPathType.Road) {
                return 6;
            }
            return hasBridge ? 25 : 10;
        } else if (type == ItemType.Harvester) {
            // harvesters don't ever get on paths, so their speed should be consistent
            return 10;
        } else if (type == ItemType.Wagon || type == ItemType.Caravan) {
            if (node.navPathType == NavPathType.Road) {
                return hasBridge ? 20 : 10;
            }
            if (node.navPathType == NavPathType.FootPath) {
                return 16;
            }
            return hasBridge ? 80 : 20;
        } else if (type == ItemType.RailCart) {
            if (node.navPathType == NavPathType.Rail) {
                return hasBridge ? 30 : 10;
            }
            return hasBridge ? 100 : 50;
        }
        return 10;
    }

    /// <summary>
    /// Dereferences the node with no null check. Worker prefers footpath and road, while Wagon,
    /// Harvester and Caravan prefer road only; every other type always gets the non-preferred cost.
    /// </summary>
    public int GuessPenaltyForNode(NavData node) {
        if (node.isSubNode) {
            return GuessPenaltyForNode(node.parentNode);
        }
        if (type == ItemType.Worker) {
            if (node.navPathType == NavPathType.FootPath || node.navPathType == NavPathType.Road) {
                return NavManager.preferredTerrainCost;
            }
            return NavManager.nonPreferredTerrainCost;
        } else if (type == ItemType.Wagon || type == ItemType.Harvester || type == ItemType.Caravan) {
            if (node.navPathType == NavPathType.Road) {
                return NavManager.preferredTerrainCost;
            }
            return NavManager.nonPreferredTerrainCost;
        } else {
            return NavManager.nonPreferredTerrainCost;
        }
    }

    /// <summary>
    /// Sub-nodes defer to their parent. Worker gets 50 on difficult nodes, 2 on footpath or road
    /// and 10 elsewhere. Wagon, Harvester and Caravan get 2 on road, 8 on footpath and 10
    /// elsewhere. RailCart gets 10 on rail and 50 elsewhere, and a null node gets 10.
    /// </summary>
    public int MovePenaltyForNode(NavData node, int moveDir) {
        if (null == node) {
            Debug.LogError("Null node");
            return 10;
        }

        if (node.isSubNode) {
            return MovePenaltyForNode(node.parentNode, moveDir);
        }

        bool hasBridge = false;
        
        if (type == ItemType.Worker) {
            if (node.navModifier == NavModifier.Difficult) {
                return 50;
            }
            if (node.navPathType == NavPathType.FootPath || node.navPathType == NavPathType.Road) {
                return 2;
            } 
            return 10;
        } else if (type == ItemType.Wagon || type == ItemType.Harvester || type == ItemType.Caravan) {
            if (node.navPathType == NavPathType.Road) {
                return 2;
            }
            if (node.navPathType == NavPathType.FootPath) {
                return 8;
            }
            return 10;
        } else if (type == ItemType.RailCart) {
            if (node.navPathType == NavPathType.Rail) {
                return hasBridge ? 30 : 10;
            }
            return hasBridge ? 100 : 50;
        }
        return 10;
    }

    /// <summary>
    /// Collapses the segment onto the occupied node so positioning settles at its center;
    /// PendingPath makes the next UpdateMove recalculate.
    /// </summary>
    protected void StopMovementAtEndOfPath() {
        lastPathNode = occupiedNode;
        nextPathNode = occupiedNode;
        progressToNextNodePosition = 0;

        currentMoveSpeed = 0;
        pathState = PathfindState.None;
        moveState = MoveState.PendingPath;
    }

    protected virtual void AdvancePathToNextSegment() {
    }

    protected virtual bool TestReachBehaviorTarget() {
        return false;
    }
    
    /// <summary>
    /// The direction is read from last to next before the transition and needs nextPathNode to be
    /// non-null; UpdateMove checks this. MoveDir.None only arises when both ends coincide.
    /// </summary>
    protected virtual void AdvanceOccupiedBlock(NavData nextOccupiedNode) {
        MoveDir newDir = nextPathNode.MovingDirFrom(lastPathNode);
        if (newDir == MoveDir.None) {
            // hack assign it to north in case the path just completed
            newDir = MoveDir.N;
        }
        // Recalculates speed even when the direction is unchanged, so the speed reflects the
        // current terrain node.
        SetTerrainDir(newDir);

        TransitionToOccupiedNode(nextOccupiedNode);
        moveState = MoveState.Moving;

        if (didMovementTriggerMetadataCalc) {
            didMovementTriggerMetadataCalc = false;
            BlockManager.Instance.ProcessMetadataQueue();
        }
    }

    // used to respond to remove/add of occupied node
    public void TransitionToOccupiedNode(NavData nextOccupiedNode) {
        // The old node is released and told the agent left before SetOccupiedNode overwrites the
        // field. OnAgentEntered then uses the field, which now holds the new node. Passing null
        // performs only the leave.
        if (null != occupiedNode) {
            NavManager.Instance.SetOccupied(occupiedNode, null);
            occupiedNode.OnAgentLeft(this);
        }

        SetOccupiedNode(nextOccupiedNode);
        if (null != nextOccupiedNode) {
            occupiedNode.OnAgentEntered(this);
        }
    }

    public void CalcObstructionAction() {
    }

    protected virtual bool IsBehaviorTargetNode(NavData testNode) {
        return false;
    }

    public virtual void OnNearbyNodeChanged() {
        QueuePathRecalc();
    }

    /// <summary>
    /// Only marks state; the actual recalculation happens on the next UpdateMove through
    /// RecalcPathFromOccupied.
    /// </summary>
    public void QueuePathRecalc() {
        moveState = MoveState.PendingPath;
        pathState = PathfindState.None;
    }

    /// <summary>
    /// The three checks are independent ifs, so a state set by one branch is handled by a later one
    /// in the same call. For example, TargetBlocked becomes Moving in AdvanceOccupiedBlock and
    /// advances progress in the same frame.
    /// </summary>
    protected virtual void UpdateMove() {
        if (moveState == MoveState.TargetBlocked || moveState == MoveState.WaitingForOccupiedNodeToClear) {
            if (null != nextPathNode) {
                AdvanceOccupiedBlock(nextPathNode);
            }
        }

        if(moveState == MoveState.PendingPath) {
            RecalcPathFromOccupied();
        }

        if(moveState == MoveState.Moving || moveState == MoveState.AvoidingObstruction) {
            UpdateMoveProgress();
            if(progressToNextNodePosition >= 1) {
                // Subtracting 1 rather than zeroing carries the overshoot into the next segment
                // (1.2 becomes 0.2). Only one arrival is processed per call.
                progressToNextNodePosition--;
                OnFullyArrivedAtOccupiedNode();
            }
            // The arrival hook may remove the agent; positioning it afterwards would read cleared
            // nodes.
            if (isBeingRemoved) {
                return;
            }
            MoveToCurrentPositionAndRotation();
        }
    }

    public void MoveToCurrentPositionAndRotation() {
        MoveTo(PositionForCurrentProgress(), RotationForCurrentProgress());
    }

    protected virtual void OnFullyArrivedAtOccupiedNode() {

    }


    protected virtual void RecalcPathFromOccupied() {
    }


    /// <summary>
    /// Progress grows only while the path is Valid, and then occupiedNode and nextPathNode must be
    /// non-null. The rate doubles between two sub-nodes or on vertical moves: at speed 0.5 and
    /// delta 0.1, progress gains 0.05, or 0.1 doubled. Terrain switches to the next node at the
    /// halfway point.
    /// </summary>
    void UpdateMoveProgress() {
        if(pathState == PathfindState.Valid) {
            if (occupiedNode.isSubNode && nextPathNode.isSubNode) {
                progressToNextNodePosition += TimeManager.deltaGameTime * currentMoveSpeed * 2;
            } else if(moveDir == MoveDir.Up || moveDir == MoveDir.Down) {
                progressToNextNodePosition += TimeManager.deltaGameTime * currentMoveSpeed * 2;
            } else {
                progressToNextNodePosition += TimeManager.deltaGameTime * currentMoveSpeed;
            }
            SetTerrainNode(progressToNextNodePosition >= 0.5f ? nextPathNode : lastPathNode);
        }
    }
    
    /// <summary>
    /// Vertical moves and MoveDir.None keep the identity rotation; other directions face the grid
    /// direction vector.
    /// </summary>
    public virtual Quaternion RotationForCurrentProgress() {
        if (moveDir != MoveDir.None) {
            if (moveDir == MoveDir.Up || moveDir == MoveDir.Down) {
                return Quaternion.identity;
            }
            return Quaternion.LookRotation(GridPos.VectorForBlockDir(moveDir));
        }

        return Quaternion.identity;
    }

    /// <summary>
    /// X and Z interpolate linearly, while Y picks one case. Ocean nodes use the occupied height
    /// plus nodeOffset. Mana pipes and vertical moves interpolate raw node heights. Zero progress
    /// or no direction uses the last node's path center. Otherwise height follows the path across
    /// hills: from the last center to its exit edge in the first half, then from the next node's
    /// entry edge to its center.
    /// </summary>
    protected virtual Vector3 PositionForCurrentProgress() {
        if (null == occupiedNode) {
            Debug.LogError("Null occupied node on " + this + " should have been removed from game!");
            return Vector3.zero;
        }
        if (null == lastPathNode || null == nextPathNode) {
            return new Vector3(occupiedNode.transform.position.x, occupiedNode.pathNavCenter, occupiedNode.transform.position.z);
        }
        float nextX = Mathf.Lerp(lastPathNode.transform.position.x, nextPathNode.transform.position.x, progressToNextNodePosition);
        float nextZ = Mathf.Lerp(lastPathNode.transform.position.z, nextPathNode.transform.position.z, progressToNextNodePosition);
        float nextY;
        if (occupiedNode.navPathType == NavPathType.OceanSurface || occupiedNode.navPathType == NavPathType.OceanShore) {
            // Hack to make boats "sink" into the water
            nextY = occupiedNode.transform.position.y + nodeOffset;
        } else if (occupiedNode.navPathType == NavPathType.ManaPipe || (moveDir == MoveDir.Up || moveDir == MoveDir.Down)) {
            nextY = Mathf.Lerp(lastPathNode.transform.position.y, nextPathNode.transform.position.y, progressToNextNodePosition);
        } else if (progressToNextNodePosition == 0 || moveDir == MoveDir.None) {
            // Account for path navigation on hills
            nextY = lastPathNode.pathNavCenter + nodeOffset;
        } else if (progressToNextNodePosition <= 0.5f) {
            float lastPathY = lastPathNode.pathNavCenter;
            // Edge heights are indexed by direction; the exit edge of the last node faces moveDir.
            float thisPathY = lastPathNode.globalNavEdges[(int)moveDir];
            float lerpProg = progressToNextNodePosition * 2;
            nextY = Mathf.Lerp(lastPathY, thisPathY, lerpProg) + nodeOffset;
        } else {
            // The entry edge of the next node is the one facing back along the inverse direction.
            float lastPathY = nextPathNode.globalNavEdges[(int)GridData.InverseMove(moveDir)];
            float thisPathY = nextPathNode.pathNavCenter;
            // Maps 0.5 to 1 onto 0 to 1, so progress 0.75 gives 0.5, halfway from the entry edge
            // to the center.
            float lerpProg = Mathf.InverseLerp(0.5f,1.0f, progressToNextNodePosition);
            nextY = Mathf.Lerp(lastPathY, thisPathY, lerpProg) + nodeOffset;
        }
        return new Vector3(nextX, nextY, nextZ);
    }

    protected void MoveTo(Vector3 position, Quaternion rotation) {
        if (null != rb) {
            transform.SetPositionAndRotation(position, rotation);
        } else {
            transform.SetPositionAndRotation(position, rotation);
        }
    }

    protected virtual void OnReachedTarget() {
    }

    public override Vector3 CubeHighlightSize() {
        return new Vector3(1, 1, 1);
    }

    protected virtual void CheckExploration(NavData testNode) {
    }
    
    /// <summary>
    /// Resets the segment progress. AvoidingObstruction also drops the path state, so
    /// UpdateMoveProgress adds nothing until a path becomes Valid again.
    /// </summary>
    public void OnAdvanceBlockFailed(MoveState nextState) {
        progressToNextNodePosition = 0;
        moveState = nextState;
        if (nextState == MoveState.AvoidingObstruction) {
            pathState = PathfindState.None;
        }
    }

    /// <summary>
    /// Only RailCart, PhysicalItemMover and ManaPipeItem have prefabs; any other type logs an error
    /// and returns null.
    /// </summary>
    public static GameObject Prefab(ItemType type) {
        switch (type) {
            case ItemType.RailCart:
                return PrefabManager.Instance.railCart;
            case ItemType.PhysicalItemMover:
                return PrefabManager.Instance.physicalItemMover;

            case ItemType.ManaPipeItem:
                return PrefabManager.Instance.manaPipeItem;
        }
        Debug.LogError("No prefab for conveyor " + type);
        return null;
    }

    /// <summary>
    /// OnMoveDirChanged fires only on an actual change, but the speed is recalculated on every
    /// call.
    /// </summary>
    protected void SetTerrainDir(MoveDir dir) {
        if (moveDir != dir) {
            moveDir = dir;
            OnMoveDirChanged();
        }

        RecalcMoveSpeedForTerrain();
    }

    public virtual void OnMoveDirChanged() {
    }

    /// <summary>
    /// The inventory item list goes to the shared pool before removal clears the agent.
    /// </summary>
    public void RemoveAndRefund() {
        GameManager.Instance.AddToShared(inventory.itemList);
        RemoveFromGame(true);
    }

    /// <summary>
    /// Occupancy is cleared first so NavManager and the node drop this agent; path references and
    /// progress are then reset before the base removal.
    /// </summary>
    public override void RemoveFromGame(bool updateMetadata) {
        if (null != occupiedNode) {
            ClearOccupiedNode();
        }
        lastPathNode = null;
        nextPathNode = null;
        terrainNode = null;
        progressToNextNodePosition = 0;

        base.RemoveFromGame(updateMetadata);
    }

    // Call on (1) initial creation from add, or (2) creation from save
    public void PerformCreateFromCursor(ItemType conveyorType) {
        // The display is updated after the type and slots are set up.
        OnCreatedFromCursor(conveyorType);
        UpdateDisplay();
    }

    /// <summary>
    /// type is assigned before LoadDef and LoadItemSlots because LoadItemSlots reads the field.
    /// Slots are created only when none exist; otherwise the existing ones are cleared, so repeated
    /// calls do not duplicate slots. The cache is then rebuilt from the filter.
    /// </summary>
    protected virtual void OnCreatedFromCursor(ItemType conveyorType) {
        type = conveyorType;
        LoadDef(conveyorType);
        
        if (null != inventory) {
            if (inventory.itemSlotList.itemSlots.Count == 0) {
                LoadItemSlots();
            } else {
                inventory.Clear();
            }
        }

        CalcInventoryMetadata();
    }

    /// <summary>
    /// recalcCooldown is stored only when positive, and as a string; the path nodes and progress
    /// use the keys LoadFromData reads back.
    /// </summary>
    public virtual AgentData GetData() {
        AgentData data = new AgentData();

        data.targetID = targetID;
        data.agentType = type;
        if (null == inventory) {
            Debug.LogError("NULL INVENTORY WHEN TRYING TO SAVE CONVEYOR DATA!");
        }
        data.inventory = inventory.itemSlotList.itemSlots;
        if (recalcCooldown > 0) {
            data.recalcCooldown = recalcCooldown.ToString();
        }
        if (null != occupiedNode) {
            data.occupiedNodeString = occupiedNode.SerializedValue();
        }
        if (itemFilter != null) {
            data.AddItem("itemFilter", itemFilter.value);
        }

        data.moveState = moveState.ToString();
        data.moveDir = (int)moveDir;
        data.SetNodeProperty("lastPathNode", lastPathNode);
        data.SetNodeProperty("nextPathNode", nextPathNode);
        data.AddFloat("prog", progressToNextNodePosition);

        return data;
    }

    // Call on *CREATION FROM FILE ONLY*, not initial creation from 
    public void PerformLoadFromData(AgentData data) {
        LoadFromData(data);
    }

    
    /// <summary>
    /// type and nodeOffset are set before anything that positions the agent. A missing occupied
    /// node removes the agent and returns before occupancy, path fields or placement are restored.
    /// The final call places the transform from the restored progress.
    /// </summary>
    protected virtual void LoadFromData(AgentData data) {
        type = data.agentType;
        LoadDef(data.agentType);
        inventory.InitializeFromSlots(data.inventory);

        ConfigureVisibleItems();

        // Deprecated move direction values from files older than Experimental 46:
        if (data.moveDir == 8) {
            moveDir = MoveDir.Up;
        } else if (data.moveDir == 9) {
            moveDir = MoveDir.Down;
        } else {
            moveDir = (MoveDir)data.moveDir;
        }
        
        // A null state means Moving, while a string that names no MoveState member leaves
        // moveState unchanged.
        if (data.moveState == null) {
            moveState = MoveState.Moving;
        } else if (Enum.IsDefined(typeof(MoveState), data.moveState)) {
            moveState = (MoveState)Enum.Parse(typeof(MoveState), data.moveState);
        }

        if (data.HasProperty("itemFilter") && itemFilter != null) {
            itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
        }
        
        CalcInventoryMetadata();

        if (null == data.restoredOccupiedNode) {
            Debug.LogError("Wasn't able to load occupied node at " + data.occupiedNodeString + " for " + this);
            RemoveFromGame(true);
            return;
        }

        SetTerrainAndOccupied(data.restoredOccupiedNode);
        if (data.recalcCooldown != null) {
            // Parsed only when GetData stored a positive value; otherwise the field keeps its
            // current value.
            recalcCooldown = GameUtility.ParsedFloat(data.recalcCooldown);
        }
        lastPathNode = data.NodeForProperty("lastPathNode");
        nextPathNode = data.NodeForProperty("nextPathNode");
        progressToNextNodePosition = data.FloatProperty("prog");

        MoveToCurrentPositionAndRotation();
    }

    public override GridPos TargetPos() {
        // Snaps the transform position to the nearest block rather than using occupiedNode.
        return BlockManager.ClosestBlockPos(transform.position);
    }

    public virtual void ConfigureForInventory() {

    }

    #region Flow

    /// <summary>
    /// Resets progress and path state but keeps the node references.
    /// </summary>
    public virtual void SetAsIdle() {
        pathIndex = 0;
        progressToNextNodePosition = 0;
        pathState = PathfindState.None;
        moveState = MoveState.Idle;
    }

    public override void OnPropertyChanged() {
        CalcInventoryMetadata();
        base.OnPropertyChanged();
    }

    public override void CalcInventoryMetadata() {
        CalcAcceptedGoodsCache();
    }

    /// <summary>
    /// The set ends with at most one entry: the filter value when it is set and not None, otherwise
    /// nothing.
    /// </summary>
    protected void CalcAcceptedGoodsCache() {
        acceptedGoodsCache.Clear();
        if (itemFilter != null && itemFilter.value != ItemType.None) {
            acceptedGoodsCache.Add(itemFilter.value);
        }
    }

    public override HashSet<ItemType> ItemsAccepted() {
        return acceptedGoodsCache;
    }

    // Used in load/cursor manipulation correction, not in pathfinding process
    public void RepositionToNode(NavData repositionNode) {
        // Collapsing last and next onto the node at zero progress places the agent at the node
        // itself, typically its path center plus nodeOffset. RailCart gets an extra hook.
        TransitionToOccupiedNode(repositionNode);
        lastPathNode = repositionNode;
        nextPathNode = repositionNode;
        progressToNextNodePosition = 0;
        MoveToCurrentPositionAndRotation();
        if (this is RailCart cart) {
            cart.OnRepositionedFromCursor();
        }
    }
    
    public virtual void TestRepositionToNewAltNode() {

    }

    #endregion

    /// <summary>
    /// A None filter matches every conveyor. A set itemFilter decides alone; otherwise any slot
    /// whose filled or designated type matches is enough, and an inventory with no slots fails.
    /// </summary>
    public bool MeetsAgentFilterReqirement(ItemType filter) {
        if (filter == ItemType.None) {
            return true;
        }
        if (null != itemFilter && itemFilter.value != ItemType.None) {
            return Item.MatchesPackageFilter(itemFilter.value, filter);
        }
        foreach (ItemSlot it in inventory.itemSlotList.itemSlots) {
            if (it.filledItemType != ItemType.None && Item.MatchesPackageFilter(it.filledItemType, filter)) {
                return true;
            }
            if (it.designatedItemType != ItemType.None && Item.MatchesPackageFilter(it.designatedItemType, filter)) {
                return true;
            }
        }
        return false;
    }
    
    public override void ResetState() {
        // Progress and direction are cleared before the base reset.
        progressToNextNodePosition = 0;
        moveDir = MoveDir.None;
        base.ResetState();       
    }

    public override bool IsDeletable() {
        return true;
    }

    public override bool DisplaysSelectionDetails() {
        return true;
    }

    /// <summary>
    /// Inventory goes to the player first, and the placement cost is refunded unless in creative
    /// mode. RemoveFromGame then runs before the base delete.
    /// </summary>
    public override void DeleteFromCursor() {
        TransferInventoryToPlayer();
        if (GameManager.Instance.creativeMode == false) {
            GameManager.Instance.AddToShared(Crafting.GetCachedPlaceItemCost(type));
            Menu.Instance.inventoryPanel.isStale = true;
        }
        RemoveFromGame(true);
        base.DeleteFromCursor();
    }
}
