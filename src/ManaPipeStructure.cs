using UnityEngine;

/// <summary>
/// A structure on a pipe layer that connects the pipes to the world: it finds the building beneath
/// it and, for transmitters, the matching connector on the other layer of its column.
/// </summary>
public class ManaPipeStructure : Structure
{
	public Building columnBuilding;

	protected override void OnCreatedFromCursor(StructureType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		BlockManager.Instance.TryQueueMetadata(block.Position);
	}

	public override void CalcNeighborMetadata()
	{
		base.CalcNeighborMetadata();
	}

	/// <summary>
	/// Finds the building standing in this column and, for a transmitter, pairs it with the
	/// first free transmitter of the same type on another layer of the column.
	/// </summary>
	public virtual void ScanConnections()
	{
		if (null == block)
			return;
		GridPos p = block.Position;
		columnBuilding = BlockManager.TerrainBuilding(p.x, p.z);

		PipeItemTransmitter self = this as PipeItemTransmitter;
		if (null == self || null != self.pairedConnector)
			return;
		int ground = BlockManager.Instance.GetTerrainGlobalMinY(p.x, p.z);
		int[] layers = { GridPos.manaLayer, GridPos.omniLayer, ground, ground + 1, ground + 2 };
		foreach (int y in layers)
		{
			if (y == p.y)
				continue;
			Block b = BlockManager.Instance.GetBlock(new GridPos(p.x, y, p.z));
			if (null == b)
				continue;
			PipeItemTransmitter other = b.overlayStructure as PipeItemTransmitter;
			if (null != other && other.type == type && null == other.pairedConnector)
			{
				self.pairedConnector = other;
				other.pairedConnector = self;
				other.UpdateDisplay();
				return;
			}
		}
	}

	public virtual void ClearAllEntityLinks()
	{
		columnBuilding = null;
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		ClearAllEntityLinks();
		base.RemoveFromGame(updateMetadata);
	}
}
