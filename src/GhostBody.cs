/*
 * Moves the ghost with its own integration: Move and Dash change velocity, and FixedUpdate applies
 * a wall stop, a speed cap, drag and the chained ball's pull before stepping the transform. Move
 * sets drag from how little input there is, so letting go brakes. Dash runs a coroutine that
 * freezes the ghost for dashDuration, launches it at dashSpeed for dashDuration while popping any
 * hopper within 0.75 units, then restores the old speed and gravity. The ball reference is read
 * from GhostBehaviour in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bolt;

	[RequireComponent(typeof(GhostBehaviour))]
	public class GhostBody : MonoBehaviour
	{
		public float maxSpeed;
		public float moveForce;
		public float gravityScale;
		public float dragMax;
		private float currentDrag;

		private bool isDashing;
		private bool canDash;
		private float lastDashTime;
		public float dashCooldown;
		public float dashSpeed;
		public float dashDuration = 0.3f;

		public bool IsDashing { get { return isDashing; } }
		public bool CanDash { get { return canDash; } }

		public Vector2 velocity;
		private int terrainMask, enemyMask;

		public BallBody ball;

		private void Awake()
		{
			terrainMask = 1 << LayerMask.NameToLayer("Default");
			enemyMask = 1 << LayerMask.NameToLayer("Enemies");
		}

		public void Start()
        {
			this.ball = this.GetComponent<GhostBehaviour>().ball;
		}

		public void Move(Vector2 direction)
		{
			if (isDashing)
				return;

			// Input above length 1 is clamped, so full input gives no drag and none gives dragMax,
			// e.g. half input gives dragMax/2.
			float brake = Mathf.Clamp01(direction.magnitude);
			currentDrag = (1.0f - brake) * dragMax;

			velocity += brake * moveForce * direction.normalized;
		}

		public void Dash()
		{
			if (!canDash)
				return;

			StartCoroutine(DashSequence());
		}

		private IEnumerator DashSequence()
		{
			// Direction is the velocity before the freeze; if that is zero and no input is held,
			// normalized gives zero and the dash does not move.
			Vector2 dashDir = velocity;
			canDash = false;
			isDashing = true;
			lastDashTime = Time.time;

			float oldVel = velocity.magnitude, 
				oldGrav = gravityScale;

			gravityScale = 0;
			velocity = Vector2.zero;

			yield return new WaitForSeconds(dashDuration);

			// PHASE 2: ZOOOOOOOOOOOOOOM

			float dashStartTime = Time.time;
			Vector2 walkDir = new Vector2(App.input.GetAxis(Axis.Horizontal), App.input.GetAxis(Axis.Vertical));
			// Held input overrides the stored direction.
			velocity = walkDir == Vector2.zero ? dashDir.normalized * dashSpeed : walkDir.normalized * dashSpeed;

			while (dashDuration > Time.time - dashStartTime)
			{
				Collider2D[] enemies = Physics2D.OverlapCircleAll(transform.position, 0.75f, enemyMask);
				foreach(var e in enemies)
                {
					e.GetComponent<HopperBehaviour>().Pop();
                }
				yield return new WaitForEndOfFrame();
			}

			gravityScale = oldGrav;
			// The old speed in the old direction.
			velocity = dashDir.normalized * oldVel;
			isDashing = false;
		}

		void FixedUpdate()
		{
			// Cooldown counts from the start of the last dash.
			canDash = Time.time - lastDashTime > dashCooldown;

			// Any wall within 0.45 units along the velocity stops all motion.
			if (CheckForWalls(velocity))
			{
				velocity = Vector2.zero;
			}

			float currentSpeed = velocity.magnitude;
			if (!isDashing && currentSpeed > maxSpeed)
				velocity = velocity.normalized * maxSpeed;

			velocity.x = Mathf.Clamp(velocity.x - currentDrag * Mathf.Sign(velocity.x) * Time.fixedDeltaTime,
			                         Mathf.Min(0.0f, velocity.x), Mathf.Max(0.0f, velocity.x));

			velocity.y = Mathf.Clamp(velocity.y - currentDrag * Mathf.Sign(velocity.y) * Time.fixedDeltaTime,
									 Mathf.Min(0.0f, velocity.y), Mathf.Max(0.0f, velocity.y));

			var forceBall = ball.Simulate();
			// The ball's pull is ignored while dashing.
			velocity += isDashing ? Vector2.zero : forceBall * 1.2f;

			transform.position += new Vector3(velocity.x * Time.fixedDeltaTime, velocity.y * Time.fixedDeltaTime, 0);
		}

		private bool CheckForWalls(Vector2 dir)
		{
			Vector3 pos = transform.position;

			// The collider converts to true when the ray hit something.
			return Physics2D.Raycast(pos, dir, 0.45f, terrainMask).collider;
		}
	}
