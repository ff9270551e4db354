/*
 * Section of a panel with a header, a layout group, and the grid items added through it; the panel
 * hides the header when no title is given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StatusGroup : MonoBehaviour
{

    public Text headerText;
    public GameObject headerSection;
    public LayoutGroup layoutGroup;
    public List<GridItem> childGridItems;

    protected void Awake()
    {
        childGridItems = new List<GridItem>();
    }

    /// <summary>
    /// Instantiates the prefab under this group, resets its scale to one and records its GridItem.
    /// It adds a 24-unit minimum-height LayoutElement only when the prefab has none of its own.
    /// </summary>
    public GridItem AddGridItem(GameObject prefab)
    {
        GameObject g = Instantiate<GameObject>(prefab, transform);
        g.transform.localScale = Vector3.one;
        GridItem gridItem = g.GetComponent<GridItem>();
        childGridItems.Add(gridItem);
        if (null == g.GetComponent<LayoutElement>())
        {
            g.AddComponent<LayoutElement>().minHeight = 24f;
        }
        return gridItem;
    }

    /// <summary>
    /// Clears highlights on every recorded child whenever the group is disabled, so items start
    /// unhighlighted when shown again.
    /// </summary>
    protected void OnDisable()
    {
        foreach (GridItem g in childGridItems)
        {
            g.ResetHighlights();
        }
    }
}
