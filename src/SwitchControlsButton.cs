/*
 * Toggle button that mirrors a logic structure's current boolean value. Update polls every frame
 * and redraws only when the shown state differs from currentBoolValue. A press flips the
 * structure's settable value and redraws at once from that value.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchControlsButton : MonoBehaviour
{
    public LogicStructure switchable;
    public Button button;
    public Image buttonImage;
    public Text buttonText;
    public Sprite onSprite;
    public Sprite offSprite;

    public bool displayedState;

    public void Update()
    {
        if (null != switchable && switchable.currentBoolValue != displayedState)
        {
            UpdateForState(switchable.currentBoolValue);
        }
    }

    public void LoadSwitch(LogicStructure nextSwitch)
    {
        switchable = nextSwitch;
        // Draws immediately from the new structure instead of waiting for the next Update.
        UpdateForState(nextSwitch.currentBoolValue);
    }

    public void OnButtonPressed()
    {
        // Structures without a settable value ignore presses.
        if (switchable.boolValue != null)
        {
            switchable.boolValue.ChangeValue(!switchable.boolValue.value);
            UpdateForState(switchable.boolValue.value);
        }
    }

    public void UpdateForState(bool state)
    {
        displayedState = state;
        if (displayedState)
        {
            buttonImage.sprite = onSprite;
            buttonText.text = TextDisplay.Text("SwitchStateOn");
        }
        else
        {
            buttonImage.sprite = offSprite;
            buttonText.text = TextDisplay.Text("SwitchStateOff");
        }
    }
}
