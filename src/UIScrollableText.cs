/*
 * Scrolls a block of TextMesh text inside a window by moving a text container under a separate
 * scroll camera, whose viewport is clipped to the window's background sprite. Each frame, while
 * the window is on top, pointer input becomes either a vertical velocity (deltaY) or, when the bar
 * or bubble is touched, a direct text position. UpdateScroll then applies and clamps that
 * velocity, and UpdateScrollBubble copies the text position back onto the bubble. The fields
 * height and bar_height set the scroll limits used by every step, and SetCameraViewPort recomputes
 * them at the end of each Update.
 */
using System;
using UnityEngine;

public class UIScrollableText : UIInteractiveWindow {

    public float width;
    public float height;
    public Camera scrollCamera;
    public GameObject textContainer;
    public GameObject scrollBubble;
    public GameObject scrollBar;
    public GameObject backSprite;

    /// <summary>
    /// World-space pointer position from the previous down or drag event; drag deltas are measured
    /// against it.
    /// </summary>
    private Vector3 lastTouchPos;
    /// <summary>
    /// Multiplier on the per-frame decay of deltaY: 4 after a pointer-down, so a touch brakes a
    /// glide quickly, and 1 after a real drag, so the text coasts.
    /// </summary>
    private float dragSpeed = 1.0f;

    /// <summary>
    /// True while a pointer that went down on the bubble keeps dragging; while set,
    /// UpdateScrollBubble leaves the bubble where the pointer put it.
    /// </summary>
    private bool bubble_grabbed = false;
    /// <summary>
    /// Set by a tap on the bar and cleared by the next UpdateScrollBubble, so the position chosen
    /// by the jump is not overwritten in the same frame.
    /// </summary>
    private bool click_on_bar = false;
    /// <summary>
    /// Bubble travel distance: bar height minus bubble height, centred on the window's y.
    /// </summary>
    public float bar_height;

    /// <summary>
    /// Vertical scroll velocity in world units per frame; UpdateScroll adds it to the container and
    /// decays it.
    /// </summary>
    private float deltaY;

    protected override void Start() {
        base.Start();
        SetCameraViewPort();
    }

    public void SetText(string text) {
        textContainer.GetComponentInChildren<TextMesh>().text = text;
    }


    protected override void Update() {

        if (!onTop)
            return;

        // Order matters: input first, then apply and clamp, then sync the bubble from the clamped
        // position, and refresh the viewport last so the next frame uses the current height.
        UpdateDrag();

        UpdateScroll();

        UpdateScrollBubble();

        base.Update();

        SetCameraViewPort();

    }

    /// <summary>
    /// Same minimum-ratio fit as UIWindow.ScaleToScreen, but with this window's own reference
    /// sizes. With orthographicSize 5 on a 1920x1080 screen the view is 17.78x10, the ratios are
    /// 17.78/16.59≈1.07 and 10/12.44≈0.80, so the scale is 0.80 and the reference area fits both
    /// ways.
    /// </summary>
    public override void ScaleToScreen() {

        // if the screen size changes, reset the scale
        if (oldScreenWidth != Screen.width || oldScreenHeight != Screen.height) {

            // set a reference width or height (whichever is smaller)
            float referenceWidth, referenceHeight;
            if (Screen.width > Screen.height) {
                referenceWidth = 16.588799f;
                referenceHeight = 12.441599f;
            }
            else {
                referenceWidth = 11.059199f;
                referenceHeight = 14.7456f;
            }

            // get the viewing area
            float viewingHeight = Camera.main.orthographicSize * 2;
            float viewingWidth = viewingHeight / Screen.height * Screen.width;

            // workout the width and height ratios
            float width_ratio = viewingWidth / referenceWidth;
            float height_ratio = viewingHeight / referenceHeight;

            // take the minimum one
            float final_scale = width_ratio < height_ratio ? width_ratio : height_ratio;

            transform.localScale = new Vector3(final_scale, final_scale, 1);
            x_scale = transform.localScale.x;
            y_scale = transform.localScale.y;


            // scale up if it has scale effect no FIRST TIME ONLY
            if (oldScreenWidth == -1 && oldScreenHeight == -1 && scale == true) {
                transform.localScale = new Vector3(x_scale / 10, y_scale / 10, 1);
                iTween.ScaleTo(gameObject, new Vector3(x_scale, y_scale, 1), transitionInTime);

            }

            oldScreenWidth = Screen.width;
            oldScreenHeight = Screen.height;
        }
    }

