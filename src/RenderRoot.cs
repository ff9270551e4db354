using UnityEngine;

/// <summary>
/// Marks the part of a prefab that is copied for its build preview; with excludeSelf only its
/// children are.
/// </summary>
public class RenderRoot : MonoBehaviour
{
	public bool excludeSelf;
}
