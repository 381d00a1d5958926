using UnityEngine;

/// <summary>
/// Turns the pointer into UIInputEvents once a frame, at LateUpdate, after every Update has read
/// the previous ones: DOWN on press, DRAG while it moves held, UP on release plus CLICK when it
/// was a tap, ZOOM for the scroll wheel (touchDelta.x holds the amount). A consumed event is not
/// handed to later readers in the same frame.
/// </summary>
public class UIInputManager : Singleton<UIInputManager> {

    /// <summary>
    /// A release farther than this many pixels from the press is a drag, not a tap.
    /// </summary>
    private const float clickDistance = 20f;

    private UIInputEvent downEvent;
    private UIInputEvent upEvent;
    private UIInputEvent clickEvent;
    private UIInputEvent dragEvent;
    private UIInputEvent zoomEvent;

    private int updatedFrame = -1;
    private bool pressed = false;
    private bool tap = false;
    private Vector3 pressPosition;
    private Vector3 lastPosition;

    private int lastIgnoreFrame = -1;
    private int lastIgnoreType = -1;
    private Vector3 lastIgnorePosition;

    public UIInputEvent GetDownEvent() {
        return downEvent;
    }

    public UIInputEvent GetUpEvent() {
        return upEvent;
    }

    public UIInputEvent GetClickEvent() {
        return clickEvent;
    }

    public UIInputEvent GetDragEvent() {
        return dragEvent;
    }

    public UIInputEvent GetZoomEvent() {
        return zoomEvent;
    }

    public void ConsumeEvent(UIInputEvent e) {
        if (e == downEvent) downEvent = null;
        if (e == upEvent) upEvent = null;
        if (e == clickEvent) clickEvent = null;
        if (e == dragEvent) dragEvent = null;
        if (e == zoomEvent) zoomEvent = null;
    }

    /// <summary>
    /// Dont do anything if the click is out of screen bounds, or is the same place as the last one
    /// checked this frame (the same event seen twice).
    /// </summary>
    public bool MustIgnoreEvent(UIInputEvent e) {
        if (e.position.x < 0 || e.position.y < 0 || e.position.x > Screen.width || e.position.y > Screen.height) {
            return true;
        }
        bool same = lastIgnoreFrame == Time.frameCount && lastIgnoreType == e.type && lastIgnorePosition == e.position;
        lastIgnoreFrame = Time.frameCount;
        lastIgnoreType = e.type;
        lastIgnorePosition = e.position;
        return same;
    }

    private void LateUpdate() {
        UpdateInput();
    }

    /// <summary>
    /// Runs once a frame whoever calls it first (the scene controllers call it from LateUpdate).
    /// </summary>
    public void UpdateInput() {
        if (updatedFrame == Time.frameCount) {
            return;
        }
        updatedFrame = Time.frameCount;

        downEvent = upEvent = clickEvent = dragEvent = zoomEvent = null;
        Vector3 position = Input.mousePosition;

        if (Input.GetMouseButtonDown(0)) {
            pressed = true;
            tap = true;
            pressPosition = lastPosition = position;
            downEvent = new UIInputEvent(UIInputEvent.POINTER_DOWN_EVENT, position.x, position.y, Vector2.zero);
        }
        else if (pressed && Input.GetMouseButton(0) && position != lastPosition) {
            dragEvent = new UIInputEvent(UIInputEvent.POINTER_DRAG_EVENT, position.x, position.y, position - lastPosition);
            lastPosition = position;
            if (Vector3.Distance(position, pressPosition) > clickDistance) {
                tap = false;
            }
        }

        if (pressed && Input.GetMouseButtonUp(0)) {
            pressed = false;
            upEvent = new UIInputEvent(UIInputEvent.POINTER_UP_EVENT, position.x, position.y, position - lastPosition);
            if (tap && Vector3.Distance(position, pressPosition) <= clickDistance) {
                clickEvent = new UIInputEvent(UIInputEvent.POINTER_CLICK_EVENT, position.x, position.y, Vector2.zero);
            }
        }

        float zoom = Input.mouseScrollDelta.y;
        if (zoom != 0f) {
            zoomEvent = new UIInputEvent(UIInputEvent.ZOOM_EVENT, position.x, position.y, new Vector2(zoom, 0f));
        }
    }

    /// <summary>
    /// Locks the screen to its current orientation while an animation runs.
    /// </summary>
    public void DisableScreenRotation(bool force = false) {
        Screen.orientation = Screen.width > Screen.height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
    }

    public void EnableScreenRotation(bool force = false) {
        Screen.orientation = ScreenOrientation.AutoRotation;
    }
}
