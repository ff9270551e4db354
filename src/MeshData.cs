using UnityEngine;

/// <summary>
/// A one-block quad mesh whose corner heights can be set: corners 0 to 3 are NE, SE, SW and NW,
/// as in GridData.
/// </summary>
public class MeshData
{
	public Mesh mesh;
	public Vector3[] vertices;

	public MeshData(Mesh mesh)
	{
		this.mesh = mesh;
		vertices = new Vector3[] {
			new Vector3(0.5f, 0f, 0.5f),
			new Vector3(0.5f, 0f, -0.5f),
			new Vector3(-0.5f, 0f, -0.5f),
			new Vector3(-0.5f, 0f, 0.5f)
		};
		mesh.vertices = vertices;
		mesh.uv = new Vector2[] { new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, 1f) };
		mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		Apply();
	}

	public void Apply()
	{
		mesh.vertices = vertices;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}
}
