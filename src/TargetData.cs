/*
 * Records what an agent aims at: a behavior target, a structure together with its nav node, or a
 * bare nav node, plus whether the target was chosen explicitly and an optional item type. The
 * constructors and LoadTarget overloads reset the other references, so one kind of target is set
 * at a time. SerializedValue and LoadTarget(TargetSavedData) round-trip this through node position
 * strings or a TargetManager ID. Queries read whichever reference is set, each in its own order of
 * preference.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores a reference to a targeted object.
/// </summary>
public class TargetData {

    public BehaviorTarget behaviorTarget;
    public Structure structure;
    public NavData nodeTarget;
    public ItemType specifiedItem;
    public bool isSpecified;
    
    /// <summary>
    /// Leaves every field at its default; GetCopy relies on this before calling Load.
    /// </summary>
    public TargetData() {

    }

    public TargetData(BehaviorTarget behaviorTarget) {
        LoadTarget(behaviorTarget);
    }

    /// <summary>
    /// A structure target counts as specified and takes its node from the structure's cachedNavNode
    /// and its item from the structure's path filter.
    /// </summary>
    public TargetData(Structure structure) {
        this.behaviorTarget = null;
        this.structure = structure;
        this.nodeTarget = structure.cachedNavNode;
        isSpecified = true;
        specifiedItem = structure.PathFilter();
    }

    public TargetData(NavData node) {
        LoadTarget(node);
    }

    /// <summary>
    /// Ends in the same state as LoadTarget(behaviorTarget).
    /// </summary>
    public TargetData(BehaviorTarget behaviorTarget, AccessPoint accessPoint) {
        this.behaviorTarget = behaviorTarget;
        structure = null;
        nodeTarget = null;
        isSpecified = false;
        specifiedItem = ItemType.None;
    }

    public void Clear() {
        behaviorTarget = null;
        structure = null;
        nodeTarget = null;
        isSpecified = false;
        specifiedItem = ItemType.None;
    }

    public void LoadTarget(BehaviorTarget target) {
        this.behaviorTarget = target;
        structure = null;
        nodeTarget = null;
        isSpecified = false;
        specifiedItem = ItemType.None;
    }

    public void LoadTarget(NavData node) {
        behaviorTarget = null;
        structure = null;
        nodeTarget = node;
        isSpecified = false;
        specifiedItem = ItemType.None;
    }

    public void LoadTarget(TargetSavedData savedData) {
        // Starting from a cleared state keeps fields the save does not cover empty; the branches
        // then restore a structure via its node, a plain node, or a target by ID.
        Clear();
        if (savedData == null) {
            return;
        }
        if (savedData.isTargetingStructure) {
            // The structure is not saved itself; it is found again from the node at the saved
            // position.
            NavData node = NavManager.GetNodeFromString(savedData.nodeString);
            if (null != node) {
                nodeTarget = node;
                structure = nodeTarget.GetNavStructure();
            }
            else {
                // On this failure structure and node stay null, but isSpecified and the item are
                // still loaded below.
                Debug.LogError("Unable to read target structure node from " + savedData.nodeString);
            }
        }
        else if (savedData.nodeString != null) {
            nodeTarget = NavManager.GetNodeFromString(savedData.nodeString);
        }
        else {
            BehaviorTarget target = TargetManager.Get(savedData.targetID);
            if (null == target) {
                Debug.LogError("No target for id: " + savedData.targetID);
                // An unknown ID returns early, so isSpecified and specifiedItem stay cleared.
                return;
            }
            // LoadTarget resets isSpecified and specifiedItem, which is why both are restored only
            // after this branch.
            LoadTarget(target);
        }
        isSpecified = savedData.isSpecified;
        // Only strings naming an ItemType member are parsed; otherwise specifiedItem stays None
        // from Clear.
        if (savedData.itemType != null && System.Enum.IsDefined(typeof(ItemType), savedData.itemType)) {
            specifiedItem = (ItemType)System.Enum.Parse(typeof(ItemType), savedData.itemType);
        }
    }

    public TargetSavedData SerializedValue() {
        TargetSavedData serializedData = new TargetSavedData();
        serializedData.isSpecified = isSpecified;

        if (null != structure) {
            // A structure is saved through its node, so nodeTarget has to be set whenever
            // structure is.
            serializedData.nodeString = PositionData.Write(nodeTarget.position);
            serializedData.isTargetingStructure = true;
        }
        else if (null != nodeTarget) {
            serializedData.nodeString = PositionData.Write(nodeTarget.position);
        }

        if (specifiedItem != ItemType.None) {
            serializedData.itemType = specifiedItem.ToString();
        }

        if (null != behaviorTarget) {
            // The ID is written even when a node was saved too; on load the node branches take
            // precedence and the ID is then not read.
            serializedData.targetID = behaviorTarget.targetID;
        }
        return serializedData;
    }

    /// <summary>
    /// An explicit node wins over the behavior target's own node; with neither set, null is
    /// returned.
    /// </summary>
    public NavData TargetNavNode() {
        if (null != nodeTarget) {
            return nodeTarget;
        }
        else if (null == behaviorTarget) {
            return null;
        }
        return behaviorTarget.TargetNavNode();
    }

    /// <summary>
    /// Requires behaviorTarget to be set, since it is dereferenced directly.
    /// </summary>
    public Inventory inventory { get { return behaviorTarget.inventory; } }

    /// <summary>
    /// Copies references only, so both instances point at the same target objects; a null source
    /// clears this one.
    /// </summary>
    public void Load(TargetData other) {
        if (other == null) {
            Clear();
            return;
        }
        behaviorTarget = other.behaviorTarget;
	    structure = other.structure;
		nodeTarget = other.nodeTarget;
		isSpecified = other.isSpecified;
        specifiedItem = other.specifiedItem;
    }

    public ItemSource GetItemSource() {
        if (null != behaviorTarget) {
            return behaviorTarget.GetComponent<ItemSource>();
        }
        else if (null != nodeTarget) {
            return nodeTarget.GetItemSource();
        }
        return null;
    }

    /// <summary>
    /// The cursor's structure and node are taken only when it has no behavior target; isSpecified
    /// is left as it was.
    /// </summary>
    public void LoadFromCursor(CursorTarget other) {
        if (!other.isAssigned) {
            Debug.Log("Trying to load from unassigned cursor. Clear data");
            Clear();
            return;
        }
        behaviorTarget = other.behaviorTarget;
        if (null == other.behaviorTarget) {
            structure = other.GetActionStructure();
            nodeTarget = other.TargetNode();
        }
        else {
            nodeTarget = null;
            structure = null;
        }
        if (other.isActionIconTarget) {
            specifiedItem = other.actionIconItem;
        }
        else {
            specifiedItem = ItemType.None;
        }
    }

    /// <summary>
    /// A structure alone does not count; a behavior target or a node must be present.
    /// </summary>
    public static bool IsAssigned(TargetData testData) {
        if (testData == null) {
            return false;
        }
        if (null == testData.behaviorTarget && null == testData.nodeTarget) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Compares by reference against the behavior target or the structure, never the node.
    /// </summary>
    public static bool IsTargeting(TargetData testData, WorldEntity testEntity) {
        if (testData == null || null == testEntity) {
            return false;
        }
        return testData.behaviorTarget == testEntity || testData.structure == testEntity;
    }

    public override string ToString() {
        if (null != structure) {
            // Relies on nodeTarget being set alongside structure.
            return structure + " " + nodeTarget.position;
        }
        else if (null != nodeTarget) {
            return "Node " + nodeTarget.position;
        }
        else if (null == behaviorTarget) {
            return "Empty";
        }
        return behaviorTarget.name;
    }

    public void CopyFrom(TargetData other) {
        if (other == null) {
            Clear();
            return;
        }
        behaviorTarget = other.behaviorTarget;
        structure = other.structure;
        nodeTarget = other.nodeTarget;
        isSpecified = other.isSpecified;
        specifiedItem = other.specifiedItem;
    }

    /// <summary>
    /// Returns a new instance filled by Load, so reassigning the copy's fields leaves old
    /// unchanged; null in gives null out.
    /// </summary>
    public static TargetData GetCopy(TargetData old) {
        if (old == null) {
            return null;
        }
        TargetData copiedData = new TargetData();
        copiedData.Load(old);
        return copiedData;
    }
    
    public Transform GetTransform() {
        if (null != behaviorTarget) {
            return behaviorTarget.transform;
        }
        else if (null != nodeTarget) {
            return nodeTarget.transform;
        }
        return null;
    }

    public Vector3 GetWorldVector() {
        if (null != behaviorTarget) {
            return behaviorTarget.ArrowTargetPosition();
        }
        else if (null != nodeTarget) {
            return nodeTarget.position.WorldVector;
        }
        // With no target set, logs an error and falls back to the world origin.
        Debug.LogError("Can't calculate world vector on " + this);
        return Vector3.zero;
    }

    /// <summary>
    /// First match wins: the specified item, an item source's item, everything a building might
    /// offer, the structure's path filter, then the node's resource item; null when none applies.
    /// </summary>
    public HashSet<ItemType> ItemsAvailableForPickup() {
        if (specifiedItem != ItemType.None) {
            return GameUtility.ReusableHashSetWithItem(specifiedItem);
        }
        else if (null != behaviorTarget) {
            if (behaviorTarget is ItemSource) {
                return GameUtility.ReusableHashSetWithItem(((ItemSource)behaviorTarget).item);
            }
            else if (behaviorTarget is Building) {
                HashSet<ItemType> allAvailable = GameUtility.GetFreshItemHashSet();
                allAvailable.UnionWith(((Building)behaviorTarget).ItemsPotentiallyAvailableForPickup());
                return allAvailable;
            }
        }
        if (null != structure) {
            ItemType filterType = structure.PathFilter();
            if (filterType != ItemType.None) {
                return GameUtility.ReusableHashSetWithItem(filterType);
            }
        }
        if (null != nodeTarget && nodeTarget.resourceItem != ItemType.None) {
            return GameUtility.ReusableHashSetWithItem(nodeTarget.resourceItem);
        }
        return null;
    }

    /// <summary>
    /// Builds new sets each call; a structure is consulted only without a behavior target, and a
    /// node alone yields null.
    /// </summary>
    public HashSet<ItemType> ItemsAccepted() {
        if (specifiedItem != ItemType.None) {
            HashSet<ItemType> specifedPriorityHash = new HashSet<ItemType>();
            specifedPriorityHash.Add(specifiedItem);
            return specifedPriorityHash;
        }
        else if (null != behaviorTarget) {
            return behaviorTarget.ItemsAccepted();
        }
        else if (null != structure) {
            HashSet<ItemType> isFilter = new HashSet<ItemType>();
            isFilter.Add(structure.PathFilter());
            return isFilter;
        }
        return null;
    }

    public string DisplayString() {
        // Unspecified targets always show the "nearest" text, whatever is stored.
        if (!isSpecified) {
            return TextDisplay.Text("BehaviorTargetNearest");
        }
        else if (null != structure) {
            return structure.Title();
        }
        else if (null != nodeTarget) {
            return TextDisplay.Text("BehaviorTargetLocation");
        }
        else if (null == behaviorTarget) {
            return TextDisplay.Text("None");
        }
        return behaviorTarget.Title();
    }
}
