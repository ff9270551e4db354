using UnityEngine;

/// <summary>
/// Empty component; attaching it adds no behavior.
/// </summary>
public class CustomMesh : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{
		
	}
}
