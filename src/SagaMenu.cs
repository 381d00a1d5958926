using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map's button bar: options, lives, fairy dust, daily spin, rewards, promos, the map-switch
/// buttons and the chapter buttons. The screen that shows it (main_screen) hooks the buttons up;
/// the chapter buttons jump to their chapter. The back key asks to quit the game.
/// </summary>
public class SagaMenu : UIInteractiveWindow
{
	/// <summary>
	/// World position of the fairy-dust button, where dust effects fly to.
	/// </summary>
	public static Vector3 fairyDustButtonPosition;

	public SagaScreenBase main_screen;

	public UIButton buttonOptions;
	public UIButton buttonUnlockNext;
	public UIButton buttonCourage;
	public LivesContainerScript buttonLives;
	public UIButton buttonDailySpin;
	public UIButton buttonFairyDust;
	public UIButton buttonPromo;
	public SaleButton buttonDynamicSale;
	public UIButton theBallButton;
	public EndlessButton endlessSagaButton;
	public UIButton anniversaryButton;
	public UIButton[] chapterButtons;
	public ScrollRect chapterScroll;
	public TextMesh starsText;

	private float storeButtonZ;
	private bool showBallButton = true;

	/// <summary>
	/// The last unlocked level after which the daily spin wheel is offered, from the config key
	/// "ActivateWheelLevel".
	/// </summary>
	public static int getLevelForActivateWheel()
	{
		int level;
		string value = MainController.Instance.GetConfigValue("ActivateWheelLevel");
		return value != null && int.TryParse(value, out level) ? level : 0;
	}

	protected override void Start()
	{
		this.open_overlay = false;
		this.close_overlay = false;
		base.Start();

		this.storeButtonZ = this.buttonFairyDust.transform.localPosition.z;
		for (int i = 0; i < this.chapterButtons.Length; i++)
		{
			int button = i;
			this.chapterButtons[i].OnPress += () => OnChapterButton(button);
		}
	}

	protected override void Update()
	{
		base.Update();
		fairyDustButtonPosition = this.buttonFairyDust.transform.position;
	}

	/// <summary>
	/// Chapter buttons count from the first chapter of the map shown: the ball map's chapters come
	/// after the 11 of the normal one.
	/// </summary>
	private int ChapterOffset()
	{
		return UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball ? 11 : 0;
	}

	private void OnChapterButton(int button)
	{
		if (this.main_screen != null)
		{
			this.main_screen.OnChapter(button + ChapterOffset());
		}
	}

	protected override void OnBackButton()
	{
		Singleton<UIManager>.Instance.ShowExitConfirmation();
	}

	private UIButton[] BarButtons()
	{
		return new UIButton[] { buttonOptions, buttonUnlockNext, buttonCourage, buttonLives, buttonDailySpin, buttonFairyDust, buttonPromo, buttonDynamicSale };
	}

	public void HideButtons()
	{
		foreach (UIButton button in BarButtons())
		{
			button.gameObject.SetActive(false);
		}
		this.theBallButton.gameObject.SetActive(false);
		this.endlessSagaButton.gameObject.SetActive(false);
		this.anniversaryButton.gameObject.SetActive(false);
		ShowChapterButtons(false);
	}

	/// <summary>
	/// Shows the bar again; the chapter buttons only when asked. The first two flags tell that a
	/// map switch just ended; the bar comes back the same way either way.
	/// </summary>
	public void ShowButtons(bool switchedToThisSaga, bool animate, bool showChapters)
	{
		foreach (UIButton button in BarButtons())
		{
			button.gameObject.SetActive(true);
		}
		UpdateBallEndLessAnniversaryButtons(this.showBallButton);
		ShowChapterButtons(showChapters);
	}

	private void ShowChapterButtons(bool show)
	{
		foreach (UIButton button in this.chapterButtons)
		{
			button.gameObject.SetActive(show);
		}
	}

	/// <summary>
	/// Turning the colliders off is what stops the bar taking taps; with a delay they come back
	/// on after it.
	/// </summary>
	public void EnableButtons(bool enable = true, float delay = 0.5f)
	{
		if (!enable || delay <= 0f)
		{
			SetButtonsEnabled(enable);
		}
		else
		{
			StartCoroutine(EnableButtonsDelayed(delay));
		}
	}

