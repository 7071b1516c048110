/*
 * Moves the digger with its own integration rather than a physics body. Jump, Walk and Tilt only
 * change the velocity field. FixedUpdate applies gravity, raycast collision, drag and speed
 * limits, then moves the transform by velocity times the fixed step. CheckForFloors also pushes
 * velocity by how deep its rays reach into terrain, and a grounded digger is snapped to a
 * half-unit height. While the sibling DiggerBehaviour reports death, horizontal speed is zeroed
 * and most probes are skipped.
 */
using UnityEngine;
using UnityEngine.Assertions;

	[RequireComponent(typeof(DiggerBehaviour))]
	public class DiggerBody : MonoBehaviour
	{
		// Maximum digger speed before modifiers
		public float maxSpeed;
		public float minSpeed;

		public float jumpForce;
		public float walkForce;
		public float xDrag;

		// The actual velocity of the digger.  This is a Vector2 for position and input simplicity.
		public Vector2 velocity;

		private bool isGrounded;
		private DiggerBehaviour digger;
		private int terrainMask;

		public bool IsGrounded { get { return isGrounded; } }

		void Awake()
		{
			// Rays hit colliders on both the Terrain and Default layers.
			terrainMask = (1 << LayerMask.NameToLayer("Terrain")) | (1 << LayerMask.NameToLayer("Default"));
			digger = GetComponent<DiggerBehaviour>();
		}

		public void Jump()
		{
			if (!isGrounded)
				return;

			// The upward probe refuses the jump under a ceiling, but it still adds the penetration
			// depth along up to velocity before returning.
			if (CheckForFloors(Vector2.up))
				return;

			velocity.y += jumpForce;
		}

		public void Walk(float walkInput)
		{
			velocity += walkInput * walkForce * Vector2.right;

			// A push below minSpeed is raised to minSpeed in the input's sign, e.g. minSpeed 1 and
			// x 0.3 gives x 1; with zero input Mathf.Sign(0) is 1, so x becomes +minSpeed.
			if (Mathf.Abs(velocity.x) < minSpeed)
			{
				velocity.x = minSpeed * Mathf.Sign(walkInput);
			}
		}

		public void Tilt(Direction dir)
		{
			var tiltForce = 5f;
			var tiltDir = Vector2.right;
			// Each direction pushes the opposite way (N gives down, E gives left), and any value
			// not listed keeps the rightward default.
			switch (dir)
			{
				case Direction.N:
					tiltDir = Vector2.down;
					break;
				case Direction.E:
					tiltDir = Vector2.left;
					break;
				case Direction.S:
					tiltDir = Vector2.up;
					break;
				case Direction.W:
					tiltDir = Vector2.right;
					break;
			}

			// The effect spawns half a unit from the centre, on the side the push comes from.
			Instantiate(App.prefabs.tiltEffect, transform.position - new Vector3(tiltDir.x, tiltDir.y, 0f)/2, Quaternion.identity);
			velocity += tiltDir * tiltForce;
		}

		private float gravityScale = 1.0f;

		void FixedUpdate()
		{
			Vector3 pos = transform.position;

			if (digger.isDead)
			{
				velocity.x = 0;
			}

			// Only a falling or resting body probes the floor; a rising one is never grounded, and
			// a ceiling hit ends its climb.
			if (velocity.y <= 0 && !digger.isDead)
			{
				isGrounded = CheckForFloors(Vector2.down);
			}

			else
			{
				isGrounded = false;
				if (!digger.isDead && CheckForFloors(Vector2.up))
				{
					velocity.y = 0;
				}
			}

			// Snapping to floor(y)+0.5 centres the body in its cell, e.g. y 3.62 becomes 3.5.
			if (isGrounded)
				transform.position = new Vector3(pos.x, Mathf.Floor(pos.y) + 0.5f, pos.z);

			// Gravity is 10 scaled by gravityScale, which the previous step set.
			velocity.y = isGrounded ? 0 : velocity.y - 10 * Time.fixedDeltaTime * gravityScale;

			Vector2 wallDir = velocity.x > 0 ? Vector2.right : Vector2.left;

			if (!digger.isDead && CheckForWalls(wallDir)) velocity.x = 0;
			// A wall behind the motion nudges the body 0.05 units toward wallDir, away from that
			// wall.
			if (!digger.isDead && CheckForWalls(-wallDir)) transform.position = new Vector3(pos.x + wallDir.x*0.05f, pos.y, pos.z);

			// Drag lowers |x| toward zero and the clamp stops it crossing zero, e.g. x 0.1, xDrag
			// 10, step 0.02 gives -0.1, clamped to 0.
			velocity.x = Mathf.Clamp(velocity.x - xDrag * Mathf.Sign(velocity.x) * Time.fixedDeltaTime,
									Mathf.Min(0.0f, velocity.x), Mathf.Max(0.0f, velocity.x));

			float currentX = Mathf.Abs(velocity.x);
			if (currentX > maxSpeed)
			{
				velocity = new Vector2(maxSpeed * Mathf.Sign(velocity.x), velocity.y);
			}
			else if (currentX < minSpeed)
			{
				// After drag, any |x| under minSpeed becomes zero.
				velocity = new Vector2(0, velocity.y);
			}

			transform.position += new Vector3(velocity.x * Time.fixedDeltaTime, velocity.y * Time.fixedDeltaTime, 0);

			// Rising or dead bodies get scale 5 next step, falling ones 1.5.
			gravityScale = velocity.y > 0 || digger.isDead ? 5 : 1.5f;
		}

		private bool CheckForWalls(Vector2 dir)
		{
			Vector3 pos = transform.position;

			// Grounded probes reach further sideways; the two rays start 0.4 units above and below
			// the centre.
			float checkDist = isGrounded ? 0.35f : 0.25f;
			Vector3 sep = Vector3.down * 0.4f;

			var top = Physics2D.Raycast(pos + sep, dir, checkDist, terrainMask);
			var bot = Physics2D.Raycast(pos - sep, dir, checkDist, terrainMask);

			return (top.collider != null) || (bot.collider != null);
		}

		private bool CheckForFloors(Vector2 dir)
		{
			bool hit = false;
			float pen = 0;
			float checkLen = 0.5f;

			Vector3 pos = transform.position;
			Vector3 sep = Vector3.left * 0.2f;

			RaycastHit2D left = Physics2D.Raycast(pos + sep, dir, checkLen, terrainMask);
			if (left.collider != null)
			{
				// Penetration is the part of the 0.5 ray past the hit, e.g. a hit at 0.2 gives
				// 0.3; the deeper of the two rays wins.
				pen = Mathf.Clamp01(checkLen - left.distance);
				hit = true;
			}

			RaycastHit2D right = Physics2D.Raycast(pos - sep, dir, checkLen, terrainMask);
			if (right.collider != null)
			{
				pen = Mathf.Max(Mathf.Clamp01(checkLen - right.distance), pen);
				hit = true;
			}

			if (hit && !digger.isDead)
				velocity += dir * pen;

			return hit;
		}
	}
