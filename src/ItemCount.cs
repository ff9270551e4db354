/*
 * Pairs an item type with a count in a value type that XML-serializes the type through a string
 * and sorts by count alone.
 */
using System;
using System.Xml.Serialization;
using CityBoard.Serialization;
using UnityEngine;

[Serializable]
public struct ItemCount : IComparable {
    [XmlIgnore]
    public ItemType itemType;
    public int count;
    [XmlElement("itemType")]
    public string serializedItemType {
        get { return Item.Serialized(itemType); }
        set { itemType = Item.Deserialized(value); }
    }

    public ItemCount(ItemType type, int amount) {
        itemType = type;
        count = amount;
    }
    
    public static ItemCount zero {
        get { return new ItemCount(ItemType.None, 0); }
    }

    public override string ToString() {
        return itemType + " " + count;
    }

    /// <summary>
    /// A null argument sorts before this value (the method returns 1). Any object that is not an
    /// ItemCount throws ArgumentException.
    /// </summary>
    public int CompareTo(object other) {
        if (other == null) {
            return 1;
        }

        if (other is ItemCount) {
            return CompareTo((ItemCount) other);
        }
        else {
            throw new System.ArgumentException("Object is not an ItemCount");
        }
    }
    
    /// <summary>
    /// Item types are ignored, so two different items with equal counts compare as 0.
    /// </summary>
    public int CompareTo(ItemCount other) {
        return count.CompareTo(other.count);
    }
}
