// StructureEquivalenceLayer
using UnityEngine;

/// <summary>
/// None is 0 and the default; Rails, the last member, is 5.
/// </summary>
public enum StructureEquivalenceLayer
{
	None,
	WorkerPaths,
	ConveyorBelts,
	Overlays,
	Scaffolds,
	Rails
}
