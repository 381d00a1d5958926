/*
 * Displays a dialog whose only wired control is a confirm button, labelled with the localized free
 * title; pressing it closes the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreeDustDialog : UIInteractiveWindow
{
    public UITextButton confirmButton;

    public TextMesh levelText;
    public TextMesh sureText;

    protected override void Start()
    {
        base.Start();

        confirmButton.OnPress += OnConfirm;
        confirmButton.SetText(Locale.GetString("FREE_TITLE"));
    }

    void OnConfirm()
    {
        StartClosing();
    }
}
