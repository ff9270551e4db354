/*
 * A list button that also exposes a text label for a value.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateGameCategoryItem : ListButton {
    public Text valueLabel;
}
