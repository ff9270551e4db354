/*
 * Holds an inspector-assigned TextMesh reference; the component has no logic of its own.
 */
using UnityEngine;

public class DebugTextMesh : MonoBehaviour
{
    public TextMesh textMesh;
}
