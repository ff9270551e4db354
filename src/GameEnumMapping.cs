/*
 * Equality comparers for game enums, meant to be passed to dictionaries and hash sets keyed by
 * those enums. Each one compares two members with == and hashes a member as its underlying integer
 * value. Two members are therefore equal exactly when their values match, and equal members always
 * share a hash code.
 */
using System.Collections.Generic;

/// <summary>
/// For example, an ItemType member whose value is 7 hashes to 7; members declared with the same
/// value count as one key.
/// </summary>
public class ItemEqualityComparer : IEqualityComparer<ItemType> {
    public bool Equals(ItemType a, ItemType b)  { return a == b; }
    public int GetHashCode(ItemType obj)        { return (int)obj;}
}

/// <summary>
/// Same pattern as ItemEqualityComparer. The remaining classes repeat it for their own enums, and
/// any of them can be given to a Dictionary or HashSet constructor.
/// </summary>
public class PlayerActionModeComparer : IEqualityComparer<PlayerActionMode> {
    public bool Equals(PlayerActionMode a, PlayerActionMode b)  { return a == b; }
    public int GetHashCode(PlayerActionMode obj)        { return (int)obj;}
}

public class StructureEqualityComparer : IEqualityComparer<StructureType> {
    public bool Equals(StructureType a, StructureType b)  { return a == b; }
    public int GetHashCode(StructureType obj)        { return (int)obj;}
}

public class BuildingEqualityComparer : IEqualityComparer<BuildingType> {
    public bool Equals(BuildingType a, BuildingType b)  { return a == b; }
    public int GetHashCode(BuildingType obj)        { return (int)obj;}
}


public class FarmingActionEqualityComparer : IEqualityComparer<FarmingAction> {
    public bool Equals(FarmingAction a, FarmingAction b)  { return a == b; }
    public int GetHashCode(FarmingAction obj)        { return (int)obj;}
}

public class TerrainDetailEqualityComparer : IEqualityComparer<TerrainDetailType> {
    public bool Equals(TerrainDetailType a, TerrainDetailType b)  { return a == b; }
    public int GetHashCode(TerrainDetailType obj)        { return (int)obj;}
}

public class CursorToolEqualityComparer : IEqualityComparer<CursorTool> {
    public bool Equals(CursorTool a, CursorTool b)  { return a == b; }
    public int GetHashCode(CursorTool obj)        { return (int)obj;}
}

public class AchievementEqualityComparer : IEqualityComparer<AchievementType> {
    public bool Equals(AchievementType a, AchievementType b)  { return a == b; }
    public int GetHashCode(AchievementType obj)        { return (int)obj;}
}

public class StatEqualityComparer : IEqualityComparer<StatType> {
    public bool Equals(StatType a, StatType b)  { return a == b; }
    public int GetHashCode(StatType obj)        { return (int)obj;}
}

public class BuildCategoryComparer : IEqualityComparer<BuildCategoryType> {
    public bool Equals(BuildCategoryType a, BuildCategoryType b)  { return a == b; }
    public int GetHashCode(BuildCategoryType obj)        { return (int)obj;}
}

public class PreviewTypeComparer : IEqualityComparer<PreviewMaterialType> {
    public bool Equals(PreviewMaterialType a, PreviewMaterialType b)  { return a == b; }
    public int GetHashCode(PreviewMaterialType obj)        { return (int)obj;}
}

/// <summary>
/// As in every comparer here, the hash is the member's integer value, so distinct values spread
/// across buckets without extra computation.
/// </summary>
public class SlotTypeComparer : IEqualityComparer<SlotType> {
    public bool Equals(SlotType a, SlotType b)  { return a == b; }
    public int GetHashCode(SlotType obj)        { return (int)obj;}
}
