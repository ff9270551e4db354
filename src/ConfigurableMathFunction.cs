/*
 * Shows the chosen operator of a math logic function on its grid item as a label and icon, and
 * marks the filter item with the same operator as selected; parentObject must be a
 * LogicFunctionMath.
 */
using UnityEngine;

public class ConfigurableMathFunction : ConfigurableProperty
{
    public override void Display()
    {
        MathOperator mathOperator = CurrentType();

        parentGridItem.buttonText.text = TextDisplay.LabelForMathOperator(mathOperator);

        Sprite sprite = IconManager.GetSprite(mathOperator);
        // Operators without a sprite hide the icon, so an earlier sprite is not left showing.
        if(sprite == null)
        {
            parentGridItem.iconImage.enabled = false;
            return;
        }
        parentGridItem.iconImage.enabled = true;
        parentGridItem.iconImage.sprite = sprite;
    }

    public MathOperator CurrentType()
    {
        return ((LogicFunctionMath)parentObject).mathOperator;
    }

    public override bool IsFilterItemSelected(FilterItem filterItem)
    {
        return filterItem.operatorType == CurrentType();
    }
}
