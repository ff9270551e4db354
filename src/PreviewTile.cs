/*
 * Positions and shapes one highlight tile over the grid: fitted to ground corner heights, lying
 * flat, scaled over an area, or placed as a conveyor or access-point marker. Each drawing method
 * builds its single mesh on first use, writes four corner heights through MeshManager, then sets
 * rotation. It swaps the shared material only when the highlight type differs from the cached one.
 */
using UnityEngine;

[SelectionBase]
public class PreviewTile : MonoBehaviour {
    public MeshRenderer tileRenderer;
    public MeshFilter surfaceMeshFilter;
    [System.NonSerialized] public Mesh surfaceMeshInstance;
    [System.NonSerialized] public MeshData meshData;
    public GridPos debugPos;
    public GroundFillState debugFillState;
    public HighlightType loadedHighlightType;

    public void CreateCustomMesh() {
        // meshData doubles as the created flag, so repeated draws reuse the same mesh instead of
        // allocating a new one each time.
        if(meshData != null) return; 

        surfaceMeshFilter.sharedMesh = new Mesh();
        surfaceMeshInstance = surfaceMeshFilter.sharedMesh;
        meshData = new MeshData(surfaceMeshInstance);
    }
    
    public void AdjustMeshAndMaterial(GridPos p, HighlightType highlightType) {
        AdjustMeshAndMaterial(p, highlightType, 0);
    }

    public void AdjustMeshAndMaterial(GridPos p, HighlightType highlightType, int facingDir) {
        GroundFillData fillData = BlockManager.Instance.FoundationDataForPos(p);
        GroundFillState fillState = fillData.fillState;
        debugFillState = fillState;
        debugPos = p;
        Vector3 terrainPos = p.WorldVector;
        transform.position = terrainPos;
        transform.localScale = Vector3.one;
        float centerHeight = terrainPos.y;
        // An offset added to every corner lifts the tile above the terrain: 0.25 with grass
        // enabled, 0.1 without.
        float tileShift = TerrainManager.Instance.isGrassEnabled ? 0.25f : 0.1f;
        
        // This is a shared scratch array from GameUtility, overwritten on each call, so its
        // contents matter only until AssignQuadHeights consumes them below.
        float[] localHeights = GameUtility.reusableHeightCorners;

        for (int i = 0; i < 4; i++) {
            // Heights are made relative to the tile center and stored under indices rotated by
            // -facingDir, to counter the rotation set from facingDir after the mesh is built.
            localHeights[GridData.Rotate(i, -facingDir)] = (fillData.GetGlobalCornerHeight(i) - centerHeight) + tileShift;
        }
        
        CreateCustomMesh();
        MeshManager.AssignQuadHeights(meshData, localHeights);
        transform.rotation = GridData.RotationForDir(facingDir);
        
        // loadedHighlightType caches the applied material, so redraws with the same type skip the
        // material lookup.
        if(highlightType != loadedHighlightType) {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }

    public void DrawScaledTile(Vector3 origin, HighlightType highlightType, int radius) {
        transform.position = origin;
        // The scale covers the radius on both sides plus the center tile, e.g. radius 2 gives a 5
        // by 5 footprint.
        float scale = (radius * 2) + 1;
        transform.localScale = new Vector3(scale, 1, scale);
        
        float[] localHeights = GameUtility.flatHeightCorners;
        
        CreateCustomMesh();
        MeshManager.AssignQuadHeights(meshData, localHeights);
        transform.rotation = Quaternion.identity;
        
        if(highlightType != loadedHighlightType) {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }
    
    public void DrawFlatTile(GridPos p, HighlightType highlightType) {
        Vector3 terrainPos = p.WorldVector;
        // Flat tiles use a fixed lift that ignores the grass setting.
        float tileShift = 0.05f;
        transform.position = terrainPos + new Vector3(0,tileShift,0);
        transform.localScale = Vector3.one;

        float[] localHeights = GameUtility.flatHeightCorners;
        
        CreateCustomMesh();
        MeshManager.AssignQuadHeights(meshData, localHeights);
        transform.rotation = Quaternion.identity;
        
        if(highlightType != loadedHighlightType) {
            tileRenderer.sharedMaterial = MaterialManager.MaterialForHighlightType(highlightType);
            loadedHighlightType = highlightType;
        }
    }
    
    public void LoadDirectional(ItemConveyor conveyor) {
        transform.SetParent(conveyor.transform);
        transform.localPosition = new Vector3(0, 0.5f, 1);
        tileRenderer.sharedMaterial = MaterialManager.MaterialForAccess(AccessType.In);
    }

    public void LoadAccessPoint(AccessPoint a) {
        tileRenderer.sharedMaterial = MaterialManager.MaterialForAccess(AccessType.In);
        gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        gameObject.transform.position = a.worldVector + new Vector3(0, 0.5f, 0);
        // Applied after the world position, this pulls the icon a quarter unit back against the
        // access point's facing direction.
        gameObject.transform.localPosition += GridPos.VectorForBlockDir(a.localFacingDir) * -0.25f;
        gameObject.transform.rotation = a.IconRotation();
    }

    public void LoadFacingDirection() {
        tileRenderer.sharedMaterial = MaterialManager.MaterialForAccess(AccessType.In);
        gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        gameObject.transform.localRotation = Quaternion.identity;
    }
}
