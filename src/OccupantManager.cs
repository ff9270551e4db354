/*
 * Caps how many agents occupy a building by counting current inhabitants plus reserved slots
 * against maxInhabitants. An agent reserves a slot, then AddInhabitant turns the reservation into
 * occupancy. CancelReservedSlot drops an unused reservation, and RemoveInhabitant frees the place
 * and keeps hasInhabitants in step with the list.
 */
using System.Collections.Generic;
using UnityEngine;

// An occupant manager makes sure no more than a specific number of agents occupy a building simultaneously
public class OccupantManager {

	int maxInhabitants;
	public List<ItemAgent> inhabitants;
	List<ItemAgent> reservedInhabitantSlots;

	ItemType allowedType;
	public bool hasInhabitants;
	
	public OccupantManager (ItemType allowedType, int maxInhabitants)
	{
		this.maxInhabitants = maxInhabitants;
		this.allowedType = allowedType;
		inhabitants = new List<ItemAgent> ();
		reservedInhabitantSlots = new List<ItemAgent> ();
	}
	
	public bool CanAcceptInhabitantType (ItemType agentType)
	{
		return Item.MatchesFilterCache (agentType, allowedType);
	}
	
	/// <summary>
	/// An agent that already holds a reservation always has space. Otherwise both lists count: with
	/// a maximum of 3, one inhabitant and one reservation give 2 &lt; 3 (true), while two
	/// inhabitants and one reservation give 3 (false).
	/// </summary>
	public bool HasSpaceForInhabitant( ItemAgent agent )
	{
		if (reservedInhabitantSlots.Contains (agent))
			return true;
		return inhabitants.Count + reservedInhabitantSlots.Count < maxInhabitants;
	}

	/// <summary>
	/// A duplicate reservation is logged and ignored, so each agent holds at most one reserved
	/// slot.
	/// </summary>
	public void ReserveSlot (ItemAgent agent) {
		if (reservedInhabitantSlots.Contains (agent)) {
			Debug.LogError ("Duplicate reservation for " + agent.gameObject.name);
			return;
		}

		reservedInhabitantSlots.Add (agent);
	}

	public void CancelReservedSlot( ItemAgent agent ) {
		if (false == reservedInhabitantSlots.Contains (agent))
			return;

		reservedInhabitantSlots.Remove (agent);
	}

	/// <summary>
	/// This method adds the agent without checking capacity or duplicates. Capacity is only checked
	/// in HasSpaceForInhabitant.
	/// </summary>
	public void AddInhabitant( ItemAgent agent )
	{
		if (reservedInhabitantSlots.Contains (agent))
			reservedInhabitantSlots.Remove (agent);
		inhabitants.Add (agent);
		this.hasInhabitants = true;
	}
	
	public void RemoveInhabitant( ItemAgent agent )
	{
		inhabitants.Remove (agent);
		hasInhabitants = inhabitants.Count > 0;
	}

	public void PrintDebugInfo () {
		Debug.Log (" Max inhabitants: " + maxInhabitants);
		Debug.Log (" Filter: " + allowedType);
		foreach (ItemAgent iA in inhabitants) {
			Debug.Log (" Inhabitant: " + iA);
		}
		foreach (ItemAgent iA in this.reservedInhabitantSlots) {
			Debug.Log (" Reservation: " + iA);
		}
	}

}
