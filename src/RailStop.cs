/// <summary>
/// A stop on a rail where carts load from (In) or unload into (Out) the building beside it.
/// </summary>
public class RailStop : Structure
{
	public PropertyItem<AccessType> accessType;

	protected override void Awake()
	{
		base.Awake();
		accessType = new PropertyItem<AccessType>();
		accessType.InitializeValue(AccessType.InOut);
	}

	/// <summary>
	/// The building the stop serves, on the side it faces.
	/// </summary>
	public Building ServedBuilding()
	{
		Block b = block.NeighborBlock(facingDir);
		return null != b ? b.GetBuilding() : null;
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
