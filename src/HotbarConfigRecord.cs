/*
 * Holds hotbar slot contents keyed from 1 up to Data.MaxHotbarNum, each an object of one of six
 * types, and converts them to and from HotbarConfigData. GetData writes each filled slot as a
 * property "slotN" whose text is a one-letter type tag, a semicolon and the value's ToString text;
 * LoadFromData reads the tag back and parses the rest with the matching Data.TryParse overload.
 */
using System.Collections.Generic;

public class HotbarConfigRecord
{
    public int assignedSlot;
    public Dictionary<int, object> items;

    public HotbarConfigRecord()
    {
        items = new Dictionary<int, object>();
    }

    public HotbarConfigRecord(params object[] initialItems)
    {
        items = new Dictionary<int, object>();
        if (initialItems != null)
        {
            // Slots start at 1, so the first argument lands in slot 1; a null array leaves the
            // record empty.
            for (int i = 0; i < initialItems.Length; ++i)
            {
                items[i + 1] = initialItems[i];
            }
        }
    }

    public HotbarConfigData GetData()
    {
        HotbarConfigData result = new HotbarConfigData();
        result.assignedSlot = assignedSlot;
        // Slots outside 1..MaxHotbarNum and values of other types are not written; a StructureType
        // in slot 2, for example, becomes "slot2" holding "s;" plus its text.
        for (int i = 1; i <= Data.MaxHotbarNum; ++i)
        {
            object value;
            if (items.TryGetValue(i, out value))
            {
                // The type checks run in order, and the first match picks the tag.
                if (value is BuildingType)
                {
                    result.AddProperty("slot" + i, "b;" + value);
                }
                else if (value is StructureType)
                {
                    result.AddProperty("slot" + i, "s;" + value);
                }
                else if (value is CursorTool)
                {
                    result.AddProperty("slot" + i, "c;" + value);
                }
                else if (value is ItemType)
                {
                    result.AddProperty("slot" + i, "i;" + value);
                }
                else if (value is GroundType)
                {
                    result.AddProperty("slot" + i, "g;" + value);
                }
                else if (value is FarmingAction)
                {
                    result.AddProperty("slot" + i, "f;" + value);
                }
            }
        }

        return result;
    }

    public void LoadFromData(HotbarConfigData data)
    {
        assignedSlot = data.assignedSlot;
        // Existing entries are not cleared first, so a slot missing from data, carrying an unknown
        // tag or failing to parse keeps whatever it held before.
        for (int i = 1; i <= Data.MaxHotbarNum; ++i)
        {
            string item = data.GetProperty("slot" + i);
            if (item != null)
            {
                // Only the first two semicolon-separated parts are read.
                var parts = item.Split(';');
                if (parts[0] == "b")
                {
                    BuildingType bt;
                    if (Data.TryParse(parts[1], out bt)) 
                    {
                        items[i] = bt;
                    }
                }
                else if (parts[0] == "s")
                {
                    StructureType st;
                    if (Data.TryParse(parts[1], out st))
                    {
                        items[i] = st;
                    }
                }
                else if (parts[0] == "c")
                {
                    CursorTool cursorTool;
                    if (Data.TryParse(parts[1], out cursorTool)) 
                    {
                        items[i] = cursorTool;
                    }
                }
                else if (parts[0] == "i")
                {
                    ItemType it;
                    if (Data.TryParse(parts[1], out it)) 
                    {
                        items[i] = it;
                    }
                }
                else if (parts[0] == "g")
                {
                    GroundType gt;
                    if (Data.TryParse(parts[1], out gt))
                    {
                        items[i] = gt;
                    }
                }
                else if (parts[0] == "f") 
                {
                    FarmingAction fa;
                    if (Data.TryParse(parts[1], out fa))
                    {
                        items[i] = fa;
                    }
                }
            }
        }
    }
}
