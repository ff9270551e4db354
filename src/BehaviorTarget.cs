using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A world entity with an inventory that worker behaviours can target: buildings, item sources,
/// agents and conveyed items. Registered with TargetManager under targetID.
/// </summary>
public class BehaviorTarget : WorldEntity
{
    [System.NonSerialized]
    public uint targetID;
    public Inventory inventory;
    public bool isAdjacentTransferAllowed;
    public bool isBeingRemoved;
    public bool isPooled;
    public DataLog dataLog;

    // render attached by item sources, either a child object or an instanced mesh
    public GameObject attachedMeshRender;
    public InstanceHandle instanceHandle;

    private HashSet<ItemType> noItemsAccepted;

    protected override void Awake()
    {
        base.Awake();
        if (null == inventory)
        {
            inventory = new Inventory();
        }
        if (null == dataLog)
        {
            dataLog = GetComponent<DataLog>();
            if (null == dataLog)
            {
                dataLog = gameObject.AddComponent<DataLog>();
            }
        }
    }

    public virtual GridPos TargetPos()
    {
        return BlockManager.ClosestBlockPos(transform.position);
    }

    public virtual NavData TargetNavNode()
    {
        return NavManager.Instance.GetData(TargetPos());
    }

    public virtual Vector3 SelectionOrigin()
    {
        return transform.position;
    }

    public virtual Vector3 CubeHighlightSize()
    {
        return Vector3.one;
    }

    public virtual void UpdateDisplay()
    {
    }

    #region Inventory

    /// <summary>
    /// Runs the change at once, then lets agents waiting on this target try again.
    /// </summary>
    public virtual void OnInventoryChanged(InventoryChangeMode changeMode)
    {
        ProcessInventoryChange(changeMode);
        if (null != AgentManager.Instance && !isBeingRemoved)
        {
            AgentManager.TestAgentsWaitingFor(this);
        }
    }

    public virtual void ProcessInventoryChange(InventoryChangeMode changeMode)
    {
    }

    public virtual void CalcInventoryMetadata()
    {
    }

    public virtual void OnPropertyChanged()
    {
        if (null != AgentManager.Instance && !isBeingRemoved)
        {
            AgentManager.TestAgentsWaitingFor(this);
        }
    }

    /// <summary>
    /// Types a worker may deliver here. The base target accepts nothing.
    /// </summary>
    public virtual HashSet<ItemType> ItemsAccepted()
    {
        if (null == noItemsAccepted)
        {
            noItemsAccepted = new HashSet<ItemType>();
        }
        return noItemsAccepted;
    }

    public virtual bool ShouldSuggestAsDropoff(ItemType itemType)
    {
        return false;
    }

    public virtual bool CanAfford(ItemType itemType, int count)
    {
        return inventory.CountFilter(itemType) >= count;
    }

    /// <summary>
    /// Trigger recipes are paid from this target's own inventory.
    /// </summary>
    public virtual void SpendTriggerItems(ItemList cost)
    {
        foreach (KeyValuePair<ItemType, int> kv in cost.items)
        {
            inventory.RemoveItem(kv.Key, kv.Value);
        }
        OnInventoryChanged(InventoryChangeMode.Remove);
    }

    public void TransferInventoryToPlayer()
    {
        if (inventory.totalItemCount <= 0)
        {
            return;
        }
        GameManager.Instance.AddToShared(inventory.itemList);
        inventory.Clear();
        OnInventoryChanged(InventoryChangeMode.Remove);
    }

    #endregion

    #region Lifecycle

    public virtual void AssessValidityOnMetadataChange()
    {
    }

    public virtual void ResetState()
    {
        isBeingRemoved = false;
        isSelected = false;
        isHighlighted = false;
    }

    public virtual void ReturnToPool()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Agents drop this target from their behaviours and the id is freed. Pooled targets go back to
    /// their pool instead of being destroyed.
    /// </summary>
    public override void RemoveFromGame(bool updateMetadata)
    {
        isBeingRemoved = true;
        if (updateMetadata && null != BuildingManager.Instance)
        {
            BuildingManager.Instance.RemoveBehaviorTarget(this);
        }
        if (null != TargetManager.Instance && TargetManager.Get(targetID) == this)
        {
            TargetManager.Remove(targetID);
        }
        if (isPooled)
        {
            CustomCursor c = CustomCursor.Instance;
            if (null != c && c.selectedWorldEntities.worldEntities.Contains(this))
            {
                c.selectedWorldEntities.RemoveEntity(this);
            }
            isSelected = false;
            isHighlighted = false;
            ReturnToPool();
            return;
        }
        base.RemoveFromGame(updateMetadata);
    }

    #endregion
}
