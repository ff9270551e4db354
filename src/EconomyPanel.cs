/*
 * Adds to the inspection panel's coin value a signed sum of the recent transactions in that coin,
 * and while a game is running refreshes the production display every frame; the economy hotkey
 * closes the panel.
 */
using System.Collections.Generic;

/// <summary>
/// Coins held, each with what was earned or spent in the last economy interval.
/// </summary>
public class EconomyPanel : InspectionPanel
{
    protected override string ValueText(ItemType t)
    {
        // Sums every recent log of this coin type, so logs of +5 and -3 give 2; a null list leaves
        // the change at 0.
        int change = 0;
        List<CoinTransactionLog> recent = EconomyTracker.RecentTransactions();
        if (null != recent)
        {
            foreach (CoinTransactionLog log in recent)
            {
                if (log.coinType == t)
                {
                    change += log.coinAmount;
                }
            }
        }
        return string.Format("{0} ({1})", base.ValueText(t), TextDisplay.SignedInt(change));
    }

    void Update()
    {
        if (GameManager.Instance.gameState == GameState.InGame)
        {
            UpdateProductionDisplay();
        }
    }

    public override void CheckModalHotkeys()
    {
        if (CustomCursor.Instance.userInput.gameActionSet.EconomyMenu.WasPressed)
        {
            Hide();
        }
    }
}
