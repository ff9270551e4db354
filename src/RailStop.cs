/// <summary>
/// A rail piece where carts load from (In) or unload into (Out) the building beside it.
/// </summary>
public class RailStop : Rail
{
	public PropertyItem<AccessType> accessType;

	protected override void Awake()
	{
		base.Awake();
		accessType = new PropertyItem<AccessType>();
		accessType.InitializeValue(AccessType.InOut);
	}

	/// <summary>
	/// The building the stop serves, beside it on a side the rail does not run to.
	/// </summary>
	public Building ServedBuilding()
	{
		for (int d = 0; d < GridData.cardinalMax; d++)
		{
			Block b = HasPathOutletFacing((MoveDir)d) ? null : block.NeighborBlock(d);
			if (null != b && null != b.GetBuilding())
				return b.GetBuilding();
		}
		return null;
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddProperty("access", accessType.value.ToString());
	}

	protected override void LoadFromData(StructureData data)
	{
		base.LoadFromData(data);
		AccessType a = accessType.value;
		data.TryGetEnumProperty("access", ref a);
		accessType.InitializeValue(a);
	}
}
