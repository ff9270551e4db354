/*
 * Editor-created asset pairing a mesh with its texture, surface values and wind amount.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Mesh Def", menuName = "New Mesh Def")]
public class ScriptableMeshDef : ScriptableObject
{
    public Mesh mesh;
    public Texture2D texture;
    public float metallic;
    public float smoothness;
    public float wind;
}
