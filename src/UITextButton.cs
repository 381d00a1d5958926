/*
 * Button with a text label that shows press feedback either through an Animator or, when there is
 * none, by raising its scale by 0.1 and tinting the sprites and label. OnDown sets the shared down
 * flag; OnPressed and OnCancel clear it, so each visual change is applied once and undone once.
 * OnPressed also plays the button sound and runs OnPress, delayed by UIButton.pressDelay when an
 * Animator is present. SetText shrinks the label to fit the background sprite.
 */
using UnityEngine;


public class UITextButton : UIButton {


    public TextMesh buttonText;

    /// <summary>
    /// Label colour saved in OnDown and restored on release or cancel; used only when there is no
    /// Animator.
    /// </summary>
    public Color oldColor;
    public bool pinOnPress;

    protected override void Awake() {

        base.Awake();

        // When no label is assigned, a child named "Text" supplies it.
        if (buttonText == null) {
            Transform t = transform.FindChild("Text");
            if (t != null) {
                buttonText = t.gameObject.GetComponent<TextMesh>();
            }
        }
    }

    void Update() {
        base.Update();
    }

    public void SetText(string text) {

        if (buttonText != null) {
            //set text
            buttonText.text = text;


            //resize to fit bg
            SpriteRenderer bg_sprite = GetComponentInChildren<SpriteRenderer>();
            if (bg_sprite != null) {
                Bounds text_bounds = buttonText.GetComponent<Renderer>().bounds;
                Bounds sprite_bounds = bg_sprite.GetComponent<Renderer>().bounds;

                // The fit keeps a 20% margin. A sprite 2 wide and text 2.5 wide give 2/3; text 0.5
                // tall in a sprite 1 tall gives 1.67. The smaller value, 0.67, scales the label,
                // and ratios of 1 or more leave it unchanged.
                float width_ratio = sprite_bounds.size.x / (text_bounds.size.x * 1.2f);
                float height_ratio = sprite_bounds.size.y / (text_bounds.size.y * 1.2f);
                float resize_ratio = width_ratio;
                if (height_ratio < resize_ratio)
                    resize_ratio = height_ratio;

                if (resize_ratio < 1) {
                    // The factor multiplies the current scale, and no path in this method enlarges
                    // the label again.
                    buttonText.transform.localScale = buttonText.transform.localScale * resize_ratio;
                }
            }
        }
    }

    public override void OnPressed() {

        // Input is ignored while the base pressing flag is set.
        if (pressing) {
            return;
        }

        // Only a button already down can be released, so the scale bump from OnDown is undone
        // exactly once.
        if (down) {
            down = false;

            Animator anim = GetComponent<Animator>();
            if (anim != null) {
                SetAnimation(anim, false);
            }
            else {
                if (!pinOnPress)
                    gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x - 0.1f, gameObject.transform.localScale.y - 0.1f, 1f);
                SetSpriteColor(upSprite, Color.white);
            }

            if (buttonText != null && anim == null) {
                buttonText.color = oldColor;
            }

            if (AudioManager.SoundList != null) {
                Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.button_sfx, false, 1f);
            }

            // With an Animator, the action waits pressDelay so the release animation can play
            // first.
            if (anim != null) {
                StartCoroutine(CallActionDelayed(OnPress, UIButton.pressDelay));
            }
            else if (OnPress != null)
                OnPress.Invoke();
        }
    }

    public override void OnDown() {

        if (pressing) {
            return;
        }

        // The down flag prevents a repeated down from stacking another 0.1 onto the scale or
        // overwriting oldColor with white.
        if (!down) {
            down = true;

            Animator anim = GetComponent<Animator>();
            if (anim != null) {
                SetAnimation(anim, true);
            }
            else {
                if (!pinOnPress)
                    gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x + 0.1f, gameObject.transform.localScale.y + 0.1f, 1f);
                SetSpriteColor(downSprite, Color.gray);
            }

            if (buttonText != null && anim == null) {
                oldColor = buttonText.color;
                buttonText.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Undoes OnDown's visuals, with no sound and no OnPress.
    /// </summary>
    public override void OnCancel() {
        if (pressing) {
            return;
        }

        if (down) {
            down = false;

            Animator anim = GetComponent<Animator>();
            if (anim != null) {
                SetAnimation(anim, false);
            }
            else {
                if (!pinOnPress)
                    gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x - 0.1f, gameObject.transform.localScale.y - 0.1f, 1f);
                SetSpriteColor(upSprite, Color.white);
            }

            if (buttonText != null && anim == null) {
                buttonText.color = oldColor;
            }
        }
    }

}
