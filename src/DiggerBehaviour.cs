using UnityEngine;

/// <summary>
/// The digger's controls on its controller, its facing, and its slash, death and respawn.
/// </summary>
[RequireComponent(typeof(DiggerBody))]
public class DiggerBehaviour : Bolt.EntityBehaviour<IDiggerState>, IResettable
{
	public bool isDead;

	private DiggerBody body;
	private ShovelThrower thrower;
	private int collectibleMask, lavaMask;
	private bool jumpPressed, digPressed, throwPressed;

	void Awake()
	{
		body = GetComponent<DiggerBody>();
		thrower = GetComponentInChildren<ShovelThrower>();
		collectibleMask = 1 << LayerMask.NameToLayer("Collectible");
		lavaMask = 1 << LayerMask.NameToLayer("Water");
	}

	public override void Attached()
	{
		state.SetTransforms(state.Transform, transform);
	}

	void Update()
	{
		if (!entity.IsControllerOrOwner)
			return;

		// The presses are caught once a frame here and used in SimulateController, as
		// GhostBehaviour does.
		jumpPressed |= App.input.GetButtonDown(Axis.Jump);
		digPressed |= App.input.GetButtonDown(Axis.Dig);
		throwPressed |= App.input.GetButtonDown(Axis.Throw);
	}

	public override void SimulateController()
	{
		Vector2 aim = new Vector2(App.input.GetAxis(Axis.Horizontal), App.input.GetAxis(Axis.Vertical));

		if (aim.x != 0)
			body.Walk(aim.x);
		if (jumpPressed)
			body.Jump();
		if (digPressed)
		{
			// With no input it digs the way it faces; sprites face left at scale 1.
			if (aim == Vector2.zero)
				aim = Vector2.left * transform.localScale.x;
			App.game.RemoveBlock(Utils.GetDigDirection(aim), transform.position);
		}
		if (throwPressed)
			thrower.Throw(true, this);
		jumpPressed = digPressed = throwPressed = false;

		Collider2D collect = Physics2D.OverlapCircle(transform.position, 0.5f, collectibleMask);
		if (collect != null)
			collect.transform.parent.GetComponent<ShovelProjectile>().PickUp(true);

		if (Physics2D.OverlapCircle(transform.position, 0.5f, lavaMask) != null)
			Die();

		if (body.velocity.x != 0)
			transform.localScale = new Vector3(-Mathf.Sign(body.velocity.x), 1, 1);
	}

	/// <summary>
	/// Runs on every peer for each dig; tilt means the tile stayed, which knocks the controller back.
	/// </summary>
	public void Slash(Direction dir, bool tilt)
	{
		Vector2 offset = Utils.Rotate(Vector2.up, -45 * (int)dir);
		Instantiate(App.prefabs.slashEffect, transform.position + (Vector3)offset, Quaternion.identity);

		if (tilt && entity.HasControl)
			body.Tilt(dir);
	}

	public void Die()
	{
		if (isDead)
			return;

		isDead = true;
		Instantiate(App.prefabs.diggerDrownEffect, transform.position, Quaternion.identity);
		SwitchCharacterEvent.Create().Send();
	}

	public void Reset(Vector3 where)
	{
		transform.position = where;
		body.velocity = Vector2.zero;
		isDead = false;
	}

	public void Reload()
	{
		thrower.Reload();
	}
}
