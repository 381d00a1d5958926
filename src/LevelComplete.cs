/*
 * Shows the end-of-level result panel. Start wires the buttons, counts stars from the board's
 * score against the level's milestones, hides the stars, fills in the level name and score, and
 * then starts one of two coroutines. Levels where CurrentLevelIsFGM is false animate each star
 * growing in turn with a particle burst. FGM levels instead show a powerup reward icon. When the
 * level index is at least 8, the first store tutorial flag is set and the second is not, the share
 * and continue buttons stay hidden until the fairy dust tutorial, started after the star
 * animation, is dismissed with OK.
 */
using System.Collections;
using UnityEngine;

public class LevelComplete : UIInteractiveWindow
{
    public UITextButton continueButton;
    public UITextButton facebookButton;
    public Sprite fullStar;
    public Sprite emptyStar;

    /// <summary>
    /// Stars earned, 0 to 3, set once in Start and read by DisplayStars to choose full or empty
    /// sprites and which stars get a burst.
    /// </summary>
    private int totalStars;
    private Transform starContainer;
    /// <summary>
    /// Authored scale of the first star; every star is grown from zero towards this value.
    /// </summary>
    private Vector3 finalScale;
    /// <summary>
    /// Holder of the particle systems that are moved onto each earned star, or onto the powerup
    /// icon.
    /// </summary>
    private Transform starBurst;
    public SpriteRenderer powerupIcon;
    public TextMesh powerupRewarded;

    public TextMesh winMessage;

    public GameObject earnDust;
    public TextMesh earnDustText;
    public UITextButton oKButton;

    public TextMesh fairyDustText;

    public GameObject fairyDustBubbles;
    public GameObject fairyDustTutorial;
    public GameObject fairyDustTutorialParent;
    protected override void Start()
    {
		close_overlay = false;
		open_overlay = true;
		close_overlay_on_default = false;
        base.Start();

        continueButton.OnPress += OnContinueButton;
        continueButton.SetText(Locale.GetString("CONTINUE"));

        closeButton.OnPress += OnCloseButton;

        totalStars = getNumberOfStars();

        starContainer = transform.FindChild("StarContainer");
        starBurst = transform.FindChild("StarBurst");
        // The burst particles are stopped up front so nothing plays until an earned star or the
        // powerup icon is reached.
        ParticleSystem[] starParticles = starBurst.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < starParticles.Length; i++)
        {
            starParticles[i].Stop();
        }

        // The scale is copied before HideAllStars zeroes every star. In the other order finalScale
        // would be zero and the stars would never become visible.
        Transform s = starContainer.GetChild(0);
        finalScale = new Vector3(s.localScale.x, s.localScale.y, s.localScale.z);
        HideAllStars();

        powerupIcon.enabled = false;
        powerupRewarded.text = string.Empty;

        DisplayLevel();
        DisplayScores();

        earnDust.SetActive(false);

        winMessage.text = Locale.GetString("LEVEL_COMPLETED");
        Analytics.LogGameActionFTUE(Analytics.FTUEvent.level_1_completed_successfully, LevelManager.CurrentLevelIndex());

		facebookButton.SetText(Locale.GetWrappedString("SHARE",8));

        // The share label is shrunk for these two locales; other locales keep the prefab's font
        // size.
        if (Locale.currentLocale == "ru_RU")
        {
            facebookButton.buttonText.fontSize = 24;
        }
        if (Locale.currentLocale == "pt_BR")
        {
            facebookButton.buttonText.fontSize = 22;
        }

        // PlayerPrefs.GetInt returns 0 for a missing key, so when "AgeGateShown" was never stored
        // the share button is hidden and gets no handler.
        if (PlayerPrefs.GetInt("AgeGateShown") < 13)
        {
            facebookButton.gameObject.SetActive(false);
        }
        else
        {
            facebookButton.OnPress += OnFacebookButton;
        }

        oKButton.OnPress += OnOkButton;
        oKButton.SetText(Locale.GetString("BUTTON_OK"));
        fairyDustText.text = Locale.GetWrappedString("EARN_FAIRY_DUST_PINS", 24);

