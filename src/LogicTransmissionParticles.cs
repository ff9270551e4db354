/*
 * Each frame places the object at the end point given to AnimateFrom and stops its particles.
 */
using UnityEngine;

public class LogicTransmissionParticles : MonoBehaviour
{
    public ParticleSystem particles;
    Vector3 end;

    public void AnimateFrom(Vector3 start, Vector3 end)
    {
        this.end = end;
    }

    void Update()
    {
        transform.position = end;
        particles.Stop();
    }
}
