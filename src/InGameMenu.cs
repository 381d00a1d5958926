/*
 * Pause menu shown during a level. Start titles it with the level number or the fairy godmother
 * label, wires the continue, retry and exit buttons, and in the anniversary saga hides retry and
 * spreads out the rest. Retry and exit both close the menu first. Only then do they check whether
 * the level had moves, which decides whether leaving costs a life.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InGameMenu : BaseOptionsMenu {

    public UITextButton buttonExitGame;
    public UITextButton buttonContinue;
    public UITextButton buttonRetryLevel;
    public TextMesh title;

	protected override void Start(){
		base.Start();
        TextMesh fgm = this.transform.FindChild("TextLevelName").GetComponent<TextMesh>();
        if (LevelManager.CurrentLevelIsFGM())
        {
            fgm.text = Locale.GetString("FAIRY_GODMOTHER");
        }
        else
        {
            fgm.text = Locale.GetString("LEVEL_NAME") + " " + UserData.NormalizeLevelNumber(LevelManager.CurrentLevelIndex());
        }

        buttonExitGame.OnPress += ExitToMainMenu;
        buttonContinue.OnPress += Continue;
        buttonRetryLevel.OnPress += RetryLevel;

        buttonExitGame.SetText(Locale.GetString("EXIT"));
        buttonContinue.SetText(Locale.GetString("CONTINUE"));
        buttonRetryLevel.SetText(Locale.GetString("RETRY"));

        // Needs a GameObject named "Board" that carries a ConnectGame component.
        var conf = GameObject.Find("Board").GetComponent<ConnectGame>().levelData;
        if(title != null){
			title.text = conf.levelTitle;
		}
		menuType = "InGameMenu";

        string sagaType = PlayerPrefs.GetString("LastSagaType");

        // New positions are fractions of the original gap between continue and exit, measured from
        // continue's y. With continue at 0 and exit at 10, they end up at 1 and 9, with SFX at 3.6
        // and music at 6.3.
        if (sagaType.Equals("AnniversarySagaScreen"))
        {
            buttonRetryLevel.gameObject.SetActive(false);
            float height = buttonExitGame.transform.position.y - buttonContinue.transform.position.y;
            float yPos = buttonContinue.transform.position.y;
            buttonContinue.transform.position = new Vector3(buttonContinue.transform.position.x,
                                                            height * 0.1f + yPos,
                                                            buttonContinue.transform.position.z);
            buttonSFX.transform.position = new Vector3(buttonSFX.transform.position.x,
                                                            height * 0.36f + yPos,
                                                            buttonSFX.transform.position.z);
            buttonMusic.transform.position = new Vector3(buttonMusic.transform.position.x,
                                                            height * 0.63f + yPos,
                                                            buttonMusic.transform.position.z);
            buttonExitGame.transform.position = new Vector3(buttonExitGame.transform.position.x,
                                                            height * 0.9f + yPos,
                                                            buttonExitGame.transform.position.z);
        }
    }

    protected void Continue()
    {
        StartClosing();
    }

    protected void RetryLevel()
    {
        // Stops the overlay from being closed along with this menu, since the follow-up actions
        // run after the close.
        close_overlay = false;
        StartClosing(() =>
        {
            UserData.Instance.UpdateLives();
            var game = GameObject.Find("Board").GetComponent<ConnectGame>();
            // Without a move, the restart is free. Otherwise, the lost-life screen is shown before
            // restarting; with no lives left, the player returns to the saga screen with the
            // buy-lives flag set and the server time re-requested.
            if (game.moved) // Only check lives in case a significant action has taken place
            {
                if (UserData.Instance.GetLives() > 0)
                {
                    Singleton<UIManager>.Instance.ShowLostLife(()=>{ game.RestartLevel();},-1f); 	
                }
                else // Can not restart level. Show buy lives
                {
                    GlobalVars.showBuyLives = true;
                    HttpServerTime.Instance.ResetServerTime();
                    HttpServerTime.Instance.RequestServerTime();
                    ReturnToSagaScreen();
                }
            }
            else
            {
                game.RestartLevel();
            }
        });  
    }

    protected void ExitToMainMenu()
    {
        close_overlay = false;
        StartClosing(() =>
        {
            UserData.Instance.UpdateLives();
            var game = GameObject.Find("Board").GetComponent<ConnectGame>();
            if (game.moved) // Only check lives in case a significant action has taken place
            {
                // Anniversary progress is reset after the return to the saga screen is triggered,
                // inside the same lost-life callback.
                Singleton<UIManager>.Instance.ShowLostLife(() => { game.ReturnToSagaScreen(); 
                    if (UserData.Instance.GetLevelsStage() == UserData.LevelStage.Anniversary)
                    {
                        UserData.Instance.ResetAnniversaryProgress();
                    }
                },-1f);
                    
                    
            }
            else
            {
                game.ReturnToSagaScreen();
            }
        });
    }

    public void ReturnToSagaScreen()
    {
        // It should not have to search for the board. We're on it. We should have a pointer to it already.
		ConnectGame board = GameObject.Find("Board").GetComponent("ConnectGame") as ConnectGame;
        board.ReturnToSagaScreen();
    }
}
