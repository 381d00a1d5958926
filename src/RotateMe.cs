using UnityEngine;

/// <summary>
/// Spins its object around axis while enabled. RotationSpeed is in degrees per 1/60 s; a
/// negative value turns the other way. With interpolate set, a new speed is eased into instead of
/// taking effect at once.
/// </summary>
public class RotateMe : MonoBehaviour
{
	public float RotationSpeed = 1f;
	public bool interpolate = false;
	public Vector3 axis = Vector3.up;

	/// <summary>
	/// Fraction of the gap to RotationSpeed closed per second while interpolating.
	/// </summary>
	public float interpolationRate = 2f;

	protected float currentSpeed;

	void Start()
	{
		currentSpeed = RotationSpeed;
	}

	void Update()
	{
		if (interpolate)
		{
			currentSpeed = Mathf.Lerp(currentSpeed, RotationSpeed, Mathf.Clamp01(interpolationRate * Time.deltaTime));
		}
		else
		{
			currentSpeed = RotationSpeed;
		}
		transform.Rotate(axis, currentSpeed * 60f * Time.deltaTime);
	}
}
