/*
 * Assigns the main camera to this object's Canvas once at start, if present.
 */
using UnityEngine;

public class CanvasAutoAttachCamera : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		Canvas canvas = GetComponent<Canvas>();
		if(canvas != null)
		{
			canvas.worldCamera = Camera.main;
		}
	}
}
