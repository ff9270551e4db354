/*
 * Holds the world entities, plus an optional terrain container and menu element, that the cursor
 * is pointing at or has selected. Setters such as SetFromCursorHover, SetFromTarget and
 * CopyFromGroup first Clear the group, then refill it, recompute the cached flags and notify
 * through the optional delegates. Toggle and RemoveEntity change single members instead. The flags
 * isAssigned, containsBuilding and containsBehaviorAgent cache facts about the members, so
 * RecalcAllFlags must run after any direct edit to worldEntities. The four entity and group state
 * methods at the end match the delegate signatures, so they can push highlight or selection state
 * onto entities.
 */
using System.Collections.Generic;
using UnityEngine;

public class CursorTargetGroup
{
    public HashSet<WorldEntity> worldEntities;
    public TerrainContainer terrainContainer;
    public InteractiveMenuElement menuElement;
    public bool isAssigned = false;

    // Optimizing
    public bool containsBehaviorAgent = false;
    public bool containsBuilding = false;

    public bool debug = false;

    /// <summary>
    /// Both callbacks are optional and are null-checked before each call; the group callback gets
    /// true after a refill and false from Clear.
    /// </summary>
    public GroupChangeDelegate onGroupStateChanged;
    public EntityChangeDelegate onEntityStateChanged;

   

    public CursorTargetGroup()
    {
        worldEntities = new HashSet<WorldEntity>();
    }

    /// <summary>
    /// Fires the group callback with false before emptying anything, so a listener still sees the
    /// old members, terrain and menu element when it runs.
    /// </summary>
    public void Clear()
    {
        if (onGroupStateChanged != null)
            onGroupStateChanged(false);

        isAssigned = false;
        containsBehaviorAgent = false;
        containsBuilding = false;

        worldEntities.Clear();
        terrainContainer = null;
        menuElement = null;
    }

    /// <summary>
    /// Sets flags incrementally, which only works when adding; the entity callback fires with true
    /// even if e was already a member.
    /// </summary>
    public void AddEntity(WorldEntity e)
    {
        worldEntities.Add(e);

        isAssigned = true;
        if (e is Building) containsBuilding = true;
        if (e is ItemAgent) containsBehaviorAgent = true;
        
        if (onEntityStateChanged != null)
            onEntityStateChanged(e, true);
    }

    /// <summary>
    /// Rebuilds every flag from the current contents, which removals need because a flag can't be
    /// cleared incrementally: removing one of two buildings must leave containsBuilding true, and
    /// removing the last must clear it.
    /// </summary>
    public void RecalcAllFlags()
    {
        isAssigned = false;
        containsBuilding = false;
        containsBehaviorAgent = false;

        isAssigned =
            terrainContainer != null ||
            null != menuElement ||
            worldEntities.Count > 0
            ;

        foreach (WorldEntity e in worldEntities)
        {
            if (e is Building) containsBuilding = true;
            if (e is ItemAgent) containsBehaviorAgent = true;
        }
    }

    public void RemoveEntity(WorldEntity e)
    {
        worldEntities.Remove(e);
        RecalcAllFlags();
        if (onEntityStateChanged != null)
            onEntityStateChanged(e, false);
    }
    
    public void SetTarget(BehaviorTarget t)
    {
        // Clear fires the group callback with false, then AddEntity fires only the entity
        // callback, not a group one.
        Clear();
        AddEntity(t);
    }

    public delegate void EntityChangeDelegate (WorldEntity entity, bool nextValue);
    public delegate void GroupChangeDelegate (bool nextValue);

    /// <summary>
    /// Adds the behavior target whenever one is present, then at most one of overlay, path,
    /// structure or terrain, in that priority order. A path structure that isn't delete-compatible
    /// with the cursor's structure type falls through to the structure check. Terrain is taken only
    /// when no structure is hovered and the preview is RevealTerrain. Entities go straight into the
    /// set, so no per-entity callback fires, only the group one.
    /// </summary>
    public void SetFromCursorHover(CustomCursor c)
    {
        Clear();
        CursorTarget t = c.highlightedTarget;
        if (null != t.behaviorTarget) worldEntities.Add(t.behaviorTarget);
        if (null != t.overlayStructure)
        {
            worldEntities.Add(t.overlayStructure);
        }
        else if (null != t.pathStructure && Structure.IsDeleteCompatible(c.cursorStructureType, t.pathStructure.type))
        {
            worldEntities.Add(t.pathStructure);
        }
        else if (null != t.structure)
        {
            // A primary highlight structure is taken whatever the cursor's structure type is.
            if (t.structure.IsPrimaryHighlightObject())
                worldEntities.Add(t.structure);
            else if (Structure.IsDeleteCompatible(c.cursorStructureType, t.structure.type))
                worldEntities.Add(t.structure);
                
        }
        else if (null != t.terrainContainer && c.displayedPreviewType == PreviewType.RevealTerrain)
        {
            terrainContainer = t.terrainContainer;
        }

        RecalcAllFlags();

        if (onGroupStateChanged != null)
            onGroupStateChanged(true);
    }

    public void Toggle(WorldEntity e)
    {
        if (worldEntities.Contains(e))
        {
            worldEntities.Remove(e);
            if (onEntityStateChanged != null)
                onEntityStateChanged(e, false);
        }
        else
        {
            worldEntities.Add(e);
            if (onEntityStateChanged != null)
                onEntityStateChanged(e, true);
        }
        RecalcAllFlags();
    }

