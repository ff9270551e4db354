using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A carrier that walks the nav grid on its own: it holds an inventory, a list of command
/// behaviours the player gave it (run in turn, wrapping round) and default ones, and follows a nav
/// path to the current behaviour's target one step at a time.
/// </summary>
public class ItemAgent : ItemConveyor
{
    public float baseMoveSpeed;
    public bool canPlant;
    public ItemType harvestableFilter;

    public List<Behavior> commandBehaviors;
    public List<Behavior> defaultBehaviors;
    public int commandBehaviorIndex;
    [System.NonSerialized]
    public Behavior currentBehavior;

    // nodes this agent was blocked on; path searches leave them out until a target is reached
    public HashSet<NavData> encounteredObstructions;
    [System.NonSerialized]
    public List<NavData> path;
    public List<Vector3> targetPositions;
    public EntityAlertType entityAlertState;

    private float obstructionWaitTime;
    private int pathFailures;
    private const int MaxPathFailures = 3;

    protected override void Awake()
    {
        base.Awake();
        commandBehaviors = new List<Behavior>();
        defaultBehaviors = new List<Behavior>();
        encounteredObstructions = new HashSet<NavData>();
        targetPositions = new List<Vector3>();
        // the box the player clicks to pick the agent, half a cell wide
        BlockManager.AddCursorCollider(gameObject, 0);
        GetComponent<BoxCollider>().size = new Vector3(0.5f, GridPos.blockHeight, 0.5f);
    }

    public static GameObject AgentPrefab(ItemType agentType)
    {
        if (agentType == ItemType.Worker)
        {
            return PrefabManager.Instance.personPrefab;
        }
        return PrefabManager.Instance.itemAgentPrefab;
    }

    /// <summary>
    /// Speed, harvesting and planting abilities per agent type. Speeds are nodes per second on
    /// plain ground.
    /// </summary>
    public static AgentDefinition DefinitionForType(ItemType agentType)
    {
        AgentDefinition def = new AgentDefinition();
        def.harvestableFilter = ItemType.Invalid;
        def.defaultSpeed = 1f;
        switch (agentType)
        {
            case ItemType.Worker:
                def.canPlant = true;
                def.defaultSpeed = 1.5f;
                def.harvestableFilter = ItemType.FilterHarvestableWorker;
                def.populationValue = 1;
                break;
            case ItemType.Harvester:
                def.harvestableFilter = ItemType.FilterHarvestableDrill;
                break;
            case ItemType.Wagon:
            case ItemType.Caravan:
                def.defaultSpeed = 2f;
                break;
            case ItemType.FishingBoat:
                def.defaultSpeed = 2f;
                def.harvestableFilter = ItemType.Fish;
                break;
            case ItemType.CargoBoat:
                def.defaultSpeed = 2f;
                break;
        }
        return def;
    }

    public override void LoadDef(ItemType agentType)
    {
        base.LoadDef(agentType);
        DefinitionForType(agentType).ConfigureAgent(this);
    }

    public bool CanHarvest(ItemType item)
    {
        if (item == ItemType.None || harvestableFilter == ItemType.Invalid)
        {
            return false;
        }
        return Item.MatchesFilterCache(item, harvestableFilter);
    }

    protected override void RecalcMoveSpeedForTerrain()
    {
        NavData node = (null != terrainNode) ? terrainNode : occupiedNode;
        if (null == node)
        {
            currentMoveSpeed = baseMoveSpeed;
            return;
        }
        // The terrain factor is a time cost: 10 is plain ground, lower is faster.
        currentMoveSpeed = baseMoveSpeed * 10f / SpeedFactorForNode(node, moveDir);
        if (DebugCommands.debugFastWorkers)
        {
            currentMoveSpeed *= 5f;
        }
    }

    #region Commands

    public void AssignAndRunMove(GridPos pos)
    {
        NavData node = NavManager.Instance.GetData(pos);
        if (null == node)
        {
            Debug.LogWarning("No nav node to move to at " + pos);
            return;
        }
        MoveToPosition move = MoveToPosition.CreateMoveToPosition();
        move.AssignTarget(node);
        move.moveTarget.isSpecified = true;
        RunCommands(move);
    }

