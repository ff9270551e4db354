/*
 * Gives each ground piece its own runtime mesh, wrapped in MeshData, and destroys that mesh with
 * the component.
 */
using UnityEngine;

public class GroundRender : MonoBehaviour
{
    public TerrainColumn parentGround;

    public MeshFilter meshFilter;
    public Mesh meshInstance;
    public MeshData meshData;
    public BoxCollider boxCollider;

    public GridData debugData;

    private void Awake()
    {
        // Assigned through sharedMesh so no extra copy is made; meshFilter must already be set.
        meshFilter.sharedMesh = new Mesh();
        meshInstance = meshFilter.sharedMesh;
        
        meshData = new MeshData(meshInstance);
    }

    private void OnDestroy()
    {
        if (null != meshInstance)
        {
            Destroy(meshInstance);
        }
    }
}
