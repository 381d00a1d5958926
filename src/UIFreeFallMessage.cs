using UnityEngine;

/// <summary>
/// The round banner of a won level ("free fall"): shows its text and closes itself duration
/// seconds after its fade-in, like UITimedMessage.
/// </summary>
public class UIFreeFallMessage : UIWindow {

    public TextMesh messageText;
    public float duration = 2f;

    protected override void Start() {
        base.Start();
        Invoke("StartClosing", duration + transitionInTime);
    }

    public void SetText(string text) {
        messageText.text = text;
    }
}
