/*
 * Holds one input event: a type code matching a constant below, a position with z fixed at 0, and
 * a touch delta.
 */
using UnityEngine;

public class UIInputEvent {
	
	public const int POINTER_DOWN_EVENT = 0;
	public const int POINTER_UP_EVENT = 1;
	public const int POINTER_CLICK_EVENT = 2;
	public const int POINTER_DRAG_EVENT = 3;
	public const int ZOOM_EVENT = 4;
	
	public int type;
	public Vector3 position;
	public Vector2 touchDelta;
	
	public UIInputEvent(int t, float x, float y, Vector2 td ) {
		type = t;
		position = new Vector3(x, y, 0);
		touchDelta=td;
	}
}
