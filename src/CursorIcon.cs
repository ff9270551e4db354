/*
 * Holds the Image that CursorDisplay sets each icon slot's sprite on.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorIcon : MonoBehaviour
{
    public Image iconImage;
}
