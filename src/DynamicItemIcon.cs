using UnityEngine.UI;

/// <summary>
/// A small icon with an optional text, set up from code for any object (task, build object,
/// status); its owner attaches the hover and click handling.
/// </summary>
public class DynamicItemIcon : ListButton
{
    public Text text;
}
