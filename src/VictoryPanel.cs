/*
 * Declares itself a permanent exclusive modal, and its button hides it and resumes game time
 * paused by the menu.
 */
using UnityEngine;

public class VictoryPanel : MenuPanel {

    /*
	 * Input
	 */

    public override MenuClassification IsModal () {
        return MenuClassification.ModalExclusivePermanent;
    }

    public void OnButtonPressed() {
        Hide();
        TimeManager.ResumeFromMenu();
    }
}
