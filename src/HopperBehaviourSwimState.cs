/*
 * Swimming state: negative gravity makes the hopper float up. It jumps at walls along its
 * velocity; otherwise vertical speed is held within ±1, and an x speed near zero becomes 1 so it
 * swims right.
 */
using UnityEngine;

public class HopperBehaviourSwimState : HopperBehaviourBaseState
{
    public HopperBehaviourSwimState(Rigidbody2D rb, Animator anim, HopperBehaviour hopper) : base(rb, anim, hopper)
    {
        anim.SetBool("IsGrounded", false);
        rb.gravityScale = -0.3f;
    }

    public override HopperBehaviourBaseState Evaluate()
    {
        if (!CheckLava())
        {
            return new HopperBehaviourAirborneState(rb, anim, hopper);
        }
        if (CheckWall(rb.velocity))
        {
            Jump(rb.velocity.normalized);
        }
        else
        {
            rb.velocity = new Vector2 (rb.velocity.x, Mathf.Clamp(rb.velocity.y, -1.0f, 1.0f));
            float x = rb.velocity.x;
            if (Mathf.Abs(x) < 0.1f)
            {
                x = 1f;
            }
            Walk(Vector2.right * x);
        }
        return this;
    }
}
