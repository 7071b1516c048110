/*
 * Networked controller for the ghost, built on Bolt entity callbacks. Attached finds child parts,
 * spawns a chained ball and binds both transforms and the animator to replicated state. On the
 * controlling peer, SimulateController drives the sibling GhostBody from input and writes velocity
 * and flags into state. Update on every peer turns that state into animation, particles, sprite
 * flip and light. On other peers FixedUpdate copies the replicated velocities into the body and
 * ball instead of reading input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Assertions;

[RequireComponent(typeof(GhostBody))]
public class GhostBehaviour : Bolt.EntityBehaviour<IGhostState>, IResettable
{
	private GhostBody gb;
	private SpriteRenderer rend;
	private Animator anim;
	private BoltEntity bo;

	private GameObject lightObject;
	private GameObject bodyLight;
	private GameObject ghostBlockHelper;

	public BallBody ball;
	private ParticleSystem dashEffect;
	private ParticleSystem sweat;

	private int collectibleMask;
	private float origSpeed;

	/// <summary>
	/// Latched presses, set in Update and cleared where they are used.
	/// </summary>
	private bool dashPressed, throwPressed;

	void Awake()
	{
		collectibleMask = 1 << LayerMask.NameToLayer("Collectible");
		bodyLight = transform.Find("Body Light").gameObject;
		lightObject = transform.Find("Direction Light").gameObject;
		ghostBlockHelper = transform.Find("GhostBlockHelper").gameObject;
	}
	void Update()
	{
		if (state.IsDashing)
		{
			anim.SetBool("IsDashing", true);
			dashEffect.Play();
		}
		else
		{
			anim.SetBool("IsDashing", false);
			dashEffect.Stop();
		}

		if (state.IsStrained)
		{
			anim.SetBool("IsStrained", true);
			// Checking isPlaying keeps the sweat effect from restarting every frame.
			if (!sweat.isPlaying)
				sweat.Play();
		}
		else
		{
			anim.SetBool("IsStrained", false);
			sweat.Stop();
		}

		// The 0.05 dead zone keeps the last facing while nearly still.
		if (state.Velocity.x > 0.05f)
			rend.flipX = true;
		else if (state.Velocity.x < -0.05f)
			rend.flipX = false;

		if (bodyLight != null)
		{
			bodyLight.SetActive(state.CanDash);
		}

		// Presses are caught once a frame here and used in the fixed steps, so a frame with several
		// steps acts on a press once and one with none keeps it.
		if (entity.IsControllerOrOwner)
		{
			dashPressed |= App.input.GetButtonDown(Axis.Jump);
			throwPressed |= App.input.GetButtonDown(Axis.Throw);
		}
	}

	public override void Attached()
	{
		this.gb = GetComponent<GhostBody>();
		this.rend = transform.Find("GhostSprite").GetComponent<SpriteRenderer>();
		this.anim = GetComponentInChildren<Animator>();
		// The ball is a separate scene object, not a child, so Detached destroys it.
		this.ball = Instantiate(App.prefabs.ball, transform.position, Quaternion.identity).GetComponent<BallBody>();
		this.ball.ghostTransform = transform;
		this.ball.transform.position = this.transform.position;

		state.SetTransforms(state.Transform, transform);
		state.SetTransforms(state.BallTransform, ball.transform);

		state.SetAnimator(anim);

        this.dashEffect = transform.Find("dashEffect").GetComponent<ParticleSystem>();
		this.sweat = transform.Find("sweat").GetComponent<ParticleSystem>();
		this.origSpeed = this.gb.maxSpeed;
		
	}

	void FixedUpdate()
	{
		if (!entity.IsControllerOrOwner)
		{
			gb.velocity = state.Velocity;
			ball.velocity = state.BallVelocity;
			return;
		}

		// A throw needs a block in stock and asks App.game for a stone block to the south.
		if (throwPressed && App.game.BlockCount > 0)
		{
			App.game.AddBlock(Direction.S, transform.position, BlockType.Stone);
		}
		// Cleared even when nothing was thrown, so a press with no blocks is dropped instead of
		// waiting.
		throwPressed = false;
	}

	public override void SimulateController()
	{
		Vector2 walkDir = new Vector2(App.input.GetAxis(Axis.Horizontal), App.input.GetAxis(Axis.Vertical));

		gb.Move(walkDir);
		if(dashPressed)
        {
			gb.Dash();
			dashPressed = false;
        }

		state.Velocity = gb.velocity;
		state.BallVelocity = ball.velocity;
		state.IsDashing = gb.IsDashing;

		Vector3 diff = ball.transform.position - transform.position;
		// Strained means steering away from the ball with the chain at full length, e.g. ball to
		// the right at chainLength and input left gives a negative dot product.
		state.IsStrained = Vector2.Dot(walkDir, diff) < 0 && diff.magnitude >= ball.chainLength;
		state.CanDash = gb.CanDash;

		Collider2D collect = Physics2D.OverlapCircle(transform.position, 0.5f, collectibleMask);
		if (collect != null)
		{
			collect.transform.parent.GetComponent<ShovelProjectile>().PickUp(false);
		}

		// With no input the light follows velocity; Atan2 gives radians from +x, turned into
		// degrees and offset by -90, e.g. input (1,0) gives -90 and (0,1) gives 0.
		double ang = walkDir == Vector2.zero ? Math.Atan2(gb.velocity.y, gb.velocity.x) : Math.Atan2(walkDir.y, walkDir.x);
		ang = ((ang * (180.0 / Math.PI))) - 90;
		Quaternion target = Quaternion.Euler(0, 0, (float)ang);
		Quaternion origLightDir = lightObject.transform.rotation;
		// Moving halfway to the target each tick smooths the turn.
		lightObject.transform.rotation = Quaternion.Lerp(origLightDir, target, 0.5f);

		if (App.game.BlockCount > 0)
		{
			ghostBlockHelper.GetComponent<SpriteRenderer>().enabled = true;
			// The helper previews the cell one unit below the ghost.
			Vector3 helperPos = App.game.GetTilePositionAt(transform.position + Vector3.down);
			ghostBlockHelper.transform.position = helperPos;
		}
		else
		{
			ghostBlockHelper.GetComponent<SpriteRenderer>().enabled = false;
		}
	}

	public void Reset(Vector3 where)
	{
		transform.position = where;
		ball.transform.position = where;
	}

	public void Tilt(bool tilt)
	{
		// Reacts only when tilt is true and the block count is exactly 3.
		if (App.game.BlockCount == 3 && tilt)
		{
			App.telemetry.IncrementCounter("digsWhileFull");
			StartCoroutine(GhostTilt());
		}
	}

	private IEnumerator GhostTilt()
	{
		rend.color = Color.red;
		float duration = 2f, time = 0f;
		// The slowdown is undone by restoring origSpeed from Attached, not by dividing back.
		gb.maxSpeed = gb.maxSpeed * 0.66f;

		while (time < duration)
		{

			time += Time.deltaTime;
			// Colour fades from red to white over the 2 seconds.
			float val = Mathf.Clamp01(time / duration);
			Color c = Color.Lerp(Color.red, Color.white, val);
			rend.color = c;
			yield return new WaitForEndOfFrame();
		}

		gb.maxSpeed = origSpeed;
		rend.color = Color.white;
	}

	public override void Detached()
	{
		if (ball != null) { Destroy(ball.gameObject); }
	}
}
