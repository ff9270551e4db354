using UnityEngine;

/// <summary>
/// Half-block outline shown as the build preview of block-cursor structures; the icon renderer
/// shows which way the structure faces.
/// </summary>
public class BlockOutline : MonoBehaviour
{
	public MeshRenderer iconRenderer;
}
