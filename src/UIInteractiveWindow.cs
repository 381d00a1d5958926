using UnityEngine;

/// <summary>
/// A window the player acts on. While on top it hands the pointer to its own buttons (down,
/// drag off to cancel, release on the same button to press). The default button runs
/// OnDefaultButton in place of the close action; the close button and the back key close it. It
/// shows a background overlay while open: the shared pause overlay (the loading clouds) with
/// use_pause_overlay, else its own dimMask.
/// </summary>
public class UIInteractiveWindow : UIWindow {

    public UITextButton defaultButton;
    public UITextButton closeButton;
    public GameObject dimMask;

    /// <summary>
    /// Runs when the window closes through the default button, in place of OnWindowClosed.
    /// </summary>
    public System.Action OnDefaultButton;

    // These flags must be set before Start, which reads them.
    public bool open_overlay = true;
    public bool close_overlay = true;
    public bool close_overlay_on_default = true;
    public bool force_close_overlay = false;
    public bool use_pause_overlay = true;

    protected new float referenceWidth = UIWindow.referenceWidth;
    protected new float referenceHeight = UIWindow.referenceHeight;

    private UIButton pressedButton;
    private bool overlayOpened = false;

    protected override void Awake() {
        base.Awake();

        if (defaultButton != null) {
            defaultButton.OnPress += OnDefaultButtonPressed;
        }
        if (closeButton != null) {
            closeButton.OnPress += OnCloseButtonPressed;
        }
    }

    protected override void Start() {
        base.Start();

        if (open_overlay) {
            overlayOpened = true;
            if (use_pause_overlay) {
                MainController.Instance.loadingOverlay.StartPauseTransitionIn(null);
            }
            else if (dimMask != null) {
                dimMask.SetActive(true);
                LeanTween.alpha(dimMask, 0.75f, transitionInTime).setFrom(0f);
            }
        }
    }

    protected override void Update() {
        if (onTop) {
            HandleInput();
        }
        base.Update();
    }

    /// <summary>
    /// The first enabled button of this window under the pointer, or null.
    /// </summary>
    private UIButton ButtonAt(Vector3 screenPosition) {
        Vector3 world = Camera.main.ScreenToWorldPoint(screenPosition);
        foreach (RaycastHit2D hit in Physics2D.RaycastAll(new Vector2(world.x, world.y), Vector2.zero, 0f)) {
            UIButton button = hit.collider.GetComponent<UIButton>();
            if (button != null && button.enabled && button.transform.IsChildOf(transform)) {
                return button;
            }
        }
        return null;
    }

    private void HandleInput() {
        UIInputManager input = Singleton<UIInputManager>.Instance;

        UIInputEvent e = input.GetDownEvent();
        if (e != null) {
            UIButton button = ButtonAt(e.position);
            if (button != null) {
                pressedButton = button;
                button.OnDown();
                input.ConsumeEvent(e);
            }
        }

        e = input.GetDragEvent();
        if (e != null && pressedButton != null && ButtonAt(e.position) != pressedButton) {
            pressedButton.OnCancel();
            pressedButton = null;
        }

        e = input.GetUpEvent();
        if (e != null && pressedButton != null) {
            UIButton button = pressedButton;
            pressedButton = null;
            input.ConsumeEvent(e);
            UIInputEvent click = input.GetClickEvent();
            if (click != null) {
                input.ConsumeEvent(click);
            }
            if (ButtonAt(e.position) == button) {
                button.OnPressed();
            }
            else {
                button.OnCancel();
            }
        }
    }

    protected virtual void OnDefaultButtonPressed() {
        OnWindowClosed = OnDefaultButton;
        close_overlay = close_overlay_on_default;
        StartClosing();
    }

    private void OnCloseButtonPressed() {
        StartClosing();
    }

    /// <summary>
    /// Back closes the window like its close button; without an active close button it can't be
    /// cancelled.
    /// </summary>
    protected override void OnBackButton() {
        if (closeButton != null && closeButton.gameObject.activeInHierarchy) {
            StartClosing();
        }
    }

    public override void StartClosing() {
        base.StartClosing();
        CloseOverlay();
    }

    public override void Close() {
        CloseOverlay();
        base.Close();
    }

    private void CloseOverlay() {
        if (!overlayOpened) {
            return;
        }
        overlayOpened = false;
        if (use_pause_overlay && (close_overlay || force_close_overlay)) {
            MainController.Instance.loadingOverlay.StartPauseTransitionOut(null);
        }
    }

    public override void ScaleToScreen() {
        base.ScaleToScreen();
        ScaleDimMask();
    }

    /// <summary>
    /// Lays the window out again for the current screen, without the first-time grow effect.
    /// </summary>
    public void ForceScale() {
        oldScreenWidth = 0;
        oldScreenHeight = 0;
        ScaleToScreen();
    }

    /// <summary>
    /// Stretches the dim mask over the whole camera view whatever the window's own scale.
    /// </summary>
    protected void ScaleDimMask() {
        if (dimMask == null) {
            return;
        }
        Renderer dim = dimMask.GetComponent<Renderer>();
        if (dim == null || dim.bounds.size.x <= 0f || dim.bounds.size.y <= 0f) {
            return;
        }
        float viewHeight = Camera.main.orthographicSize * 2;
        float viewWidth = viewHeight / Screen.height * Screen.width;
        Vector3 s = dimMask.transform.localScale;
        dimMask.transform.localScale = new Vector3(s.x * viewWidth / dim.bounds.size.x, s.y * viewHeight / dim.bounds.size.y, s.z);
        Vector3 center = Camera.main.transform.position;
        dimMask.transform.position = new Vector3(center.x, center.y, dimMask.transform.position.z);
    }
}
