/*
 * Holds the text label and layout element of a spacer row in a list.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpacerLabel : ListItem
{
    public Text textLabel;
    public LayoutElement layoutElement;
}
