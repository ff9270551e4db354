/*
 * Floating debug label that shows a conveyor's move state, path state, direction and first log
 * entry. Load must be called before Update, which dereferences conveyor every frame.
 */
using UnityEngine;

public class AgentDebug : MonoBehaviour
{
	public TextMesh textMesh;

	public TextMesh subMesh;

	public ItemConveyor conveyor;

	public void Load(ItemConveyor conveyorToLoad)
	{
		conveyor = conveyorToLoad;
	}

	public void Update()
	{
		textMesh.text = conveyor.moveState + "-" + conveyor.pathState + "(" + conveyor.moveDir + ")";
		if (conveyor.dataLog.dataLog.Count == 0)
		{
			subMesh.text = string.Empty;
		}
		else
		{
			subMesh.text = conveyor.dataLog.dataLog[0];
		}
		Vector3 vector = CameraManager.Instance.gameCamera.transform.position - base.transform.position;
		// Aims at the point mirrored away from the camera, so the mesh's forward axis points away
		// from the viewer.
		base.transform.LookAt(base.transform.position - vector);
	}
}
