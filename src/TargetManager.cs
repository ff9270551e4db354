/*
 * Registry mapping numeric IDs to behavior targets, with index as the next candidate free ID. Add
 * stores a target under a given ID and, unless isLoading is set, advances index past taken IDs;
 * Remove lowers index when it frees a smaller ID. Every static member goes through the instance
 * assigned in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TargetManager : MonoBehaviour {

    public Dictionary<uint, BehaviorTarget> targetDictionary;
    private static TargetManager instance;
    [SerializeField]
    private uint index;
    public bool isLoading;

    public static TargetManager Instance { get { return instance; } }
    public static uint Index { get { return instance.index; } }

    void Awake() {
        targetDictionary = new Dictionary<uint, BehaviorTarget>(10000);
        instance = this;
        index = 0;
    }

    public void CalcIndex() {
        // Walks upward until a free key is found; e.g. with IDs 0, 1, 2 taken and index 0, it
        // stops at 3.
        while(targetDictionary.ContainsKey(index)) {
            ++index;
        }
    }

    public void Reset() {
        index = 0;
        targetDictionary.Clear();
    }

    public static void Add(BehaviorTarget target, uint specifiedIndex) {
        instance.targetDictionary[specifiedIndex] = target;
        target.targetID = specifiedIndex;
        // While loading, index is not advanced, so saved IDs can be inserted in any order.
        if (!instance.isLoading) {
            instance.CalcIndex();
        }
    }

    public static void Remove(uint targetID) {
        instance.targetDictionary.Remove(targetID);
        // Freed lower IDs are reused first; e.g. removing 2 while index is 5 sets index to 2.
        if (targetID < instance.index) {
            instance.index = targetID;
        }
    }

    public static BehaviorTarget Get(uint index) {
        BehaviorTarget getTarget;
        if (instance.targetDictionary.TryGetValue(index, out getTarget)) {
            return getTarget;
        }
        return null;
    }
}