    /// <summary>
    /// World-space height of the rendered text's bounds; the scroll range is this height minus the
    /// visible window height.
    /// </summary>
    protected virtual float GetTextHeight() {
        return textContainer.GetComponentInChildren<TextMesh>().GetComponent<Renderer>().bounds.size.y;
    }

    /// <summary>
    /// Applies deltaY, then clamps the container between two limits: the window top, where the
    /// first line sits at the top edge, and the window bottom plus the text height, where the last
    /// line sits at the bottom edge. The top check uses widget_height, the position before the
    /// bottom clamp.
    /// </summary>
    private void UpdateScroll() {
        textContainer.transform.position = new Vector3(textContainer.transform.position.x, textContainer.transform.position.y + deltaY, textContainer.transform.position.z);
        // Container y minus the text height is the text's bottom edge; when that edge is above the
        // window's bottom edge, the text has been scrolled past its end.
        float text_height = textContainer.transform.position.y - GetTextHeight();
        float widget_height = textContainer.transform.position.y;
        if (text_height > transform.position.y - height / 2) {
            textContainer.transform.position = new Vector3(textContainer.transform.position.x, transform.position.y - height / 2 + GetTextHeight(), textContainer.transform.position.z);
        }
        if (widget_height < transform.position.y + height / 2) {
            textContainer.transform.position = new Vector3(textContainer.transform.position.x, transform.position.y + height / 2, textContainer.transform.position.z);
        }
        // At 60 fps with dragSpeed 1 the factor is about 0.033, so deltaY loses roughly 3% per
        // frame; after a pointer-down (dragSpeed 4) it loses about 13%.
        deltaY = Mathf.Lerp(deltaY, 0.0f, Time.deltaTime * 2f * dragSpeed);
    }

    private void UpdateDrag() {

        // Down events either hit the bar or bubble or start a finger drag; drag events feed the
        // velocity; click events are offered to the bar for tap-to-jump.
        UIInputEvent e = Singleton<UIInputManager>.Instance.GetDownEvent();

        if (e != null) {
            if (!UpdateBar(e)) {
                lastTouchPos = Camera.main.ScreenToWorldPoint(e.position);
            }
            dragSpeed = 4;
        }

        else {
            UIInputEvent m = Singleton<UIInputManager>.Instance.GetDragEvent();
            if (m != null) {
                if (!UpdateBar(m)) {
                    Vector3 u = Camera.main.ScreenToWorldPoint(m.position);
                    Vector3 delta = u - lastTouchPos;
                    lastTouchPos = Camera.main.ScreenToWorldPoint(m.position);

                    // Movements of 0.015 world units or less leave deltaY to decay. Larger ones
                    // keep 30% of the old velocity and add this frame's movement: an old value of
                    // 0.2 and a move of 0.1 give 0.16.
                    if (Mathf.Abs(delta.y) > 0.015f) {
                        deltaY = deltaY * 0.3f + delta.y;
                        dragSpeed = 1;
                    }
                    Singleton<UIInputManager>.Instance.ConsumeEvent(m);
                }
            }
            else {
                // With no drag event this frame, the bubble is released.
                bubble_grabbed = false;
            }
        }

        UIInputEvent x = Singleton<UIInputManager>.Instance.GetClickEvent();
        if (x != null) {
            UpdateBar(x);
        }
    }

