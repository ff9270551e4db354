/*
 * Wraps a private HashSet of item types and exposes only a membership test.
 */
using System;
using System.Collections.Generic;
public class ItemSet {
    
    HashSet<ItemType> internalSet;

    public ItemSet() {
        internalSet = new HashSet<ItemType>();
    }

    public bool Contains(ItemType t) {
        return internalSet.Contains(t);
    }
}