        oKButton.gameObject.SetActive(false);
        fairyDustText.gameObject.SetActive(false);
        fairyDustBubbles.SetActive(false);
        fairyDustTutorial.SetActive(false);
        // Exactly one of the two reveal coroutines runs.
        if (!LevelManager.CurrentLevelIsFGM())
        {
            StartCoroutine(DisplayStars());
        }
        else
        {
            StartCoroutine(DisplayPowerupGained());
        }

        // This matches the check DisplayStars makes before starting the fairy dust tutorial. The
        // buttons hidden here come back only in HideyFairyDustTutorial, after OK is pressed.
        if (!LevelManager.CurrentLevelIsFGM() && LevelManager.CurrentLevelIndex() >= 8 && !UserData.Instance.GetStoreTutorial2() && UserData.Instance.GetStoreTutorial1())
        {
            facebookButton.gameObject.SetActive(false);
            continueButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reactivates the tutorial objects that Start switched off, then animates them in.
    /// </summary>
    private void StartFairyDustTutorial()
    {
        oKButton.gameObject.SetActive(true);
        fairyDustText.gameObject.SetActive(true);
        fairyDustBubbles.SetActive(true);
        fairyDustTutorial.SetActive(true);
        StartCoroutine(DisplayFairyDustTutorial());
    }

    /// <summary>
    /// The bubble grows from 0.1 to its final size over 0.3 s while the other direct children fade
    /// out over 0.1 s. The OK button, text and tutorial are held at zero scale and faded out, then
    /// after 0.2 s are set to full scale and faded in over 0.2 s. The second store tutorial flag is
    /// set here, and the checks in Start and DisplayStars require it to be false.
    /// </summary>
    private IEnumerator DisplayFairyDustTutorial()
    {
	fairyDustBubbles.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
	LeanTween.scale(fairyDustBubbles, new Vector3(2.5f, 3.5f, 1f), 0.3f);

        foreach (Transform child in this.transform)
        if (child.gameObject != this.gameObject && child.gameObject != fairyDustTutorialParent)
        {
          LeanTween.alpha(child.gameObject, 0f, 0.1f);
        }
        oKButton.transform.localScale = new Vector3(0f, 0f, 1f);
        fairyDustText.transform.localScale = new Vector3(0f, 0f, 1f);
        fairyDustTutorial.transform.localScale = new Vector3(0f, 0f, 1f);
        LeanTween.alpha(oKButton.gameObject, 0f, 0.1f);
        LeanTween.alpha(fairyDustText.gameObject, 0f, 0.1f);
        LeanTween.alpha(fairyDustTutorial, 0f, 0.1f);
	yield return new WaitForSeconds(0.2f);
        oKButton.transform.localScale = new Vector3(1f, 1f, 1f);
        fairyDustText.transform.localScale = new Vector3(1f, 1f, 1f);
        fairyDustTutorial.transform.localScale = new Vector3(1f, 1f, 1f);
        LeanTween.alpha(oKButton.gameObject, 1f, 0.2f);
        LeanTween.alpha(fairyDustText.gameObject, 1f, 0.2f);
        LeanTween.alpha(fairyDustTutorial, 1f, 0.2f);
        UserData.Instance.SetStoreTutorial2(true);
        yield return new WaitForSeconds(0.2f);
    }

    /// <summary>
    /// Undoes the tutorial: the other children fade back in, the bubble shrinks and the tutorial
    /// elements fade out. After 0.3 s, the length of the shrink, they are deactivated and the
    /// hidden buttons are shown again, with the share button still subject to the age check.
    /// </summary>
    private IEnumerator HideyFairyDustTutorial()
    {
	foreach (Transform child in this.transform)
    if (child.gameObject != this.gameObject && child.gameObject != fairyDustTutorialParent)
        {
          LeanTween.alpha(child.gameObject, 1f, 0.1f);
        }
	LeanTween.scale(fairyDustBubbles, new Vector3(0.1f, 0.1f, 1f), 0.3f);
        LeanTween.alpha(oKButton.gameObject, 0f, 0.1f);
        LeanTween.alpha(fairyDustText.gameObject, 0f, 0.1f);
        LeanTween.alpha(fairyDustTutorial, 0f, 0.1f);
	yield return new WaitForSeconds(0.3f);
	oKButton.gameObject.SetActive(false);
        fairyDustText.gameObject.SetActive(false);
        fairyDustBubbles.SetActive(false);
        fairyDustTutorial.SetActive(false);
        if (PlayerPrefs.GetInt("AgeGateShown") < 13)
        {
            facebookButton.gameObject.SetActive(false);
        }
        else
        {
            facebookButton.gameObject.SetActive(true);
        }
        continueButton.gameObject.SetActive(true);
    }


    private void CloseDustTutorial()
    {
      StartCoroutine(HideyFairyDustTutorial());
    }

    private void OnOkButton()
    {
        CloseDustTutorial();
    }

    /// <summary>
    /// Clears the UIManager flag teaiInchisDinIcs before closing. OnCloseButton sets the same flag
    /// to true and does not call StartClosing.
    /// </summary>
    private void OnContinueButton()
    {
        UIManager.Instance.teaiInchisDinIcs = false;
        Analytics.LogGameActionFTUE(Analytics.FTUEvent.level_1_continue_button_pressed, LevelManager.CurrentLevelIndex());
        StartClosing();
    }

    private void OnCloseButton()
    {
        UIManager.Instance.teaiInchisDinIcs = true;
    }

    /// <summary>
    /// Because stars is overwritten rather than incremented, the highest of the first three
    /// milestones reached decides the count. Example: milestones {1000, 2500, 4000} and score 3000
    /// give 2. starMilestones needs at least three entries or the indexing throws.
    /// </summary>
    private int getNumberOfStars()
    {
        int score = GameObject.Find("Board").GetComponent<ConnectGame>().levelData.totalScore;
        int[] milestones = GameObject.Find("Board").GetComponent<ConnectGame>().levelData.starMilestones;

        int stars = 0;

        for (int i = 0; i < 3; i++)
        {
            if (score >= milestones[i])
                stars = i + 1;
        }

        return stars;
    }

    /// <summary>
    /// A zero scale hides each star while it stays active, so DisplayStars can grow it back.
    /// </summary>
    private void HideAllStars()
    {
        for (int i = 0; i < starContainer.childCount; i++)
        {
            starContainer.GetChild(i).localScale = Vector3.zero;
        }
    }

    private void DisplayScores()
    {
        AudioManager.Instance.PlaySfx(AudioManager.SoundList.panel_displayscores_sfx);
        TextMesh score_text = transform.FindChild("TextScore").GetComponent<TextMesh>();
        score_text.text = Locale.GetString("GAME_SCORE") + " " + GameObject.Find("Board").GetComponent<ConnectGame>().levelData.totalScore;
    }

    /// <summary>
    /// Sets every star's sprite first, then animates only the first three, one at a time.
    /// </summary>
    private IEnumerator DisplayStars()
    {
        float t = 0;
        int currStar = 0;

        for (int i = 0; i < starContainer.childCount; i++)
        {
            SpriteRenderer s = starContainer.GetChild(i).GetComponent<SpriteRenderer>();
            if (i + 1 <= totalStars)
            {
                s.sprite = fullStar;
            }
            else
            {
                s.sprite = emptyStar;
            }
        }

        ParticleSystem[] starParticles = starBurst.GetComponentsInChildren<ParticleSystem>();
        // t grows by currSpeed times the frame delta, so a star reaches full size once about a
        // third of a second of frame time has added up.
        float currSpeed = 3;

        while (currStar < 3)
        {
            Transform child = starContainer.GetChild(currStar);
            // The burst is moved onto the star, 2.1 lower on z, and replayed only when an earned
            // star begins. Unearned stars scale up with the empty sprite and no burst.
            if (t == 0 && currStar + 1 <= totalStars)
            {
                Vector3 pos = child.transform.position;
                starBurst.transform.position = new Vector3(pos.x, pos.y, pos.z - 2.1f);
                for (int i = 0; i < starParticles.Length; i++)
                {
                    starParticles[i].Play();
                }
            }

            t += currSpeed * Time.deltaTime;
            // Vector3.Lerp clamps t to 1, so once t passes 1 the scale equals finalScale exactly
            // and the equality test below can succeed.
            child.localScale = Vector3.Lerp(Vector3.zero, finalScale, t);

            for (int i = 0; i < starParticles.Length; i++)
            {
                if (!starParticles[i].IsAlive())
                {
                    starParticles[i].Stop();
                }
            }

            // Each finished star pauses 0.5 s before the next one starts again from t = 0.
            if (child.localScale == finalScale)
            {
                yield return new WaitForSeconds(0.5f);
                currStar++;
                t = 0;
            }
            yield return new WaitForSeconds(0.015f);
        }

        yield return new WaitForSeconds(0.5f);
        starBurst.gameObject.SetActive(false);

        // After all three stars the burst is hidden, and the tutorial starts under the same
        // condition Start used to hide the buttons.
        if (LevelManager.CurrentLevelIndex() >= 8 && !UserData.Instance.GetStoreTutorial2() && UserData.Instance.GetStoreTutorial1())
        {
            StartFairyDustTutorial();
        }
    }

    /// <summary>
    /// The star count indexes powerupRewards, so the list needs an entry at that index. The count
    /// replaces %1 in the text. After 0.5 s the icon appears with the burst placed on it, offset by
    /// Vector3.back.
    /// </summary>
    private IEnumerator DisplayPowerupGained()
    {
        LevelData level = GameObject.Find("Board").GetComponent<ConnectGame>().levelData;
        int stars = level.NumStars();
        string powerupName = level.powerupRewards[stars];

        string power_text = Locale.GetString("STARS_REWARD_INFO_ONE");
        power_text = power_text.Replace("%1", stars.ToString());
        powerupRewarded.text = power_text;
        yield return new WaitForSeconds(0.5f);

        powerupIcon.sprite = PowerupManager.Instance.GetPowerupSprite(PowerupManager.Instance.GetTypeByString(powerupName));
        powerupIcon.enabled = true;

        starBurst.transform.position = powerupIcon.transform.position + Vector3.back;
        ParticleSystem[] starParticles = starBurst.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < starParticles.Length; i++)
        {
            starParticles[i].Play();
        }
    }

