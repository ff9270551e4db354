/*
 * Stores terrain in two forms. TerrainChunkData packs a chunk's condensed heightmap and first
 * detail layer into base64 byte arrays and writes them back into an existing container.
 * TerrainSaveData keeps one column's position and corner heights as strings and reapplies them to
 * the matching terrain column.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System;

#region TERRAIN
[Serializable]
public class TerrainChunkData {

    /// <summary>
    /// Chunk coordinate as {x, z}, turned back into a Coord by GetRestoredCoord.
    /// </summary>
    public int[] chunkCoord;
    public int[] startCoords;

    public string columnDataString;
    public string detailDataString;

    public TerrainChunkData(TerrainContainer container) {
        chunkCoord = new int[] {container.coord.x, container.coord.z};
        startCoords = new int[] { container.minGridPosCoord.x, container.minGridPosCoord.z };

        int chunkSize = TerrainManager.terrainSize;
        
        // Heightmap samples are stored for the chunk's corners, giving (size+1)² bytes. For
        // example, with size 16 the sample i=2, j=1 is at index 1*17+2 = 19.
        var bytes = new byte[(chunkSize+1)*(chunkSize+1)];

        for (int i = 0; i <= chunkSize; i++) {
            for(int j = 0; j <= chunkSize; j++) {
                int index = (j * (chunkSize + 1)) + i;
                
                bytes[index] = container.heightmapCondensed[i,j];
            }
        }

        columnDataString = System.Convert.ToBase64String(bytes);
        
        // One byte per detail cell, size² bytes in total, indexed as j*size+i. Each detail value
        // is cast to byte, so values above 255 wrap.
        byte[] detailBytes = new byte[chunkSize * chunkSize];

        int layer = 0;
        var data = container.terrain.terrainData.GetDetailLayer(0, 0, chunkSize, chunkSize, layer);

        for (int i = 0; i < chunkSize; i++) {
            for (int j = 0; j < chunkSize; j++) {
                int index = (j * (chunkSize)) + i;
                
                detailBytes[index] = (byte) data[i, j];
            }
        }

        detailDataString = System.Convert.ToBase64String(detailBytes);
    }

    public Coord GetRestoredCoord() {
        return new Coord(chunkCoord[0], chunkCoord[1]);
    }

    /// <summary>
    /// The container must already exist for this coord. If none is found, the method logs an error
    /// and returns without changes. The decoded arrays are indexed with the current terrainSize, so
    /// their length must match it.
    /// </summary>
    public void RestoreTerrain() {
        var l = BlockManager.Instance;
        
        var coord = GetRestoredCoord();
        
        var container = TerrainManager.Instance.TerrainForCoord(coord);

        if (container == null) {
            Debug.LogError("No container found at coord " + coord);
            return;
        }

        int chunkSize = TerrainManager.terrainSize;
        
        var bytes = System.Convert.FromBase64String(columnDataString);
        
        for (int i = 0; i <= chunkSize; i++) {
            for(int j = 0; j <= chunkSize; j++) {
                int index = (j * (chunkSize + 1)) + i;
                var d = (byte)bytes[index];
                container.heightmapCondensed[i,j] = d;
            }
        }

		// Without detail data, the container's current detail layer is left unchanged.
		if (detailDataString != null)
		{
			var detailBytes = System.Convert.FromBase64String(detailDataString);
			var convertedData = new int[chunkSize, chunkSize];
			for (int i = 0; i < chunkSize; i++)
			{
				for (int j = 0; j < chunkSize; j++)
				{
					int index = (j * (chunkSize)) + i;

					var d = (byte)detailBytes[index];
					convertedData[i, j] = d;
				}
			}

			int layerIndex = 0;
			container.terrain.terrainData.SetDetailLayer(0, 0, layerIndex, convertedData);
		}

		// Heights are pushed into the columns first, then into the mesh.
		container.ApplyHeightmapToAllColumns();
        container.ApplyHeightmapToMesh();
    }

}

public class TerrainSaveData {
    [XmlAttribute("p")]
    public string positionString;
    [XmlAttribute("c")]
    public string cornerString;

    public TerrainSaveData() { }

    public TerrainSaveData(TerrainColumn c) {
        positionString = PositionData.Write(new GridPos(c.coord.x, 0, c.coord.z));
        cornerString = c.DataString();
    }

    /// <summary>
    /// Returns early, logging an error, if the position cannot be parsed. A corner string with no
    /// comma is only logged as a warning. Corner entries that fail float.TryParse stay at 0. The
    /// saved heights are applied only when a terrain column exists at that position, and metadata
    /// is recalculated before the mesh is updated.
    /// </summary>
    public void RestoreTerrain() {
        var l = BlockManager.Instance;
        GridPos p;
        if(!PositionData.ReadPosition(positionString, out p)) {
            Debug.LogError("Could not deserialize terrain at " + positionString);
            return;
        }
        float[] heights = new float[TerrainColumn.cornerCount];
        if (cornerString != null && cornerString.Contains(",")) {
            string[] corners = cornerString.Split(',');
            for (int i = 0; i < corners.Length; i++) {
                float f;
                if (float.TryParse(corners[i], out f)) {
                    heights[i] = f;
                }
            }
            TerrainColumn column = BlockManager.Instance.GetTerrain(p);
            if (column != null) {
                for (int i = 0; i < TerrainColumn.cornerCount; i++) {
                    column.globalCorners[i] = heights[i];
                }
                column.CalcColumnMetadata();
                column.ApplyHeightsToMesh(true);
            }
        } else {
            Debug.LogWarning("Tried loading with null or non-comma terrain corners: " + cornerString);
        }
    }
}
#endregion
