/*
 * Spawner subclass whose TrySpawn override does nothing, so it never spawns anything.
 */
using UnityEngine;

public class BoulderSpawner : Spawner
{
    protected override void TrySpawn() {
    }
}
