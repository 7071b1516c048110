/*
 * Airborne hopper state: it sets gravity scale 2 and stays until the downward probes find water
 * (swim) or ground (grounded).
 */
using UnityEngine;

public class HopperBehaviourAirborneState : HopperBehaviourBaseState
{
    public HopperBehaviourAirborneState(Rigidbody2D rb, Animator anim, HopperBehaviour hopper) : base(rb, anim, hopper)
    {
        anim.SetBool("IsGrounded", false);
        rb.gravityScale = 2;
    }

    public override HopperBehaviourBaseState Evaluate()
    {
        if (CheckLava())
        {
            return new HopperBehaviourSwimState(rb, anim, hopper);
        }
        if (!CheckGrounded())
        {
            return this;
        }
        return new HopperBehaviourGroundedState(rb, anim, hopper);
    }
}
