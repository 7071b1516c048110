/*
 * Networked enemy moved by a small state machine on its Rigidbody2D. On gaining control it starts
 * grounded, and each SimulateController lets the current state return the next, then caps
 * horizontal speed and publishes velocity, which Update on every peer uses to face the sprite. Pop
 * sends an event so every peer removes the helmet. Die lets only the owner of a popped hopper
 * destroy it, first placing a checkpoint block when the tagged checkpoint is the hidden one.
 */
using UnityEngine;
using Bolt;

public class HopperBehaviour : Bolt.EntityEventListener<IHopperState>, IEnemy
{
    private Rigidbody2D rb;

    private bool isPopped;
    public bool IsPopped { get => isPopped; }

    HopperBehaviourBaseState currentBehaviourState;

    private Transform spriteTransform;

    public float walkForce;
    public float jumpForce;
    public float maxSpeed;
    
    public override void Attached()
    {
        state.SetTransforms(state.Transform, transform);
        Animator anim = GetComponentInChildren<Animator>();
        state.SetAnimator(anim);
        rb = GetComponent<Rigidbody2D>();
        spriteTransform = GetComponentInChildren<SpriteRenderer>().transform;
    }

    void Update()
    {
        // The sprite faces against the sign of x velocity; at zero, Sign gives 1, so scale x is
        // -1.
        spriteTransform.localScale = new Vector3 (-Mathf.Sign(state.Velocity.x), 1, 1);


    }

    public override void ControlGained()
    {
        currentBehaviourState = new HopperBehaviourGroundedState(rb, state.Animator, this);
    }

    public override void SimulateController()
    {
        currentBehaviourState = currentBehaviourState.Evaluate();


        // States only add forces and impulses, so the cap is applied here after each evaluation.
        rb.velocity = new Vector2 (Mathf.Clamp(rb.velocity.x, -this.maxSpeed, this.maxSpeed), rb.velocity.y);

        state.Velocity = rb.velocity;
    }

    public override void Detached()
    {
        App.sfx.SpawnDeathEffect(transform.position + Vector3.back * 0.1f);
    }

    public void Die()
    {
        if (!entity.IsOwner || !isPopped)
            return;
        GameObject check = GameObject.FindWithTag("Checkpoint");
        Vector3 pos = check.transform.position;
        Vector3 newPos = new Vector3(pos.x, pos.y, 0.0f);
        if(check.name == "HiddenCheckpoint")
        {
            App.game.AddBlock(Direction.S, newPos, BlockType.LevelCheckpoint);
        }
        BoltNetwork.Destroy(gameObject);
    }

    public override void OnEvent(HopperPoppedEvent evt)
    {
        this.isPopped = true;
        Destroy(transform.Find("HopperSprite").Find("helmet").gameObject);
        Instantiate(App.prefabs.hopperPop, transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Marks the pop locally and tells every peer, the owner included; each sets the flag and takes
    /// the helmet off in OnEvent.
    /// </summary>
    public void Pop()
    {
        if (this.isPopped)
        {
            return;
        }
        this.isPopped = true;
        HopperPoppedEvent.Create(entity, EntityTargets.Everyone).Send();
    }
}
