/// <summary>
/// Command behaviour that fetches the items a target asks for from a provider and brings them to
/// it: a pick-up whose drop-off is the supplied target.
/// </summary>
[System.Serializable]
public class SupplyItem : PickUpItem
{
	public static SupplyItem CreateSupplyItem()
	{
		SupplyItem supplyItem = UnityEngine.ScriptableObject.CreateInstance<SupplyItem>();
		supplyItem.moveItemTarget = new TargetData();
		supplyItem.type = BehaviorType.SupplyItem;
		supplyItem.category = BehaviorCategory.Command;
		supplyItem.title = "Supply";
		supplyItem.OnCreated();
		return supplyItem;
	}
}
