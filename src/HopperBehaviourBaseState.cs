/*
 * Base for the hopper's states, holding the body, animator and owner, with short raycast probes
 * and jump and walk helpers. Evaluate returns the state for the next tick; returning this keeps
 * the current one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HopperBehaviourBaseState {

    protected Rigidbody2D rb;
    protected Animator anim;
    protected HopperBehaviour hopper;

    public HopperBehaviourBaseState(Rigidbody2D rb, Animator anim, HopperBehaviour hopper)
    {
        this.rb = rb;
        this.anim = anim;
        this.hopper = hopper;
    }

    public virtual HopperBehaviourBaseState Evaluate() { return this; }

    protected bool CheckGrounded()
    {
        // Ground counts the Terrain and Collectible layers within 0.6 units below.
        return Physics2D.Raycast(rb.position, Vector2.down, 0.60f, 1 << LayerMask.NameToLayer("Terrain") | 1 << LayerMask.NameToLayer("Collectible")).collider != null;
    }

    protected bool CheckLava()
    {
        return Physics2D.Raycast(rb.position, Vector2.down, 0.55f, 1 << LayerMask.NameToLayer("Water")).collider != null;
    }

    protected bool CheckWall(Vector2 dir)
    {
        return Physics2D.Raycast(rb.position, dir, 0.55f, 1 << LayerMask.NameToLayer("Terrain") | 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Collectible")).collider != null;
    }

    protected void Jump(Vector2 dir)
    {
        // The coroutine runs on the hopper component, since states are plain objects.
        hopper.StartCoroutine(JumpSequence(dir));
    }

    /// <summary>
    /// Zeroes vertical speed, adds an upward impulse, pushes along dir every frame for 0.4 seconds,
    /// then ends with a small opposite impulse.
    /// </summary>
    private IEnumerator JumpSequence(Vector2 dir)
    {
        float jumpTime = Time.time;
        rb.velocity = new Vector2(rb.velocity.x, 0);
        rb.AddForce(Vector2.up * hopper.jumpForce, ForceMode2D.Impulse);
        yield return new WaitUntil(() => {
            rb.AddForce(dir * 2.5f, ForceMode2D.Force);
            return Time.time - jumpTime > 0.4f;
        });
        rb.AddForce(-dir * 0.1f, ForceMode2D.Impulse);
    }

    protected void Walk(Vector2 dir)
    {
        rb.AddForce(dir.normalized * hopper.walkForce, ForceMode2D.Force);
    }
    protected void WalkRight()
    {
        rb.AddForce(Vector2.right, ForceMode2D.Force);
    }
}
