using UnityEngine;

/// <summary>
/// A farm. Besides its crops it waters and fertilises the farm tiles in its reach.
/// </summary>
public class Farm : Building
{
	public override void OnCrafted(RecipeInstance ri)
	{
		foreach (ItemCount ic in ri.outputs)
		{
			if (ic.itemType == ItemType.UtilityApplyWater || ic.itemType == ItemType.UtilityApplyFertilizer)
				ApplyToFarmTiles(ic.itemType, ic.count);
		}
		base.OnCrafted(ri);
	}

	/// <summary>
	/// Tops up the emptiest farm tiles in range, one unit per tile.
	/// </summary>
	void ApplyToFarmTiles(ItemType utility, int count)
	{
		int r = AreaOfEffectRadius(type);
		GridPos c = block.Position;
		for (int dx = -r; dx <= r && count > 0; dx++)
		{
			for (int dz = -r; dz <= r && count > 0; dz++)
			{
				int x = c.x + dx;
				int z = c.z + dz;
				Block b = BlockManager.Instance.GetBlock(new GridPos(x, BlockManager.Instance.GetTerrainGlobalMinY(x, z), z));
				if (null == b || !(b.structure is FarmTile))
					continue;
				FarmTile tile = (FarmTile)b.structure;
				ProgressValueCounter amount = utility == ItemType.UtilityApplyWater ? tile.waterAmount : tile.fertilizerAmount;
				if (amount.currentValue <= 0f)
				{
					amount.ModifyValue(amount.maxValue);
					count--;
				}
			}
		}
	}
}
