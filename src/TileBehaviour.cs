/*
 * Ties tiles to the block count: each new tile uses up a block, and each destroyed tile returns
 * one, spawns a dig effect and half the time spawns bats. The quitting flag skips all of this
 * during application shutdown.
 */
using UnityEngine;

public class TileBehaviour : MonoBehaviour
{
    private bool quitting = false;

    void Awake()
    {
        App.game.BlockCount--;
        
        Application.quitting += OnQuitting;
    }

    void OnQuitting()
    {
        quitting = true;
    }

    void OnDestroy()
    {
        Application.quitting -= OnQuitting;
        if (quitting) return;

        App.game.BlockCount++;
        Instantiate(App.prefabs.digEffect, transform.position, Quaternion.identity);

        if (Random.value > 0.5f) {
            var pos = transform.position;
            // The integer Range excludes its maximum, so this spawns 1 or 2 bats.
            var count = Random.Range(1, 3);
        
            for (int i = 1; i <= count; i++) {
                var offs = new Vector3(pos.x + Random.Range(-1.0f, 1.0f), pos.y + Random.Range(-1.0f, 1.0f), 0);
                BoltNetwork.Instantiate(BoltPrefabs.BatEnemy, offs, Quaternion.identity);
            }
        }
    }
}
