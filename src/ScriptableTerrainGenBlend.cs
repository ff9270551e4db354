/*
 * Asset wrapper that stores a single TerrainGenBlend value.
 */
using UnityEngine;

public class ScriptableTerrainGenBlend : ScriptableObject
{
    public TerrainGenBlend Value;
}
