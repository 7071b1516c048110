/*
 * Grounded hopper state: it walks, turns back at ledges and jumps at walls; a popped hopper also
 * jumps once more than 3 seconds have passed since this state began.
 */
using UnityEngine;

public class HopperBehaviourGroundedState : HopperBehaviourBaseState
{
    float lastJumpTime;

    public override HopperBehaviourBaseState Evaluate()
    {
        if (CheckLava())
        {
            return new HopperBehaviourSwimState(rb, anim, hopper);
        }
        if (CheckGrounded())
        {
            // With zero x velocity Sign gives 1, so a still hopper heads right.
            Vector2 dir = Vector2.right * Mathf.Sign(rb.velocity.x);
            if (CheckWall(dir) || (hopper.IsPopped && Time.time - lastJumpTime > 3f))
            {
                Jump(dir.normalized);
                return this;
            }
            // No terrain within 1.6 units below a point half a unit ahead counts as a ledge, so it
            // turns back.
            RaycastHit2D edge = Physics2D.Raycast(rb.position + dir * 0.5f, Vector2.down, 1.6f, 1 << LayerMask.NameToLayer("Terrain"));
            if (edge.collider == null)
            {
                dir = -dir;
            }
            Walk(dir);
            return this;
        }
       anim.SetBool("IsGrounded", false);
        return new HopperBehaviourAirborneState(rb, anim, hopper);
    }

	public HopperBehaviourGroundedState(Rigidbody2D rb, Animator anim, HopperBehaviour hopper) : base(rb, anim, hopper)
	{
        anim.SetBool("IsGrounded", true);
		rb.gravityScale = 2;
		lastJumpTime = Time.time;
	}
}
