using UnityEngine.UI;

/// <summary>
/// A preference row in the options menus: its key and the label of its current value.
/// </summary>
public class PreferenceCategoryItem : ListButton
{
    public string preferenceKey;
    public Text preferenceValueLabel;
}
