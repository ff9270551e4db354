/*
 * Counts game time down and calls TrySpawn each time the countdown reaches zero, adding one
 * interval back so leftover time carries over.
 */
using UnityEngine;

/// <summary>
/// Calls TrySpawn every spawnInterval seconds of game time.
/// </summary>
public class Spawner : MonoBehaviour
{
    public float spawnInterval = 30f;
    protected float spawnCountdown;

    protected virtual void Update()
    {
        if (TimeManager.deltaGameTime <= 0f)
        {
            return;
        }
        spawnCountdown -= TimeManager.deltaGameTime;
        // The countdown starts at zero, so the first frame with game time running spawns at once.
        if (spawnCountdown <= 0f)
        {
            spawnCountdown += spawnInterval;
            TrySpawn();
        }
    }

    protected virtual void TrySpawn()
    {
    }
}
