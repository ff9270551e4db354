using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Has no behaviour; the Unity messages below are empty.
/// </summary>
public class BuildingPanel : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
