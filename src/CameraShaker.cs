using UnityEngine;

/// <summary>
/// Shakes the main camera by its trauma, which AddTrauma raises and which fades each second.
/// </summary>
public class CameraShaker : MonoBehaviour
{
	private static float trauma;

	public float maxShake = 0.5f;
	public float fadePerSecond = 1f;

	public static void AddTrauma(float amount)
	{
		trauma = Mathf.Clamp01(trauma + amount);
	}

	void Update()
	{
		// Squaring makes small trauma barely shake and large trauma shake hard.
		Vector2 offset = Utils.Rotate(Vector2.right, Random.Range(0f, 360f)) * trauma * trauma * maxShake;
		transform.localPosition = new Vector3(offset.x, offset.y, transform.localPosition.z);
		trauma = Mathf.Clamp01(trauma - fadePerSecond * Time.deltaTime);
	}
}
