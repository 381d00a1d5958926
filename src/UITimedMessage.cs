/*
 * A message window closes itself after a set time and sizes its sprites to the message text.
 * SetText first hides the evolution object and any holiday decorator. It then scales every
 * still-active sprite by a factor derived from the text-to-sprite size ratio. Finally it
 * re-enables and scales, with the same factor, either the evolution object (only when no holiday
 * is active) or the decorator.
 */
using UnityEngine;

public class UITimedMessage : UIWindow {

    public TextMesh messageText;
    public float duration;
    public GameObject evolution;


    protected override void Start() {

        base.Start();

        // Closing starts once fade-in plus duration has elapsed; StartClosing is invoked by name.
        Invoke("StartClosing", duration + transitionInTime);

    }


    public void SetText(string text) {

        messageText.text = text;

        if (evolution != null) {
            evolution.SetActive(false);
        }

        HollidaysManager.Holliday holliday = HollidaysManager.Instance.GetFirstActiveHollyday();
        if (holliday != null) {
            // Includes inactive objects, so decorators are found even when already hidden.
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
        // Hiding the evolution and decorator objects first keeps them out of window_sprites,
        // because GetComponentsInChildren without the include-inactive flag returns only active
        // objects; they are scaled once, further down.
        Bounds text_bounds = messageText.GetComponentInChildren<TextMesh>().GetComponent<Renderer>().bounds;
        // The first sprite found is the size reference for the whole window.
        Bounds sprite_bounds = window_sprites[0].GetComponent<Renderer>().bounds;

        // Text 3 wide over a sprite 2 wide gives 0.75; text 0.5 tall over a sprite 1 tall gives
        // 0.25, which is raised to the 0.6 floor.
        float width_ratio = text_bounds.size.x / (sprite_bounds.size.x * 2f);
        float height_ratio = text_bounds.size.y / (sprite_bounds.size.y * 2f);

        if (width_ratio < 0.6f) width_ratio = 0.6f;
        if (height_ratio < 0.6f) height_ratio = 0.6f;

        for (int i = 0; i < window_sprites.Length; i++) {
            // The larger ratio times 1.6 is applied to both axes, so 0.75 scales each sprite by
            // 1.2.
            if (height_ratio < width_ratio)
                window_sprites[i].transform.localScale = new Vector3(window_sprites[i].transform.localScale.x * width_ratio * 1.6f, window_sprites[i].transform.localScale.y * width_ratio * 1.6f, 1);
            else
                window_sprites[i].transform.localScale = new Vector3(window_sprites[i].transform.localScale.x * height_ratio * 1.6f, window_sprites[i].transform.localScale.y * height_ratio * 1.6f, 1);
        }

        if (evolution != null && holliday == null) {
            evolution.SetActive(true);
            if (height_ratio < width_ratio)
                evolution.transform.localScale = new Vector3(evolution.transform.localScale.x * width_ratio * 1.6f, evolution.transform.localScale.y * width_ratio * 1.6f, 1);
            else
                evolution.transform.localScale = new Vector3(evolution.transform.localScale.x * height_ratio * 1.6f, evolution.transform.localScale.y * height_ratio * 1.6f, 1);
        }

        if (holliday != null) {
            Transform[] fluffs = GetComponentsInChildren<Transform>(true);
            if (holliday.window_decorator_name != null) {
                for (int i = 0; i < fluffs.Length; i++) {
                    Transform fluff = fluffs[i];
                    if (fluff.gameObject.name == holliday.window_decorator_name) {
                        fluff.gameObject.SetActive(true);
                        if (height_ratio < width_ratio)
                            fluff.localScale = new Vector3(fluff.localScale.x * width_ratio * 1.6f, fluff.localScale.y * width_ratio * 1.6f, 1);
                        else
                            fluff.localScale = new Vector3(fluff.localScale.x * height_ratio * 1.6f, fluff.localScale.y * height_ratio * 1.6f, 1);
                    }
                }
            }
        }

    }

}
