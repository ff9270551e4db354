/*
 * Carries mana or an item through pipe nodes as an AutoMover confined to nodes of the ManaPipe
 * path type. At a ManaConnector it can attach to a charge target; while attached,
 * UpdateWhileAtTarget lets activeConsumer disperse its charge until it reaches 0, then turns the
 * cargo into its depleted form and detaches. At an OmniConnector it deposits into the connector's
 * building instead. Its sprite, material and visibility follow the grid layer of its node, and it
 * removes itself once a removal empties its inventory.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using static FogOfWar;

[SelectionBase]
public class ManaPipeItem : AutoMover
{
    public SpriteRenderer spriteRender;
    /// <summary>
    /// Saved and loaded as "charge". It also tints the sprite from grey at 0 to white at 1, and
    /// Color.Lerp clamps values outside that range.
    /// </summary>
    public float chargeRemaining;

    //source of energy to slowly deplete
    public ManaConnector activeConsumer;

    //mana, omni, or transition
    public StructureOverlayLayer navigationLayer;

    /// <summary>
    /// Last path structure type seen by CalcLayerVisibility; ManaPipe selects the mana-energy
    /// sprite, any other type the plain item sprite.
    /// </summary>
    public StructureType fixedPipePathType;

    public ItemType carriedItem;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void LoadFromData(AgentData data)
    {
        base.LoadFromData(data);

        chargeRemaining = data.FloatProperty("charge");

        ConfigureForInventory();

        // A pipe saved while attached tries to reattach. If it cannot, it re-enters pathing as
        // PendingPath.
        if(moveState == MoveState.ReachedTarget)
        {
            //there should be an attached consumer or receiver
            Structure overlayStructure = occupiedNode.parentBlock.overlayStructure;
            if (null != overlayStructure && overlayStructure is ManaConnector)
            {
                if(false == ((ManaConnector)overlayStructure).TryAttachPipeItem(this))
                {
                    Debug.LogWarning("On load: Couldn't attach pipe item " + occupiedNode + " setting move state to PendingPath");
                    moveState = MoveState.PendingPath;
                }
            }
        }
    }

    public override AgentData GetData()
    {
        AgentData data = base.GetData();
        data.AddFloat("charge", chargeRemaining);
        return data;
    }

    public override void OnMoveDirChanged()
    {
    }

    public override void RecalcSpeed()
    {
        RecalcMoveSpeedForTerrain();
    }

    /// <summary>
    /// Refreshes carriedItem from the inventory before tinting and layer selection, which both read
    /// it.
    /// </summary>
    public override void ConfigureForInventory()
    {
        carriedItem = inventory.AnyItem();
        spriteRender.color = Color.Lerp(Color.grey, Color.white, chargeRemaining);

        CalcLayerVisibility();
    }

    public void UpdateParticleState()
    {

    }

    /// <summary>
    /// use after position and pathing changes to decide what layer we should be displayed on
    /// </summary>
    public void CalcLayerVisibility()
    {
        // Without an occupied node the layer stays as it was. Otherwise the node's y picks the
        // omni layer, the mana layer, or terrain for any other height.
        if(null != occupiedNode)
        {
            if(null != occupiedNode.cachedPathStructure)
            {
                fixedPipePathType = occupiedNode.cachedPathStructure.type;
            }

            if (occupiedNode.position.y == GridPos.omniLayer)
            {
                ApplyLayerVisibility(StructureOverlayLayer.Omni);
            }
            else if (occupiedNode.position.y == GridPos.manaLayer)
            {
                ApplyLayerVisibility(StructureOverlayLayer.Mana);
            }
            else
            {
                ApplyLayerVisibility(StructureOverlayLayer.Terrain);
            }
        }
    }

    public void ApplyLayerVisibility(StructureOverlayLayer layer)
    {
        // Sprite and material are only reassigned when the layer actually changes.
        if(layer == navigationLayer)
        {
            return;
        }

        navigationLayer = layer;

        if (fixedPipePathType == StructureType.ManaPipe)
        {
            spriteRender.sprite = IconManager.SpriteForManaEnergy(carriedItem);
        }
        else
        {
            spriteRender.sprite = IconManager.SpriteForItem(carriedItem);
        }

        if (navigationLayer == StructureOverlayLayer.Omni)
        {
            MaterialManager.AssignToOmniOverlaySprite(spriteRender);
            // Overlay layers are visible only while the menu's animation value for that plane is
            // at least 0.
            spriteRender.enabled = Menu.Instance.omniPlaneAnimation >= 0;
        }
        else if (navigationLayer == StructureOverlayLayer.Mana)
        {
            MaterialManager.AssignToManaOverlaySprite(spriteRender);
            spriteRender.enabled = Menu.Instance.manaPlaneAnimation >= 0;
        }
        else
        {
            MaterialManager.AssignToDefaultSprite(spriteRender);
            spriteRender.enabled = true;
        }
    }

    public void SetEnabledLayer(StructureOverlayLayer affectedLayer, bool visibilityState)
    {
        // Only pipes currently drawn on the affected layer change visibility.
        if (navigationLayer == affectedLayer)
        {
            spriteRender.enabled = visibilityState;
        }
    }

    protected override void RecalcMoveSpeedForTerrain()
    {
        // Omni pipe segments use OmniPipeSpeed and every other terrain uses ManaPipeSpeed, both as
        // last set by CalcBeltSpeed.
        if (null != terrainNode && null != terrainNode.cachedPathStructure && terrainNode.cachedPathStructure.type == StructureType.OmniPipe)
        {
            currentMoveSpeed = AutoMover.OmniPipeSpeed;
        }
        else
        {
            currentMoveSpeed = AutoMover.ManaPipeSpeed;
        }
    }

    public override TransmissionResult CanTransferToPairedConnector(PipeItemTransmitter source)
    {
        var baseValue = base.CanTransferToPairedConnector(source);
        if(baseValue != TransmissionResult.Success)
        {
            return baseValue;
        }

        // Adds the transmitter's check that this carried item may be sent.
        return source.CanTransferToPairedConnector(carriedItem);        
    }

    /// <summary>
    /// Returns true when the overlay at the occupied node takes over this item, which makes
    /// RecalcPathFromOccupied stop it at target. A receiver connector triggers a recipe rescan and
    /// reports whether that removed the item. A charge-target connector reports whether it
    /// attached. An omni connector reports whether the deposit succeeded.
    /// </summary>
    public bool TryInterruptFromOverlay()
    {
        Structure structure = occupiedNode.cachedOverlayStructure;
        if(null == structure)
        {
            return false;
        }

        //make sure we're not looking ahead to turn around at a connector
        if(isBeingSpawned || isExitingConnector)
        {
            return false;
        }

        if (structure.enabled && structure is ManaConnector)
        {
            ManaConnector connector = (ManaConnector)structure;
            if(false == connector.CanReceive())
            {
                return false;
            }

            if (null != connector.parentRecevier)
            {
                connector.parentRecevier.ScanForRecipeState(ProductionState.ExternalInputStarved);
                return isBeingRemoved;
            }

            if(null != connector.parentChargeTarget && connector.TryAttachPipeItem(this))
            {
                return true;
            }
        }
        else if (structure is OmniConnector)
        {
            OmniConnector connector = (OmniConnector)structure;
            if(null != connector.destinationBuilding && connector.CanTransmitItem(carriedItem) && connector.CanReceive())
            {
                return TryDepositInto(connector.destinationBuilding);
            }
        }

        return false;
    }

    protected override void UpdateWhileAtTarget()
    {
        // Only an attached consumer drains charge; the sprite is refreshed when TryDisperse
        // reports a change.
        if (null != activeConsumer)
        {
            if(activeConsumer.TryDisperse(this, TimeManager.deltaGameTime))
            {
                ConfigureForInventory();
            }

            if (chargeRemaining <= 0)
            {
                // Conversion comes before detaching so the item repaths carrying its depleted
                // type.
                ConvertToDepleted();
                DetachFromConsumer();
            }
        }
    }

    private void ConvertToDepleted()
    {
        // Slot types are rewritten in place, keeping counts, and carriedItem follows.
        var depleted = Item.DepletedVersion(carriedItem);

        //receiver would have overwritten the data. Use discretion.
        foreach (var slot in inventory.itemSlotList.itemSlots)
        {
            if(slot.filledItemType == carriedItem)
            {
                slot.filledItemType = depleted;
            }
        }
        carriedItem = depleted;

        ConfigureForInventory();
    }

    public void DetachFromConsumer()
    {
        // PendingPath and isExitingConnector are set before repathing so TryInterruptFromOverlay
        // does not reattach the item to the same connector.
        moveState = MoveState.PendingPath;
        isExitingConnector = true;
        RecalcPathFromOccupied();

        if (null != activeConsumer)
        {
            activeConsumer.DetachPipeItem(this);
        }
    }

    public override bool IsCompatibleWithPotentialNextNode(NavData node)
    {
        if(false == base.IsCompatibleWithPotentialNextNode(node))
        {
            return false;
        }
        //just verifying we're on a mana pipe path
        if (node.navPathType != NavPathType.ManaPipe)
        {
            // Confines movement to nodes whose path type is ManaPipe.
            return false;
        }

        return true;
    }

    public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange)
    {
        base.ProcessInventoryChange(pendingInventoryChange);
        if(pendingInventoryChange == InventoryChangeMode.Remove)
        {
            // An item whose removal leaves it empty takes itself out of the game.
            if(inventory.Count() <= 0)
            {
                RemoveFromGame(true);
            }
        }
    }

    public override void ReturnToPool()
    {
        // Returned to the shared mana pipe item pool rather than destroyed.
        AgentManager.Instance.manaPipeItemPool.TryReturnToPool(this);
    }
}
