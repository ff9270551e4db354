/*
 * Moves a conveyed item by itself across the navigation grid (belts, chutes, rails, pipes),
 * choosing one neighbouring node at a time. UpdateAutoMoverSimulation drives each tick: it waits
 * out recalcCooldown, calls UpdateMove, and while at a target runs the UpdateWhileAtTarget hook.
 * On fully arriving at a node, RecalcPathFromOccupied asks TryAddNextAutoNode for a direction,
 * trying sorters, splitters, pushers, straight ahead, one-way directions and turns, and TryAddNode
 * checks each candidate neighbour or deposits into a blocking building. Speed comes from static
 * per-kind values scaled by research in CalcBeltSpeed and from the slope under the item.
 * lastPathNode, nextPathNode, occupiedNode, moveDir, progressToNextNodePosition and recalcCooldown
 * are the state all these steps share.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using static FogOfWar;

public class AutoMover : ItemConveyor
{
    public int pathDirection;

    /// <summary>
    /// Cleared by AdvancePathToNextSegment and ResetState. While set, TryAddNode tests outlets
    /// facing the candidate direction rather than local outlets, and TryAddNextAutoNode may use a
    /// chute's spawn direction.
    /// </summary>
    public bool isBeingSpawned;
    /// <summary>
    /// Cleared on the next path step; while set, ManaPipeItem.TryInterruptFromOverlay refuses to
    /// stop at a connector so the item can leave it.
    /// </summary>
    public bool isExitingConnector;
    /// <summary>
    /// When true, UpdateSpeedFromSlope keeps the current speed once the rail and belt cases are
    /// passed. RecalcPathFromOccupied resets it to false after each successful step.
    /// </summary>
    public bool ignoreSlope;

    /// <summary>
    /// The three debug values are zeroed and rewritten on every UpdateSpeedFromSlope call.
    /// </summary>
    public float debugPathForce;
    public float debugSlopeForce;
    public float debugFriction;

    public bool debugDestroy;

    [System.NonSerialized]
    public float coastMax = 5f;

    /// <summary>
    /// Shared by all movers and written only by CalcBeltSpeed, so they keep their last computed
    /// values until it runs again.
    /// </summary>
    public static float ClothBeltSpeed;
    public static float MetalBeltSpeed;
    public static float MagicBeltSpeed;
    public static float ManaPipeSpeed;
    public static float OmniPipeSpeed;

    protected override void Awake()
    {
        base.Awake();

        //we may be at this state when loaded from a pool
        moveDir = MoveDir.None;
    }

    /// <summary>
    /// Each speed is base × (1 + research level × bonus). For example, a base of 2, knowledge level
    /// 3 and a bonus of 0.1 give 2 × 1.3 = 2.6. The three belt kinds share the belt-speed research,
    /// and pipes use their own research items.
    /// </summary>
    public static void CalcBeltSpeed()
    {
        ClothBeltSpeed = Data.ConveyorBeltClothSpeed * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeBeltSpeed) * Data.BeltMoveSpeedBonus);
        MetalBeltSpeed = Data.ConveyorBeltMetalSpeed * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeBeltSpeed) * Data.BeltMoveSpeedBonus);
        MagicBeltSpeed = Data.ConveyorBeltMagicSpeed * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeBeltSpeed) * Data.BeltMoveSpeedBonus);
        ManaPipeSpeed = Data.ManaMoveSpeed * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeManaPipeSpeed) * Data.ManaMoveSpeedBonus);
        OmniPipeSpeed = Data.OmniPipeMoveSpeed * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeOmniPipeSpeed) * Data.OmniPipeMoveSpeedBonus);

        // The material manager's belt speed is scaled by the same belt research factor as the belt
        // movers.
        MaterialManager.Instance.beltSpeed = MaterialManager.BaseBeltSpeed * (1f + Research.LevelOfKnowledge(ItemType.KnowledgeBeltSpeed) * Data.BeltMoveSpeedBonus);
    }

    /// <summary>
    /// Forces a valid path and the moving state, then picks the next node from the currently
    /// occupied one.
    /// </summary>
    public void RunAutomatically()
    {
        pathState = PathfindState.Valid;
        moveState = MoveState.Moving;
        RecalcPathFromOccupied();
    }

    public override void OnNearbyNodeChanged()
    {
        // Only a mover missing either end of its segment queues a recalculation; one already
        // between two nodes ignores neighbour changes.
        if (null == lastPathNode || null == nextPathNode)
        {
            QueuePathRecalc();
        }
    }

    public override AgentData GetData()
    {
        AgentData data = base.GetData();
        // Saved with its sign. ReversePath negates the speed, so the stored value may be negative.
        data.AddFloat("speed", currentMoveSpeed);
        if (isBeingSpawned)
        {
            // Written only when true, so a saved item that has left its spawn point carries no
            // key.
            data.AddBool("isBeingSpawned", true);
        }

        return data;
    }

    protected override void LoadFromData(AgentData data)
    {
        base.LoadFromData(data);

        // The absolute value means a mover saved mid-reverse loads with a non-negative speed.
        currentMoveSpeed = Mathf.Abs(data.FloatProperty("speed"));
        isBeingSpawned = data.BoolProperty("isBeingSpawned");

        if(moveState == MoveState.ReachedTarget || moveState == MoveState.ContinueToTarget)
        {
            //lastPathnode is destination
            pathState = PathfindState.None;
        }
        else
        {
            pathState = PathfindState.Valid;
        }
    }

    /// <summary>
    /// Per-tick update. Movers in ContinueToTarget skip it entirely.
    /// </summary>
    public void UpdateAutoMoverSimulation()
    {
        if (moveState == MoveState.ContinueToTarget)
        {
            return;
        }

        // A negative cooldown means no wait. Otherwise it counts down by game time. For example,
        // 0.25 with steps of 0.1 gives 0.15, 0.05 and then −0.05, and the mover proceeds on that
        // third tick. A cooldown of exactly 0 becomes negative after one tick, so it costs a
        // single tick.
        if (recalcCooldown >= 0)
        {
            recalcCooldown -= TimeManager.deltaGameTime;
            if (recalcCooldown > 0)
            {
                return;
            }
            else
            {
                // If the mover is already partway into a next node that another agent now holds,
                // it waits another 0.25 s instead of moving.
                if (progressToNextNodePosition > 0
                    && nextPathNode != lastPathNode
                    && null != nextPathNode
                    && nextPathNode.isOccupied
                    && nextPathNode.occupyingAgent != this)
                {
                    recalcCooldown = 0.25f;
                    return;
                }
            }
        }

        UpdateMove();

        // UpdateMove may change moveState, so the target hook is tested after it.
        if (moveState == MoveState.ReachedTarget || moveState == MoveState.PendingPath)
        {
            UpdateWhileAtTarget();
        }
    }

    /// <summary>
    /// Empty here; subclasses set currentMoveSpeed for their terrain.
    /// </summary>
    public virtual void RecalcSpeed()
    {

    }

    /// <summary>
    /// Decides speed in priority order. A powered-rail overlay fixes it at 8. A rail cart on a
    /// magic rail also gets 8. Any of the three belt types uses that belt's moveSpeed. Otherwise,
    /// unless ignoreSlope is set, the slope changes the speed. Each fixed case returns before the
    /// slope is read.
    /// </summary>
    protected void UpdateSpeedFromSlope()
    {
        debugSlopeForce = 0;
        debugPathForce = 0;
        debugFriction = 0;

        if(null != terrainNode)
        {
            Structure overlayStructure = terrainNode.GetOverlayStructure();
            if(null != overlayStructure && overlayStructure.type == StructureType.PoweredRail)
            {
                float speed = 8f;
                currentMoveSpeed = speed;
                debugPathForce = currentMoveSpeed;
                return;
            }

            Structure pathStructure = terrainNode.GetPathStructure();
            if(type == ItemType.RailCart)
            {
                if(null != pathStructure && pathStructure.type == StructureType.RailMagic)
                {
                    currentMoveSpeed = 8;
                    return;
                }
            }

            if (null != pathStructure)
            {
                if(pathStructure.type == StructureType.ConveyorBelt
                    || pathStructure.type == StructureType.ConveyorBeltCloth
                    || pathStructure.type == StructureType.ConveyorBeltMagic)
                {
                    // The cast relies on these three structure types being ConveyorBelt instances.
                    ConveyorBelt cvb = (ConveyorBelt)pathStructure;
                    currentMoveSpeed = cvb.moveSpeed;
                    debugPathForce = currentMoveSpeed;
                    return;
                }
            }
        }

        if (ignoreSlope)
        {
            return;
        }

        // Uphill (positive slope) slows the mover by slope × 60 per second. With slope 0.5 and a
        // 0.02 s tick, speed drops by 0.6. Downhill adds |slope| × 20 per second, so slope −0.5
        // over 0.02 s adds 0.2.
        var slope = CurrentSlope();
        if (slope > 0)
        {
            debugSlopeForce = slope;
            currentMoveSpeed -= slope * 60 * TimeManager.deltaGameTime;

            // A PhysicalItemMover that slows below zero turns around. Any other type falling under
            // 0.1 jumps to 1, so it keeps climbing. For example, 0.05 becomes 1.
            if(type == ItemType.PhysicalItemMover)
            {
                if(currentMoveSpeed < 0)
                {
                    ReversePath();
                }
            }
            else if (currentMoveSpeed < 0.1f)
            {
                currentMoveSpeed = 1;
            }

        }
        else if (slope < 0)
        {
            debugSlopeForce = slope;
            currentMoveSpeed -= slope * 20 * TimeManager.deltaGameTime;
        }
        else
        {
            // Flat ground delegates to the coast hook, which is empty here.
            ApplyCoastFriction();
        }


    }

    protected virtual void ApplyCoastFriction()
    {
    }

    /// <summary>
    /// Turns the mover back along its current segment. If the node behind is occupied, it stops
    /// with speed 0 and retries after 0.25 s instead.
    /// </summary>
    protected void ReversePath()
    {
        if (lastPathNode.isOccupied)
        {
            //someone may have gotten behind us
            currentMoveSpeed = 0;
            recalcCooldown = 0.25f;
            return;
        }

        // The swapped ends make the old last node the new target, and occupation moves to it.
        var tempNode = lastPathNode;
        lastPathNode = nextPathNode;
        nextPathNode = tempNode;

        TransitionToOccupiedNode(nextPathNode);

        moveDir = GridData.InverseMove(moveDir);

        // Progress is mirrored so the position stays fixed: 0.3 toward the old target is 0.7
        // toward the new one.
        progressToNextNodePosition = 1 - progressToNextNodePosition;

        // A negative speed (the reason for reversing) becomes positive in the new direction.
        currentMoveSpeed *= -1;

        // The terrain node is whichever segment end the mover is nearer.
        SetTerrainNode(progressToNextNodePosition >= 0.5 ? nextPathNode : lastPathNode);

        MoveToCurrentPositionAndRotation();
    }

    protected virtual void UpdateWhileAtTarget()
    {
        //override for specific machine functionality such as deposting inventory
    }

    /// <summary>
    /// Moves the whole stack of one carried item type into the building, or nothing. It fails if
    /// the inventory is empty (logged), the building's non-empty filter rejects the type, or there
    /// is no room outside output slots. On Success both sides are notified of the inventory change.
    /// </summary>
    protected virtual bool TryDepositInto(Building hitBuilding)
    {
        // Only the single type returned here is counted and transferred.
        var depositedItemType = inventory.AnyItem();
        Inventory destinationInventory = hitBuilding.inventory;

        if (depositedItemType == ItemType.None)
        {
            Debug.LogError("No item type assigned to conveyor: " + this);
            return false;
        }

        var amount = inventory.Count(depositedItemType);

        if (amount == 0)
        {
            Debug.LogError("Conveyor has no inventory count " + type + ":" + inventory.singleItemType);
            return false;
        }

        if (hitBuilding.itemFilter != null && hitBuilding.itemFilter.value != ItemType.None && false == Item.MatchesFilterCache(depositedItemType, hitBuilding.itemFilter.value))
        {
            return false;
        }

        if (false == destinationInventory.HasSpaceForItem(depositedItemType, amount, SlotFilter.ExcludeOutput))
        {
            return false;
        }

        if (Item.TryTransfer(depositedItemType, amount, amount, this.inventory, destinationInventory) == ItemTransferResult.Success)
        {
            OnInventoryChanged(InventoryChangeMode.Remove);
            hitBuilding.OnInventoryChanged(InventoryChangeMode.Add);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// PendingPath is set first; RecalcPathFromOccupied then moves on, stops, or leaves it pending
    /// if no node is found.
    /// </summary>
    protected override void OnFullyArrivedAtOccupiedNode()
    {
        moveState = MoveState.PendingPath;
        RecalcPathFromOccupied();
    }

    /// <summary>
    /// an occupied node is one we cover fully - we are no longer worried about progress
    /// </summary>
    protected override void AdvancePathToNextSegment()
    {
        isBeingSpawned = false;
        isExitingConnector = false;
        // The node just fully covered becomes the segment start. Without it no path can continue,
        // so the state becomes Error.
        lastPathNode = occupiedNode;
        if (null == lastPathNode)
        {
            pathState = PathfindState.Error;
            return;
        }

        // Target arrival is tested before any further node is claimed.
        if (TestReachBehaviorTarget())
        {
            OnReachedTarget();
        }
        else
        {
            AdvanceOccupiedBlock(nextPathNode);
        }
    }

    protected override void AdvanceOccupiedBlock(NavData testNode)
    {
        // A taken next node makes the mover wait at the start of the segment, with progress reset
        // to 0.
        if (testNode.isOccupied)
        {
            moveState = MoveState.PendingPath;
            progressToNextNodePosition = 0;
            return;
        }

        // Read before the base call so it is the structure of the node occupied on entry.
        Structure lastStructure = occupiedNode.GetPathStructure();

        base.AdvanceOccupiedBlock(testNode);

        if (null != lastStructure && lastStructure is Chute)
        {
            Chute chute = (Chute)lastStructure;

            // A chute with no direction takes it from the first mover leaving it; later movers do
            // not overwrite it.
            if (chute.derivedMoveDir == MoveDir.None)
            {
                chute.derivedMoveDir = moveDir;
            }
        }
    }

    /// <summary>
    /// Picks and starts the next segment from occupiedNode. pathIndex restarts at 0. A null
    /// occupied node is logged, pauses the editor and removes the mover.
    /// </summary>
    protected override void RecalcPathFromOccupied()
    {
        pathIndex = 0;
        if (null == occupiedNode)
        {
            Debug.LogError("Tried to RecalcPathFromOccupied on " + this.gameObject.name + " id:" + targetID + " with conveyed " + inventory.AnyItem() + " but null occupied - removing");
            Debug.Break();
            RemoveFromGame(true);
            return;
        }

        try
        {
            lastPathNode = occupiedNode;
        }
        catch (System.Exception e)
        {
            Debug.LogError("Tried to RecalcPathFromOccupied on " + this.gameObject.name + " with conveyed " + inventory.AnyItem() + " hit exception " + e);
            RemoveFromGame(true);
            return;
        }

        // A pipe item that attaches to or deposits at a connector here ends its path at this node.
        if (this is ManaPipeItem && ((ManaPipeItem)this).TryInterruptFromOverlay())
        {
            StopMovementAtEndOfPath();
            moveState = MoveState.ReachedTarget;
            moveDir = MoveDir.None;
            return;
        }

        // When the node allows only one next direction and that neighbour is missing or occupied,
        // the mover returns with no state change and waits on its node.
        if (occupiedNode.onlyViableNextMoveDir != MoveDir.None)
        {
            var node = occupiedNode.GetNeighbor(occupiedNode.onlyViableNextMoveDir);
            if (null == node || node.isOccupied)
            {
                return;
            }
        }


        if (moveDir == MoveDir.None)
        {
            // Movers with no direction adopt the node's default.
            moveDir = occupiedNode.DefaultMoveDir();
        }

        if(moveDir == MoveDir.None && occupiedNode.navPathType == NavPathType.Chute)
        {
            //NOTE: We could possibly receive None as a direction here because the node isn't ready to given one
            //such as if we're being pressed
            QueuePathRecalc();
            StopMovementAtEndOfPath();
            return;
        }

        // TryAddNextAutoNode also returns true after removing the mover on a null node, hence the
        // isBeingRemoved check before advancing.
        if (TryAddNextAutoNode())
        {
            UnregisterFromNodeEvents();
            if(isBeingRemoved)
            {
                return;
            }

            pathState = PathfindState.Valid;

            AdvancePathToNextSegment();
            ignoreSlope = false;
        }
        else
        {
            OnFailedToFindValidAutoNode();
        }
    }

    /// <summary>
    /// Stops a moving mover, then sets the retry delay. An only-viable-direction node retries on
    /// the next tick (a cooldown of 0 lasts one tick), and every other case waits 0.25 s.
    /// </summary>
    protected virtual void OnFailedToFindValidAutoNode()
    {
        if(moveState == MoveState.Moving)
        {
            StopMovementAtEndOfPath();
        }

        if (null != occupiedNode && occupiedNode.onlyViableNextMoveDir != MoveDir.None)
        {
            //aim for this node, but only try once per frame until we get there to avoid
            //building a queue
            recalcCooldown = 0;
        }
        else
        {
            //wait a bit to retry
            recalcCooldown = 0.25f;
        }
    }

    /// <summary>
    /// Any positive cooldown this small elapses within one tick, so a freed neighbour triggers a
    /// prompt retry, still through the blocked-node check in UpdateAutoMoverSimulation.
    /// </summary>
    public void NodeEventResponder(NodeEvent nodeEvent)
    {
        if(nodeEvent == NodeEvent.BecameUnoccupied)
        {
            recalcCooldown = 0.0001f;
        }

        UnregisterFromNodeEvents();
    }

    public void UnregisterFromNodeEvents()
    {
    }

    /// <summary>
    /// Sets nextPathNode by trying directions in priority order and returning on the first that
    /// TryAddNode accepts. The order is active sorter, splitter and pusher overlays whose filters
    /// match, then straight ahead, the node's one-way direction, a chute spawn direction, side
    /// turns, pipe or chute reversals, and finally a jump through a paired pipe transmitter.
    /// lockDir holds one direction excluded from the later tries.
    /// </summary>
    public bool TryAddNextAutoNode()
    {
        if (null == occupiedNode)
        {
            Debug.LogError("Null occupied node, remove from game");
            RemoveFromGame(true);
            return true;
        }

        MoveDir lockDir = MoveDir.None;

        Structure structure = occupiedNode.cachedOverlayStructure;
        // A matching item on an active sorter may only go the sorter's way, and that result is
        // returned even when it fails. A non-matching item is barred from that way through
        // lockDir.
        if(null != structure && structure.type == StructureType.Sorter && ((PathLogicStructure)structure).activeState.value)
        {
            var filter = ((PathLogicStructure)structure).itemFilter.value;

            bool filterMatched = MeetsAgentFilterReqirement(filter);

            if (filterMatched)
            {
                var requireOutlet = occupiedNode.RequiresOutletForDirectionPush();
                return TryAddNode(occupiedNode, structure.facingMoveDir, requireOutlet);
            }
            else
            {
                lockDir = structure.facingMoveDir;
            }
        }

        // Round robin over outlets. With maxDirections 4 and nextOutletDirection 2, indices 2, 3,
        // 0 and 1 are tried, skipping the one behind the splitter. Success at 3 stores 0 for the
        // next item. If no outlet accepts, the item gets no other option.
        if (null != structure && structure.type == StructureType.Splitter && ((Splitter)structure).activeState.value)
        {
            var splitter = (Splitter)structure;
            var filter = ((Splitter)structure).itemFilter.value;

            if (MeetsAgentFilterReqirement(filter))
            {
                for (int i = 0; i < splitter.maxDirections; i++)
                {
                    var rotateIdx = (splitter.nextOutletDirection + i) % splitter.maxDirections;

                    if(splitter.maxDirections == 4 && rotateIdx == GridData.Inverse(splitter.facingDir))
                    {
                        //a 4 way splitter doesn't output directly behind it
                        continue;
                    }

                    var candidateMoveDir = GridData.moveDirections[rotateIdx];
                    var requireOutlet = occupiedNode.RequiresOutletForDirectionPush();

                    if (TryAddNode(occupiedNode, candidateMoveDir, requireOutlet))
                    {
                        splitter.nextOutletDirection = (rotateIdx + 1) % splitter.maxDirections;
                        return true;
                    }
                }

                return false;
            }
        }

        // Only matching items are pushed. If the push fails, the facing direction is locked so the
        // fallbacks below try other ways. Non-matching items fall through without a lock.
        if (null != structure && structure.type == StructureType.Pusher && ((PathLogicStructure)structure).activeState.value)
        {
            var filter = ((PathLogicStructure)structure).itemFilter.value;

            if (MeetsAgentFilterReqirement(filter))
            {
                var requireOutlet = occupiedNode.RequiresOutletForDirectionPush();
                if (TryAddNode(occupiedNode, structure.facingMoveDir, requireOutlet))
                {
                    return true;
                }
                else
                {
                    lockDir = structure.facingMoveDir;
                }
            }
        }

        // Carrying on straight is preferred unless that way is locked.
        if(moveDir != lockDir && moveDir != MoveDir.None && TryAddNode(occupiedNode, moveDir))
        {
            return true;
        }

        // A set one-way direction is the only remaining try; failing it returns false even when
        // side turns are open.
        if (occupiedNode.specifiedOneWayDirection != MoveDir.None && occupiedNode.specifiedOneWayDirection != lockDir && occupiedNode.specifiedOneWayDirection != moveDir)
        {
            if (TryAddNode(occupiedNode, occupiedNode.specifiedOneWayDirection))
            {
                return true;
            }
            else
            {
                //reason: prioritize delivery to one way button, even if full
                return false;
            }
        }

        // Items being spawned in a chute try its spawn direction, unless that reverses their
        // current direction, without requiring an outlet.
        if (isBeingSpawned && occupiedNode.navPathType == NavPathType.Chute)
        {
            var chute = occupiedNode.GetPathStructure();
            if (chute.type == StructureType.Chute)
            {
                var spawnDir = ((Chute)chute).SpawnMoveDirection();

                if(spawnDir != MoveDir.None && spawnDir != GridData.InverseMove(moveDir))
                {
                    if(TryAddNode(occupiedNode, spawnDir, false))
                    {
                        return true;
                    }
                }

            }
        }

        // Only mana pipe nodes try every direction when the mover has none.
        if (moveDir == MoveDir.None)
        {
            //must be a pipe agent
            //try any direction
            if (occupiedNode.navPathType == NavPathType.ManaPipe)
            {
                foreach (var dir in GridData.moveDirections)
                {
                    if (TryAddNode(occupiedNode, dir))
                    {
                        return true;
                    }
                }
            }
        }
        else if(moveDir == MoveDir.Up || moveDir == MoveDir.Down)
        {
            // For vertical movement, each MoveDir value from 0 up to maxPipeDirs − 1 is tried,
            // skipping the current and locked ones.
            for (int i = 0; i < GameManager.maxPipeDirs; i++)
            {
                var candidateDir = (MoveDir)i;
                if (candidateDir == moveDir || candidateDir == lockDir)
                {
                    continue;
                }
                if (TryAddNode(occupiedNode, candidateDir))
                {
                    return true;
                }
            }
        }
        else
        {
            // Horizontal movers try the clockwise turn, then the counter-clockwise turn. Reversing
            // is left to the pipe and chute cases below.
            var tryClockwise = GridData.RotateMoveDir(moveDir, 1);
            if (tryClockwise != lockDir && TryAddNode(occupiedNode, tryClockwise))
            {
                return true;
            }

            var tryCounterClockWise = GridData.RotateMoveDir(moveDir, -1);
            if (tryCounterClockWise != lockDir && TryAddNode(occupiedNode, tryCounterClockWise))
            {
                return true;
            }
        }

        // On mana pipes the mover tries its reverse unless locked, then Up and Down, which ignore
        // lockDir.
        if (occupiedNode.navPathType == NavPathType.ManaPipe)
        {
            var reverse = GridData.InverseMove(moveDir);
            if (reverse != lockDir && TryAddNode(occupiedNode, reverse))
            {
                return true;
            }

            if (TryAddNode(occupiedNode, MoveDir.Up))
            {
                return true;
            }

            if (TryAddNode(occupiedNode, MoveDir.Down))
            {
                return true;
            }
        }
        else if(occupiedNode.navPathType == NavPathType.Chute && currentMoveSpeed == 0 && CurrentSlope() > 0)
        {
            //items at rest, unpressed, update pathing toward reverse dir in case someone changed our circumstances
            var reverse = GridData.InverseMove(moveDir);
            if (reverse != lockDir && TryAddNode(occupiedNode, reverse))
            {
                return true;
            }
        }

        // As the last resort the mover jumps to the transmitter's paired node, but only if that
        // node is free and has some accepted exit. Occupation then moves there and pipe items
        // recompute their display layer.
        if (occupiedNode.navPathType == NavPathType.ManaPipe && occupiedNode.cachedOverlayStructure is PipeItemTransmitter)
        {
            PipeItemTransmitter transmitter = (PipeItemTransmitter)occupiedNode.cachedOverlayStructure;

            if (CanTransferToPairedConnector(transmitter) == TransmissionResult.Success)
            {
                NavData pairedNode = transmitter.pairedConnector.cachedNavNode;

                if (null != pairedNode && false == pairedNode.isOccupied)
                {
                    foreach (MoveDir dir in GridData.moveDirections)
                    {
                        if (TryAddNode(pairedNode, dir))
                        {
                            TransitionToOccupiedNode(pairedNode);

                            if (this is ManaPipeItem)
                            {
                                ((ManaPipeItem)this).CalcLayerVisibility();
                            }

                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only checks that a paired connector exists; ManaPipeItem adds a per-item check.
    /// </summary>
    public virtual TransmissionResult CanTransferToPairedConnector(PipeItemTransmitter source)
    {
        if (null == source || null == source.pairedConnector)
        {
            return TransmissionResult.NoPairedConnector;
        }

        return TransmissionResult.Success;
    }

    public bool TryAddNode(NavData originNode, MoveDir dir)
    {
        return TryAddNode(originNode, dir, true);
    }

    /// <summary>
    /// Checks outlets, the neighbour's existence, navigability out and in, then blockers, and on
    /// success sets only nextPathNode. For a PhysicalItemMover facing a building, the result is
    /// instead whether the whole stack was deposited, and nextPathNode is left unchanged.
    /// </summary>
    public bool TryAddNode(NavData originNode, MoveDir dir, bool requireOutlet)
    {
        if(dir == MoveDir.None)
        {
            return false;
        }

        // With requireOutlet false, both outlet checks are skipped.
        if (requireOutlet && null != originNode.cachedPathStructure)
        {
            //if we aren't allowed to reverse, do not work towards dir if we are not going in that direction
            AgentPath agentPath = originNode.cachedPathStructure;
            if (isBeingSpawned)
            {
                // A spawning item inside a chute whose inlet faces back along its direction uses
                // the chute's local turn rules. Other spawning items only need an outlet facing
                // dir.
                if(agentPath is Chute && agentPath.HasPathInletFacing(GridData.InverseMove(moveDir)))
                {
                    if(false == agentPath.IsLocalPathOutletForMoveDir(moveDir, dir))
                    {
                        return false;
                    }
                }
                else if (false == agentPath.HasPathOutletFacing(dir))
                {
                    return false;
                }
            }
            else if (false == agentPath.IsLocalPathOutletForMoveDir(moveDir, dir))
            {
                return false;
            }
        }

        var candidateNode = originNode.GetNeighbor(dir);
        if (null == candidateNode)
        {
            return false;
        }

        if (requireOutlet && false == originNode.IsNavigableDirectionOut(dir))
        {
            return false;
        }

        if (false == candidateNode.IsNavigableDirectionIn(dir))
        {
            return false;
        }

        if (candidateNode.isBuildingObstructed && type == ItemType.PhysicalItemMover)
        {
            Building building = candidateNode.parentBlock.obstructingBuilding;

            for (int idx = 0; idx < building.accessPoints.Count; idx++)
            {
                //check for a local obstructed out node, refuse to go that way if so
                var point = building.accessPoints[idx];
                // Leaving through one of the building's Out access nodes is refused unless that
                // node has a one-way direction.
                if (originNode == point.accessNode && point.accessType == AccessType.Out)
                {

                    //a building cannot block a one way agent from leaving(reversing through dest) 
                    //unless the building is the agents ultimate destination node
                    //But don't test the specifiedOneWayDirection here      
                    if (point.accessNode.specifiedOneWayDirection == MoveDir.None)
                    {
                        return false;
                    }
                }

            }

            return TryDepositInto(building);
        }
        else if(candidateNode.navModifier == NavModifier.GateBlocked)
        {
            return false;
        }
        else if (candidateNode.navModifier == NavModifier.OverheadBlocked)
        {
            return false;
        }
        else if (candidateNode.isOccupied)
        {
            return false;
        }
        else if (candidateNode.isQueuedForReAssess)
        {
            return false;
        }
        else if(false == IsCompatibleWithPotentialNextNode(candidateNode))
        {
            return false;
        }

        nextPathNode = candidateNode;

        return true;
    }

    /// <summary>
    /// Places a freshly output item on its already-set occupied node as a segment from originNode
    /// (or from the node itself when null). moveDir comes from the node's one-way direction and
    /// pathIndex starts at 1. The transform is snapped and the node is told the agent entered. With
    /// no occupied node it does nothing.
    /// </summary>
    public void InitializeFromOutput(NavData originNode)
    {
        if (null == occupiedNode)
        {
            return;
        }

        if (null != originNode)
        {
            lastPathNode = originNode;
        }
        else
        {
            lastPathNode = occupiedNode;
        }

        nextPathNode = occupiedNode;
        SetTerrainNode(occupiedNode);
        moveDir = occupiedNode.specifiedOneWayDirection;

        pathState = PathfindState.Valid;
        moveState = MoveState.Moving;

        pathIndex = 1;

        MoveTo(PositionForCurrentProgress(), RotationForCurrentProgress());

        occupiedNode.OnAgentEntered(this);
    }

    public override void TestRepositionToNewAltNode()
    {
        if (null != occupiedNode.altNode)
        {
            // Only east-west movers switch to the alternate node.
            if (this.moveDir == MoveDir.E || this.moveDir == MoveDir.W)
            {
                TransitionToOccupiedNode(occupiedNode.altNode);
            }
        }
    }

    /// <summary>
    /// An active Blocker rejects items that match its filter, and an active Filter rejects items
    /// that do not. Any other overlay, or none, accepts.
    /// </summary>
    public virtual bool IsCompatibleWithPotentialNextNode(NavData node)
    {
        Structure leadingStructure = node.GetOverlayStructure();
        if (null != leadingStructure)
        {
            if (leadingStructure.type == StructureType.Blocker)
            {
                var blocker = (PathLogicStructure)leadingStructure;

                var filterType = blocker.itemFilter.value;
                if (blocker.activeState.value && MeetsAgentFilterReqirement(filterType))
                {
                    return false;
                }
            }
            else if (leadingStructure.type == StructureType.Filter)
            {
                var filter = (PathLogicStructure)leadingStructure;

                var containedType = filter.itemFilter.value;
                if (filter.activeState.value && false == MeetsAgentFilterReqirement(containedType))
                {
                    return false;
                }
            }
        }

        return true;
    }

    protected void DebugDrawPosition(float duration)
    {
        Debug.DrawLine(transform.position, transform.position + new Vector3(0, 2, 0), Color.green, duration);
    }

    /// <summary>
    /// Green line shows the travel direction raised by the slope; during the first half of a
    /// segment, a yellow line also points at the terrain node.
    /// </summary>
    private void DebugDrawSlope()
    {
        var slope = CurrentSlope();
        Vector3 start = transform.position + Vector3.up;
        Vector3 end = transform.position + Vector3.up + GridPos.VectorForBlockDir(moveDir);
        end = new Vector3(end.x, end.y + slope, end.z);

        Debug.DrawLine(start, end, Color.green, 1);
        
        if(progressToNextNodePosition < 0.5f)
        {
            Debug.DrawLine(start, terrainNode.position.Vector, Color.yellow, 1);
        }
    }

    public override void ResetState()
    {
        // Cleared before the base reset.
        isBeingSpawned = false;
        base.ResetState();
    }

    /// <summary>
    /// Slope as the mover sees it along moveDir. During the first half of the segment it is the
    /// current terrain node's slope toward the next node. From halfway on, it is the next node's
    /// slope back toward us, negated, so an entry of 0.3 there gives −0.3. With no direction or a
    /// missing node it returns 0, logging the missing node.
    /// </summary>
    protected float CurrentSlope()
    {
        if (moveDir == MoveDir.None)
        {
            return 0;
        }

        if (null == terrainNode)
        {
            Debug.LogError("CurrentSlope: Null terrainNode on " + this + " " + targetID);
            return 0;
        }

        if (null == nextPathNode)
        {
            Debug.LogError("CurrentSlope: Null nextPathNode on " + this + " " + targetID);
            Debug.Break();
            return 0;
        }

        var directionCardinalIdx = GridPos.CardinalIndexForMoveDir(moveDir);

        if (progressToNextNodePosition < 0.5f)
        {
            return terrainNode.pathSlopes[directionCardinalIdx];
        }
        else
        {
            var nextDirectionCardinalIdx = GridData.Inverse(directionCardinalIdx);
            return nextPathNode.pathSlopes[nextDirectionCardinalIdx] * -1;
        }
    }
}
