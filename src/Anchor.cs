using UnityEngine;

/// <summary>
/// Pins the object to an edge, corner or the centre of the main camera's orthographic view, plus
/// offset in world units (for example Top with offset (0, -1, 0) keeps it one unit under the top
/// edge). It is applied every frame, so it follows resizes, camera moves and changes that other
/// scripts make to the alignment or offset. The object's own z is kept.
/// </summary>
public class Anchor : MonoBehaviour
{
	public enum VAlign
	{
		Top,
		Center,
		Bottom
	}

	public enum HAlign
	{
		Left,
		Center,
		Right
	}

	public VAlign verticalAlign = VAlign.Center;
	public HAlign horizontalAlign = HAlign.Center;

	/// <summary>
	/// A field, not a property, so callers can write offset.y directly.
	/// </summary>
	public Vector3 offset;

	void Start()
	{
		Apply();
	}

	/// <summary>
	/// Runs after every Update, so changes made this frame are shown this frame.
	/// </summary>
	void LateUpdate()
	{
		Apply();
	}

	void Apply()
	{
		Camera cam = Camera.main;
		// A perspective camera has no fixed view rectangle to pin to.
		if (cam == null || !cam.orthographic)
			return;

		float halfHeight = cam.orthographicSize;
		float halfWidth = halfHeight * cam.aspect;
		Vector3 center = cam.transform.position;

		float x = center.x + offset.x;
		if (horizontalAlign == HAlign.Left)
			x -= halfWidth;
		else if (horizontalAlign == HAlign.Right)
			x += halfWidth;

		float y = center.y + offset.y;
		if (verticalAlign == VAlign.Top)
			y += halfHeight;
		else if (verticalAlign == VAlign.Bottom)
			y -= halfHeight;

		transform.position = new Vector3(x, y, transform.position.z);
	}
}
