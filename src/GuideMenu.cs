/*
 * Fills and opens the help page for a given world entity. SubjectFor maps the entity to the value
 * the guide describes: a building, structure or agent's type, or an item source's item. ShowTarget
 * then reads that value's label, description and icon from TextDisplay and IconManager. A null
 * target or an entity of any other kind falls back to the help header, with no description and no
 * icon. The chosen value stays in displayedObject until the next call.
 */
using UnityEngine.UI;

/// <summary>
/// Help page: the name, icon and description of the given entity's type, or the general help
/// header when there is none.
/// </summary>
public class GuideMenu : MenuPanel
{
    public Text headerText;
    public Text descriptionText;
    public Image iconImage;

    [System.NonSerialized]
    public object displayedObject;

    public void ShowTarget(WorldEntity target)
    {
        displayedObject = SubjectFor(target);
        if (null == displayedObject)
        {
            headerText.text = TextDisplay.LabelForMenuFunction(MenuFunction.Help);
            descriptionText.text = string.Empty;
            iconImage.enabled = false;
        }
        else
        {
            headerText.text = TextDisplay.GetLabel(displayedObject);
            descriptionText.text = TextDisplay.GetDescription(displayedObject);
            iconImage.sprite = IconManager.GetSprite(displayedObject);
            iconImage.enabled = (null != iconImage.sprite);
        }
        Show();
    }

    static object SubjectFor(WorldEntity target)
    {
        if (target is Building building) { return building.type; }
        if (target is Structure structure) { return structure.type; }
        if (target is ItemAgent agent) { return agent.type; }
        if (target is ItemSource source) { return source.item; }
        return null;
    }

    public void OnClosePressed()
    {
        Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusiveDismissable;
    }
}
