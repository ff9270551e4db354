/// <summary>
/// A logic piece lying on a belt or path that acts on passing items of its filter: sorters,
/// pushers, blockers and filters. A logic value switches it on or off.
/// </summary>
public class PathLogicStructure : LogicStructure
{
	public PropertyItem<ItemType> itemFilter;

	protected override void Awake()
	{
		base.Awake();
		activeState = new PropertyItem<bool>(OnPropertyChanged);
		activeState.InitializeValue(true);
		itemFilter = new PropertyItem<ItemType>(OnFilterChanged);
	}

	void OnFilterChanged()
	{
		if (null != block)
			BlockManager.Instance.UpdateMetadataNear(block);
	}

	public override ItemType PathFilter()
	{
		return itemFilter.value;
	}

	public override void ReceiveValue(float valueToProcess)
	{
		activeState.ChangeValue(IsTrue(valueToProcess));
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddItem("itemFilter", itemFilter.value);
	}

	protected override void LoadFromData(StructureData data)
	{
		if (data.HasProperty("itemFilter"))
			itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
		base.LoadFromData(data);
	}
}
