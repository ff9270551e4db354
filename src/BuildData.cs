using UnityEngine;

// (this is used by the builder, not at runtime)
[CreateAssetMenu(fileName = "BuildData", menuName = "BuildData", order = 1)]
public class BuildData : ScriptableObject
{
	/// <summary>
	/// Read by the build tooling to pick the target platform; nothing at runtime consults it.
	/// </summary>
	[SerializeField] public PlatformType platformType;
}