    public void AssignAndRunDeliverAll(TargetData endTarget)
    {
        DeliverAll deliver = DeliverAll.CreateDeliverAll();
        deliver.AssignTarget(endTarget);
        RunCommands(deliver);
    }

    /// <summary>
    /// Harvests the item at the node again and again, carrying it to the end target, or to the
    /// nearest place that takes it when no end was given.
    /// </summary>
    public void AssignAndRunHarvest(ItemType item, NavData harvestNode, TargetData endTarget)
    {
        HarvestItem harvest = HarvestItem.CreateHarvestItem();
        harvest.itemAgent = this;
        harvest.ConfigureHarvest(item, harvestNode);

        DropOffItem dropOff = DropOffItem.CreateDropOffItem();
        dropOff.validItemTypes = new List<ItemType> { item };
        if (TargetData.IsAssigned(endTarget))
        {
            dropOff.moveItemTarget.Load(endTarget);
            dropOff.moveItemTarget.isSpecified = true;
        }
        RunCommands(harvest, dropOff);
    }

    /// <summary>
    /// Picks up from the start target the goods the end target takes and carries them there, or
    /// distributes them to the houses when the end has no building or structure (open ground).
    /// </summary>
    public void AssignAndRunDistribute(TargetData startTarget, TargetData endTarget)
    {
        HashSet<ItemType> items = TransferItems(startTarget.specifiedItem, startTarget.ItemsAvailableForPickup());
        // an end that names no goods it takes (the Base's shared storage) takes them all
        HashSet<ItemType> accepted = null != endTarget.behaviorTarget ? endTarget.ItemsAccepted() : null;
        if (null != accepted && accepted.Count > 0)
        {
            items.RemoveWhere(i => !Item.MatchesFilterSet(i, accepted));
            if (0 == items.Count)
            {
                RunCommands(); // the end takes none of the goods: the order carries nothing
                return;
            }
        }

        PickUpItem pickUp = PickUpItem.CreatePickUpItem();
        pickUp.LoadFromTarget(startTarget, items);

        DropOffItem dropOff = DropOffItem.CreateDropOffItem();
        dropOff.validItemTypes = new List<ItemType>(items);
        dropOff.excludeTarget = startTarget.behaviorTarget;
        if (null != endTarget.behaviorTarget || null != endTarget.structure)
        {
            dropOff.moveItemTarget.Load(endTarget);
            dropOff.moveItemTarget.isSpecified = true;
            pickUp.AssignDropoff(endTarget);
        }
        else
        {
            dropOff.isFlexibleHouseDropoff = true;
        }
        RunCommands(pickUp, dropOff);
    }

    /// <summary>
    /// Keeps the end target supplied: fetches what it takes from the start target, or from the
    /// nearest source when none was given, and drops it off there.
    /// </summary>
    public void AssignAndRunSupply(TargetData startTarget, TargetData endTarget)
    {
        HashSet<ItemType> items = TransferItems(endTarget.specifiedItem, endTarget.ItemsAccepted());

        SupplyItem supply = SupplyItem.CreateSupplyItem();
        supply.validItemTypes = new List<ItemType>(items);
        supply.AssignDropoff(endTarget);
        if (TargetData.IsAssigned(startTarget))
        {
            supply.moveItemTarget.Load(startTarget);
        }
        NavData endNode = endTarget.TargetNavNode();
        supply.startPosition = (null != endNode) ? endNode.position : occupiedNode.position;

        DropOffItem dropOff = DropOffItem.CreateDropOffItem();
        dropOff.validItemTypes = new List<ItemType>(items);
        dropOff.moveItemTarget.Load(endTarget);
        dropOff.moveItemTarget.isSpecified = true;
        RunCommands(supply, dropOff);
    }

    private static HashSet<ItemType> TransferItems(ItemType specifiedItem, HashSet<ItemType> available)
    {
        HashSet<ItemType> items = new HashSet<ItemType>();
        if (specifiedItem != ItemType.None)
        {
            items.Add(specifiedItem);
        }
        else if (null != available)
        {
            items.UnionWith(available);
        }
        items.Remove(ItemType.None);
        return items;
    }

