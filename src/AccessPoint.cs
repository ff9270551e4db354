/*
 * Each access point on a building stores a grid offset and facing relative to its parent building.
 * It converts them to world coordinates and links itself to the nav node in front of it, which
 * gives agents a way to reach it. RecalcNavLink subscribes to that node's destroy delegate. When
 * the node is destroyed, the point drops the link and adds itself to the block manager's metadata
 * queue. CalcWorldPos has to run before RecalcNavLink, because the link lookup reads worldPosition
 * and worldFacingDir.
 */
using UnityEngine;

public struct ItemTargetPair
{
    public ItemType itemType;
    public SlotType accessType;

    public ItemTargetPair(ItemType itemType, SlotType accessType)
    {
        this.itemType = itemType;
        this.accessType = accessType;
    }
}

public class AccessPoint
{
    public Building parentBuilding;

    public GridPos offset;

    public GridPos worldPosition;

    public int localFacingDir;

    public int worldFacingDir;

    public int index;

    public Vector3 worldVector;

    public bool isMerchant;

    public bool isNavigable;

    public NavData accessNode;

    public AccessType accessType;

    public AccessPointIndicator indicator;

    public PreviewTile previewTile;

    public AccessPoint()
    {
    }

    /// <summary>
    /// The item argument is not stored. offsetY becomes the z component of the grid offset, and y
    /// is fixed at 0.
    /// </summary>
    public AccessPoint(AccessType accessType, ItemType item, int facingDir, int offsetX, int offsetY)
    {
        localFacingDir = facingDir;
        offset = new GridPos(offsetX, 0, offsetY);
        this.accessType = accessType;
    }

    public void CalcWorldPos(GridPos origin, int parentFacingDir)
    {
        // The local offset is rotated by the parent's facing before it is added to origin, so one
        // offset definition works for every building rotation.
        worldPosition = origin.Offset(offset.Rotated(parentFacingDir));
        worldVector = worldPosition.WorldVector;
        worldFacingDir = GridData.Rotate(localFacingDir, parentFacingDir);
    }

    public bool Provides()
    {
        return accessType == AccessType.Out || accessType == AccessType.InOut;
    }

    public bool Accepts()
    {
        return accessType == AccessType.In || accessType == AccessType.InOut;
    }

    public void RemoveNodeDestroyResponder()
    {
        if (null != accessNode)
        {
            accessNode.nodeDestroyDelegate -= new NavData.NodeDestroyDelegate(OnAccessNodeDestroyed);
        }
    }

    public void OnAccessNodeDestroyed()
    {
        if (null != accessNode)
        {
            // Unsubscribe before clearing the field, because RemoveNodeDestroyResponder only
            // detaches from the node still held in accessNode.
            RemoveNodeDestroyResponder();
            accessNode = null;
        }
        // The point is queued even if it held no node.
        BlockManager.Instance.accessPointMetadataQueue.Add(this);
    }

    public void RecalcNavLink()
    {
        // Detaching from the old node first stops stale callbacks. Without it, repeated calls
        // would also stack subscriptions on the same node.
        RemoveNodeDestroyResponder();
        // Finds the nav node one step out in the facing direction, then takes that node's neighbor
        // in the inverse direction. The result is null if either lookup comes back empty.
        NavData navData = NavManager.Instance.GetData(worldPosition.Offset(worldFacingDir));
        accessNode = ((!(null != navData)) ? null : navData.navNeighbors[GridData.Inverse(worldFacingDir)]);
        isNavigable = null != accessNode;
        if (null != accessNode)
        {
            accessNode.nodeDestroyDelegate += new NavData.NodeDestroyDelegate(OnAccessNodeDestroyed);
        }
        if (null != indicator)
        {
            indicator.RecalcNavLink();
        }
    }

    public override string ToString()
    {
        return "Access:" + parentBuilding + " at:" + worldPosition + " type:" + accessType + " node:" + accessNode + " nav:" + isNavigable;
    }

    public PreviewTile AccessPreview()
    {
        PreviewTile previewTileUnpooled = TileHighlightManager.Instance.GetPreviewTileUnpooled();
        previewTileUnpooled.LoadAccessPoint(this);
        return previewTileUnpooled;
    }

    public Quaternion IconRotation()
    {
        // The icon is rotated to the inverse of worldFacingDir, not to the facing itself.
        return GridData.RotationForDir(GridData.Inverse(worldFacingDir));
    }
}
