/*
 * Lists every value of one enum as choices for a configurable property: math operators for a math
 * function, trigger types for a trigger type. ShowFiltersForGridItem fills and opens the list and
 * marks the items the property reports as selected. OnSelectedItem writes the choice into the
 * property's parent object, marks the save stale, redraws the property and closes the panel.
 */
using System;
using UnityEngine;

/// <summary>
/// Choices for a logic cell's setting (a math operator or an agent trigger type); picking one
/// stores it on the cell's object and redraws the cell.
/// </summary>
public class FilterConfigPanel : MenuListPanel
{
    public GameObject filterItemPrefab;

    [NonSerialized]
    public ConfigurableProperty displayedProperty;

    public void ShowFiltersForGridItem(ConfigurableProperty property)
    {
        displayedProperty = property;
        // Cleared before refilling so choices from a previous property don't remain; a property of
        // neither kind still opens the panel with an empty list.
        ClearListItems();
        if (property is ConfigurableMathFunction)
        {
            foreach (MathOperator op in Enum.GetValues(typeof(MathOperator)))
            {
                FilterItem item = AddFilterItem(op, IconManager.GetSprite(op));
                item.operatorType = op;
            }
        }
        else if (property is ConfigurableTriggerType)
        {
            foreach (AgentTriggerType t in Enum.GetValues(typeof(AgentTriggerType)))
            {
                FilterItem item = AddFilterItem(t, IconManager.SpriteForTriggerType(t));
                item.triggerType = t;
            }
        }
        foreach (ListButton item in listItems)
        {
            // Items are cast back to FilterItem for the property's comparison, since listItems
            // holds ListButtons.
            item.SetSelectionState(property.IsFilterItemSelected((FilterItem)item));
        }
        Show();
    }

    FilterItem AddFilterItem(object value, Sprite sprite)
    {
        FilterItem item = (FilterItem)GetListItem(filterItemPrefab);
        item.loadedObject = value;
        item.buttonText.text = TextDisplay.GetLabel(value);
        item.iconImage.sprite = sprite;
        // With no sprite, the icon image is disabled so it draws nothing.
        item.iconImage.enabled = (null != sprite);
        return item;
    }

    public override void OnSelectedItem(ListButton selectedItem)
    {
        base.OnSelectedItem(selectedItem);
        FilterItem item = (FilterItem)selectedItem;
        // Only the field matching the property kind is read; the other FilterItem field was never
        // set for this item.
        if (displayedProperty is ConfigurableMathFunction)
        {
            ((LogicFunctionMath)displayedProperty.parentObject).mathOperator = item.operatorType;
        }
        else if (displayedProperty is ConfigurableTriggerType)
        {
            ((AgentTrigger)displayedProperty.parentObject).agentTriggerType = item.triggerType;
        }
        GameManager.Instance.isSaveFileStale = true;
        displayedProperty.Display();
        Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
