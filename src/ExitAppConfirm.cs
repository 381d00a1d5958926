/*
 * Asks the player to confirm leaving the app: Yes quits the application and No closes the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitAppConfirm : UIInteractiveWindow
{
    public TextMesh quitText;
    public UITextButton yesButton;
    public UITextButton noButton;

    protected override void Start()
    {
        base.Start();

        quitText.text = Locale.GetString("EXIT_CONFIRMATION");
        yesButton.SetText(Locale.GetString("YES"));
        noButton.SetText(Locale.GetString("NO"));

        yesButton.OnPress += OnConfirm;
        noButton.OnPress += StartClosing;
    }

    void OnConfirm()
    {
        // Has no effect when running inside the Unity editor.
        Application.Quit();
    }
}
