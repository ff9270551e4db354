/*
 * Pipe connector that can pair with one other transmitter, spawn mana pipe items onto its own nav
 * node, and report whether a transfer to its partner is allowed. Pairing is two-sided. Clearing
 * links unpairs both ends and queues both positions for nav reassessment, and the display shows
 * the circle connector according to pairing and layer.
 */
using UnityEngine;

public class PipeItemTransmitter : ManaPipeStructure {
    // The paired input or output we will transfer items or mana to.
    public PipeItemTransmitter pairedConnector;
    public MeshRenderer circleConnector;
    public MeshRenderer forwardConnector;
    public MeshRenderer rearConnector;
    public SpriteRenderer forwardDirectionalSprite;
    public SpriteRenderer rearDirectionalSprite;
    /// <summary>
    /// Set when the structure is placed from the cursor. It is not read within this class.
    /// </summary>
    protected bool queueDefaultAccessAssignment;

    protected override void OnCreatedFromCursor(StructureType type)
    {
        base.OnCreatedFromCursor(type);
        queueDefaultAccessAssignment = true;
        ScanConnections();
    }
    /// <summary>
    /// Links are cleared before scanning, so the old pairing, including the partner's
    /// back-reference, is gone before ScanConnections runs. UpdateDisplay then reflects the result
    /// of that scan.
    /// </summary>
    public override void CalcNeighborMetadata()
    {
        base.CalcNeighborMetadata();

        ClearAllEntityLinks();
        ScanConnections();
        UpdateDisplay();
    }
    /// <summary>
    /// Production needs a cached nav node, and that node must be unoccupied.
    /// </summary>
    public bool CanProduce()
    {
        NavData node = cachedNavNode;
        if (null == node)
        {
            return false;
        }

        return false == node.isOccupied;
    }

    public void Produce(ItemType itemToProduce)
    {
        NavData node = cachedNavNode;
        if (null == node)
        {
            return;
        }
        // MoveDir.None leaves the new item without an initial direction.
        Produce(itemToProduce, node, MoveDir.None);

    }

    public override void ScanConnections()
    {
        base.ScanConnections();
    }

    /// <summary>
    /// On layers at or below minOverlayLayer the circle is shown only while paired. Above that
    /// layer it is always shown.
    /// </summary>
    public override void UpdateDisplay()
    {
        base.UpdateDisplay();
        // Turn circle connector on and off - don't use it for entity transfers on overlay levels
        if (this.block.Position.y <= GridPos.minOverlayLayer)
        {
            this.circleConnector.gameObject.SetActive(null != pairedConnector);
        }
        else
        {
            this.circleConnector.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Spawns a pipe item at the node, loads it with the item and fires the inventory-change
    /// notification. It then gives the item full charge on no overlay layer, marks it as spawning
    /// and sets its direction before starting it. The created conveyor must be a ManaPipeItem or
    /// the cast throws.
    /// </summary>
    public void Produce(ItemType itemToProduce, NavData node, MoveDir moveDir)
    {
        if (false == CanProduce())
        {
            Debug.LogError("Mana producer produced even though no space to produce?");
            return;
        }
        ItemConveyor item = AgentManager.Instance.CreateConveyor(ItemType.ManaPipeItem, node.position);
        item.inventory.AddItem(itemToProduce);
        item.OnInventoryChanged(InventoryChangeMode.Add);
        ManaPipeItem cart = (ManaPipeItem)item;
        cart.chargeRemaining = 1f;
        cart.navigationLayer = StructureOverlayLayer.None;
        cart.ConfigureForInventory();
        cart.isBeingSpawned = true;
        item.moveDir = moveDir;
        cart.RunAutomatically();
    }

    public override void ClearAllEntityLinks()
    {
        base.ClearAllEntityLinks();

        // Cache a nav evaluation here
        if (null != pairedConnector)
        {
                // Avoid stalled nav when pairing/unpairing in opposite directions
                BlockManager.Instance.navAssessmentQueue.Add(block.Position);
                BlockManager.Instance.navAssessmentQueue.Add(pairedConnector.block.Position);

                // The partner's back-reference is cleared before this side's own, while
                // pairedConnector still points to the partner.
                pairedConnector.pairedConnector = null;

                pairedConnector = null;
        }
    }

    public virtual bool CanTransmit()
    {
        return true;
    }

    public virtual bool CanReceive()
    {
        return true;
    }

    public virtual bool CanTransmitItem(ItemType testItem)
    {
        return true;
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure is reported. An unpaired connector returns
    /// NoPairedConnector before any type check. Receive is tested on this connector and transmit on
    /// the partner. With the base virtual methods all returning true, only a missing partner or a
    /// type mismatch fail in this class.
    /// </summary>
    public TransmissionResult CanTransferToPairedConnector(ItemType t)
    {
        if (null == this.pairedConnector)
        {
            return TransmissionResult.NoPairedConnector;
        }
        if (pairedConnector.type != this.type)
        {
            return TransmissionResult.ConnectorTypeMismatch;
        }
        if (false == CanTransmitItem(t) || false == pairedConnector.CanTransmitItem(t))
        {
            return TransmissionResult.ItemFilterRestricted;
        }
        if (false == CanReceive())
        {
            return TransmissionResult.CanNotReceive;
        }
        if (false == pairedConnector.CanTransmit())
        {
            return TransmissionResult.CanNotTransmit;
        }
        return TransmissionResult.Success;
    }
}
