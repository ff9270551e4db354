using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Some kind of default button layout, kind of vaguely useful, we'll see
/// </summary>
public class ListButton : InteractiveMenuElement
{

    public Image iconImage;
    public Text buttonText;

    public ButtonAlert buttonAlert;

    //the item this button will build on press
    public object loadedObject;

    /// <summary>
    /// Creates the alert badge only if none exists and destroys it on disable, so repeated calls
    /// keep at most one.
    /// </summary>
    public virtual void SetAlertState(bool enable) {
        if (enable) {
            if (null == buttonAlert) {
                GameObject go;
                go = Instantiate(Menu.Instance.buttonAlertPrefab, transform);
                buttonAlert = go.GetComponent<ButtonAlert>();
            }
        } else {
            if (null != buttonAlert) {
                Destroy(buttonAlert.gameObject);
                buttonAlert = null;
            }
        }
    }

    public virtual void LoadGuideCategory(GuideCategory t)
    {
        iconImage.sprite = IconManager.SpriteForGuideCategory(t);
        buttonText.text = TextDisplay.LabelForGuideCategory(t);
        loadedObject = t;
    }

    // Used for updating the display on buttons that need their own reload.
    public virtual void ReloadDisplay()
    {

    }
}