    /// <summary>
    /// With no network a timed message is shown and the button stays. Otherwise it posts score,
    /// level index and star count, with line breaks in the title turned into spaces, then hides the
    /// button so the post is not repeated from this panel.
    /// </summary>
    private void OnFacebookButton()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIManager.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, -1f);
            return;
        }

        LevelData levelData = GameObject.Find("Board").GetComponent<ConnectGame>().levelData;
        int number = LevelManager.CurrentLevelIndex();
        int score = levelData.totalScore;
        int cristale = levelData.NumStars();
        string intertext = "https://play.google.com/store/search?q=pname:com.example.puzzlegame";

        GameFacebookManager.Instance.PostScoreToWall(score, number, cristale, intertext, Locale.GetString("ABOUT_TITLE").Replace("\n", " "),string.Empty,string.Empty, null);

        facebookButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// FGM levels show a fixed title; others show the level word plus the normalized level number.
    /// The ru_RU locale gets a fixed font size.
    /// </summary>
    private void DisplayLevel()
    {
        TextMesh level_text = transform.FindChild("TextLevelName").GetComponent<TextMesh>();
        if (LevelManager.CurrentLevelIsFGM())
        {
            level_text.text = Locale.GetString("FAIRY_GODMOTHER");
        }
        else
        {
            level_text.text = Locale.GetString("LEVEL_NAME") + " " + UserData.NormalizeLevelNumber(LevelManager.CurrentLevelIndex());
        }


        if (Locale.currentLocale == "ru_RU")
        {
            level_text.fontSize = 84;
        }
    }
}
