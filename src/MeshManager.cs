using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the small meshes drawn on single blocks: highlight quads and road pieces.
/// </summary>
public class MeshManager
{
	private static MeshManager instance;
	public static MeshManager Instance
	{
		get
		{
			if (null == instance)
			{
				instance = new MeshManager();
			}
			return instance;
		}
	}

	private readonly Dictionary<string, Mesh> roadMeshes = new Dictionary<string, Mesh>();

	/// <summary>
	/// Sets the four corner heights (NE, SE, SW, NW) of a quad.
	/// </summary>
	public static void AssignQuadHeights(MeshData meshData, float[] heights)
	{
		for (int i = 0; i < 4; i++)
		{
			meshData.vertices[i].y = heights[i];
		}
		meshData.Apply();
	}

	/// <summary>
	/// A road piece joining the neighbours set in the direction mask (bit n for direction n), laid
	/// over the block's corner heights. Pieces are shared between blocks of the same shape.
	/// </summary>
	public Mesh MeshWithDirections(int directionMask, float[] cornerHeights)
	{
		string key = directionMask + ":" + string.Join(",", cornerHeights);
		Mesh mesh;
		if (!roadMeshes.TryGetValue(key, out mesh))
		{
			mesh = new Mesh();
			mesh.name = "Road " + directionMask;
			AssignQuadHeights(new MeshData(mesh), cornerHeights);
			roadMeshes[key] = mesh;
		}
		return mesh;
	}
}
