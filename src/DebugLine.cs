/*
 * Stores a colored segment that Draw shows in the Scene view through Debug.DrawLine for a given
 * duration.
 */
using UnityEngine;

public class DebugLine
{
    public Vector3 start, end;
    public Color color;

    public DebugLine(Vector3 start, Vector3 end, Color color)
    {
        this.start = start; this.end = end;
        this.color = color;
    }

    public void Draw(float duration)
    {
        Debug.DrawLine(start, end, color, duration);
    }
}
