/// <summary>
/// One coin payment or charge, tagged with the target that caused it (0 for the player).
/// </summary>
public class CoinTransactionLog
{
	public uint targetID;
	public ItemType coinType;
	public int coinAmount;

	public CoinTransactionLog(uint targetID, ItemType coinType, int coinAmount)
	{
		this.targetID = targetID;
		this.coinType = coinType;
		this.coinAmount = coinAmount;
	}
}
