using UnityEngine;

/// <summary>
/// The flat grid shown for the pipe and logic layers, which the cursor hits when placing on them.
/// </summary>
public class LogicPlane : MonoBehaviour
{
	public Collider attachedCollider;
	public MeshRenderer meshRenderer;
}
