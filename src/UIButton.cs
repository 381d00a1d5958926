using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pressable button, hit-tested through its BoxCollider2D by the window it belongs to. Down
/// grows it by 0.1 and swaps to the down sprite in gray (or plays the press animation); release
/// undoes that, plays the button sound and runs OnPress; cancel undoes it silently.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class UIButton : MonoBehaviour {

    /// <summary>
    /// Seconds an animated button waits before OnPress, so the release animation can play.
    /// </summary>
    public static float pressDelay = 0.15f;

    public System.Action OnPress;

    public Sprite upSprite;
    public Sprite downSprite;

    protected bool down = false;

    /// <summary>
    /// True while a delayed action is pending; presses are ignored meanwhile.
    /// </summary>
    protected bool pressing = false;

    protected virtual void Awake() {
    }

    protected void Update() {
    }

    public virtual void OnDown() {
        if (pressing) {
            return;
        }

        if (!down) {
            down = true;

            Animator anim = GetComponent<Animator>();
            if (anim != null) {
                SetAnimation(anim, true);
            }
            else {
                transform.localScale = new Vector3(transform.localScale.x + 0.1f, transform.localScale.y + 0.1f, 1f);
                SetSpriteColor(downSprite, Color.gray);
            }
        }
    }

    public virtual void OnPressed() {
        if (pressing) {
            return;
        }

        if (down) {
            Animator anim = Release();

            if (AudioManager.SoundList != null) {
                Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.button_sfx, false, 1f);
            }

            if (anim != null) {
                StartCoroutine(CallActionDelayed(OnPress, pressDelay));
            }
            else if (OnPress != null) {
                OnPress();
            }
        }
    }

    public virtual void OnCancel() {
        if (pressing) {
            return;
        }

        if (down) {
            Release();
        }
    }

    /// <summary>
    /// Undoes the look of the press; returns the button's Animator, if it has one.
    /// </summary>
    private Animator Release() {
        down = false;

        Animator anim = GetComponent<Animator>();
        if (anim != null) {
            SetAnimation(anim, false);
        }
        else {
            transform.localScale = new Vector3(transform.localScale.x - 0.1f, transform.localScale.y - 0.1f, 1f);
            SetSpriteColor(upSprite, Color.white);
        }
        return anim;
    }

    /// <summary>
    /// Swaps to the given sprite when there is one, and tints with the colour; a SpriteRenderer in
    /// the button comes first, else a UI Image on it.
    /// </summary>
    protected virtual void SetSpriteColor(Sprite s, Color c) {
        SpriteRenderer sprite_renderer = GetComponentInChildren<SpriteRenderer>();
        if (sprite_renderer != null) {
            if (s != null) {
                sprite_renderer.sprite = s;
            }
            sprite_renderer.color = c;
            return;
        }
        Image image = GetComponent<Image>();
        if (image != null) {
            if (s != null) {
                image.sprite = s;
            }
            image.color = c;
        }
    }

    protected void SetAnimation(Animator anim, bool pressed) {
        anim.SetBool("Pressed", pressed);
    }

    protected IEnumerator CallActionDelayed(System.Action action, float delay) {
        pressing = true;
        yield return new WaitForSeconds(delay);
        pressing = false;
        if (action != null) {
            action();
        }
    }
}
