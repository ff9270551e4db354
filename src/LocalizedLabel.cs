using UnityEngine;
using UnityEngine.UI;

//This component will auto-update its text object to match the localization on enable
public class LocalizedLabel : MonoBehaviour
{
    public string localizationKey;
    private Text linkedText;

    private void Awake()
    {
        if (null == linkedText)
        {
            linkedText = gameObject.GetComponent<Text>();
        }
    }

    /// <summary>
    /// Text is refreshed on every enable, so a language change shows when the object is next
    /// enabled.
    /// </summary>
    private void OnEnable()
    {
        if (null != linkedText)
        {
            linkedText.text = TextDisplay.Text(localizationKey);
        }
    }
}
