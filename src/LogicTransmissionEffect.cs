/*
 * Draws a colored line between two points, raised slightly at each end, that thins linearly on
 * menu time and destroys its game object once maxLifetime passes.
 */
using UnityEngine;

public class LogicTransmissionEffect : MonoBehaviour
{
    public LineRenderer lineRenderer;
    static public float maxLifetime = 0.25f;
    private float lifetime;

    void Update()
    {
        lifetime += TimeManager.deltaMenuTime;
        // Width falls from 0.5 to 0, e.g. at 0.125s of 0.25s it is 0.25.
        lineRenderer.widthMultiplier = (1 - lifetime / maxLifetime) * 0.5f;
        if (lifetime > maxLifetime)
        {
            GameObject.Destroy(gameObject);
        }
    }

    public void AnimateFrom(Vector3 start, Vector3 end, Color c)
    {
        lineRenderer.startColor = c;
        lineRenderer.endColor = c;
        lineRenderer.SetPosition(0, start + new Vector3(0, 0.5f, 0));
        lineRenderer.SetPosition(1, end + new Vector3(0, 0.4f, 0));
    }
}
