using UnityEngine;

/// <summary>
/// The ball on the ghost's chain. GhostBody calls Simulate each step and adds the returned pull.
/// </summary>
public class BallBody : MonoBehaviour
{
	public Transform ghostTransform;
	public Vector2 velocity;
	public float chainLength;
	public float drag;
	public float pullStrength;

	/// <summary>
	/// Moves the ball with drag and keeps it within chainLength of the ghost. Returns the velocity
	/// change toward the ball that the stretched chain gives the ghost, zero while slack.
	/// </summary>
	public Vector2 Simulate()
	{
		velocity -= velocity * Mathf.Clamp01(drag * Time.fixedDeltaTime);
		transform.position += (Vector3)(velocity * Time.fixedDeltaTime);

		Vector2 toBall = (Vector2)transform.position - (Vector2)ghostTransform.position;
		float stretch = toBall.magnitude - chainLength;
		if (stretch <= 0)
			return Vector2.zero;

		// The taut chain drags the ball along and stops it moving away from the ghost.
		Vector2 dir = toBall.normalized;
		transform.position = ghostTransform.position + (Vector3)(dir * chainLength);
		velocity -= dir * Mathf.Max(0, Vector2.Dot(velocity, dir));

		return dir * stretch * pullStrength;
	}
}