    /// <summary>
    /// The scroll camera's viewport corners sit at ±0.71 of the background sprite's bounds, around
    /// world y 0 and offset by the scroll camera's x; they are converted to main-camera viewport
    /// fractions.
    /// </summary>
    public void SetCameraViewPort() {
        //get left bottom line
        Vector3 bottomLeft = Camera.main.WorldToViewportPoint((new Vector3(-1 * backSprite.GetComponent<Renderer>().bounds.size.x + scrollCamera.transform.position.x, -1 * backSprite.GetComponent<Renderer>().bounds.size.y, 0f) * 0.71f));

        //get top right line
        Vector3 topRight = Camera.main.WorldToViewportPoint((new Vector3(backSprite.GetComponent<Renderer>().bounds.size.x + scrollCamera.transform.position.x, backSprite.GetComponent<Renderer>().bounds.size.y, 0f) * 0.71f));


        scrollCamera.rect = new Rect(bottomLeft.x, bottomLeft.y, topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
        // Scaling orthographicSize by the viewport height fraction keeps world units per pixel
        // equal to the main camera's: a main size of 5 and a rect height of 0.5 give 2.5.
        scrollCamera.orthographicSize = Camera.main.orthographicSize * scrollCamera.rect.height;
        // World height of that same rect, used as the visible window height by the scroll limits.
        height = backSprite.GetComponent<Renderer>().bounds.size.y * 0.71f * 2;

        bar_height = scrollBar.GetComponent<Renderer>().bounds.size.y - scrollBubble.GetComponent<Renderer>().bounds.size.y;
    }


    public void UpdateScrollBubble() {
        if (!bubble_grabbed && !click_on_bar) {
            // text_top_y is the highest allowed container y (scroll end) and text_bottom_y the
            // lowest (start), matching the clamps in UpdateScroll.
            float text_top_y = transform.position.y - height / 2 + GetTextHeight();
            float text_bottom_y = transform.position.y + height / 2;

            // The fraction is 0 with the first line at the window top and 1 at the scroll end. It
            // moves the bubble from the top of its travel down: with bar_height 4, window y 0 and
            // a fraction of 0.25, bubble y = 2 - 1 = 1.
            float current = (textContainer.transform.position.y - text_bottom_y) / (text_top_y - text_bottom_y);
            float bubble_y = transform.position.y + bar_height / 2 - bar_height * current;
            scrollBubble.transform.position = new Vector3(scrollBubble.transform.position.x, bubble_y, scrollBubble.transform.position.z);
        }

        click_on_bar = false;
    }


    /// <summary>
    /// Point hit test by a zero-length 2D raycast. Returns true when the bar or bubble used and
    /// consumed the event, so the caller skips drag scrolling.
    /// </summary>
    private bool UpdateBar(UIInputEvent e) {
        Vector3 worldPoint = Camera.main.ScreenToWorldPoint(e.position);
        RaycastHit2D hit = Physics2D.Raycast(new Vector2(worldPoint.x, worldPoint.y), Vector2.zero, 0f);
        if (hit.collider != null && hit.collider.gameObject != null) {
            if (hit.collider.gameObject == scrollBar && e.type == UIInputEvent.POINTER_UP_EVENT) { // tap on the bar
                JumpToBubble(e);
                click_on_bar = true;
                Singleton<UIInputManager>.Instance.ConsumeEvent(e);
                return true;
            }
            else if (hit.collider.gameObject == scrollBubble && e.type == UIInputEvent.POINTER_DOWN_EVENT) { // tap on bubble
                bubble_grabbed = true;
                Singleton<UIInputManager>.Instance.ConsumeEvent(e);
                return true;
            }
        }
        // While grabbed, drags keep moving the bubble even after the pointer leaves its collider.
        if (e.type == UIInputEvent.POINTER_DRAG_EVENT && bubble_grabbed) {
            JumpToBubble(e);
            bubble_grabbed = true;
            Singleton<UIInputManager>.Instance.ConsumeEvent(e);
            return true;
        }

        // Any other event releases the bubble.
        bubble_grabbed = false;
        return false;
    }

    /// <summary>
    /// Inverse of UpdateScrollBubble: the pointer y is clamped into the bubble travel, turned into
    /// a fraction from the bottom, and the text is placed using 1 - fraction, so a fraction of 1
    /// puts the container at the window top. deltaY is untouched, so leftover velocity still
    /// applies in the next UpdateScroll.
    /// </summary>
    private void JumpToBubble(UIInputEvent e) {

        float bubble_top_y = transform.position.y + bar_height / 2;
        float bubble_bottom_y = transform.position.y - bar_height / 2;

        Vector3 worldPoint = Camera.main.ScreenToWorldPoint(e.position);
        float y = worldPoint.y;

        if (y < bubble_bottom_y)
            y = bubble_bottom_y;
        if (y > bubble_top_y)
            y = bubble_top_y;

        scrollBubble.transform.position = new Vector3(scrollBubble.transform.position.x, y, scrollBubble.transform.position.z);

        float absolute_bubble_y = (y - bubble_bottom_y) / (bubble_top_y - bubble_bottom_y);

        float text_top_y = transform.position.y - height / 2 + GetTextHeight();
        float text_bottom_y = transform.position.y + height / 2;
        y = text_bottom_y + (text_top_y - text_bottom_y) * (1 - absolute_bubble_y);
        textContainer.transform.position = new Vector3(textContainer.transform.position.x, y, textContainer.transform.position.z);
    }


}
