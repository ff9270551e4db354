/*
 * Shows an agent trigger's trigger type as label and icon on its grid item and marks the filter
 * item with that trigger type as selected; parentObject must be an AgentTrigger.
 */
using UnityEngine;

public class ConfigurableTriggerType : ConfigurableProperty
{
    public override void Display()
    {
        parentGridItem.buttonText.text = TextDisplay.GetLabel(CurrentTriggerType());
        // Unlike the math function property, the icon is always enabled here.
        parentGridItem.iconImage.enabled = true;
        parentGridItem.iconImage.sprite = IconManager.SpriteForTriggerType(CurrentTriggerType());
    }

    public AgentTriggerType CurrentTriggerType()
    {
        return ((AgentTrigger)parentObject).agentTriggerType;
    }

    public override bool IsFilterItemSelected(FilterItem filterItem)
    {
        return filterItem.triggerType == CurrentTriggerType();
    }
}
