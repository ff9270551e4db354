/*
 * Component holding only a reference to a mesh renderer.
 */
using UnityEngine;

public class AreaOfEffect : MonoBehaviour
{
	public MeshRenderer attachedRenderer;
}
