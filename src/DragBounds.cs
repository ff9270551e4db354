/*
 * Turns the mouse-down point and current pointer point into an axis-aligned rectangle, ordering
 * each axis so min ≤ max in any drag direction; e.g. (5,2) to (1,6) gives min (1,2), size 4×4,
 * center (3,4).
 */
using UnityEngine;

public struct DragBounds
{
    public float minX;
    public float minY;
    public float maxX;
    public float maxY;
    public float deltaX;
    public float deltaY;

    public DragBounds(Vector2 mouseDown, Vector2 current)
    {
        minX = Mathf.Min(mouseDown.x, current.x);
        minY = Mathf.Min(mouseDown.y, current.y);
        maxX = Mathf.Max(mouseDown.x, current.x);
        maxY = Mathf.Max(mouseDown.y, current.y);
        deltaX = maxX - minX;
        deltaY = maxY - minY;
    }

    public Vector2 Center()
    {
        return new Vector2(minX + deltaX * 0.5f, minY + deltaY * 0.5f);
    }
}