	private System.Collections.IEnumerator EnableButtonsDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		SetButtonsEnabled(true);
	}

	private void SetButtonsEnabled(bool enable)
	{
		foreach (BoxCollider2D box in GetComponentsInChildren<BoxCollider2D>(true))
		{
			box.enabled = enable;
		}
		// The chapters past the last unlocked one stay shut.
		if (enable)
		{
			UpdateChaptersVis();
		}
	}

	/// <summary>
	/// -1 works the state out again, 0 shows the spin as available, 1 as locked (grayed).
	/// </summary>
	public void SwitchDailySpinButton(int mode)
	{
		if (mode == -1)
		{
			mode = SpinWheelStage2.IsLocked() ? 1 : 0;
		}
		SpriteRenderer sprite = this.buttonDailySpin.GetComponentInChildren<SpriteRenderer>();
		if (sprite != null)
		{
			sprite.color = mode == 1 ? Color.gray : Color.white;
		}
	}

	/// <summary>
	/// Raises the fairy-dust button above the windows, so dust can be seen flying into it.
	/// </summary>
	public void BringToFrontStoreButton(bool front = true)
	{
		Vector3 p = this.buttonFairyDust.transform.localPosition;
		this.buttonFairyDust.transform.localPosition = new Vector3(p.x, p.y, this.storeButtonZ - 100f);
	}

	public void SendToBackStoreButton(bool back = true)
	{
		Vector3 p = this.buttonFairyDust.transform.localPosition;
		this.buttonFairyDust.transform.localPosition = new Vector3(p.x, p.y, this.storeButtonZ);
	}

	/// <summary>
	/// The ball map's button shows when asked and the ball levels were bought; the endless map's
	/// once it was unlocked; the anniversary button while the anniversary event runs.
	/// </summary>
	public void UpdateBallEndLessAnniversaryButtons(bool showBall)
	{
		this.showBallButton = showBall;
		this.theBallButton.gameObject.SetActive(showBall && UserData.Instance.BallWasUnlocked());
		this.endlessSagaButton.gameObject.SetActive(UserData.Instance.EndlessSagaMapWasUnlocked());
		AnniversarySagaScreen anniversary = (AnniversarySagaScreen)FindObjectOfType(typeof(AnniversarySagaScreen));
		this.anniversaryButton.gameObject.SetActive(anniversary != null && anniversary.eventActive);
	}

	/// <summary>
	/// Chapters up to the last unlocked one can be pressed; the active one is shown larger.
	/// </summary>
	public void SetChapterButtons(int lastUnlockedChapter, int activeChapter)
	{
		int offset = ChapterOffset();
		for (int i = 0; i < this.chapterButtons.Length; i++)
		{
			int chapter = i + offset;
			bool unlocked = chapter <= lastUnlockedChapter;
			this.chapterButtons[i].GetComponent<BoxCollider2D>().enabled = unlocked;
			SpriteRenderer sprite = this.chapterButtons[i].GetComponentInChildren<SpriteRenderer>();
			if (sprite != null)
			{
				sprite.color = unlocked ? Color.white : Color.gray;
			}
			float scale = chapter == activeChapter ? 1.6f : 1.2f;
			this.chapterButtons[i].transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	public void UpdateChaptersVis()
	{
		Levels levels = (Levels)FindObjectOfType(typeof(Levels));
		if (levels != null)
		{
			SetChapterButtons(levels.GetLastUnlockedChapter(), levels.ActiveChapterNo);
		}
	}

	/// <summary>
	/// Scrolls the chapter list so the active chapter's button is in view.
	/// </summary>
	public void ScrollChapterButtonIntoPosition()
	{
		Levels levels = (Levels)FindObjectOfType(typeof(Levels));
		if (levels == null || this.chapterScroll == null || this.chapterButtons.Length < 2)
		{
			return;
		}
		float position = (float)(levels.ActiveChapterNo - ChapterOffset()) / (this.chapterButtons.Length - 1);
		this.chapterScroll.horizontalNormalizedPosition = Mathf.Clamp01(position);
	}
}