    /// <summary>
    /// Replaces the commands with the given ones and starts on the first at once.
    /// </summary>
    private void RunCommands(params Behavior[] behaviors)
    {
        ClearCommandBehavior();
        foreach (Behavior b in behaviors)
        {
            b.itemAgent = this;
            commandBehaviors.Add(b);
        }
        commandBehaviorIndex = 0;
        encounteredObstructions.Clear();
        pathFailures = 0;
        recalcCooldown = 0;
        SelectCurrentBehavior();
    }

    /// <summary>
    /// Takes every command off the agent; it recalculates, which leaves it idle unless a default
    /// behaviour applies.
    /// </summary>
    public void ClearCommandBehavior()
    {
        bool hadCurrentCommand = null != currentBehavior && commandBehaviors.Contains(currentBehavior);
        foreach (Behavior b in commandBehaviors.ToArray())
        {
            b.itemAgent = this;
            b.RemoveFromAgent();
        }
        commandBehaviors.Clear();
        commandBehaviorIndex = 0;
        if (hadCurrentCommand)
        {
            currentBehavior = null;
            QueueBehaviorRecalc(0f);
        }
    }

    /// <summary>
    /// Workers start without default behaviours: they wait for a command.
    /// </summary>
    public void LoadDefaultBehaviors()
    {
        foreach (Behavior b in defaultBehaviors)
        {
            b.itemAgent = this;
        }
    }

