/*
 * Shows a steam network's producer and consumer counts and how much of its demand the supply
 * covers, refreshing every frame while a network is set; Hide clears the network so Update stops.
 */
using UnityEngine.UI;

/// <summary>
/// Shows the steam network under the cursor: its producers, its consumers and how much of the
/// demand the supply covers.
/// </summary>
public class PowerNetworkInspectorPanel : MenuPanel
{
    public Text summaryText;

    [System.NonSerialized]
    public PowerNetworkManager.PowerNetwork displayedNetwork;

    public void ShowNetwork(PowerNetworkManager.PowerNetwork network)
    {
        if (null == network)
        {
            Hide();
            return;
        }
        displayedNetwork = network;
        Refresh();
        Show();
    }

    void Refresh()
    {
        PowerNetworkManager.PowerNetwork n = displayedNetwork;
        // Supply 3 against demand 4 gives 0.75; surplus caps at 1. With no demand, any supply
        // counts as fully covered, none as zero.
        float covered = n.lastDemand > 0f ? UnityEngine.Mathf.Min(1f, n.lastSupply / n.lastDemand) : (n.lastSupply > 0f ? 1f : 0f);
        summaryText.text = string.Format("{0}: {1}\n{2}: {3}\n{4}",
            TextDisplay.Text("Production"), n.producers.Count, TextDisplay.Text("Power"), n.consumers.Count, TextDisplay.Percent(covered));
    }

    void Update()
    {
        if (null != displayedNetwork)
        {
            Refresh();
        }
    }

    public override void Hide()
    {
        // Cleared first so Update stops refreshing a network no longer shown.
        displayedNetwork = null;
        base.Hide();
    }
}
