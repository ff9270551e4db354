/// <summary>
/// Coin income per minute, averaged over the recent economy snapshots.
/// </summary>
public class ProductionChartPanel : InspectionPanel
{
    protected override string ValueText(ItemType t)
    {
        return TextDisplay.SignedInt(EconomyTracker.GetHistory(t).AveragePerMinute());
    }

    public override void CheckModalHotkeys()
    {
        if (CustomCursor.Instance.userInput.gameActionSet.ProductionMenu.WasPressed)
        {
            Hide();
        }
    }
}
