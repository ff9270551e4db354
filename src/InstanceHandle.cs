using UnityEngine;

/// <summary>
/// One instance drawn by a mesh instancer, for an object that has no renderer of its own.
/// </summary>
public class InstanceHandle
{
	public MeshInstancer instancer;
	public Vector3 position;
	public float rotation;

	/// <summary>
	/// Rotation is the yaw in radians.
	/// </summary>
	public void AddData(MeshInstancer meshInstancer, Vector3 instancePosition, float instanceRotation)
	{
		Remove();
		instancer = meshInstancer;
		position = instancePosition;
		rotation = instanceRotation;
		instancer.Add(this);
	}

	public void UpdatePosition(Vector3 nextPosition)
	{
		position = nextPosition;
	}

	public void Remove()
	{
		if (null != instancer)
		{
			instancer.Remove(this);
			instancer = null;
		}
	}
}
