/*
 * Moves one physical item along conveyor belts and chutes, holding it in its inventory and showing
 * it through a pooled render. SpawnFromTarget takes the item from a source target, creates the
 * mover and sets its direction. ConfigureForInventory then picks the displayed type, rollability
 * and render. On belts the speed follows the belt, on chutes it grows downhill, and a removal that
 * empties the inventory removes the mover.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PhysicalItemMover : AutoMover {
	
	/// <summary>
	/// Floor applied while coasting: a speed of 0.2 raised by 0.1 of game time is still lifted to
	/// 1.5.
	/// </summary>
	public static float minMoveSpeed = 1.5f; // used to get mover moving after entering a belt

	public ItemType displayedItemType;

	public PhysicalItemRender renderObject;

	public bool isRollable;

	protected override void UpdateMove() {
		if (moveState == MoveState.Moving) {
			UpdateSpeedFromSlope();
		}
		base.UpdateMove();
	}

	public override void RecalcSpeed()
	{
		if (terrainNode != null) {
			// slow down to belt speed on conveyor belt
			var pathStructure = terrainNode.GetPathStructure();
			// With no node, or off a belt, the current speed is left unchanged.
			if (pathStructure != null && pathStructure is ConveyorBelt cb)
			{
				currentMoveSpeed = cb.moveSpeed;
				debugPathForce = currentMoveSpeed; // debug
			}
		}
	}

	public ItemCount GetItemCount() {
		return new ItemCount(displayedItemType, 1);
	}

	protected override void ApplyCoastFriction() {
		if (moveDir != MoveDir.None) {
			debugFriction = 1f;
			currentMoveSpeed += TimeManager.deltaGameTime; // increase speed when coasting to get back on belt
			if (currentMoveSpeed < minMoveSpeed)
			{
				currentMoveSpeed = minMoveSpeed;
			}
		}
	}
	
	protected override void LoadFromData(AgentData data)
	{
		base.LoadFromData(data);
		ConfigureForInventory();
	}

	public override void ConfigureForInventory()
	{
		// Shows whichever item the inventory holds, and rollability later decides whether chutes
		// are accepted.
		displayedItemType = inventory.AnyItem();
		isRollable = Item.MatchesFilterCache(displayedItemType, ItemType.FilterRollable);
		renderObject = PrefabManager.PooledItemRender(displayedItemType);
		renderObject.transform.SetParent(transform);
		renderObject.transform.localRotation = Quaternion.identity;
		renderObject.transform.localScale = Vector3.one;
		renderObject.transform.localPosition = new Vector3(0, renderObject.verticalOffset, 0);
	}

	public override bool IsCompatibleWithPotentialNextNode(NavData node) {
		if (base.IsCompatibleWithPotentialNextNode(node)) {
			// only handle transitions to node types this class was designed for
			if (node.navPathType == NavPathType.ConveyorBelt) {
				return true;
			}

			if (node.navPathType == NavPathType.Chute) {
				return isRollable;
			}
			return false;
		}
		return false;
	}

	public override void OnMoveDirChanged() {
		base.OnMoveDirChanged();
		if (terrainNode.navPathType == NavPathType.Chute) {
			// Turning on a chute caps speed at 3, so 7 drops to 3 while 2 stays at 2.
			currentMoveSpeed = Mathf.Min(currentMoveSpeed, 3);
		}
	}

	protected override void RecalcMoveSpeedForTerrain() {
		if (terrainNode == null) {
			Debug.LogError("null terrain node on RecalcMoveSpeedForTerrain for " + targetID);
			Debug.Break();
			return;
		}
		if (terrainNode.navPathType == NavPathType.Chute) {
			// add speed downhill
			float slope = CurrentSlope();
			if (slope < 0) {
				// Only a downhill slope adds speed: a slope of -0.4 adds 2 per call, and the total
				// is capped at 10.
				currentMoveSpeed += slope * -5;
			}
			if (currentMoveSpeed > 10f) {
				currentMoveSpeed = 10f;
			}
		}
		else {
			// slow down to belt speed on conveyor belt
			currentMoveSpeed = 3f;
			// Resets to 3, then RecalcSpeed replaces that with the belt's speed when the node is a
			// conveyor belt.
			RecalcSpeed();
		}
	}

	public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange) {
		base.ProcessInventoryChange(pendingInventoryChange);
		// A removal that leaves the inventory empty removes the mover itself, which also detaches
		// its render.
		if (pendingInventoryChange == InventoryChangeMode.Remove && inventory.Count() <= 0) {
			RemoveFromGame(true);
		}
	}

	public void TryDetachRender() {
		// detach render & return to pool
		if (null != renderObject) {
			// Unparented before pooling so the render no longer follows this mover, and clearing
			// the field makes repeat calls do nothing.
			renderObject.transform.SetParent(null);
			renderObject.ReturnToPool();
			renderObject = null;
		}
	}

	public override void RemoveFromGame(bool updateMetadata) {
		TryDetachRender();
		base.RemoveFromGame(updateMetadata);
	}

	public static void SpawnFromTarget(BehaviorTarget sourceTarget, NavData sourceNode, NavData initialOccupiedNode, ItemType item) {
		// create conveyor
		PhysicalItemMover conveyor = (PhysicalItemMover)AgentManager.Instance.CreateConveyor(ItemType.PhysicalItemMover, initialOccupiedNode);
		conveyor.inventory.AddItem(item, 1, SlotFilter.None);
		// Must follow adding the item, since it reads the inventory to choose the displayed type.
		conveyor.ConfigureForInventory();
		// update source behavior inventories and notify listeners
		sourceTarget.inventory.RemoveItem(item, 1);
		sourceTarget.OnInventoryChanged(InventoryChangeMode.Remove);
		conveyor.InitializeFromOutput(sourceNode);
		// Direction points from the source node into the first occupied node.
		conveyor.moveDir = initialOccupiedNode.MovingDirFrom(sourceNode);
		conveyor.ignoreSlope = true;
		conveyor.isBeingSpawned = true;
	}

	public override void ReturnToPool() {
		AgentManager.Instance.physicalMoverPool.TryReturnToPool(this);
	}
}
