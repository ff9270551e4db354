/*
 * Shows one item type on a pooled mesh and hands itself back to the pool that owns it.
 */
using UnityEngine;

public class PhysicalItemRender : MonoBehaviour {
	public MeshRenderer meshRenderer;
	public float verticalOffset;
	ItemType displayedType;

	public DynamicPool<PhysicalItemRender> parentPool;

	public void LoadItem(ItemType t) {
		if (t != displayedType) {
			// The type is recorded before the lookup, so a missing material is not retried for
			// that same type.
			displayedType = t;
			if (MaterialManager.Instance.physicalItemMaterials.TryGetValue(t, out Material mat)) {
				meshRenderer.sharedMaterial = mat;
			}
			else {
				Debug.LogError("Unable to assign material to physical item render " + t);
			}
		}
	}

	public void ReturnToPool() {
		parentPool.TryReturnToPool(this);
	}
}
