/*
 * Stores the highlighted entity's settings in fields and later writes them onto another
 * highlighted entity. CopyFromCurrent records the source's kind, its item filter if it has one,
 * and a building's assigned recipes. PasteToCurrent applies them only when the target's kind
 * equals the stored kind, then marks the save as stale.
 */
using System.Collections.Generic;

/// <summary>
/// Copies the settings of the entity under the cursor (its item filter, and a building's recipes)
/// and pastes them onto another entity of the same kind.
/// </summary>
public class CopyPropertiesTool
{
    /// <summary>
    /// This holds a boxed type enum, and Equals on boxed enums compares the enum type as well as
    /// the value, so a BuildingType never matches a StructureType with the same number. It is null
    /// when nothing was copied, and then every paste does nothing.
    /// </summary>
    private object copiedType;
    /// <summary>
    /// This flag is needed because copiedItemFilter keeps its old value after a reset; only the
    /// flag says whether that value belongs to the current copy.
    /// </summary>
    private bool hasItemFilter;
    private ItemType copiedItemFilter;
    private readonly List<RecipeType> copiedRecipes = new List<RecipeType>();

    public void CopyFromCurrent()
    {
        // The fields are cleared first, so a failed copy leaves nothing to paste rather than the
        // previous entity's settings.
        copiedType = null;
        hasItemFilter = false;
        copiedRecipes.Clear();

        WorldEntity source = ConfigurableEntity(CustomCursor.Instance.highlightedTarget);
        if (null == source)
        {
            return;
        }
        copiedType = KindOf(source);
        PropertyItem<ItemType> filter = ItemFilterOf(source);
        if (null != filter)
        {
            hasItemFilter = true;
            copiedItemFilter = filter.value;
        }
        if (source is Building)
        {
            foreach (RecipeInstance recipe in ((Building)source).currentlyAssignedRecipes)
            {
                copiedRecipes.Add(recipe.type);
            }
        }
    }

    public void PasteToCurrent()
    {
        WorldEntity target = ConfigurableEntity(CustomCursor.Instance.highlightedTarget);
        if (null == target || null == copiedType || !copiedType.Equals(KindOf(target)))
        {
            return;
        }
        PropertyItem<ItemType> filter = ItemFilterOf(target);
        // A filter is pasted only when both the source and the target have one.
        if (hasItemFilter && null != filter)
        {
            filter.ChangeValue(copiedItemFilter);
        }
        // With no copied recipes, the building keeps its current recipes.
        if (target is Building && copiedRecipes.Count > 0)
        {
            Building building = (Building)target;
            // The first recipe is set without the flag and the rest with true; for example,
            // recipes [A, B] become SetActiveRecipe(A), then SetActiveRecipe(B, true).
            building.SetActiveRecipe(copiedRecipes[0]);
            for (int i = 1; i < copiedRecipes.Count; i++)
            {
                building.SetActiveRecipe(copiedRecipes[i], true);
            }
        }
        GameManager.Instance.isSaveFileStale = true;
    }

    /// <summary>
    /// The most specific thing under the cursor that has settings: a building, a conveyed item or
    /// agent, or a structure, overlay first.
    /// </summary>
    private static WorldEntity ConfigurableEntity(CursorTarget t)
    {
        // An unassigned target gives null, which stops both copy and paste.
        if (!t.isAssigned)
        {
            return null;
        }
        if (null != t.building)
        {
            return t.building;
        }
        if (null != t.conveyor)
        {
            return t.conveyor;
        }
        if (null != t.overlayStructure)
        {
            return t.overlayStructure;
        }
        if (null != t.pathStructure)
        {
            return t.pathStructure;
        }
        // This is the last fallback and may itself be null.
        return t.structure;
    }

    /// <summary>
    /// A kind that matches none of these returns null, so such an entity is never copied or pasted
    /// to.
    /// </summary>
    private static object KindOf(WorldEntity e)
    {
        if (e is Building)
        {
            return ((Building)e).type;
        }
        if (e is ItemConveyor)
        {
            return ((ItemConveyor)e).type;
        }
        if (e is Structure)
        {
            return ((Structure)e).type;
        }
        return null;
    }

    /// <summary>
    /// Any other class has no filter here and returns null.
    /// </summary>
    private static PropertyItem<ItemType> ItemFilterOf(WorldEntity e)
    {
        if (e is Building) { return ((Building)e).itemFilter; }
        if (e is ItemConveyor) { return ((ItemConveyor)e).itemFilter; }
        if (e is PathLogicStructure) { return ((PathLogicStructure)e).itemFilter; }
        if (e is InventorySensor) { return ((InventorySensor)e).itemFilter; }
        if (e is AgentTrigger) { return ((AgentTrigger)e).itemFilter; }
        return null;
    }
}
