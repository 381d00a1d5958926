/*
 * Drives a full-screen loading overlay that persists across scene loads. It fades the overlay in
 * and out, animates the loading text, and runs a caller's callback once a transition has finished.
 * StartTransitionIn and StartTransitionOut cover loads with the text shown; StartPauseTransitionIn
 * and StartPauseTransitionOut cover a pause without it. All four hand their callback to
 * CallActionDelayed, which lets only one pending callback run at a time. While the overlay is up,
 * the PowersCamera is dropped to depth -1 and the board's tutorial pointer and text move to the
 * Powers layer; ShowPowers later restores them. ScaleToScreen fits the overlay to the view and
 * stretches the background to cover it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CloudSpawn : MonoBehaviour
{
    /// <summary>
    /// Layout size in world units that the overlay is fitted to, given for landscape; ScaleToScreen
    /// swaps the two values when the screen is taller than it is wide.
    /// </summary>
    protected const float referenceWidth = 18.432f;
    protected const float referenceHeight = 13.823999f;

    /// <summary>
    /// Selects which cleanup CallActionDelayed performs before it invokes its callback.
    /// </summary>
    private enum TransitionType : int
    {
        In = 0,
        Out
    }

    public float transitionInTime;

    public iTween.EaseType transitionInType;

    public float transitionOutTime;

    public iTween.EaseType transitionOutType;

    public GameObject loadingText;

    public GameObject background;

    public BranchGrow2 branch1;

    public BranchGrow2 branch2;

    /// <summary>
    /// True from StartPauseTransitionIn until StartPauseTransitionOut; those two methods start a
    /// fade only when this flag says one is needed, so a repeated call does not fade again.
    /// </summary>
    public bool visible;

    public bool pause;

    public bool downloading;

    public ParticleSystem particles;

    /// <summary>
    /// Set by StartTransitionIn and cleared at the end of the StartTransitionOut call itself,
    /// before the fade-out or its callback have finished.
    /// </summary>
    protected bool isOverlayVisible;

    private static Color transparency = new Color(1f, 1f, 1f, 0f);

    /// <summary>
    /// Screen and camera size that ScaleToScreen last laid out for; a value of -1 makes the next
    /// call recompute.
    /// </summary>
    protected int oldScreenWidth = -1;

    protected int oldScreenHeight = -1;

    protected float camera_size = -1f;

    protected float x_scale = 1f;

    protected float y_scale = 1f;

    /// <summary>
    /// Index of the dot pattern Update shows, cycling 0 to 3; anim_time gathers seconds toward the
    /// next step.
    /// </summary>
    private int anim_stage;

    private float anim_time;

    /// <summary>
    /// Written under the loading text, followed by a percent sign, but only while downloading is
    /// true.
    /// </summary>
    public int percentage = 100;

    public Text hintText;

    public Transform hintBox;

    private bool transitionOutStarted;

    /// <summary>
    /// True while one CallActionDelayed coroutine holds the slot; any other call waits until it is
    /// cleared.
    /// </summary>
    private bool callActionDelayedStarted;

    private void Awake()
    {
        loadingText.SetActive(true);
        TextMesh textMesh = loadingText.gameObject.GetComponentInChildren<TextMesh>();
        if (textMesh != null)
        {
            // Any "..." already in the localized string is stripped, so the suffix added next is
            // not doubled.
            string text = Locale.GetString("LOADING");
            text = text.Replace("...", string.Empty);
            textMesh.text = text + "...";
            textMesh.anchor = TextAnchor.UpperLeft;
            // With an upper-left anchor, shifting the text left by half its rendered width centres
            // it on the parent's x origin.
            textMesh.transform.localPosition = new Vector3(0f - textMesh.GetComponent<Renderer>().bounds.size.x / 2f, textMesh.transform.localPosition.y, textMesh.transform.localPosition.z);
            anim_stage = 0;
            anim_time = 0f;
        }
        background.SetActive(true);
        visible = false;
        pause = false;
        // Keeps the overlay alive through scene loads, so it can cover a load in one scene and
        // fade out in the next.
        Object.DontDestroyOnLoad(base.gameObject);
        // A zero-length tween sets the overlay fully transparent at once, so it starts hidden.
        LeanTween.alpha(base.gameObject, 0f, 0f);
        hintBox.gameObject.SetActive(value: false);
        // Removed again in OnDestroy; ScaleToScreen then lays the overlay out for the current
        // screen straight away.
        Singleton<ScreenSizeListener>.Instance.OnScreenSizeChangedSecondary += OnScreenSizeChanged;
        this.ScaleToScreen();
    }

    private void Start()
    {
        // When a holiday is active, children of the loading text (inactive ones included) whose
        // name matches the holiday's decorator name are switched on. Children named "Evolution"
        // are switched off if that holiday sets disable_window_evolution.
        HollidaysManager.Holliday firstActiveHollyday = HollidaysManager.Instance.GetFirstActiveHollyday();
        if (firstActiveHollyday != null)
        {
            Transform[] loadingTextParts = loadingText.transform.GetComponentsInChildren<Transform>(includeInactive: true);
            if (firstActiveHollyday.window_decorator_name != null)
            {
                for (int i = 0; i < loadingTextParts.Length; i++)
                {
                    Transform child = loadingTextParts[i];
                    if (child.gameObject.name == firstActiveHollyday.window_decorator_name)
                    {
                        child.gameObject.SetActive(value: true);
                    }
                }
            }
            if (firstActiveHollyday.disable_window_evolution)
            {
                for (int j = 0; j < loadingTextParts.Length; j++)
                {
                    Transform child = loadingTextParts[j];
                    if (child.gameObject.name == "Evolution")
                    {
                        child.gameObject.SetActive(value: false);
                    }
                }
            }
        }
    }

    public bool isLoadingOverlayVisible()
    {
        return isOverlayVisible;
    }

    /// <summary>
    /// Fades alpha from 0 to 1 over transitionInTime and starts the branch and particle animations.
    /// The callback waits one extra second; with transitionInTime 0.5 it runs no sooner than 0.5 +
    /// 1 + 0.1 = 1.6 s, plus the end of a frame.
    /// </summary>
    public void StartTransitionIn(System.Action action)
    {
        isOverlayVisible = true;
        pause = false;
        visible = false;
        Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.loading_panel_sfx);
        loadingText.SetActive(true);
        downloading = false;
        TextMesh loadingTextMesh = loadingText.gameObject.GetComponentInChildren<TextMesh>();
        branch1.StartAnim();
        branch2.StartAnim();
        if (loadingTextMesh != null)
        {
            string text = Locale.GetString("LOADING");
            text = text.Replace("...", string.Empty);
            // Starts with a single dot; Update replaces it at its next step.
            loadingTextMesh.text = text + ".";
            anim_stage = 0;
            anim_time = 0f;
        }
        background.SetActive(true);
        LeanTween.alpha(base.gameObject, 1f, transitionInTime).setFrom(0f);
        if (particles != null)
        {
            particles.gameObject.SetActive(true);
            particles.enableEmission = true;
            particles.Play();
        }
        // A depth of -1 makes this camera render before cameras of higher depth. The tutorial
        // pointer and text are moved onto its Powers layer; ShowPowers reverses both changes.
        Camera powersCamera = null;
        GameObject powersCameraObject = GameObject.Find("PowersCamera");
        if (powersCameraObject != null)
        {
            powersCamera = powersCameraObject.GetComponent<Camera>();
        }
        if (powersCamera != null)
        {
            powersCamera.depth = -1f;
        }
        ConnectGame connectGame = null;
        GameObject boardObject = GameObject.Find("Board");
        if (boardObject != null)
        {
            connectGame = boardObject.GetComponent<ConnectGame>();
        }
        if (connectGame != null)
        {
            if (connectGame.tutorialPointer != null)
            {
                Transform[] pointerParts = connectGame.tutorialPointer.GetComponentsInChildren<Transform>(includeInactive: true);
                foreach (Transform child in pointerParts)
                {
                    child.gameObject.layer = LayerMask.NameToLayer("Powers");
                }
            }
            if (connectGame.tutorialText != null)
            {
                Transform[] tutorialTextParts = connectGame.tutorialText.GetComponentsInChildren<Transform>(includeInactive: true);
                foreach (Transform child in tutorialTextParts)
                {
                    child.gameObject.layer = LayerMask.NameToLayer("Powers");
                }
            }
        }
        StartCoroutine(CallActionDelayed(action, TransitionType.In, transitionInTime + 1f));
    }

    /// <summary>
    /// LeanTween.cancelAll stops every running LeanTween tween, not just this object's, so the
    /// fade-in cannot keep raising alpha. iTween then fades the colour to fully transparent over
    /// transitionOutTime. Powers are restored after transitionInTime seconds.
    /// </summary>
    public void StartTransitionOut(System.Action action)
    {
        transitionOutStarted = true;
        pause = false;
        visible = false;
        if (hintBox.gameObject.activeSelf)
        {
            ShowHint(show: false);
        }
        Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.loading_panel_sfx);
        loadingText.SetActive(true);
        downloading = false;
        background.SetActive(true);
        LeanTween.cancelAll();
        iTween.ColorTo(base.gameObject, iTween.Hash("color", transparency, "time", transitionOutTime, "easetype", transitionOutType));
        StartCoroutine(ShowPowers(transitionInTime));
        if (particles != null)
        {
            particles.enableEmission = false;
            particles.Stop();
            // Reads the live particles, sets each one's remaining lifetime to transitionOutTime
            // and writes them back, so particles already on screen die out with the fade.
            ParticleSystem.Particle[] liveParticles = new ParticleSystem.Particle[particles.particleCount];
            int count = this.particles.GetParticles(liveParticles);
            for (int i = 0; i < count; i++)
            {
                liveParticles[i].lifetime = transitionOutTime;
            }
            this.particles.SetParticles(liveParticles, count);
        }
        StartCoroutine(CallActionDelayed(action, TransitionType.Out, transitionOutTime));
        // Goes false at once, while the fade and the callback are still pending.
        isOverlayVisible = false;
        transitionOutStarted = false;
    }

    /// <summary>
    /// A later call polls each end of frame until the running one releases the flag, then waits
    /// time + 0.1 s and one more frame end. Out sets alpha to 0 instantly and deactivates the text
    /// and background; In keeps the background active. A null action is skipped.
    /// </summary>
    private IEnumerator CallActionDelayed(System.Action action, TransitionType type, float time)
    {
        while (callActionDelayedStarted)
        {
            yield return new WaitForEndOfFrame();
        }
        callActionDelayedStarted = true;
        yield return new WaitForSeconds(time + 0.1f);
        yield return new WaitForEndOfFrame();
        if (type == TransitionType.Out)
        {
            LeanTween.alpha(base.gameObject, 0f, 0f);
            loadingText.SetActive(value: false);
            background.SetActive(value: false);
            if (particles != null)
            {
                particles.gameObject.SetActive(value: true);
            }
        }
        else
        {
            background.SetActive(value: true);
        }
        if (action != null)
        {
            action();
        }
        callActionDelayedStarted = false;
    }

    /// <summary>
    /// Pause cover: shows the background without the loading text. The fade and power hiding run
    /// only when the cover is not already visible. The callback waits transitionInTime, without the
    /// extra second used by StartTransitionIn.
    /// </summary>
    public void StartPauseTransitionIn(System.Action action)
    {
        pause = true;
        loadingText.SetActive(value: false);
        background.SetActive(value: true);
        if (!visible)
        {
            LeanTween.alpha(base.gameObject, 1f, transitionInTime).setFrom(0f);
            Camera powersCamera = null;
            GameObject powersCameraObject = GameObject.Find("PowersCamera");
            if (powersCameraObject != null)
            {
                powersCamera = powersCameraObject.GetComponent<Camera>();
            }
            if (powersCamera != null)
            {
                powersCamera.depth = -1f;
            }
            ConnectGame connectGame = null;
            GameObject boardObject = GameObject.Find("Board");
            if (boardObject != null)
            {
                connectGame = boardObject.GetComponent<ConnectGame>();
            }
            if (connectGame != null)
            {
                if (connectGame.tutorialPointer != null)
                {
                    Transform[] pointerParts = connectGame.tutorialPointer.GetComponentsInChildren<Transform>(includeInactive: true);
                    foreach (Transform child in pointerParts)
                    {
                        child.gameObject.layer = LayerMask.NameToLayer("Powers");
                    }
                }
                if (connectGame.tutorialText != null)
                {
                    Transform[] tutorialTextParts = connectGame.tutorialText.GetComponentsInChildren<Transform>(includeInactive: true);
                    foreach (Transform child in tutorialTextParts)
                    {
                        child.gameObject.layer = LayerMask.NameToLayer("Powers");
                    }
                }
            }
        }
        visible = true;
        StartCoroutine(CallActionDelayed(action, TransitionType.In, transitionInTime));
    }

    /// <summary>
    /// Mirror of StartPauseTransitionIn. The fade and ShowPowers run only if the cover was visible,
    /// but the callback is queued in either case.
    /// </summary>
    public void StartPauseTransitionOut(System.Action action)
    {
        pause = false;
        loadingText.SetActive(value: false);
        background.SetActive(value: true);
        if (visible)
        {
            LeanTween.alpha(base.gameObject, 0f, transitionOutTime).setFrom(1f);
            StartCoroutine(ShowPowers(transitionOutTime));
        }
        visible = false;
        StartCoroutine(CallActionDelayed(action, TransitionType.Out, transitionOutTime));
    }

    /// <summary>
    /// After time seconds, puts PowersCamera back at depth 1 and moves the tutorial pointer and
    /// text to the DimingMask layer. Any object it cannot find is skipped.
    /// </summary>
    public IEnumerator ShowPowers(float time)
    {
        yield return new WaitForSeconds(time);
        Camera powersCamera = null;
        GameObject powersCameraObject = GameObject.Find("PowersCamera");
        if (powersCameraObject != null)
        {
            powersCamera = powersCameraObject.GetComponent<Camera>();
        }
        if (powersCamera != null)
        {
            powersCamera.depth = 1f;
        }
        ConnectGame game = null;
        GameObject go = GameObject.Find("Board");
        if (go != null)
        {
            game = go.GetComponent<ConnectGame>();
        }
        if (game != null)
        {
            if (game.tutorialPointer != null)
            {
                Transform[] pointerParts = game.tutorialPointer.GetComponentsInChildren<Transform>(includeInactive: true);
                foreach (Transform child in pointerParts)
                {
                    child.gameObject.layer = LayerMask.NameToLayer("DimingMask");
                }
            }
            if (game.tutorialText != null)
            {
                Transform[] tutorialTextParts = game.tutorialText.GetComponentsInChildren<Transform>(includeInactive: true);
                foreach (Transform child in tutorialTextParts)
                {
                    child.gameObject.layer = LayerMask.NameToLayer("DimingMask");
                }
            }
        }
    }

    public void ScaleToScreen()
    {
        // Recomputes only when the screen size or the main camera's orthographic size differs from
        // the cached values.
        if (oldScreenWidth != Screen.width || oldScreenHeight != Screen.height || camera_size != Camera.main.orthographicSize)
        {
            float refWidth;
            float refHeight;
            if (Screen.width > Screen.height)
            {
                refWidth = referenceWidth;
                refHeight = referenceHeight;
            }
            else
            {
                refWidth = referenceHeight;
                refHeight = referenceWidth;
            }
            float viewHeight = Camera.main.orthographicSize * 2f;
            // For 1920x1080 with orthographic size 5: the view is 10 high and 10 / 1080 * 1920 =
            // 17.78 wide.
            float viewWidth = viewHeight / (float)Screen.height * (float)Screen.width;
            float widthRatio = viewWidth / refWidth;
            float heightRatio = viewHeight / refHeight;
            // Taking the smaller ratio makes the whole reference area fit. For the example, 17.78
            // / 18.432 = 0.964 and 10 / 13.824 = 0.723, so fitScale is 0.723.
            float fitScale = ((widthRatio < heightRatio) ? widthRatio : heightRatio);
            base.transform.localScale = new Vector3(fitScale, fitScale, 1f);
            // GetComponentInChildren without includeInactive skips inactive objects. The
            // background is therefore activated to find its sprite, then deactivated again further
            // down.
            bool activatedToMeasure = false;
            SpriteRenderer backgroundSprite = background.GetComponentInChildren<SpriteRenderer>();
            if (backgroundSprite == null)
            {
                background.gameObject.SetActive(value: true);
                activatedToMeasure = true;
                backgroundSprite = background.GetComponentInChildren<SpriteRenderer>();
            }
            MeshFilter backgroundMesh = background.GetComponentInChildren<MeshFilter>();
            Bounds bounds;
            // With a MeshFilter present, or no sprite, an 11 by 11 unit box is measured instead of
            // the sprite bounds.
            if (backgroundMesh != null || backgroundSprite == null || backgroundSprite.sprite == null)
            {
                bounds = new Bounds(Vector3.zero, Vector3.one * 11f);
            }
            else
            {
                bounds = backgroundSprite.sprite.bounds;
            }
            widthRatio = viewWidth / bounds.size.x;
            heightRatio = viewHeight / bounds.size.y;
            if (backgroundSprite != null && background.GetComponentInChildren<Light>() != null)
            {
                // With a Light under the background the sprite renderer is turned off. If no
                // sprite was found at all this step is skipped.
                backgroundSprite.enabled = false;
            }
            // The larger ratio makes the background cover the whole view, cropping one side. With
            // 11-unit bounds in the example: 17.78 / 11 = 1.616 and 10 / 11 = 0.909, so fillScale
            // is 1.616.
            float fillScale = ((widthRatio < heightRatio) ? heightRatio : widthRatio);
            // Divided by fitScale to cancel the scale set on this object above, for a background
            // placed beneath it: 1.616 / 0.723 = 2.23.
            background.transform.localScale = new Vector3(fillScale / fitScale, fillScale / fitScale, fillScale / fitScale);
            if (activatedToMeasure)
            {
                background.gameObject.SetActive(value: false);
            }
            x_scale = 1f;
            y_scale = 1f;
            oldScreenWidth = Screen.width;
            oldScreenHeight = Screen.height;
            camera_size = Camera.main.orthographicSize;
        }
    }

    public void OnScreenSizeChanged(int w, int h)
    {
        // Clearing the cached size forces ScaleToScreen to recompute even when the values reported
        // now match the cache.
        oldScreenHeight = (oldScreenWidth = -1);
        ScaleToScreen();
    }

    private void OnDestroy()
    {
        // Unsubscribes only when a listener instance exists.
        if (Singleton<ScreenSizeListener>.HasInstance())
        {
            Singleton<ScreenSizeListener>.Instance.OnScreenSizeChangedSecondary -= OnScreenSizeChanged;
        }
    }

    /// <summary>
    /// Runs only while the loading text is active in the hierarchy. Each time more than 0.1 s has
    /// built up, it advances the dot pattern and rebuilds the text.
    /// </summary>
    public void Update()
    {
        if (!loadingText.activeInHierarchy)
        {
            return;
        }
        anim_time += Time.deltaTime;
        if (anim_time > 0.1f)
        {
            anim_time = 0f;
            anim_stage++;
            // The stage wraps after 3, so the text cycles through ".  ", ".. ", "...", " ..".
            if (anim_stage > 3)
            {
                anim_stage = 0;
            }
            TextMesh loadingTextMesh = loadingText.gameObject.GetComponentInChildren<TextMesh>();
            if (loadingTextMesh != null)
            {
                string text = Locale.GetString("LOADING");
                if (downloading)
                {
                    text = Locale.GetString("DOWNLOADING");
                }
                text = text.Replace("...", string.Empty);
                loadingTextMesh.text = text + "...";
                loadingTextMesh.anchor = TextAnchor.UpperLeft;
                // Positioned from the "..." version before the pattern is swapped in; this sets
                // world x, where Awake set local x.
                loadingTextMesh.transform.position = new Vector3(0f - loadingTextMesh.GetComponent<Renderer>().bounds.size.x / 2f, loadingTextMesh.transform.position.y, loadingTextMesh.transform.position.z);
                switch (anim_stage)
                {
                    case 0:
                        loadingTextMesh.text = text + ".  ";
                        break;
                    case 1:
                        loadingTextMesh.text = text + ".. ";
                        break;
                    case 2:
                        loadingTextMesh.text = text + "...";
                        break;
                    case 3:
                        loadingTextMesh.text = text + " ..";
                        break;
                    case 4:
                        loadingTextMesh.text = text + "  .";
                        break;
                }
                if (downloading)
                {
                    text = loadingTextMesh.text;
                    // The percentage goes on its own line below the dots, for example "47%".
                    loadingTextMesh.text = text + "\n\r" + percentage + "%";
                }
            }
        }
    }

    private void SetHintText()
    {
        int hintEnd = 5;
        // Random.Range with int arguments excludes the upper bound, so the key ends in 1 to 4.
        int hintNumber = Random.Range(1, hintEnd);
        string key = "LOAD_HINT_" + hintNumber;
        hintText.text = Locale.GetString(key);
    }

    public void ShowHint(bool show)
    {
    }
}
