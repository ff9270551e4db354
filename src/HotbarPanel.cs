/*
 * Keeps one BuildButton per hotbar number from 1 to Data.MaxHotbarNum, with slot n at list index
 * n-1. Each slot is filled from activeConfigRecord.items, a map from number to build object.
 * SetHotbarNum only changes what a slot shows. StoreHotbarNum copies the slot's object back into
 * the record and marks the save file stale, so the page itself changes only when StoreHotbarNum
 * follows. A click on a slot reaches ActivateHotbarNum through OnSelectedSlot, which hands the
 * slot's object to the cursor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The build hotbar: numbered slots showing the active hotbar page (a HotbarConfigRecord).
/// Activating a slot hands its object to the cursor.
/// </summary>
public class HotbarPanel : MenuPanel
{
    public LayoutGroup buttonGrid;
    public GameObject buildButtonPrefab;

    [System.NonSerialized]
    public HotbarConfigRecord activeConfigRecord;

    readonly List<BuildButton> slots = new List<BuildButton>();

    public override void Show()
    {
        base.Show();
        // Slots are built on the first show only; later shows keep them as they are.
        if (slots.Count == 0)
        {
            RefreshAll();
        }
    }

    public void LoadConfigRecord(HotbarConfigRecord record)
    {
        activeConfigRecord = record;
        RefreshAll();
    }

    /// <summary>
    /// Rebuilds every slot (numbered from 1) from the active page.
    /// </summary>
    public void RefreshAll()
    {
        Menu.ClearGrid(buttonGrid);
        slots.Clear();
        for (int num = 1; num <= Data.MaxHotbarNum; num++)
        {
            GameObject go = Instantiate(buildButtonPrefab, buttonGrid.transform);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            BuildButton slot = go.GetComponent<BuildButton>();
            slot.onSelectedDelegate += OnSelectedSlot;
            slots.Add(slot);
            object value;
            if (null != activeConfigRecord && activeConfigRecord.items.TryGetValue(num, out value))
            {
                LoadSlot(slot, value);
            }
            else
            {
                LoadSlot(slot, null);
            }
        }
    }

    void LoadSlot(BuildButton slot, object value)
    {
        slot.SetDisabledState(false);
        slot.costGrid.Clear();
        if (null == value)
        {
            // A null loadedObject marks an empty slot: StoreHotbarNum then removes that number
            // from the page and ActivateHotbarNum does nothing.
            slot.loadedObject = null;
            slot.buttonText.text = string.Empty;
            slot.iconImage.enabled = false;
            slot.buildObjectIcon.gameObject.SetActive(false);
            return;
        }
        slot.buildObjectIcon.gameObject.SetActive(true);
        BuildMenu.LoadBuildObject(slot, value);
    }

    /// <summary>
    /// Shows a value in a slot; StoreHotbarNum then keeps it in the page.
    /// </summary>
    public void SetHotbarNum(int num, object value)
    {
        // Numbers are 1-based; 0, numbers past the last slot, or any number before the first
        // RefreshAll are ignored.
        if (num < 1 || num > slots.Count)
        {
            return;
        }
        LoadSlot(slots[num - 1], value);
    }

    public void StoreHotbarNum(int num)
    {
        if (null == activeConfigRecord || num < 1 || num > slots.Count)
        {
            return;
        }
        object value = slots[num - 1].loadedObject;
        if (null == value)
        {
            activeConfigRecord.items.Remove(num);
        }
        else
        {
            activeConfigRecord.items[num] = value;
        }
        GameManager.Instance.isSaveFileStale = true;
    }

    public void ActivateHotbarNum(int num)
    {
        if (num < 1 || num > slots.Count)
        {
            return;
        }
        BuildButton slot = slots[num - 1];
        if (null == slot.loadedObject || slot.isDisabled)
        {
            return;
        }
        CustomCursor.Instance.AssignPrimaryActionFromObject(slot.loadedObject);
        slot.SetSelectionState(true);
    }

    public void DeselectAll()
    {
        foreach (BuildButton slot in slots)
        {
            slot.SetSelectionState(false);
        }
    }

    void OnSelectedSlot(InteractiveMenuElement element)
    {
        // A button not in the list gives IndexOf -1, so number 0, which is ignored; the button at
        // index 2 is number 3.
        ActivateHotbarNum(slots.IndexOf((BuildButton)element) + 1);
    }
}
