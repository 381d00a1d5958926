/*
 * Shared behaviour for game windows. On Awake a window shows holiday decorations and fades in; on
 * Start it localizes texts and fits its scale to the screen, refitting on size changes. Escape
 * closes the window while it is on top. StartClosing fades the window out, shrinks it when scale
 * is set, hands its particles off to fade separately, and tells UIManager. The fade's completion
 * then calls Close, which destroys the window.
 */
using UnityEngine;

public class UIWindow : UIWindowBase {

    /// <summary>
    /// Reference area the window must fit; portrait screens use it with width and height swapped.
    /// </summary>
    protected const float referenceWidth = 18.432f;
    protected const float referenceHeight = 13.823999f;

    public bool autoLocalized;

    /// <summary>
    /// Raised to 0.1 in Awake when zero or negative, so the fade-in and the timers below always
    /// have a length.
    /// </summary>
    public float transitionInTime = 0f;
    /// <summary>
    /// Counts time since Start, capped near 20 times transitionInTime; HasFinishedShowing reads it.
    /// </summary>
    private float transitionInTimer = 0f;
    public iTween.EaseType transitionInType;

    public float transitionOutTime = 0f;
    /// <summary>
    /// Scales only the fade duration in StartClosing; particle lifetime, particle destruction and
    /// the shrink use transitionOutTime alone.
    /// </summary>
    protected float transitionOutTimeMultiplier = 1f;
    public iTween.EaseType transitionOutType;

    protected bool scale;

    /// <summary>
    /// A value of -1 forces the first ScaleToScreen to run and marks that call as the first.
    /// </summary>
    protected int oldScreenWidth = -1;
    protected int oldScreenHeight = -1;

    protected float x_scale = 1;
    protected float y_scale = 1;
    /// <summary>
    /// White with zero alpha: the colour the fade-out tweens toward.
    /// </summary>
    private static Color transparency = new Color(1f, 1f, 1f, 0f);


    public ParticleSystem particles;


    /// <summary>
    /// Picks the smaller of the view-to-reference ratios so the reference area fits both ways. With
    /// orthographicSize 5 on a 1920x1080 screen the view is 17.78x10, the ratios are
    /// 17.78/18.432≈0.96 and 10/13.824≈0.72, so the scale is 0.72.
    /// </summary>
    public virtual void ScaleToScreen() {

        // if the screen size changes, reset the scale
        if (oldScreenWidth != Screen.width || oldScreenHeight != Screen.height) {

            // set a reference width or height (whichever is smaller)
            float referenceWidth, referenceHeight;
            if (Screen.width > Screen.height) {
                referenceWidth = UIWindow.referenceWidth;
                referenceHeight = UIWindow.referenceHeight;
            }
            else {
                referenceWidth = UIWindow.referenceHeight;
                referenceHeight = UIWindow.referenceWidth;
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
    protected override void Awake() {

        base.Awake();

        SetHollyDayFluff();

        if (transitionInTime <= 0f) {
            transitionInTime = 0.1f;
        }
        // Fades the alpha from 0 to 1 over the clamped transitionInTime.
        LeanTween.alpha(gameObject, 1, transitionInTime).setFrom(0);

    }


    protected override void Start() {

        base.Start();

        if (autoLocalized)
            InitLocalizedStrings();

        // Removed again in OnDestroy.
        Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged += OnScreenSizeChanged;
        ScaleToScreen();

        transitionInTimer = 0f;
    }


    public virtual void OnScreenSizeChanged(int w, int h) {
        ScaleToScreen();
    }


    protected virtual void Update() {

        // The cap stops the counter from growing without bound: with transitionInTime 0.1 it stops
        // near 2 s, well past the 0.5 s that HasFinishedShowing waits for.
        if (transitionInTimer < transitionInTime * 20) {
            transitionInTimer += Time.deltaTime;
        }

        // check for the back button, only if the window is on top
        if (onTop && Input.GetKeyDown(KeyCode.Escape)) {
            OnBackButton();
        }

    }

    protected virtual void OnBackButton() {
        StartClosing();
    }

    protected void InitLocalizedStrings() {

        // Each TextMesh's current text is used as the lookup key and replaced by the localized
        // string, once, in Start.
        TextMesh[] texts = transform.GetComponentsInChildren<TextMesh>();

        foreach (TextMesh text in texts) {
            text.text = Locale.GetString(text.text, false);
        }

    }

    public virtual void StartClosing() {

        // The "oncomplete" entry names Close, which is called on this object when the fade ends
        // and destroys the window.
        iTween.ColorTo(gameObject, iTween.Hash("color", transparency, "time", transitionOutTime * transitionOutTimeMultiplier, "easetype", transitionOutType, "oncomplete", "Close"));

        if (particles != null) {
            particles.enableEmission = false;
            particles.Stop();
            // Detaching lets the particles outlive the window; they are destroyed on their own
            // after transitionOutTime.
            particles.gameObject.transform.parent = null;

            ParticleSystem.Particle[] allParticles = new ParticleSystem.Particle[particles.particleCount];
            int aliveParticles = particles.GetParticles(allParticles);

            for (int i = 0; i < aliveParticles; i++) {
                // Each live particle's lifetime is cut to transitionOutTime so it dies out along
                // with the fade.
                allParticles[i].lifetime = transitionOutTime;
            }
            particles.SetParticles(allParticles, aliveParticles);

            Destroy(particles.gameObject, transitionOutTime);
        }

        if (scale) {// end with scale effect
            iTween.ScaleTo(gameObject, new Vector3(x_scale / 10, y_scale / 10, 1), transitionOutTime);
        }

        // UIManager hears about the closing when the fade starts; OnWindowClosed fires later, from
        // Close.
        Singleton<UIManager>.Instance.OnWindowClosing(this);


    }

    public void StartClosing(System.Action action) {
        // Replaces any callback assigned earlier instead of adding to it.
        OnWindowClosed = action;
        StartClosing();
    }




    protected virtual void OnDestroy() {
        // HasInstance is checked first, so no listener is reached through Instance during teardown
        // when none exists.
        if (Singleton<ScreenSizeListener>.HasInstance()) {
            Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged -= OnScreenSizeChanged;
        }
    }

    public bool HasFinishedShowing() {
        // True once five fade-in lengths have passed since Start, e.g. 0.5 s for a
        // transitionInTime of 0.1.
        return transitionInTimer > transitionInTime * 5;
    }

    // override for customization
    public virtual void SetHollyDayFluff() {
        // Called from Awake. It activates every descendant, including inactive ones, whose name
        // matches the holiday decorator, and it deactivates objects named "Evolution" when the
        // holiday requests it.
        HollidaysManager.Holliday holliday = HollidaysManager.Instance.GetFirstActiveHollyday();
        if (holliday != null) {
            Transform[] fluffs = GetComponentsInChildren<Transform>(true);
            if (holliday.window_decorator_name != null) {
                for (int i = 0; i < fluffs.Length; i++) {
                    Transform fluff = fluffs[i];
                    if (fluff.gameObject.name == holliday.window_decorator_name) {
                        fluff.gameObject.SetActive(true);
                    }
                }
            }
            if (holliday.disable_window_evolution) {
                for (int i = 0; i < fluffs.Length; i++) {
                    Transform fluff = fluffs[i];
                    if (fluff.gameObject.name == "Evolution") {
                        fluff.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
