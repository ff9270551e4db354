/// <summary>
/// A button of the action bar standing for one player action mode; pressing it hands the mode to
/// the build action panel.
/// </summary>
public class ActionCategoryButton : ListButton
{
    public PlayerActionMode actionMode;

    public void LoadAction(PlayerActionMode mode)
    {
        actionMode = mode;
        loadedObject = mode;
        string label = TextDisplay.LabelForPlayerActionMode(mode);
        if (null != buttonText)
        {
            buttonText.text = label;
        }
        iconImage.sprite = IconManager.GetSprite(mode);
        defaultHoverText = label;
    }

    public override void OnClick()
    {
        base.OnClick();
        Menu.Instance.buildActionPanel.OnActionPressed(actionMode);
    }
}
