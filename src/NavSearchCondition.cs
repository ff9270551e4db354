using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Decides which nodes a path search may enter and when it has reached its goal; subclasses narrow
/// either rule.
/// </summary>
public class NavSearchCondition {
	/// <summary>
	/// Checks run in priority order: the avoid/seek building poles, then structure type, then
	/// resource, then explicit target, then idle space. An earlier match wins even when a target
	/// node is set.
	/// </summary>
	public virtual bool MeetsRequirement(NavData testNode)	{
		if (null != targetNode && null != targetNode.parentBlock && null != targetNode.parentBlock.building)
        {
			Building avoidBuilding = targetNode.parentBlock.building;
			if (null != testNode.parentBlock)
            {
				if (testNode.parentBlock.obstructingBuilding == avoidBuilding)
					return true;
				// Do not let the search finish if we are on the pole of our seek structure
				if (null != seekBuilding && testNode.parentBlock.obstructingBuilding == seekBuilding)
					return true;
			}
		}
		
		// Runs before the target-node check, so a matching structure ends the search even when a
		// different target node was given.
		if (StructureType.None != seekStructureType) {
			Structure structure = testNode.GetStructure ();
			if (null != structure && structure.type == seekStructureType) {

                // Don't count seed structures as valid monuments to target
                if (Item.IsSeedFilter(structure.PathFilter()) && null != structure.block.itemSource)
					return false;
				
				return true;
			}
		}

		// The node must match both the sought resource and the agent's harvest filter; a node
		// without an item source still counts as a match.
		if (ItemType.None != seekResourceType && ItemType.None != testNode.resourceItem && Item.MatchesFilterCache(testNode.resourceItem, seekResourceType) && Item.MatchesFilterCache(testNode.resourceItem, agentHarvestFilter)) {
			ItemSource itemSource = testNode.GetItemSource ();
			if (null != itemSource && false == itemSource.IsHarvestableByWorker ())
				return false;
			else
				return true;
		}

		// If target node was specified, we only want to stop if the target is reached.
		if (null != targetNode) {
			// If the agent approaches a multitile structure, we want them to stop at the pole, not solely at subnodes when
			// the main node is the target
			if (testNode.isSubNode && testNode.parentNode == targetNode)
				return true;

			// With a target set, no idle-space fallback is tried, so a search that never reaches
			// the target never succeeds.
			return (targetNode == testNode);
		}

		// No target node, no condition. Go to nearest idle space
		if (idleSpaceFlag && false == testNode.isOccupied && testNode.IsSafeIdleNode())
        {
			return true;
        }
		// With no target and idleSpaceFlag unset, nothing else can satisfy the base condition.
		return false;
	}

	public override string ToString () {
		StringBuilder sb = new StringBuilder ("Search Condition:");
		sb.Append (this.GetType ());
		if (excludeOccupied)
			sb.AppendFormat ("[Exclude Obs]");
		if (ItemType.None != seekResourceType)
			sb.AppendFormat (" Res:{0}", seekResourceType);
		if (ItemType.None != agentHarvestFilter)
			sb.AppendFormat (" Hv:{0}", agentHarvestFilter);
		if (maxBlockDistance > 0)
			sb.AppendFormat (" MaxDist:{0}", maxBlockDistance);
		if (maxBlockRadius > 0)
			sb.AppendFormat (" MaxRad:{0}", maxBlockRadius);
		if (maxSqrRadius > 0)
			sb.AppendFormat (" MaxSqr:{0}", maxSqrRadius);
		if (StructureType.None != seekStructureType)
			sb.AppendFormat (" Str:{0}", seekStructureType);
		if (null != seekBuilding)
			sb.AppendFormat (" Bld:{0}", seekBuilding);
		// Origin is only printed when a target node exists.
		if (null != this.targetNode)
			sb.AppendFormat (" Node:{0}", targetNode);
		if (null != this.targetNode)
			sb.AppendFormat (" Origin:{0}", origin);
		return sb.ToString ();
	}

	/// <summary>
	/// Positions listed here are walkable regardless of bounds, land or agent filter; a null list
	/// means no overrides.
	/// </summary>
	protected virtual bool OverrideIsWalkable(NavData testNode) {
		return (null != overrideIsWalkablePositions && overrideIsWalkablePositions.Contains(testNode.position));
	}

