using UnityEngine;

/// <summary>
/// Tilled ground for crops. Water and fertiliser on it speed up what grows there; the growing crop
/// drains them (ItemSource.UpdateGrowth).
/// </summary>
public class FarmTile : Structure
{
	public ProgressValueCounter waterAmount;
	public ProgressValueCounter fertilizerAmount;

	protected override void Awake()
	{
		base.Awake();
		waterAmount = new ProgressValueCounter();
		waterAmount.progressType = ItemType.UtilityApplyWater;
		waterAmount.maxValue = 1;
		fertilizerAmount = new ProgressValueCounter();
		fertilizerAmount.progressType = ItemType.UtilityApplyFertilizer;
		fertilizerAmount.maxValue = 1;
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		if (waterAmount.currentValue > 0f)
			data.AddFloat("water", waterAmount.currentValue);
		if (fertilizerAmount.currentValue > 0f)
			data.AddFloat("fertilizer", fertilizerAmount.currentValue);
	}

	protected override void LoadFromData(StructureData data)
	{
		base.LoadFromData(data);
		waterAmount.currentValue = data.FloatProperty("water");
		fertilizerAmount.currentValue = data.FloatProperty("fertilizer");
	}
}
