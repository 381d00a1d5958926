/*
 * A win message window closes itself after a set time, with particle effects and animators running
 * only between the end of the fade-in and the start of closing. Start schedules this timeline with
 * Invoke: stop now, activate after transitionInTime, then stop and close after duration more.
 * SetText sizes the window sprites to the message text with a 1.5 factor. It uses 1.6 for the
 * evolution object, which is enabled only when no holiday is active. The active holiday decorator
 * is hidden during the sprite pass and then re-enabled and scaled.
 */
using UnityEngine;

public class UIWinMessage : UIWindow {

    public TextMesh messageText;
    public float duration;
    /// <summary>
    /// Cached on first use. StopParticles deactivates these objects, and a later lookup of active
    /// children would no longer find them.
    /// </summary>
    private ParticleSystem[] win_particles = null;
    public GameObject evolution;

    protected override void Start() {

        base.Start();

        Invoke("StartClosing", duration + transitionInTime);

        // Stopping at once, while everything is still active, fills the cache and disables the
        // animators before the fade-in finishes.
        StopParticles();
        Invoke("ActivateParticles", transitionInTime);
        Invoke("StopParticles", duration + transitionInTime);
    }


    public void SetText(string text) {

        messageText.text = text;

        HollidaysManager.Holliday holliday = HollidaysManager.Instance.GetFirstActiveHollyday();
        if (holliday != null) {
            // Includes inactive objects, so the decorator is found whether or not Awake activated
            // it.
            Transform[] fluffs = GetComponentsInChildren<Transform>(true);
            if (holliday.window_decorator_name != null) {
                for (int i = 0; i < fluffs.Length; i++) {
                    Transform fluff = fluffs[i];
                    if (fluff.gameObject.name == holliday.window_decorator_name) {
                        fluff.gameObject.SetActive(false);
                    }
                }
            }
        }

        // fit window to the resource qty text

        SpriteRenderer[] window_sprites = GetComponentsInChildren<SpriteRenderer>();
        Bounds text_bounds = messageText.GetComponentInChildren<TextMesh>().GetComponent<Renderer>().bounds;
        Bounds sprite_bounds = window_sprites[0].GetComponent<Renderer>().bounds;

        // Text 3 wide over a sprite 2 wide gives 0.75; text 0.5 tall over a sprite 1 tall gives
        // 0.25, raised to the 0.6 floor. The larger value times 1.5 makes each sprite 1.125 times
        // larger.
        float width_ratio = text_bounds.size.x / (sprite_bounds.size.x * 2f);
        float height_ratio = text_bounds.size.y / (sprite_bounds.size.y * 2f);

        if (width_ratio < 0.6f) width_ratio = 0.6f;
        if (height_ratio < 0.6f) height_ratio = 0.6f;

        for (int i = 0; i < window_sprites.Length; i++) {
            if (height_ratio < width_ratio)
                window_sprites[i].transform.localScale = new Vector3(window_sprites[i].transform.localScale.x * width_ratio * 1.5f, window_sprites[i].transform.localScale.y * width_ratio * 1.5f, 1);
            else
                window_sprites[i].transform.localScale = new Vector3(window_sprites[i].transform.localScale.x * height_ratio * 1.5f, window_sprites[i].transform.localScale.y * height_ratio * 1.5f, 1);
        }

        if (evolution != null && holliday == null) {
            evolution.SetActive(true);
            // The evolution object uses 1.6 rather than the 1.5 given to the window sprites and
            // decorator.
            if (height_ratio < width_ratio) {
                evolution.transform.localScale = new Vector3(evolution.transform.localScale.x * width_ratio * 1.6f, evolution.transform.localScale.y * width_ratio * 1.6f, 1);
            }
            else {
                evolution.transform.localScale = new Vector3(evolution.transform.localScale.x * height_ratio * 1.6f, evolution.transform.localScale.y * height_ratio * 1.6f, 1);
            }
        }

        if (holliday != null) {
            Transform[] fluffs = GetComponentsInChildren<Transform>(true);
            if (holliday.window_decorator_name != null) {
                for (int i = 0; i < fluffs.Length; i++) {
                    Transform fluff = fluffs[i];
                    if (fluff.gameObject.name == holliday.window_decorator_name) {
                        fluff.gameObject.SetActive(true);
                        if (height_ratio < width_ratio) {
                            fluff.localScale = new Vector3(fluff.localScale.x * width_ratio * 1.5f, fluff.localScale.y * width_ratio * 1.5f, 1);
                        }
                        else {
                            fluff.localScale = new Vector3(fluff.localScale.x * height_ratio * 1.5f, fluff.localScale.y * height_ratio * 1.5f, 1);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Animators are still found here because StopParticles disabled only the components, not their
    /// objects.
    /// </summary>
    public void ActivateParticles() {

        Animator[] anims = GetComponentsInChildren<Animator>();
        for (int i = 0; i < anims.Length; i++) {
            anims[i].enabled = true;
        }

        if (win_particles == null) {
            win_particles = GetComponentsInChildren<ParticleSystem>();
        }
        // Each particle object is reactivated before Play, since StopParticles deactivated it.
        for (int i = 0; i < win_particles.Length; i++) {
            win_particles[i].gameObject.SetActive(true);
            win_particles[i].enableEmission = true;
            win_particles[i].Play();
        }
    }


    /// <summary>
    /// Runs twice on the scheduled timeline: immediately in Start and again when closing begins.
    /// </summary>
    public void StopParticles() {

        Animator[] anims = GetComponentsInChildren<Animator>();
        for (int i = 0; i < anims.Length; i++) {
            anims[i].enabled = false;
        }

        if (win_particles == null) {
            win_particles = GetComponentsInChildren<ParticleSystem>();
        }
        for (int i = 0; i < win_particles.Length; i++) {
            win_particles[i].gameObject.SetActive(false);
            win_particles[i].enableEmission = false;
            win_particles[i].Stop();
        }
    }

}
