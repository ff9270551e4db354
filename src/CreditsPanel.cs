/*
 * Fills the credits text in Awake and, when closed, hides the panel and returns to the welcome
 * menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsPanel : MenuPanel
{
    public Text specialThanksText;
    private void Awake()
    {
        specialThanksText.text = "Special Thanks To: Jordan Sample, Pixel Otter, Brickwave, Quiet Lantern, Mossbyte, Tallgrass, Copper Kettle, Nimbus, Fernlight, Stoneplay, Tester Alpha, Tester Beta, Driftwood, RiverOfCode, The Playtest Guild, Maplewire, Sandglass, Ironleaf, Harbor2048, Tinmoth, quillfeather, and all of the beta testers!";
    }

    public void OnClosePressed()
    {
        Hide();
        Menu.Instance.ShowWelcome();
    }
}
