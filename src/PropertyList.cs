/*
 * Stores behavior state as an XML-serializable list of string key-value pairs. The Add methods
 * encode ints, floats, bools, positions, items and lists as strings and always append. The typed
 * getters find the first entry with a matching key and decode it, falling back to null, 0, false
 * or GridPos.Zero when the key is absent. Because entries are never replaced, adding a key twice
 * keeps the first value visible to readers.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.Xml.Serialization;
using System.Text;


[System.Serializable]
public class PropertyList {
    [XmlArray("Properties"), XmlArrayItem("Property")]
	public List<BehaviorProperty> properties;
	
    public void AddInt(string key, int value)
    {
        // Every Add method creates the list on demand, since it may still be null after
        // construction or deserialization.
        if (properties == null) properties = new List<BehaviorProperty>();
        // don't replace, just add dupes
        properties.Add(new BehaviorProperty(key, GameUtility.ConvertToString(value)));
    }
    
    public void AddFloat(string key, float value)
    {
        if (properties == null) properties = new List<BehaviorProperty>();
        // don't replace, just add dupes
        properties.Add(new BehaviorProperty(key, GameUtility.ConvertToString(value)));
    }

    public void AddBool(string key, bool value)
    {
        if (properties == null) properties = new List<BehaviorProperty>();
        // Booleans are written as "1" or "0". BoolProperty reads any present value other than "0"
        // as true.
        string valueStr = value ? "1" : "0";
        // don't replace, just add dupes
        properties.Add(new BehaviorProperty(key, valueStr));
    }

    public void AddProperty(string key, string value)
    {
        if (properties == null) properties = new List<BehaviorProperty>();
        // don't replace, just add dupes
        properties.Add(new BehaviorProperty(key, value));
    }
    
    public void AddPosList(string key,List<GridPos> value)
    {
        if (properties == null) properties = new List<BehaviorProperty>();

        var strBuilder = new StringBuilder();
        // Positions are joined with semicolons, e.g. three positions become "a;b;c", and
        // PosListForProperty splits on the same character.
        for (int i = 0; i < value.Count; i++)
        {
            if (i > 0)
            {
                strBuilder.Append(";");
            }
            strBuilder.Append(PositionData.Write(value[i]));
        }
        
        // don't replace, just add dupes
        string strValue = strBuilder.ToString();
        properties.Add(new BehaviorProperty(key, strValue));
    }
    
    public void AddItem(string key,ItemType item){
		
        if (properties == null) properties = new List<BehaviorProperty>();
        
        string strValue = Item.Serialized(item);
        // don't replace, just add dupes
        properties.Add(new BehaviorProperty(key, strValue));
    }
	
	
	public void AddItemList(string key,List<ItemType> value)
    {
        if (properties == null) properties = new List<BehaviorProperty>();

        StringBuilder strBuilder = new StringBuilder();
        for (int i = 0; i < value.Count; i++)
        {
            if (i > 0)
            {
                strBuilder.Append(";");
            }
            strBuilder.Append(Item.Serialized(value[i]));
        }

        string strValue = strBuilder.ToString();
        // don't replace, just add dupes
        properties.Add(new BehaviorProperty(key, strValue));
    }

    public void AddPosition(string key, GridPos value)
    {
        if (properties == null) properties = new List<BehaviorProperty>();
        // don't replace, just add dupes
        properties.Add(new BehaviorProperty(key, PositionData.Write(value)));
    }
	
	public bool HasProperty(string key) {
		if (properties == null){
            return false;
        }
		foreach (BehaviorProperty p in properties){
			if (p.key == key){
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// A linear scan returns the first match, so lookups cost O(n) and earlier duplicates shadow
    /// later ones.
    /// </summary>
    public string GetProperty(string key) {
        if (properties == null){
            return null;
        }
        foreach (BehaviorProperty p in properties){
            if (p.key == key){
                return p.value;
            }
        }
        return null;
    }	
	
	public void SetNodeProperty(string key,NavData node){
        // A null node is skipped, and nothing is written for the key.
        if (node == null) return;
        if (properties == null) properties = new List<BehaviorProperty>();

        properties.Add(new BehaviorProperty(key, node.SerializedValue()));
    }

    public NavData NodeForProperty(string key) {
        return NavData.DeserializedNode(GetProperty(key));
    }	
    
    public GridPos PosForProperty(string key) {
        string posProperty = GetProperty(key);
        // A missing or unreadable value yields GridPos.Zero, which callers can't tell apart from a
        // stored zero position.
        if (posProperty == null) return GridPos.Zero;

        if(PositionData.ReadPosition(posProperty, out GridPos posValue))
        {
            return posValue;
        }
        return GridPos.Zero;
    }
	
	public Vector3 VectorForProperty(string key) {
		return PositionData.ReadVector(GetProperty(key));
	}
	
	public BehaviorTarget BehaviorTargetForProperty(string key) {
		string targetProperty = GetProperty(key);
		if(targetProperty == null) return null;
		// The value is a numeric target id resolved through TargetManager; a non-numeric value
		// returns null.
		if(uint.TryParse(targetProperty, out uint targetValue)) {
			return TargetManager.Get(targetValue);
		}
		return null;
	}
		
	public bool BoolProperty(string key) {
		var property = GetProperty(key);
		return property != null && property != "0";
	}
	
	public int IntProperty(string key) {
		var property = GetProperty(key);
		if(property == null) return 0;
		// Parsing uses the invariant culture and NumberStyles.Any, so values read the same under
		// any system locale. Failures are logged and read as 0.
		if (int.TryParse(property, NumberStyles.Any, CultureInfo.InvariantCulture, out var result)) {
			return result;
		}
		Debug.LogError("Unable to parse int property: "+property);
		return 0;
    }

    public float FloatProperty(string key) {
        string property = GetProperty(key);
        return GameUtility.ParsedFloat(property);
    }

    public List<GridPos> PosListForProperty(string key) {
        var posProperty = GetProperty(key);
        var posList = new List<GridPos>();
        if (posProperty == null) return posList;

        var pieces = posProperty.Split(';');
        // Unreadable entries are logged and skipped, so the result can be shorter than the stored
        // list.
        foreach (var strValue in pieces) {
            if (PositionData.ReadPosition(strValue, out GridPos posValue)) {
                posList.Add(posValue);
            } else {
                Debug.LogError("Can't read pos "+strValue);
            }
        }
        return posList;
    }
	
	public ItemType ItemForProperty(string key){
        return Item.Deserialized(GetProperty(key));
    }
	
	public List<ItemType> ItemListForProperty(string key){
		List<ItemType> itemList = new List<ItemType>();
        string itemProperty = GetProperty(key);
        // An empty string maps to an empty list, so an empty list written by AddItemList reads
        // back empty.
        if (string.IsNullOrEmpty(itemProperty)) return itemList;

        var pieces = itemProperty.Split(';');
        foreach (var strValue in pieces) {
            itemList.Add(Item.Deserialized(strValue));
        }
        return itemList;
    }
    
    public void TryGetEnumProperty<T>(string key, ref T parsedEnum) {
        TryLoadEnumFromString(GetProperty(key), ref parsedEnum);
    }

    public static void TryLoadEnumFromString<T>(string propertyString, ref T parsedEnum)
    {
        if (propertyString == null) return;
        // Enum.IsDefined with a string matches member names exactly, so numeric strings or a
        // different case leave parsedEnum unchanged.
        if (!System.Enum.IsDefined(typeof(T), propertyString)) return;

        parsedEnum = (T) System.Enum.Parse(typeof(T), propertyString);
    }
	
	public void Clear() {
        // Empties the list but keeps the instance; a null list stays null.
        if (properties != null) properties.Clear();
    }
}
