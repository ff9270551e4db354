/*
 * Draws icons that follow the mouse to show what the current cursor action will do, plus a tooltip
 * anchor that flips sides. Awake creates four icon slots from a prefab. UpdateCursorIcons reads
 * the CustomCursor singleton and picks, in priority order, a dragged item, nothing, an invalid
 * marker, transfer icons, a logic-link plus or minus, a move or harvest icon, or up to four item
 * icons. ShowSingleIcon, ClearIcons and the item loop all assume exactly four slots exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CursorDisplay : MonoBehaviour
{
    #region Action Icons
    public GameObject iconPrefab;
    public GridLayoutGroup layoutGroupParent;
    public Texture2D cursorDefault;
    public List<CursorIcon> icons;
    /// <summary>
    /// Shorthand that reads CustomCursor.Instance again on every access.
    /// </summary>
    CustomCursor c
    {
        get
        {
            return CustomCursor.Instance;
        }
    }

    private void Awake()
    {
        icons = new List<CursorIcon>();

        // This slot count must equal the fixed 4 used by every loop below.
        int count = 4;
        for (int i = 0; i < count; i++)
        {
            GameObject o = GameObject.Instantiate(iconPrefab, layoutGroupParent.transform);
            CursorIcon ci = o.GetComponent<CursorIcon>();
            icons.Add(ci);
            o.SetActive(false);
        }

        tooltipAnchor.gameObject.SetActive(false);

        // A zero hotspot puts the click point at the texture's top-left corner.
        Cursor.SetCursor(cursorDefault, Vector2.zero, CursorMode.Auto);
    }

    private void Update()
    {
        transform.position = Input.mousePosition;

        if(tooltipAnchor.gameObject.activeInHierarchy)
        {
            // A negative anchored x puts the tooltip to the right of the cursor, pivoted on its
            // left edge. For example, x = -120 gives pivot (0, 0.5) and position (5, 0). Otherwise
            // the tooltip mirrors to the left.
            if(cursorRectTransform.anchoredPosition.x < 0 )
            {
                tooltipAnchor.pivot = new Vector2(0, 0.5f);
                tooltipAnchor.anchoredPosition = new Vector2(5, 0);
            }
            else
            {
                tooltipAnchor.pivot = new Vector2(1, 0.5f);
                tooltipAnchor.anchoredPosition = new Vector2(-5, 0);
            }
        }
    }

    public void UpdateCursorIcons()
    {
        // Resets the cell size on every call because the dragged-item branch enlarges it to 64.
        layoutGroupParent.cellSize = new Vector2(32, 32);

        if (c.draggedItem.IsAssigned())
        {
            ShowSingleIcon(c.draggedItem.GetSprite());
            layoutGroupParent.cellSize = new Vector2(64, 64);
            return;
        }

        if (c.TargetingAction().invalidReason == InvalidReason.RequiresTriggerTarget)
        {
            ClearIcons();
            return;
        }

        if(c.isOverMenus)
        {
            ClearIcons();
            return;
        }

        // Only None and Ignore fall through, and every other reason shows the invalid marker.
        if (c.TargetingAction().invalidReason != InvalidReason.None && c.TargetingAction().invalidReason != InvalidReason.Ignore)
        {
            ShowSingleIcon(IconManager.Instance.invalidAction);
            return;
        }

        if (c.targetDragDirection != TargetDragDirection.None)
        {
            // One transfer type shows that item's sprite, while several types show the generic
            // move icon.
            if (c.transferItemTypes.Count == 1)
            {
                ItemType itemValue = c.transferItemTypes.ItemAtIndex(0);
                ShowSingleIcon(IconManager.SpriteForItem(itemValue));
            }
            else
            {
                ShowSingleIcon(IconManager.Instance.move);
            }
            return;
        }
        
        if (c.displayedPreviewType == PreviewType.AddLogicLink)
        {
            LogicStructure a = c.selectedWorldEntities.GetAnyLogicStructure();
            LogicStructure b = c.highlightedTarget.GetLogicStructure();
            // Hides the icons when either structure is missing or both are the same structure.
            if (a == null || b == null || a == b)
            {
                ClearIcons();
                return;
            }

            // The first logic structure in the selection decides the icon: subtract when it is
            // already linked to the target, add otherwise.
            foreach (WorldEntity we in c.selectedWorldEntities.worldEntities)
            {
                if (we is LogicStructure logic)
                {
                    if (logic.IsLinkedToOther(b))
                    {
                        ShowSingleIcon(IconManager.Instance.mathOperatorSubtract);
                    }
                    else
                    {
                        ShowSingleIcon(IconManager.Instance.mathOperatorAdd);
                    }
                    return;
                }
            }
        }
        else if (c.displayedPreviewType == PreviewType.Move)
        {
            ShowSingleIcon(IconManager.Instance.move);
        }
        else if (c.displayedPreviewType == PreviewType.Harvest)
        {
            ShowHarvestIcon();
        }
        else
        {
            if (c.cursorTool == CursorTool.Move)
            {
                ShowSingleIcon(IconManager.Instance.actionMove);
                return;
            }
            // Fills one slot per transfer type, capped at four. With 2 types, slots 0 and 1 show
            // items and slots 2 and 3 are hidden.
            for (int i = 0; i < 4; i++)
            {
                CursorIcon ci = icons[i];
                if (c.transferItemTypes.Count <= i)
                {
                    ci.gameObject.SetActive(false);
                }
                else
                {
                    ci.gameObject.SetActive(true);
                    ci.iconImage.sprite = IconManager.SpriteForItem(c.transferItemTypes.ItemAtIndex(i));
                }
            }            
        }
    }

    /// <summary>
    /// Chooses the harvest icon from the first transfer type. A null or empty type list clears the
    /// icons.
    /// </summary>
    void ShowHarvestIcon()
    {
        if (c.transferItemTypes == null || c.transferItemTypes.Count == 0)
        {
            ClearIcons();
            return;
        }

        if( c.primaryAction.invalidReason == InvalidReason.AgentCanNotHarvest)
        {
            ShowSingleIcon(IconManager.Instance.invalidAction);
            return;
        }

        ItemType it = c.transferItemTypes.ItemAtIndex(0);

        if (it == ItemType.Wood)
        {
            ShowSingleIcon(IconManager.Instance.woodAxe);
        }
        else if(Item.MatchesFilter( it, ItemType.FilterPlantable))
        {
            ShowSingleIcon(IconManager.Instance.woodAxe);
        }
        else if (it == ItemType.Water)
        {
            ShowSingleIcon(IconManager.SpriteForItem(it));
        }
        else
        {
            ShowSingleIcon(IconManager.Instance.pickaxe);
        }
    }

    /// <summary>
    /// Slot 0 shows the sprite and slots 1 to 3 are hidden.
    /// </summary>
    void ShowSingleIcon(Sprite s)
    {
        for (int i = 0; i < 4; i++)
        {
            if (i == 0)
            {
                icons[i].gameObject.SetActive(true);
                icons[i].iconImage.sprite = s;
            }
            else
            {
                icons[i].gameObject.SetActive(false);
            }
        }
    }

    void ClearIcons()
    {
        for (int i = 0; i < 4; i++)
        {
            icons[i].gameObject.SetActive(false);
        }
    }
    #endregion
    #region Tooltip

    /// <summary>
    /// Update reads this transform's anchored x to decide which side the tooltip goes on.
    /// </summary>
    public RectTransform cursorRectTransform;
    public RectTransform tooltipAnchor;
    public Text tooltipText;

    #endregion
}

public class CursorHitData : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