    public DiscardItem CurrentDiscardBehavior()
    {
        foreach (Behavior b in commandBehaviors)
        {
            if (b is DiscardItem)
            {
                return (DiscardItem)b;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds a discard for the carried goods the refusing target will never take, run right after
    /// the current command.
    /// </summary>
    public void TestInsertDiscard(HashSet<ItemType> itemsAccepted)
    {
        if (null != CurrentDiscardBehavior())
        {
            return;
        }
        List<ItemType> discardTypes = new List<ItemType>();
        foreach (KeyValuePair<ItemType, int> kv in inventory.itemList.items)
        {
            if (kv.Value > 0 && (null == itemsAccepted || !Item.MatchesFilterSet(kv.Key, itemsAccepted)))
            {
                discardTypes.Add(kv.Key);
            }
        }
        if (discardTypes.Count == 0)
        {
            return;
        }
        DiscardItem discard = DiscardItem.CreateDiscardItem();
        discard.itemAgent = this;
        discard.validItemTypes = discardTypes;
        int insertAt = Mathf.Clamp(commandBehaviorIndex + 1, 0, commandBehaviors.Count);
        commandBehaviors.Insert(insertAt, discard);
    }

    public void RemoveFromBehaviors(WorldEntity e)
    {
        foreach (Behavior b in commandBehaviors.ToArray())
        {
            b.OnTargetRemoved(e);
        }
        foreach (Behavior b in defaultBehaviors.ToArray())
        {
            b.OnTargetRemoved(e);
        }
    }

    #endregion

    #region Behaviour selection

    public void QueueBehaviorRecalc(float delay)
    {
        moveState = MoveState.RecalculatingBehavior;
        recalcCooldown = delay;
    }

    private bool IsSelectable(Behavior b)
    {
        return null != b && !b.IsPermanentlyInvalid() && b.ShouldBeCurrent();
    }

    /// <summary>
    /// Commands are tried from commandBehaviorIndex on, wrapping round, then the defaults. With
    /// nothing to do the agent idles, and retries now and then while it still has commands.
    /// </summary>
    public void SelectCurrentBehavior()
    {
        Behavior next = null;
        int count = commandBehaviors.Count;
        if (commandBehaviorIndex < 0 || commandBehaviorIndex >= count)
        {
            commandBehaviorIndex = 0;
        }
        for (int i = 0; i < count; i++)
        {
            int index = (commandBehaviorIndex + i) % count;
            if (IsSelectable(commandBehaviors[index]))
            {
                next = commandBehaviors[index];
                commandBehaviorIndex = index;
                break;
            }
        }
        if (null == next)
        {
            foreach (Behavior b in defaultBehaviors)
            {
                if (IsSelectable(b))
                {
                    next = b;
                    break;
                }
            }
        }

        if (null == next)
        {
            SetAsIdle();
            if (commandBehaviors.Count == 0)
            {
                SetEntityAlertState(EntityAlertType.AgentHasNoCommand);
                return;
            }
            SetEntityAlertState(EntityAlertType.AgentIsIdle);
            // commands that may still become possible are tried again now and then
            if (commandBehaviors.Exists(b => !b.IsPermanentlyInvalid()))
            {
                QueueBehaviorRecalc(1f);
            }
            return;
        }

        if (null != currentBehavior && next != currentBehavior)
        {
            currentBehavior.OnRemovedFromCurrent();
        }
        currentBehavior = next;
        next.itemAgent = this;
        next.invalidReason = InvalidBehaviorReason.None;
        moveState = MoveState.PendingAssess;
        SetEntityAlertState(EntityAlertType.None);
    }

    /// <summary>
    /// Drops broken entries after a load and points the command index at the current behaviour.
    /// </summary>
    public void ValidateLoadedBehaviors()
    {
        commandBehaviors.RemoveAll(b => b == null);
        defaultBehaviors.RemoveAll(b => b == null);
        if (null != currentBehavior && !commandBehaviors.Contains(currentBehavior) && !defaultBehaviors.Contains(currentBehavior))
        {
            currentBehavior = null;
        }
        if (null != currentBehavior && currentBehavior.IsPermanentlyInvalid())
        {
            currentBehavior = null;
        }
        int currentIndex = commandBehaviors.IndexOf(currentBehavior);
        if (currentIndex >= 0)
        {
            commandBehaviorIndex = currentIndex;
        }
        else if (commandBehaviorIndex >= commandBehaviors.Count)
        {
            commandBehaviorIndex = 0;
        }
    }

    public void RecalculateTargetTransforms()
    {
        targetPositions.Clear();
        foreach (Behavior b in commandBehaviors)
        {
            TargetData t = b.CurrentTarget();
            if (TargetData.IsAssigned(t))
            {
                targetPositions.Add(t.GetWorldVector());
            }
        }
    }

    public void SetEntityAlertState(EntityAlertType alertType)
    {
        entityAlertState = alertType;
    }

    public override void SetAsIdle()
    {
        bool wasMidStep = progressToNextNodePosition > 0;
        base.SetAsIdle();
        if (null != currentBehavior)
        {
            currentBehavior.OnRemovedFromCurrent();
            currentBehavior = null;
        }
        path = null;
        obstructionWaitTime = 0;
        encounteredObstructions.Clear();
        currentMoveSpeed = 0;
        if (null != occupiedNode)
        {
            lastPathNode = occupiedNode;
            nextPathNode = occupiedNode;
            if (wasMidStep)
            {
                MoveToCurrentPositionAndRotation();
            }
        }
    }

    #endregion

    #region Movement

    protected virtual void Update()
    {
        if (isBeingRemoved || null == occupiedNode || TimeManager.deltaGameTime <= 0)
        {
            return;
        }
        if (recalcCooldown > 0)
        {
            recalcCooldown -= TimeManager.deltaGameTime;
            if (recalcCooldown > 0)
            {
                return;
            }
            recalcCooldown = 0;
        }
        UpdateBehavior();
        if (isBeingRemoved)
        {
            return;
        }
        UpdateMove();
    }

    private void UpdateBehavior()
    {
        if (moveState == MoveState.RecalculatingBehavior)
        {
            SelectCurrentBehavior();
        }
        if (moveState == MoveState.PendingAssess)
        {
            if (null == currentBehavior)
            {
                QueueBehaviorRecalc(0f);
                return;
            }
            currentBehavior.AssessTarget();
            // a behaviour that sets no target of its own goes on with the one it has
            if (moveState == MoveState.PendingAssess)
            {
                QueuePathRecalc();
            }
        }
        if (moveState == MoveState.PendingFinalize && null != currentBehavior)
        {
            currentBehavior.FinalizeTarget();
        }
        if (moveState == MoveState.ReachedTarget && null != currentBehavior)
        {
            currentBehavior.UpdateWhileAtTarget();
        }
        if (moveState == MoveState.AvoidingObstruction && pathState == PathfindState.None)
        {
            RecalcPathFromOccupied();
        }
    }

    public bool IsNodeInPath(NavData node)
    {
        if (null == path)
        {
            return false;
        }
        for (int i = pathIndex; i < path.Count; i++)
        {
            if (path[i] == node)
            {
                return true;
            }
        }
        return false;
    }

    private bool IsMidStep()
    {
        return progressToNextNodePosition > 0 && null != lastPathNode && lastPathNode != occupiedNode && nextPathNode == occupiedNode;
    }

    /// <summary>
    /// Searches a path from the occupied node with the current behaviour's condition. A step under
    /// way is finished first; the new path starts where it ends.
    /// </summary>
    protected override void RecalcPathFromOccupied()
    {
        if (null == currentBehavior)
        {
            path = null;
            pathState = PathfindState.None;
            moveState = MoveState.Idle;
            return;
        }
        bool midStep = IsMidStep();
        NavSearchCondition condition = currentBehavior.navSearchCondition;
        if (null == condition && null != currentBehavior.targetNode)
        {
            condition = new NavSearchCondition();
            condition.targetNode = currentBehavior.targetNode;
            condition.agentWalkabilityFilter = type;
        }
        List<NavData> newPath;
        if (null == condition || condition.MeetsRequirement(occupiedNode))
        {
            newPath = new List<NavData> { occupiedNode };
        }
        else
        {
            newPath = NavManager.Instance.NavPathWithCondition(occupiedNode, condition, this);
        }
        if (null == newPath || newPath.Count == 0)
        {
            OnPathNotFound();
            return;
        }

        path = newPath;
        pathIndex = 0;
        pathState = PathfindState.Valid;
        pathFailures = 0;
        if (midStep)
        {
            moveState = MoveState.Moving;
            return;
        }
        lastPathNode = occupiedNode;
        nextPathNode = occupiedNode;
        progressToNextNodePosition = 0;
        AdvancePathToNextSegment();
    }

    /// <summary>
    /// A blocked way may clear, so the behaviour is tried again a little later; after several
    /// failures in a row its target is dropped: a picked one for good, a searched one to be searched
    /// again.
    /// </summary>
    private void OnPathNotFound()
    {
        path = null;
        pathState = PathfindState.Error;
        encounteredObstructions.Clear();
        progressToNextNodePosition = 0;
        lastPathNode = occupiedNode;
        nextPathNode = occupiedNode;
        Behavior failed = currentBehavior;
        pathFailures++;
        if (pathFailures >= MaxPathFailures)
        {
            pathFailures = 0;
            failed.ClearInvalidTarget();
        }
        if (!failed.isInvalid)
        {
            failed.invalidReason = InvalidBehaviorReason.MissingTarget;
            commandBehaviorIndex++;
        }
        QueueBehaviorRecalc(1f);
    }

    protected override void OnFullyArrivedAtOccupiedNode()
    {
        AdvancePathToNextSegment();
    }

    protected override void AdvancePathToNextSegment()
    {
        lastPathNode = occupiedNode;
        if (TestReachBehaviorTarget())
        {
            OnReachedTarget();
            return;
        }
        if (null == path || pathIndex + 1 >= path.Count)
        {
            progressToNextNodePosition = 0;
            nextPathNode = occupiedNode;
            QueuePathRecalc();
            return;
        }
        AdvanceOccupiedBlock(path[pathIndex + 1]);
    }

    protected override void AdvanceOccupiedBlock(NavData next)
    {
        if (null == next || next == occupiedNode)
        {
            QueuePathRecalc();
            return;
        }
        if (next.isOccupied && next.occupyingAgent != this)
        {
            OnNextNodeObstructed(next);
            return;
        }
        obstructionWaitTime = 0;
        nextPathNode = next;
        base.AdvanceOccupiedBlock(next);
        if (null != path && pathIndex + 1 < path.Count && path[pathIndex + 1] == next)
        {
            pathIndex++;
        }
    }

    /// <summary>
    /// Waits at the start of the step; a standing occupant, or one that does not move on within a
    /// second, is walked round, or an alternate target is sought when it stands on the target.
    /// </summary>
    private void OnNextNodeObstructed(NavData next)
    {
        nextPathNode = next;
        progressToNextNodePosition = 0;
        moveState = MoveState.WaitingForOccupiedNodeToClear;
        obstructionWaitTime += TimeManager.deltaGameTime;
        ItemConveyor occupant = next.occupyingAgent;
        bool occupantStays = null == occupant || occupant.moveState == MoveState.Idle || occupant.moveState == MoveState.ReachedTarget;
        if (!occupantStays && obstructionWaitTime < 1f)
        {
            return;
        }
        obstructionWaitTime = 0;
        bool isPathEnd = null == path || path.IndexOf(next) == path.Count - 1;
        if (null != currentBehavior && (next == currentBehavior.targetNode || isPathEnd))
        {
            currentBehavior.TryAlternateTarget();
        }
        else
        {
            encounteredObstructions.Add(next);
            OnAdvanceBlockFailed(MoveState.AvoidingObstruction);
        }
    }

    protected override bool TestReachBehaviorTarget()
    {
        if (null == currentBehavior || null == occupiedNode)
        {
            return false;
        }
        NavSearchCondition condition = currentBehavior.navSearchCondition;
        NavData target = currentBehavior.targetNode;
        if (null == condition && null == target)
        {
            // a behaviour without a place to go acts where the agent stands
            return true;
        }
        if (null != condition && condition.MeetsRequirement(occupiedNode))
        {
            return true;
        }
        if (null != target && (occupiedNode == target || occupiedNode.parentNode == target))
        {
            return true;
        }
        if (!currentBehavior.isTargetReachedWhenAdjacent)
        {
            return false;
        }
        // the last node of the path is the target itself, so the one before it is adjacent
        if (null != path && pathIndex + 2 == path.Count && path[pathIndex] == occupiedNode)
        {
            return true;
        }
        return null != target && IsAdjacent(occupiedNode, target);
    }

    private static bool IsAdjacent(NavData node, NavData target)
    {
        NavData fullNode = node.isSubNode ? node.parentNode : node;
        if (null == fullNode)
        {
            return false;
        }
        for (int dir = 0; dir < 4; dir++)
        {
            NavData neighbor = fullNode.navNeighbors[dir];
            if (null != neighbor && (neighbor == target || neighbor.parentNode == target))
            {
                return true;
            }
        }
        return false;
    }

    protected override void OnReachedTarget()
    {
        path = null;
        pathIndex = 0;
        obstructionWaitTime = 0;
        encounteredObstructions.Clear();
        lastPathNode = occupiedNode;
        nextPathNode = occupiedNode;
        progressToNextNodePosition = 0;
        currentMoveSpeed = 0;
        pathState = PathfindState.Valid;
        moveState = MoveState.ReachedTarget;
        MoveToCurrentPositionAndRotation();
        if (null != currentBehavior)
        {
            currentBehavior.OnReachedTarget();
        }
    }

    #endregion

    #region Save and remove

    public override AgentData GetData()
    {
        AgentData data = base.GetData();
        data.behaviors = new List<BehaviorData>();
        foreach (Behavior b in commandBehaviors)
        {
            data.behaviors.Add(b.GetData());
        }
        foreach (Behavior b in defaultBehaviors)
        {
            data.behaviors.Add(b.GetData());
        }
        if (commandBehaviorIndex != 0)
        {
            data.AddInt("commandIndex", commandBehaviorIndex);
        }
        return data;
    }

    /// <summary>
    /// Behaviours are loaded afterwards by AgentData.LoadBehavior, once every target exists.
    /// </summary>
    protected override void LoadFromData(AgentData data)
    {
        base.LoadFromData(data);
        commandBehaviorIndex = data.IntProperty("commandIndex");
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        ClearCommandBehavior();
        foreach (Behavior b in defaultBehaviors)
        {
            Behavior.BehaviorDestroy(b);
        }
        defaultBehaviors.Clear();
        currentBehavior = null;
        path = null;
        if (updateMetadata)
        {
            AgentManager.RemoveAgent(this);
        }
        base.RemoveFromGame(updateMetadata);
    }

    #endregion
}
