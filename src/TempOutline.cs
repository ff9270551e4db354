/*
 * Holds an outline component and a mesh filter assigned elsewhere; it has no behaviour.
 */
using UnityEngine;
using cakeslice;

public class TempOutline : MonoBehaviour {

    public Outline outline;
    public MeshFilter meshFilter;
    
}
