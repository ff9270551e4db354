// SlotType
using UnityEngine;

/// <summary>
/// None is 0 and the default; WorkerTransportDedicated is 8, two after WorkerTransport at 6.
/// </summary>
public enum SlotType
{
	None,
	Storage,
	Input,
	Output,
	Resource,
	Utility,
	WorkerTransport,
	Construction,
	WorkerTransportDedicated
}
