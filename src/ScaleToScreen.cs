/*
 * Scales this object uniformly so a fixed landscape or portrait target area fits inside the main
 * camera's orthographic view. It checks every frame but recomputes only when the screen size
 * changes.
 */
using UnityEngine;

public class ScaleToScreen : MonoBehaviour
{
	public bool landscapeOnly = false;
	private int oldScreenWidth = -1;
	private int oldScreenHeight = -1;

	private void Start()
	{
		DoScale();
	}
	
	public void DoScale()
	{
		if (oldScreenWidth != Screen.width || oldScreenHeight != Screen.height)
		{
			float desiredScaleX;
			float desiredScaleY;

			// landscapeOnly forces the landscape target even on a portrait screen.
			if (Screen.width > Screen.height || landscapeOnly)
			{
				desiredScaleX = 20.48f;
				desiredScaleY = 15.36f;
			}
			else
			{
				desiredScaleX = 15.36f;
				desiredScaleY = 20.48f;
			}

			float height = Camera.main.orthographicSize * 2.0f;
			float width = height / Screen.height * Screen.width;

			float scaleX = width / desiredScaleX;
			float scaleY = height / desiredScaleY;
			// Taking the smaller ratio keeps both axes of the target inside the view.
			float scale = scaleX < scaleY ? scaleX : scaleY;
			transform.localScale = new Vector3(scale, scale, 1);

			oldScreenWidth = Screen.width;
			oldScreenHeight = Screen.height;
		}
	}

	private void Update()
	{
		DoScale();
	}
}
