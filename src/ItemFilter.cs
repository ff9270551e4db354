/*
 * Matches an item type against one of three rule forms: a list of sub-filters that must all match,
 * an optional set of types, or a single required type checked through Item.MatchesFilterCache.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using CityBoard.Serialization;
using UnityEngine;

public class ItemFilter {
    public ItemType requiredType;
    public HashSet<ItemType> optionalMatchList;
    public List<ItemFilter> subRequirements;

    public ItemFilter(ItemType requiredType) {
        this.requiredType = requiredType;
    }

    /// <summary>
    /// requiredType keeps its default value here, so only the sub-filters decide matches.
    /// </summary>
    public ItemFilter(List<ItemFilter> requiredFilters) {
        this.subRequirements = requiredFilters;
    }
    
    /// <summary>
    /// Rule forms are checked in this order: sub-requirements, then optionalMatchList, then
    /// requiredType. A filter with subRequirements therefore ignores the other two, and an empty
    /// subRequirements list matches every item.
    /// </summary>
    public bool MatchesFilter(ItemType item) { 
        if (subRequirements != null) {
            for (int i = 0; i < subRequirements.Count; i++) {
                if (subRequirements[i].MatchesFilter(item) == false) {
                    return false;
                }
            }

            return true;
        }

        if (optionalMatchList != null) {
            return Item.MatchesFilterSet(item, optionalMatchList);
        }

        return Item.MatchesFilterCache(item, requiredType);
    }


    public override string ToString() {
        return string.Format("[ItemFilter]. Optional: {0} Sub:{1}", Item.PrintedItemList(optionalMatchList), Data.PrintedList(subRequirements));
    }
}
