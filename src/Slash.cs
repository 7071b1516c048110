/*
 * Kills any object tagged Enemy that collides with it, through that object's IEnemy component.
 */
using UnityEngine;

public class Slash : MonoBehaviour
{
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("Enemy")) {
            collision.gameObject.GetComponent<IEnemy>().Die();
        }
    }
}
