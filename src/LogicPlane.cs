using UnityEngine;

/// <summary>
/// The flat grid shown for the pipe and logic layers, which the cursor hits when placing on them.
/// </summary>
public class LogicPlane : MonoBehaviour
{
	public Collider attachedCollider;
	public MeshRenderer meshRenderer;

	/// <summary>
	/// As the prefab holds it: a grid plane over the whole map on the highlight layer (11), its
	/// collider on the plane itself.
	/// </summary>
	void Awake()
	{
		gameObject.tag = CursorTarget.gridOverlayTag;
		gameObject.layer = 11;
		BoxCollider box = gameObject.AddComponent<BoxCollider>();
		box.size = new Vector3(10000f, 0f, 10000f);
		attachedCollider = box;
	}
}
