/*
 * Runs the window shown when a level is failed. Start sets overlay flags, marks the context as
 * post-game, fills the localized texts and refreshes lives. Retry refreshes lives again: with
 * lives left it closes and restarts the level on the Board, otherwise it requests buy-lives,
 * re-requests server time and returns to the saga screen.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class LevelFailed : UIInteractiveWindow {
    public UITextButton retryButton;
    public TextMesh levelTitle;
    public TextMesh lifeLost;

    static Action csp;

    protected override void Start()
    {
        close_overlay = false;
        open_overlay = true;
        close_overlay_on_default = false;
        base.Start();

        GlobalVars.context = "map1_post_game";

        retryButton.OnPress += RetryLevel;
        retryButton.SetText(Locale.GetString("RETRY", false));
        lifeLost.text = Locale.GetString("LIFE_LOST", false);
        if (LevelManager.CurrentLevelIsFGM())
        {
            levelTitle.text = Locale.GetString("FAIRY_GODMOTHER", false);
        }
        else
        {
            // The title is the localized level word, a space, then the current index passed
            // through NormalizeLevelNumber.
            levelTitle.text = Locale.GetString("LEVEL_NAME", false) + " " + UserData.NormalizeLevelNumber(LevelManager.CurrentLevelIndex());
        }

        if (Locale.currentLocale == "ru_RU")
        {
            if(LevelManager.CurrentLevelIndex() >= 100)
            {
                levelTitle.fontSize = 92;
            }
        }
        
        UserData.Instance.UpdateLives();
    }

    void RetryLevel()
    {
        // Lives are refreshed first so the count checked below is current.
        UserData.Instance.UpdateLives();
        if (UserData.Instance.GetLives() > 0)
        {
            // Both branches do their work in the callback handed to StartClosing.
            StartClosing(() => 
            {
                GlobalVars.context = "map1_in_game";
                GameObject.Find("Board").GetComponent<ConnectGame>().RestartLevel();
            });
        }
        else
        {
            StartClosing(() =>
            {
                GlobalVars.showBuyLives = true;
                HttpServerTime.Instance.ResetServerTime();
                HttpServerTime.Instance.RequestServerTime();
                ReturnToSagaScreen();
            });

        }
    }

    public void ReturnToSagaScreen()
    {
        // Find searches the scene for the object named "Board" on every call.
        ConnectGame con = GameObject.Find("Board").GetComponent<ConnectGame>();
        con.ReturnToSagaScreen();
    }
}
