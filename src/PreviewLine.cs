/*
 * Shows a preview LineRenderer as either a white two-point pointer or a 25-point arc that widens
 * from 0.1 to 1 and fades to green. ClosestPointTo and Midpoint read back the positions written by
 * the last setter called.
 */
using UnityEngine;

public class PreviewLine : MonoBehaviour
{
    public LineRenderer lineRenderer;

    public void SetThinPointer(Vector3 start, Vector3 end)
    {
        lineRenderer.startWidth = 0.1f;
        lineRenderer.endWidth = 0.1f;
        lineRenderer.startColor = Color.white;
        lineRenderer.endColor = Color.white;
        lineRenderer.positionCount = 2;
        lineRenderer.SetPosition(0, start);
        lineRenderer.SetPosition(1, end);

    }

    /// <summary>
    /// Returns the nearest stored vertex, not the nearest point along a segment. Squared distances
    /// keep the same ordering without needing a square root.
    /// </summary>
    public Vector3 ClosestPointTo(Vector3 worldPos)
    {
        float closestDist = Mathf.Infinity;
        int closestIndex = 0;
        for (int i = 0; i < lineRenderer.positionCount; i++)
        {
            float dist = (worldPos - lineRenderer.GetPosition(i)).sqrMagnitude;
            if (dist < closestDist)
            {
                closestDist = dist;
                closestIndex = i;
            }
        }

        return lineRenderer.GetPosition(closestIndex);
    }

    public Vector3 Midpoint()
    {
        // A pointer has no middle vertex, so its halfway point is interpolated. An arc returns
        // vertex positionCount / 2, e.g. 12 of 25.
        if (lineRenderer.positionCount == 2)
        {
            return Vector3.Lerp(lineRenderer.GetPosition(0), lineRenderer.GetPosition(1), 0.5f);
        }
        else if (lineRenderer.positionCount > 2)
        {
            int index = lineRenderer.positionCount / 2;
            return lineRenderer.GetPosition(index);
        }
        return Vector3.zero;
    }


    public void SetArc(Vector3 start, Vector3 end)
    {
        int divisions = 25;

        lineRenderer.positionCount = divisions;
        lineRenderer.startWidth = 0.1f;
        lineRenderer.endWidth = 1f;

        lineRenderer.startColor = Color.white;
        lineRenderer.endColor = Color.green;

        for (int i = 0; i < divisions; i++)
        {
            // Dividing by divisions - 1 lands the last point at progress 1. The sine lift is 0 at
            // both ends and peaks at 3 when i = 12.
            float progress = i / ((float)divisions - 1);
            Vector3 pos = Vector3.Lerp(start, end, progress);
            float height = Mathf.Sin(progress * Mathf.PI) * 3f;
            lineRenderer.SetPosition(i, pos + new Vector3(0, height, 0));
        }
    }

    public void SetArc(Vector3 start, Vector3 mid, Vector3 end)
    {
        int divisions = 25;
        // Index 13 is pinned to mid: points 0 to 12 move toward mid by i / 13, and points 14 to 24
        // move toward end by (i - 13) / 11, so i = 24 lands on end.
        int midpoint = 13;

        lineRenderer.positionCount = divisions;
        lineRenderer.startWidth = 0.1f;
        lineRenderer.endWidth = 1f;

        lineRenderer.startColor = Color.white;
        lineRenderer.endColor = Color.green;

        for (int i = 0; i < divisions; i++)
        {
            Vector3 pos;
            if (i < midpoint)
            {
                float progress = Mathf.InverseLerp(0f, midpoint, i);
                pos = Vector3.Lerp(start, mid, progress);
            }
            else if (i == midpoint)
            {
                pos = mid;
            }
            else
            {
                float progress = Mathf.InverseLerp(midpoint, divisions - 1, i);
                pos = Vector3.Lerp(mid, end, progress);
            }
            
            // The lift follows the whole index range rather than each half, so it rises to about 1
            // near the middle and is 0 at both ends.
            float height = Mathf.Sin((i / ((float)divisions - 1)) * Mathf.PI) * 1f;
            lineRenderer.SetPosition(i, pos + new Vector3(0, height, 0));
        }
    }
}
