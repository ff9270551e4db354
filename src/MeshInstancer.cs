using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws one mesh many times with one material, for resources, details and small structures. It
/// keeps the instances and the material settings; drawing is the engine's.
/// </summary>
public class MeshInstancer
{
	public Mesh mesh;
	public Material material;
	public InstanceRotationMethod rotationMethod;
	public HashSet<InstanceHandle> instances = new HashSet<InstanceHandle>();
	public float windMultiplier = 1f;
	public int drawnCount;
	public bool isDisposed;

	public MeshInstancer(Mesh mesh, Texture2D texture, InstanceRotationMethod rotationMethod)
	{
		this.mesh = mesh;
		this.rotationMethod = rotationMethod;
		material = new Material(Shader.Find("Instanced/Standard"));
		material.mainTexture = texture;
	}

	public void ApplyDefPropertiesToMaterial(ScriptableMeshDef meshDef)
	{
		material.SetFloat("_Metallic", meshDef.metallic);
		material.SetFloat("_Glossiness", meshDef.smoothness);
		material.SetFloat("_Wind", meshDef.wind);
	}

	public void SetWindMultiplier(float multiplier)
	{
		windMultiplier = multiplier;
		material.SetFloat("_WindMultiplier", multiplier);
	}

	public void Add(InstanceHandle handle)
	{
		instances.Add(handle);
	}

	public void Remove(InstanceHandle handle)
	{
		instances.Remove(handle);
	}

	public void Draw()
	{
		drawnCount = isDisposed ? 0 : instances.Count;
	}

	public void Reset()
	{
		instances.Clear();
		drawnCount = 0;
	}

	public void Dispose()
	{
		Reset();
		isDisposed = true;
	}
}
