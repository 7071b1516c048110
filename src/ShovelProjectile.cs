/*
 * Networked shovel thrown by the digger. The thrower stores a force with Shoot before taking
 * control, and ControlGained applies it as an impulse. While the shovel flies, the controller
 * turns its velocity into one of eight directions in state.Rotation, and Update on each peer maps
 * that direction to a sprite and a collider rotation. The shovel stops when it slows below 0.1 or
 * when the owner sees it hit a block, and it then becomes a collectible. Picking it up sends an
 * event that reloads the digger and destroys the shovel, and detaching spawns a collect effect.
 */
using UnityEngine;
using Bolt;

public class ShovelProjectile : EntityEventListener<IShovelState>
{
    public Sprite straightSprite;
    public Sprite diagonalSprite;

    public DiggerBehaviour digger;

    private Rigidbody2D rb;
    private SpriteRenderer rend;
    private Transform colliderTransform;
    private Vector2 shootForce;


    public override void Attached()
    {
        // Binds the replicated transform to this object so the shovel's position is synchronised.
        state.SetTransforms(state.Transform, transform);

        rb = GetComponent<Rigidbody2D>();
        rend = GetComponentInChildren<SpriteRenderer>();
        colliderTransform = GetComponentInChildren<BoxCollider2D>().transform;
    }

    void Update()
    {
        // Straight directions turn the sprite and collider together. For diagonals the sprite
        // turns in 90 degree steps while the collider takes the 45 degree heading, with Sw and Nw
        // written modulo 180 because a box looks the same after a half turn.
        switch ((Direction)state.Rotation) {
            case Direction.N:
                rend.sprite = straightSprite;
                rend.transform.localRotation = Quaternion.Euler(0, 0, 90);
                colliderTransform.localRotation = Quaternion.Euler(0, 0, 90);
                break;

            case Direction.Ne:
                rend.sprite = diagonalSprite;
                rend.transform.localRotation = Quaternion.identity;
                colliderTransform.localRotation = Quaternion.Euler(0, 0, 45);
                break;

            case Direction.E:
                rend.sprite = straightSprite;
                rend.transform.localRotation = Quaternion.identity;
                colliderTransform.localRotation = Quaternion.identity;
                break;

            case Direction.Se:
                rend.sprite = diagonalSprite;
                rend.transform.localRotation = Quaternion.Euler(0, 0, -90);
                colliderTransform.localRotation = Quaternion.Euler(0, 0, -45);
                break;

            case Direction.S:
                rend.sprite = straightSprite;
                rend.transform.localRotation = Quaternion.Euler(0, 0, -90);
                colliderTransform.localRotation = Quaternion.Euler(0, 0, -90);
                break;

            case Direction.Sw:
                rend.sprite = diagonalSprite;
                rend.transform.localRotation = Quaternion.Euler(0, 0, 180);
                colliderTransform.localRotation = Quaternion.Euler(0, 0, 45);
                break;

            case Direction.W:
                rend.sprite = straightSprite;
                rend.transform.localRotation = Quaternion.Euler(0, 0, 180);
                colliderTransform.localRotation = Quaternion.Euler(0, 0, 180);
                break;

            case Direction.Nw:
                rend.sprite = diagonalSprite;
                rend.transform.localRotation = Quaternion.Euler(0, 0, 90);
                colliderTransform.localRotation = Quaternion.Euler(0, 0, -45);
                break;
        }

        if (!state.Collided) {
            return;
        }

        // Once the shovel has collided, every peer moves its collider to the Collectible layer and
        // turns gravity off.
        colliderTransform.gameObject.layer = LayerMask.NameToLayer("Collectible");
        rb.gravityScale = 0;
    }

    public override void ControlGained()
    {
        // shootForce must already be set by Shoot, as ShovelThrower does before it calls
        // TakeControl.
        rb.AddForce(shootForce, ForceMode2D.Impulse);
    }

    public override void Detached()
    {
        Instantiate(App.prefabs.collectEffect, transform.position, Quaternion.identity);
    }

    public override void SimulateController()
    {
        // A shovel whose digger is gone is removed.
        if (digger == null) {
            BoltNetwork.Destroy(gameObject);
            return;
        }

        if (state.Collided) {
            rb.velocity = Vector2.zero;
            return;
        }

        if (rb.velocity.magnitude < 0.1f) {
            state.Collided = true;
            // The huge mass keeps other bodies from pushing the resting shovel.
            rb.mass = 10000;
            rb.velocity = Vector2.zero;
        }

        Vector2 normal = rb.velocity.normalized;
        SetStateRotation(normal);
    }

    private void SetStateRotation(Vector2 dir)
    {
        var r = Direction.E;
        // Rotating by 22.5 degrees and then splitting at the axes and diagonals gives each
        // direction a 45 degree wedge centred on it; a heading of 30 degrees becomes 52.5, where x
        // <= y, so the result is Ne.
        dir = Utils.Rotate(dir, 22.5f);

        if (dir.y > 0) {
            if (dir.x > 0 && dir.x <= dir.y) {
                r = Direction.Ne;
            }

            if (dir.x > 0 && dir.x > dir.y) {
                r = Direction.E;
            }


            if (dir.x <= 0 && -dir.x <= dir.y) {
                r = Direction.N;
            }

            if (dir.x <= 0 && -dir.x > dir.y) {
                r = Direction.Nw;
            }
        }
        else {
            if (dir.x > 0 && dir.x <= -dir.y) {
                r = Direction.S;
            }

            if (dir.x > 0 && dir.x > -dir.y) {
                r = Direction.Se;
            }


            if (dir.x <= 0 && -dir.x <= -dir.y) {
                r = Direction.Sw;
            }

            if (dir.x <= 0 && -dir.x > -dir.y) {
                r = Direction.W;
            }
        }


        state.Rotation = (int) r;
    }

    public void Shoot(Vector2 force)
    {
        shootForce = force;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Enemies die only while the shovel is still flying, and this check runs on every peer.
        if (collision.collider.CompareTag("Enemy") && !state.Collided) {
            collision.gameObject.GetComponent<IEnemy>().Die();

            return;
        }
        else if (collision.collider.CompareTag("Block")) {
            // Only the owner sticks the shovel into a block, and the direction to the contact
            // point sets its resting rotation.
            if (!entity.IsOwner) {
                return;
            }

            state.Collided = true;
            rb.velocity = Vector2.zero;
            rb.gravityScale = 0;
            rb.isKinematic = true;
            SetStateRotation((collision.GetContact(0).point - rb.position).normalized);
        }
    }

    public void PickUp(bool force)
    {
        // The controlling peer's own pickups are ignored unless forced.
        if (entity.HasControl && !force) {
            return;
        }

        // Sent only to the controller and owner, which reload the digger and destroy the shovel.
        var evnt = ShovelPickedUpEvent.Create(entity, EntityTargets.OnlyControllerAndOwner);
        evnt.Send();
    }

    public override void OnEvent(ShovelPickedUpEvent evnt)
    {
        digger.Reload();
        BoltNetwork.Destroy(gameObject);
    }
}
