/*
 * Holds one value from any of several game enums as a plain integer, with an EnumType tag saying
 * which enum it came from, so one field can carry an item, natural resource, building, structure,
 * farming action or cursor tool. The typed setters and LoadObject write the pair. GetAsObject,
 * GetSprite and the type property read it back by switching on the tag, and Clear resets it. The
 * GetAs methods cast without checking the tag, so callers should check type first.
 */
using UnityEngine;

public class EnumObject {
    public EnumObject() {}

    /// <summary>
    /// Raw integer of the stored enum member; it has meaning only together with _type, because the
    /// same number names different members in different enums.
    /// </summary>
    int _enumValue;
	EnumType _type;

    public void SetItem(ItemType t) {
        _enumValue = (int)t;
        _type = EnumType.Item;
    }

    /// <summary>
    /// Stores the ItemType the same way as SetItem; only the tag differs, and that tag makes
    /// GetSprite use the natural-resource icon instead of the item icon.
    /// </summary>
    public void SetNaturalResource(ItemType t) {
        _enumValue = (int)t;
        _type = EnumType.NaturalResource;
    }

    public void Set(BuildingType t) {
        _enumValue = (int)t;
        _type = EnumType.Building;
    }

    public void Set(StructureType t) {
        _enumValue = (int)t;
        _type = EnumType.Structure;
    }

    public void Set(FarmingAction t) {
        _enumValue = (int)t;
        _type = EnumType.FarmingTool;
    }

    public void Set(CursorTool t) {
        _enumValue = (int)t;
        _type = EnumType.CursorTool;
    }

    public EnumType type {
        get { return _type; }
    }

    public ItemType GetAsItem() {
        return (ItemType)_enumValue;
    }

    public BuildingType GetAsBuilding() {
        return (BuildingType)_enumValue;
    }

    public StructureType GetAsStructure() {
        return (StructureType)_enumValue;
    }

    public FarmingAction GetAsFarmingAction() {
        return (FarmingAction)_enumValue;
    }

    public CursorTool GetAsCursorTool() {
        return (CursorTool)_enumValue;
    }

    public void Clear() {
        _enumValue = 0;
        _type = EnumType.None;
    }

    public bool IsAssigned() {
        return (_type != EnumType.None);
    }

    /// <summary>
    /// Picks the branch by the exact runtime type of the boxed enum, so obj must not be null, since
    /// GetType would throw. An ItemType always becomes an Item tag, never NaturalResource. An
    /// object of any other type leaves the current value and tag unchanged.
    /// </summary>
    public void LoadObject(object obj) {
        if (obj.GetType() == typeof(ItemType)) {
            ItemType itemType = (ItemType)obj;
            _enumValue = (int)itemType;
            _type = EnumType.Item;

        } else if(obj.GetType() == typeof(BuildingType)) {
            BuildingType buildingType = (BuildingType)obj;
            _enumValue = (int)buildingType;
            _type = EnumType.Building;
            
        } else if (obj.GetType() == typeof(StructureType)) {
            StructureType structureType = (StructureType)obj;
            _enumValue = (int)structureType;
            _type = EnumType.Structure;

        } else if (obj.GetType() == typeof(FarmingAction)) {
            FarmingAction farmingType = (FarmingAction)obj;
            _enumValue = (int)farmingType;
            _type = EnumType.FarmingTool;

        } else if (obj.GetType() == typeof(CursorTool)) {
            CursorTool cursorTool = (CursorTool)obj;
            _enumValue = (int)cursorTool;
            _type = EnumType.CursorTool;
        }
    }

    /// <summary>
    /// Boxes the stored value back into the enum that the tag names. Both Item and NaturalResource
    /// give an ItemType, and None or any other tag gives null.
    /// </summary>
    public object GetAsObject() {
        if (_type == EnumType.Item) {
            return (ItemType)_enumValue;

        } else if(_type == EnumType.NaturalResource) {
            return (ItemType)_enumValue;

        } else if(_type == EnumType.Building) {
            return (BuildingType)_enumValue;

        } else if (_type == EnumType.Structure) {
            return (StructureType)_enumValue;

        } else if (_type == EnumType.FarmingTool) {
            return (FarmingAction)_enumValue;

        } else if (_type == EnumType.CursorTool) {
            return (CursorTool)_enumValue;

        } else {
            return null;
        }
    }

    public override string ToString () {
		return string.Format("[EnumObject: value={0}]", _enumValue);
	}
    
    // Returns the sprite we need to display to the user
    public Sprite GetSprite() {
        // Each tag maps to its own IconManager lookup; an unassigned object returns null, so the
        // caller gets no sprite.
        if (_type == EnumType.Item) {
            return IconManager.SpriteForItem(GetAsItem());
            
        }
        else if (_type == EnumType.NaturalResource) {
            return IconManager.SpriteForNaturalResource(GetAsItem());

        } else if (_type == EnumType.Building) {
            return IconManager.SpriteForBuilding(GetAsBuilding());

        } else if (_type == EnumType.Structure) {
            return IconManager.SpriteForStructure(GetAsStructure());

        } else if (_type == EnumType.FarmingTool) {
            return IconManager.SpriteForFarmAction(GetAsFarmingAction());

        } else if (_type == EnumType.CursorTool) {
            return IconManager.SpriteForCursorTool(GetAsCursorTool());

        } else {
            return null;
        }
    }
}