	/// <summary>
	/// Overrides are checked before IsWalkable, so they bypass the distance limits too.
	/// </summary>
	public bool WalkabilityResult( NavData testNode)
    {
		if (OverrideIsWalkable (testNode)) {
			return true;
		}
		return IsWalkable (testNode);
    }

	/// <summary>
	/// A zero or negative limit disables that bound; every active bound is measured from origin, so
	/// origin must be set before searching.
	/// </summary>
	protected virtual bool IsWalkable(NavData testNode) {
		// Config bounds require nav check
		if (maxBlockDistance > 0 && false == testNode.position.IsInBlockDistance (origin, maxBlockDistance))
			return false;
		if (maxBlockRadius > 0 && false == testNode.position.IsInRadius (origin, maxBlockRadius))
			return false;
		if (maxSqrRadius > 0 && false == testNode.position.IsInSqrRadius (origin, maxSqrRadius))
			return false;
		
		// Land requirement flagged - simplies
		if (requireLand) {
			// Negative y is treated as off the land surface when requireLand is set.
			if (testNode.position.y < 0)
				return false;
			if (testNode.navPathType == NavPathType.OceanSurface)
				return false;
			if (testNode.navPathType == NavPathType.Unwalkable)
				return false;
		}

		return testNode.IsPotentiallyWalkable (agentWalkabilityFilter);
	}

    /// <summary>
    /// For boats the per-direction water flag is checked first and can refuse an exit even on rail
    /// nodes.
    /// </summary>
    public virtual bool IsNavigableDirectionOut(NavData testNode, MoveDir moveDirectionOut)
    { 
		// Test navigability in exit direction
		// This check is skipped for rail carts, because they may need to transition into
		// a different navigability layer (terrain <-> sky) which breaks direction testing
		
		// Ship navigability hack (probably should be a new search condition type)
		if (agentWalkabilityFilter == ItemType.FishingBoat || agentWalkabilityFilter == ItemType.CargoBoat)
        {
			// waterNavigability is indexed by MoveDir, so it must have an entry for every
			// direction passed in.
			if (!testNode.waterNavigability[(int)moveDirectionOut])
            {
				return false;
            }
        }

		// Non-cart agents on rail nodes skip the directional test entirely.
		if (testNode.navPathType == NavPathType.Rail && ItemType.RailCart != agentWalkabilityFilter)
			return true;
		return testNode.IsNavigableDirectionOut (moveDirectionOut);
    }

	public virtual bool IsNavigableDirectionIn(NavData testNode, MoveDir movementDirectionIntoNode)
	{
		// Ship navigability hack (probably should be a new search condition type)
		if (agentWalkabilityFilter == ItemType.FishingBoat || agentWalkabilityFilter == ItemType.CargoBoat)
		{
			// Entry is tested against the side the agent enters from, which is the inverse of the
			// movement direction.
			MoveDir inverseMove = GridData.InverseMove(movementDirectionIntoNode);
			if (!testNode.waterNavigability[(int)inverseMove])
			{
				return false;
			}
		}

		// Test navigability in movement direction
		// This check is skipped for rail carts, because they may need to transition into
		// a different navigability layer (terrain <-> sky) which breaks direction testing
		if (testNode.navPathType == NavPathType.Rail && ItemType.RailCart != agentWalkabilityFilter)
			return true;
		return testNode.IsNavigableDirectionIn (movementDirectionIntoNode);
	}
   
	/// <summary>
	/// Only the cost, radius, distance, land flag and override list are reset; maxSqrRadius,
	/// target, seek fields and filters keep their values across reuse.
	/// </summary>
	public virtual void Clear () {
		maxPathCost = 0;
		maxBlockRadius = 0;
		maxBlockDistance = 0;
		requireLand = false;
        if (overrideIsWalkablePositions != null)
        {
			overrideIsWalkablePositions.Clear ();
		}
	}
	
	public NavData targetNode;
	public GridPos origin;
	public int maxBlockDistance;
	public int maxBlockRadius;
	public int maxSqrRadius;
	public int maxPathCost;
	public bool excludeOccupied;
	public ItemType seekResourceType;
	public ItemType agentHarvestFilter;
	public StructureType seekStructureType;
	public bool idleSpaceFlag;
	public ItemType agentWalkabilityFilter;
	public bool isBlockedByIdleOccupied;
	public bool ignoreWalkabilityOnMatchingTargets;
	public bool testWalkabilityDirection;
	public Building seekBuilding;
	public bool requireLand;		// Flag requiring surface layer and not ocean blocks
	public List<GridPos> overrideIsWalkablePositions;
}
