/*
 * Shows the shovel the digger holds, where a hidden sprite means it has been thrown. Throw hides
 * it and, if asked, spawns a projectile; Reload shows it again.
 */
using UnityEngine;

public class ShovelThrower : MonoBehaviour
{
    private SpriteRenderer rend;
    public float shootForce;

    void Start()
    {
        rend = GetComponent<SpriteRenderer>();
    }

    public ShovelProjectile Throw(bool spawnProjectile, DiggerBehaviour digger)
    {
        // Returns null if the shovel was already thrown or if no projectile is wanted.
        if (!rend.enabled)
            return null;
        rend.enabled = false;

        if (!spawnProjectile) {
            return null;
        }

        // Spawn Drop
        var projectile = BoltNetwork.Instantiate(App.prefabs.shovelProjectile);
        // With a parent x scale of 1 this is (-1, 0.5) normalised, about (-0.89, 0.45), which
        // throws up and to the left; a scale of -1 throws right.
        var shootDir = (Vector2.up * 0.5f - Vector2.right * transform.parent.localScale.x).normalized;

        var spc = projectile.GetComponent<ShovelProjectile>();
        spc.Shoot(shootDir * shootForce);
        spc.digger = digger;

        projectile.TakeControl();
        projectile.transform.position = transform.position + Vector3.up * 0.2f;
        
        return spc;
    }

    public void Reload()
    {
        if (rend.enabled)
            return;

        rend.enabled = true;
        var effect = Instantiate(App.prefabs.collectEffect, transform.position, Quaternion.identity);
        effect.transform.parent = transform;
    }
}
