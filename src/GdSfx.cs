/*
 * Spawns the shared enemy death effect prefab, unrotated, at a world position.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class GdSfx : MonoBehaviour
{
    public void SpawnDeathEffect(Vector3 position)
    {
        Instantiate(App.prefabs.enemyDeathEffect, position, Quaternion.identity);
    }
}
