/*
 * Wraps a particle system: plays it with its current or a given start color, which then persists,
 * and stops it together with its children.
 */
using UnityEngine;

public class EnvironmentalHighlight : MonoBehaviour
{
    public ParticleSystem particles;

    public void Play()
    {
        particles.Play();
    }
    public void Play(Color startColor)
    {
        var mainParticleModule = particles.main;
        mainParticleModule.startColor = startColor;
        particles.Play();
    }

    public void Stop()
    {
        particles.Stop(true);
    }
}