    public void ToggleFromTarget(CursorTarget t)
    {
        // Terrain and menu references are overwritten, not toggled.
        terrainContainer = t.terrainContainer;
        menuElement = t.menuElement;
        // Each present part is toggled on its own. If the structure is already in the group and
        // the behavior target is not, the structure ends up removed and the behavior target added.
        if (null != t.structure) Toggle(t.structure);
        if (null != t.pathStructure) Toggle(t.pathStructure);
        if (null != t.overlayStructure) Toggle(t.overlayStructure);
        if (null != t.behaviorTarget) Toggle(t.behaviorTarget);
        RecalcAllFlags();
    }


    public void SetFromTarget(CursorTarget t)
    {
        Clear();
        terrainContainer = t.terrainContainer;
        menuElement = t.menuElement;
        if (null != t.structure) worldEntities.Add(t.structure);
        if (null != t.pathStructure) worldEntities.Add(t.pathStructure);
        if (null != t.overlayStructure) worldEntities.Add(t.overlayStructure);
        if (null != t.behaviorTarget) worldEntities.Add(t.behaviorTarget);

        RecalcAllFlags();

        if (onGroupStateChanged != null)
            onGroupStateChanged(true);
    }

    public void CopyFromGroup(CursorTargetGroup otherGroup)
    {
        Clear();
        foreach (WorldEntity e in otherGroup.worldEntities)
        {
            worldEntities.Add(e);
        }
        terrainContainer = otherGroup.terrainContainer;
        menuElement = otherGroup.menuElement;

        RecalcAllFlags();

        if (onGroupStateChanged != null)
            onGroupStateChanged(true);

    }

    /// <summary>
    /// Returns true as soon as any member differs from other; an empty group gives false.
    /// </summary>
    public bool IncludesEntityOtherThan(WorldEntity other)
    {
        foreach (WorldEntity e in worldEntities)
        {
            if (e != other) return true;
        }
        return false;
    }

    /// <summary>
    /// For example, arrow positions (0,0,0) and (2,4,0) give (1,2,0). An empty group returns
    /// Vector3.zero rather than dividing by zero.
    /// </summary>
    public Vector3 AverageEntityArrowPosition()
    {
        Vector3 total = Vector3.zero;
        int count = 0;
        foreach (WorldEntity e in worldEntities)
        {
            total += e.ArrowTargetPosition();
            count++;
        }
        if (count > 0) return total / count;
        return Vector3.zero;
    }

    public bool HasBoatSelected()
    {
        foreach (WorldEntity e in worldEntities)
        {
            if (e is ItemAgent && Item.IsBoat(((ItemAgent)e).type))
            return true;
        }
        return false;
    }

    public WorldEntity SingleSelectedEntity()
    {
        // HashSet has no indexer, so the loop just returns its only element.
        if (worldEntities.Count == 1)
        {
            foreach (WorldEntity e in worldEntities)
            {
                return e;
            }
        }
        return null;
    }

    public Building SingleBuilding()
    {
        WorldEntity e = SingleSelectedEntity();
        if (null != e && e is Building) return (Building)e;
        return null;
    }

    /// <summary>
    /// HashSet enumeration order isn't defined, so which member comes back is not fixed; each
    /// GetAny method returns null when nothing matches.
    /// </summary>
    public WorldEntity GetAnyEntity()
    {
        foreach (WorldEntity e in worldEntities)
        {
            return e;
        }
        return null;
    }

    public Building GetAnyBuilding()
    {
        foreach (WorldEntity e in worldEntities)
        {
            if (e is Building) return (Building)e;
        }
        return null;
    }

    public LogicStructure GetAnyLogicStructure()
    {
        foreach (WorldEntity e in worldEntities)
        {
            if (e is LogicStructure) return (LogicStructure)e;
        }
        return null;
    }

    public ItemAgent GetAnyAgent()
    {
        foreach (WorldEntity e in worldEntities)
        {
            if (e is ItemAgent) return (ItemAgent)e;
        }
        return null;
    }

    /// <summary>
    /// Sets the flag before the notify call so the entity reads its new state.
    /// </summary>
    public void HighlightChangeDelegate(WorldEntity entity, bool nextValue)
    {
        entity.isHighlighted = nextValue;
        entity.OnHighlightStateChanged();
    }

    public void SelectionChangeDelegate(WorldEntity entity, bool nextValue)
    {
        entity.isSelected = nextValue;
        entity.OnSelectedStateChanged();
    }

    /// <summary>
    /// Sets every member's flag before calling any callback, so each entity already sees the final
    /// state of the whole group. The menu element is only told on hover-out; true leaves it
    /// untouched.
    /// </summary>
    public void OnGroupHighlightChanged(bool nextState)
    {

        foreach (WorldEntity e in worldEntities)
        {
            e.isHighlighted = nextState;
        }

        foreach (WorldEntity e in worldEntities)
        {
            e.OnHighlightStateChanged();
        }

        if (terrainContainer != null)
            terrainContainer.OnHighlightStateChanged(nextState);

        if (null != menuElement && !nextState)
        {
            menuElement.OnHoverOut();
        }

    }

    /// <summary>
    /// Uses the same two-pass order as highlighting; terrain and menu element are not touched here.
    /// </summary>
    public void OnGroupSelectionChanged(bool nextState)
    {
        foreach (WorldEntity e in worldEntities)
        {
            e.isSelected = nextState;
        }

        foreach (WorldEntity e in worldEntities)
        {
            e.OnSelectedStateChanged();
        }
        
        
    }
}
