/*
 * Runs a daily prize wheel window that checks stored login-streak data against server time to
 * decide whether the wheel is locked, fills its prize segments, and watches the spin speed every
 * frame to detect when a strong spin has come to rest. When a spin ends, WinSituation grants the
 * prize and starts the _DoWinEffect coroutine, which plays effects, moves the streak forward and
 * finally closes or re-locks the window. The static wheelMode is shared by all instances and is
 * read in Start, so SetWheelMode must be called before the window starts. A finished video ad or a
 * fairy dust payment grants an extra spin through DelayedUnlock. Both the back button and the
 * default button run ClosingOperations, which does its work only once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class SpinWheelStage2 : UIInteractiveWindow
{
	public Text Message;
	public Transform timeMessage;
	public Transform topMessage;
	public Text totalCurrency;
	public UIButton playVideoButton;
	public UIButton unlockWheelWithDustButton;
	public WheelSpin wheelSpin;
	public Transform winMessage;

	public Transform fairyDustMeter;
	public Text fairyDustMeterDaysText;
	public Transform fairyDustBags;
	public FillBar daysCounter;
	public Transform backgroundGlow;
	public Transform backgroundGlow2;
	public Transform tutorialObject;
	/// <summary>
	/// Seconds the unlocked wheel has stayed almost still; after more than 2 seconds the swipe hint
	/// appears, and any movement above 5 resets it to zero.
	/// </summary>
	float tutorialTimer = 0f;
	public Transform currentDayEffect;

	public Text topTitle1;
	public Text topTitle2;
	public Text topContent1;
	public Text topContent2;
	public ParticleSystem topTitleSparkles;

	public Transform barNumbers;
	public Transform barNumbersCheckMarks;

	public Transform middleDotVideo;
	public Transform middleDotNormal;

	public Transform trailEffect;
	public Transform finalPrizeExplosion;

	public BranchGrow2[] day12Branches;

	/// <summary>
	/// The first Update fills the prize segments and then clears this flag; SetupWheel checks it to
	/// decide between filling the segments now and leaving the day number in populatePowerupsDay
	/// for that first Update.
	/// </summary>
	private bool needsPopulatePowerups = true;
	/// <summary>
	/// -1 means Update uses the stored consecutive-day count; any positive value overrides it for
	/// the first fill.
	/// </summary>
	private int populatePowerupsDay = -1;

	/// <summary>
	/// True when the stored last-login time is zero at Start; while it is set, unlocking keeps the
	/// default button hidden, and WinSituation clears it after saving it into wasFirstTimeEver.
	/// </summary>
	private bool firstTimeEver = false;

	private static int forTesting = 0;

	/// <summary>
	/// Set by a last-day win or by reaching day 3, 6, 9 or 12; when it is set, ClosingOperations
	/// attaches a rating prompt to OnDefaultButton.
	/// </summary>
	public bool showldShowRating = false;
	
	/// <summary>
	/// Found by the name "halloween" in Start and faded along with the wheel in every lock and
	/// unlock.
	/// </summary>
	private Transform helloweenRoot;

	public enum WheelMode {
		WheelModeDefault,
		WheelModeFreeSpinAfterVideo,
		WheelModeFreeSpinForFreeMoves,
	}

	/// <summary>
	/// Static, so it outlives the window. WinSituation resets the video mode to default after each
	/// spin, but free-moves mode persists until SetWheelMode changes it.
	/// </summary>
	static WheelMode wheelMode = WheelMode.WheelModeDefault;

	/// <summary>
	/// Three states: -1 before the first SetLocked call, 0 unlocked, 1 locked. Starting at -1 lets
	/// the first SetLocked call pass its repeat guard whichever way it goes.
	/// </summary>
	int _isLocked = -1;
	/// <summary>
	/// Stays true from locking until delay + 1 seconds later, and UpdateTimer does nothing while it
	/// is set.
	/// </summary>
	private bool _isLocking = false;
	/// <summary>
	/// Highest absolute spin speed seen since the last win; -1 after a win so the next spin starts
	/// fresh.
	/// </summary>
	float maxRotationSpeed = -1;

	/// <summary>
	/// Starts above the 20 second threshold so the first Update asks the server for the time at
	/// once.
	/// </summary>
	float netTimeTimer = 100;
	bool updateTimeFromServer = true;

	/// <summary>
	/// Fairy dust button of the in-game board, found lazily by GetDustButton; it stays null when no
	/// ConnectGame exists.
	/// </summary>
	private GameObject dustButton;

	/// <summary>
	/// Static one-element array that holds the powerup name of the last prize won.
	/// </summary>
	public static string[] winningItems;

	/// <summary>
	/// Local positions of the prize count and icon, captured on the first win so that the shifts
	/// used for multi-digit counts and move prizes can be measured from them each time.
	/// </summary>
	private Vector3[] prizeCountPos;
	private Vector3[] prizeIconPos;

	private bool wasFirstTimeEver;


	/// <summary>
	/// Sets up texts, buttons and video callbacks, then runs SetupWheel before base.Start so the
	/// lock state and day counter are ready when the window opens.
	/// </summary>
	protected override void Start()
	{
		// Sets the menu's dust container delay to zero while the wheel is open; ClosingOperations
		// sets it to 4 seconds.
		var _sagaMenu = (SagaMenu)GameObject.FindObjectOfType(typeof(SagaMenu));
	    
	    if(_sagaMenu != null) {
	        var _dustContainer = _sagaMenu.GetComponentInChildren<DustContainer>();
	        if(_dustContainer != null) {
	            _dustContainer.delay = 0f;
	        }
	    }
	    
		unlockWheelWithDustButton.GetComponent<UITextButton>().buttonText.text = Locale.GetString("UNLOCK_NOW");
		unlockWheelWithDustButton.gameObject.SetActive(false);
		_startedClosing = false;

		firstTimeEver = (UserData.Instance.GetLastLoginTimePerDay() == 0);

		// Overlay flags are set only for the daily and video modes; free-moves mode keeps the base
		// window's values.
		if(wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
			close_overlay = false;
			open_overlay = true; 
			close_overlay_on_default = true;
			use_pause_overlay = true;
		}

		SetButtonText(Locale.GetString ("CONTINUE"));

		needsPopulatePowerups = true;

		playVideoButton.OnPress += PlayVideo;

		unlockWheelWithDustButton.OnPress += UnlockWheelByDust;

		// The button is activated first so that GetComponentsInChildren, which skips inactive
		// children by default, finds its two TextMesh labels. It is hidden again below, and
		// SetLocked fades it back in when a video spin is offered.
		playVideoButton.gameObject.SetActive( true );

		Analytics.LogOfferExtended("spin_wheel");

		TextMesh[] texts = playVideoButton.GetComponentsInChildren<TextMesh>();
		if(texts.Length == 2) {
			texts[0].text = Locale.GetString ("WHEEL_FREE");
			texts[1].text = Locale.GetString ("WHEEL_VIDEO");
		}

		helloweenRoot = transform.Find("halloween");
		
		StylizeVideoButton();

		playVideoButton.gameObject.SetActive( false );

		
		// Saturation starts at full colour; SetLocked fades it to 0 when locking and back to 1
		// when unlocking.
		myTween.Instance.FadeSaturation (wheelSpin.gameObject, 1.0f, 0f, 0f);
		myTween.Instance.FadeSaturation (fairyDustMeter.gameObject, 1.0f, 0f, 0f);
		myTween.Instance.FadeSaturation (helloweenRoot.gameObject, 1.0f, 0f, 0f);
		timeMessage.gameObject.SetActive( false );

		UpdateTotalCurrencyText();

		SetupWheel();

		base.Start ();
		winMessage.gameObject.SetActive( false );

		tutorialObject.GetComponentInChildren<TextMesh>().text = Locale.GetString("WHEEL_SWIPE");
		tutorialObject.gameObject.SetActive(false);

		// Speed 0 freezes the dust bag animation until _FairyDustExplosion plays it on the last
		// day.
		fairyDustBags.GetComponent<Animator>().speed = 0;

		topTitle1.text = Locale.GetString("WHEEL_TITLE_BIG");
		topContent1.text = Locale.GetString("WHEEL_CONSECUTIVE");
		topTitle2.text = Locale.GetString("AD_WHEEL");
		topContent2.text = Locale.GetString("WATCH_VIDEOS");

		// The ad-wheel title and text start invisible; SetTopTitleVariant(2) fades them in after
		// an extra spin is granted.
		myTween.Instance.SpriteAlphaFade(topTitle2.gameObject, 0f, 0f, 0f);
		myTween.Instance.SpriteAlphaFade(topContent2.gameObject, 0f, 0f, 0f);
		middleDotVideo.gameObject.SetActive(false);

		// Removed again in OnDestroy.
		MoPubWrapper.Instance.OnVideoFinished += OnVideoFinished;
		
		if(wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
			// Free-moves mode loads its video from a separate ad location; PlayVideo and
			// OnVideoFinished choose the location by the same rule.
			MoPubWrapper.Instance.InitVideo(MoPubWrapper.Location.DailyReward);
		} else {
			MoPubWrapper.Instance.InitVideo(MoPubWrapper.Location.FreeMoves);
		}
		
		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			wheelSpin.isFreeMovesSpin = true;
		}

		// OnWheelStartsSpinning hides the default button and the top message as soon as the player
		// swipes.
		wheelSpin.OnSpin += OnWheelStartsSpinning;
		
		fairyDustMeterDaysText.text = Locale.GetString("WHEEL_DAYS");

		ResetBottomText();

		SetupLooks();
		
		// Reset here because ShowUnlockWheelWithDustButton and ClosingOperations use a value below
		// 1 to mean that no moves were won in this window.
		_extraMovesWon = 0;
		
		GetDustButton();
	}

	/// <summary>
	/// Clears both timer labels; UpdateTimer fills them again only while the wheel is locked and
	/// its message is visible.
	/// </summary>
	void ResetBottomText() {
		var t1 = timeMessage.Find("Canvas/TimerText").GetComponent<Text>();
		var t2 = timeMessage.Find("Canvas/TimerMessage").GetComponent<Text>();

		t1.text = string.Empty;
		t2.text = string.Empty;
	}

	/// <summary>
	/// Logs funnel steps only for daily and video spins, then hides the default button at once and
	/// fades the top message out over 0.7 seconds.
	/// </summary>
	void OnWheelStartsSpinning() {
		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			// nothing
		} else {
			Analytics.LogWheelFTUE(UserData.WheelFTUE._2_swipe_spin);
			if(wheelMode == WheelMode.WheelModeFreeSpinAfterVideo) {
				Analytics.LogWheelFTUE(UserData.WheelFTUE._6_spins_adwheel);
				Analytics.LogAdWheelFTUE(UserData.WheelFTUE._4_spins_adwheel);
			}
		}
		
		myTween.Instance.ActivateFade(defaultButton.gameObject, false, 0f, false);
		FadeTopMessage(0f, 0.7f, 0f);
	}

	IEnumerator _SetLockingFlag(bool value, float delay) {
		yield return new WaitForSeconds(delay);
		_isLocking = value;
	}

	/// <summary>
	/// Clears the locking flag after a delay so the timer text is not rewritten while the lock fade
	/// is still running.
	/// </summary>
	void SetLockingFlag(bool value, float delay) {
		StopCoroutine( _SetLockingFlag(value, delay) );
		StartCoroutine( _SetLockingFlag(value, delay) );
	}

	/// <summary>
	/// Waits before telling the menu which daily-spin button state to show: 1 for locked and 0 for
	/// unlocked. ClosingOperations sends -1.
	/// </summary>
	IEnumerator _SwitchDailySpinButton(int mode, float delay) {
		yield return new WaitForSeconds(delay);
		SagaMenu menu = (SagaMenu)GameObject.FindObjectOfType(typeof(SagaMenu));
		if (menu != null)
			menu.SwitchDailySpinButton(mode);
	}

	/// <summary>
	/// Switches the wheel between its locked and unlocked looks. Without force, asking for the
	/// current state again returns at once, so repeated calls from Update or SetupWheel do not
	/// replay the fades. With force, as SetupWheel uses in free-moves mode, the state is always
	/// applied.
	/// </summary>
	public void SetLocked(bool locked = true, float delay = 0f, bool force = false)
	{
		if(!force) {
			if(locked) {
				if(_isLocked > 0) return;
			} else {
				if(_isLocked == 0) return;
			}
		}
		
		_isLocked = locked ? 1 : 0;
		UpdateNumbersAndCheckmarks();
		
		StartCoroutine( _SwitchDailySpinButton(locked ? 1 : 0, delay) );

		// Locking desaturates the wheel after the delay, stops spinning, and shows the countdown
		// and a video or dust offer. The offers are hidden on the last day.
		if (locked) {
			_isLocking = true;
			
			myTween.Instance.ActivateFade(timeMessage.gameObject, false, 0f, false);
			myTween.Instance.ActivateFade(defaultButton.gameObject, false, 0f, false);
			myTween.Instance.FadeSaturation (wheelSpin.gameObject, 0f, delay, 0f);
			myTween.Instance.FadeSaturation (fairyDustMeter.gameObject, 0f, delay, 0f);
			myTween.Instance.FadeSaturation (helloweenRoot.gameObject, 0f, delay, 0f);
			myTween.Instance.ActivateParticleSystem(helloweenRoot.gameObject, false, delay, 0.5f);
			wheelSpin.canSpin = false;
			
			bool show_timer = CanShowTimeMessage();
			
			if(!isLastDay) myTween.Instance.ActivateFade(timeMessage.gameObject, show_timer, delay, false);
			myTween.Instance.ActivateFade (defaultButton.gameObject, true, delay, false);

			// Daily video spins are offered only after at least two wheel spins, past the
			// configured ad level, and when an ad is loaded.
			bool show_video_ads = (UserData.Instance.GetTotalWheelSpins() >= 2)
					&& UserData.Instance.lastLevelUnlocked > getLevelForActivateAds()
					&& MoPubWrapper.Instance.IsVideoAvailable(MoPubWrapper.Location.DailyReward);

			// Free-moves mode always offers the video, unless the countdown is shown and more than
			// one second of cooldown remains; in that case it offers the dust unlock button
			// instead.
			if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
				show_video_ads = true;
				
				if(show_timer) {
					if(PlayerProfile.TimeTillNextFreeSpinForMoves().TotalSeconds > 1) {
						ShowUnlockWheelWithDustButton(delay);
						show_video_ads = false;
					}
				}
			}
			
			if(show_video_ads && !isLastDay) {
				if(unlockWheelWithDustButton.gameObject.activeSelf) 
					myTween.Instance.ActivateFade(unlockWheelWithDustButton.gameObject, false, delay, false);
					
				myTween.Instance.ActivateFade (playVideoButton.gameObject, true, delay, false);
				
				if(dustButton != null) {
					myTween.Instance.ActivateFade(dustButton, false, delay, false);
				}
			}

			if(middleDotVideo.gameObject.activeSelf) {
				myTween.Instance.ActivateFade (middleDotVideo.gameObject, false, delay, false);
				myTween.Instance.ActivateFade (middleDotNormal.gameObject, true, delay, false);
			}
			
			// Lasts one second longer than the fade delay; with the 8.3 second delay used after a
			// win, UpdateTimer stays idle for 9.3 seconds.
			SetLockingFlag(false, delay + 1);
		} else {
			// Unlocking restores colour and particles, lets the wheel spin and hides the video and
			// timer.
			ResetBottomText();

			myTween.Instance.FadeSaturation (wheelSpin.gameObject, 1f, delay, 0f);
			myTween.Instance.FadeSaturation (fairyDustMeter.gameObject, 1f, delay, 0f);
			myTween.Instance.FadeSaturation (helloweenRoot.gameObject, 1f, delay, 0f);
			myTween.Instance.ActivateParticleSystem(helloweenRoot.gameObject, true, delay, 0.5f);

			wheelSpin.canSpin = true;
			myTween.Instance.ActivateFade (playVideoButton.gameObject, false, 0.5f, false);
			myTween.Instance.ActivateFade (timeMessage.gameObject, false, 0.5f, false);
			// On a first-ever visit the default button stays hidden, so the only way forward is to
			// spin.
			myTween.Instance.ActivateFade (defaultButton.gameObject, firstTimeEver ? false : true);

			myTween.Instance.ActivateParticleSystem(backgroundGlow2.gameObject, true, 0, 0.5f);

			// After 1.5 seconds, a light sweeps the segment borders for 2.1 seconds times the
			// window scale.
			UnlockWheelEffect(1.5f, 2.1f);

			SetTopTitleVariant(1);
		}
		
		// The current-day particles emit only while the wheel is unlocked.
		ParticleSystem[] pss = currentDayEffect.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem ps in pss) {
			ps.enableEmission = _isLocked == 0;
		}
	}

	public void SetMessage(string s)
	{
		if (Message != null)
			Message.text = s;
	}

	public void SetButtonText(string s)
	{
		defaultButton.gameObject.SetActive( true );
		TextMesh t = defaultButton.GetComponentInChildren<TextMesh>();
		if (t != null)
			t.text = s;
	}

	/// <summary>
	/// Fairy dust won by the last spin; AnimAddDustEvent adds it to the player's total when the
	/// flying dust reaches its target, then sets it to zero.
	/// </summary>
	int _fairyDustWon = 0;
	/// <summary>
	/// Extra moves won by a free-moves spin; _DoWinEffect adds them to the level being played.
	/// </summary>
	int _extraMovesWon = 0;
	bool _wasADailySpin = false;

	/// <summary>
	/// Each frame fills the prize segments once, detects the end of a spin while unlocked or
	/// updates the countdown while locked, moves the current-day marker, and polls the server time.
	/// </summary>
	void Update()
	{
		base.Update ();

		if(needsPopulatePowerups) {
			// The stored consecutive-day count picks the prize table, unless SetupWheel left a
			// later day in populatePowerupsDay. Free-moves mode uses table -1.
			int whichDay = UserData.Instance.GetContionousDaysLoggedIn();
			if(populatePowerupsDay > 0) whichDay = populatePowerupsDay;
			if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
				GetComponent<PopulatePowerups>().FillItems(wheelSpin.transform, -1);
			} else {
				GetComponent<PopulatePowerups>().FillItems(wheelSpin.transform, whichDay);
			}
			needsPopulatePowerups = false;
		}

		// A spin counts as finished once its peak speed went above 450 and its current speed has
		// dropped below 0.4. For example, a swipe peaking at 600 that slows to 0.3 ends the spin,
		// while a gentle nudge peaking at 100 never does.
		if(_isLocked == 0) {
			float rs = Mathf.Abs(wheelSpin.getSpinningSpeed());

			maxRotationSpeed = Mathf.Max(rs, maxRotationSpeed);
			if(maxRotationSpeed > 450f && rs < 0.4f) {
				WinSituation();

				// The 8.3 second delay lets _DoWinEffect play first; its timeline reaches the day
				// increment after about 5.2 seconds and the top message after about 7.2.
				SetLocked(true, 8.3f);

				wheelSpin.setSpinningSpeed(0f);
				maxRotationSpeed = -1;
			}

			// Turning speed also counts, so dragging the wheel by hand stops the border sweep and
			// hides the hint as well.
			rs = Mathf.Max(rs, Mathf.Abs(wheelSpin.getTurningSpeed()));

			if(rs > 5f) {
				StopUnlockWheelEffect();
				myTween.Instance.ActivateParticleSystem(backgroundGlow2.gameObject, false, 0, 0.5f);
			}

			if(rs > 5f) {
				ShowTutorial(false);
				tutorialTimer = 0f;
			} else {
				// The hint counts idle time only while no spin has reached the win threshold yet.
				if(maxRotationSpeed < 450f ) {
					tutorialTimer += Time.deltaTime;
					if(tutorialTimer > 2f) {
						ShowTutorial(true);
					}
				}
			}
		} else {
			UpdateTimer();
		}

		// Moves the day marker to the slot for the current day. While today's spin is still owed
		// (mustIncrementDays), the marker goes one slot further: with 3 days stored, dayToFollow
		// becomes 3, which is the fourth slot.
		if(HasFinishedShowing() && wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
			int currentDay = UserData.Instance.GetContionousDaysLoggedIn();
			if(currentDay >= 1 && currentDay < daysCounter.transform.childCount) {
				int dayToFollow = currentDay - 1;
				if(mustIncrementDays) ++dayToFollow;
				
				float z = currentDayEffect.position.z;

				Vector3 pos = daysCounter.transform.GetChild(dayToFollow).position;
				pos.z = z;
				LeanTween.move(currentDayEffect.gameObject, pos, 0.8f);

				if(barNumbers != null) {
					Pulsate pEffect = barNumbers.GetComponentInChildren<Pulsate>();

					if(pEffect != null) {
						Transform parent = pEffect.transform.parent;
						for(int i=0; i<parent.childCount; ++i) {
							pEffect = parent.GetChild(i).GetComponent<Pulsate>();
							if(pEffect == null) continue;
							// Only the marked slot pulses at 1.3 times its size, and only while a
							// daily spin is available; all other slots stay at 1.
							pEffect.scaling = (i == dayToFollow && _isLocked == 0 && wheelMode != WheelMode.WheelModeFreeSpinAfterVideo) ? 1.3f : 1f;
						}
					}
				}
			}
		}
		
		UpdateServerTime();
		
		// The timer message is pinned to x = 0 every frame.
		Vector3 p = timeMessage.position;
		p.x = 0f;
		timeMessage.position = p;
		
		// While the dust unlock button is shown, the board's dust button is looked up again in
		// case it was cleared.
		if(unlockWheelWithDustButton.gameObject.activeSelf) {
			GetDustButton();
		}
	}
	
	/// <summary>
	/// Finds the board's dust button once and lowers its anchor by 3 while the wheel is open;
	/// ClosingOperations and an open store set it to -1.5.
	/// </summary>
	void GetDustButton() {
		if(dustButton == null) {
			ConnectGame _cg = GameObject.FindObjectOfType<ConnectGame>();
			if(_cg != null) {
		    	dustButton = _cg.boardVisuals.buttonFairyDust;
		    	dustButton.GetComponent<Anchor>().offset.y = -3f;
			}
		}
	}

	/// <summary>
	/// Asks for the server time every 20 seconds while updateTimeFromServer is true; otherwise it
	/// resets the stored server time on every frame.
	/// </summary>
	void UpdateServerTime() {
		netTimeTimer += Time.deltaTime;
		
		if(netTimeTimer > 20f && updateTimeFromServer) {
			HttpServerTime.Instance.RequestServerTime();
			netTimeTimer = 0;
		}
		
		if(!updateTimeFromServer) {
			HttpServerTime.Instance.ResetServerTime();
		}
	}

	/// <summary>
	/// Sorts the finished spin into daily, video or free-moves, reads the prize from the winning
	/// segment, grants or queues the reward, logs analytics, and starts the win effects.
	/// </summary>
	void WinSituation() {
		bool is_a_video_spin = false;
		bool is_a_freemoves_spin = false;
		bool dailyWheelSpin = false;

		// Only default-mode spins count toward the total spin count; every other mode is treated
		// as a video spin, free moves included.
		if(wheelMode == WheelMode.WheelModeDefault) {
			UserData.Instance.IncrementWheelSpinsCount();
			dailyWheelSpin = true;
		} else {
			is_a_video_spin = true;
		}

		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			is_a_freemoves_spin = true;
		}

		_wasADailySpin = !is_a_video_spin;

		AudioManager.Instance.PlaySfx (AudioManager.SoundList.wheel_stop_on_prize);

		// A video spin is a one-off, so the mode goes back to default, and the lock that follows
		// shows the daily countdown. Free-moves mode is kept.
		if(wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
			wheelMode = WheelMode.WheelModeDefault;
		}

		// handle the winning message
		int winningIndex = wheelSpin.getWinningIndex() - 1;
		// The index from getWinningIndex has one subtracted so that it can be used as a child
		// index of the wheel.
		Transform winningPie = wheelSpin.transform.GetChild(winningIndex);

		FillPie fp = winningPie.GetComponent<FillPie>();

		// The prize amount is the segment's caption read as an integer; int.Parse throws if the
		// caption is not a whole number.
		int qty = int.Parse(fp.caption.text);
		Text winningLabel = winMessage.Find("Canvas/Count").GetComponent<Text>();
		string s = fp.caption.text;
		
		winningLabel.text = s;

		if(prizeCountPos == null) {
			prizeCountPos = new Vector3[1];
			prizeIconPos = new Vector3[1];
			prizeCountPos[0] = winningLabel.transform.localPosition;
			prizeIconPos[0] = winMessage.Find("Canvas/FairyDustIcon").localPosition;
		}

		// Captions of two or more characters shift both label and icon 70 units to the right; for
		// example "12" is shifted and "5" stays in place.
		if(s.Length > 1) {
			float offset = 70f;
			winningLabel.transform.localPosition = prizeCountPos[0] + Vector3.right * offset;
			winMessage.Find("Canvas/FairyDustIcon").localPosition = prizeIconPos[0] + Vector3.right * offset;
		} else {
			winningLabel.transform.localPosition = prizeCountPos[0];
			winMessage.Find("Canvas/FairyDustIcon").localPosition = prizeIconPos[0];
		}

		string[] stuff = new string[1];
		stuff[0] = fp.powerupName;
		winningItems = stuff;
		_fairyDustWon = 0;
		
		// Move prizes are read from the powerup name: move1 to move4 give 1 to 4 moves, and any
		// other name gives 5. The count label is blanked and the icon moved 70 units left of its
		// original spot.
		if(is_a_freemoves_spin) {
			_extraMovesWon = 5;
			if(fp.powerupName == "move1") _extraMovesWon = 1;
			if(fp.powerupName == "move2") _extraMovesWon = 2;
			if(fp.powerupName == "move3") _extraMovesWon = 3;
			if(fp.powerupName == "move4") _extraMovesWon = 4;
			
			winningLabel.text = string.Empty;
			
			winMessage.Find("Canvas/FairyDustIcon").localPosition = prizeIconPos[0] - Vector3.right * 70f;

		}	else {


			// Fairy dust is not added here; it is kept in _fairyDustWon and added when the
			// explosion in _DoWinEffect reaches the dust button.
			if(stuff[0] == "magic") {
				_fairyDustWon = qty;
				if(is_a_video_spin) {
					Analytics.LogEventInAppCurrencyAction(InAppPurchase.Product.dustSmall, qty, "wheel_fairymagic", "fairy_magic", "spin_ad_wheel");
					Analytics.LogGameActionAdWheel("fairy_magic", qty.ToString(), qty.ToString() + " fairy_magic", UserData.Instance.GetContionousDaysLoggedIn());
				} else {
					Analytics.LogEventInAppCurrencyAction(InAppPurchase.Product.dustSmall, qty, "wheel_fairymagic", "fairy_magic", "spin_wheel");
					Analytics.LogGameActionSpinWheel("fairy_magic", qty.ToString(), qty.ToString() + " fairy_magic", UserData.Instance.GetContionousDaysLoggedIn());
				}
			}	else {
				// An id of -1 means the name was not recognised, so no reward is given and nothing
				// is logged.
				int[] pups = PopulatePowerups.convertPowerupsNames(stuff);
				if(pups[0] != -1) {
					
					// handle power up winning
					if(pups[0] == (int)HollidaysManager.special_powerup_id.HEART) {
						UserData.Instance.AddLives(qty, false, true);
						// Only a heart won on a daily spin calls TimeTillNextDailySpin(true).
						if(dailyWheelSpin) {
							PlayerProfile.TimeTillNextDailySpin(true);
						}
					}	else {
						PowerupManager.Instance.AddPowerup((Powerup.Types)pups[0], qty);
					}
					
					// Ids not listed below leave type empty in the spin-wheel analytics event.
					string type = string.Empty;
					if(pups[0] == (int)HollidaysManager.special_powerup_id.HEART) type = "heart";
					if(pups[0] == (int)Powerup.Types.AddMoves) type = "moves";
					if(pups[0] == (int)Powerup.Types.ButterflyTile) type = "butterfly";
					if(pups[0] == (int)Powerup.Types.WishMagicTile) type = "wand";
					if(pups[0] == (int)Powerup.Types.Arrows) type = "powerup";
					
					if(is_a_video_spin) {
						if(pups[0] == (int)HollidaysManager.special_powerup_id.HEART) {
							Analytics.LogGameActionAdWheel("heart", qty.ToString(), qty.ToString() + "_heart", UserData.Instance.GetContionousDaysLoggedIn());
						}
					} else {
						Analytics.LogGameActionSpinWheel(type, qty.ToString(), qty.ToString() + "_" + type, UserData.Instance.GetContionousDaysLoggedIn());
					}
					
				}	
			}

			Analytics.LogWheelFTUE(UserData.WheelFTUE._3_press_continue_prize_redeemed);
			if(is_a_video_spin) {
				Analytics.LogAdWheelFTUE(UserData.WheelFTUE._5_press_continue_adprize_redeemed);
				Analytics.LogWheelFTUE(UserData.WheelFTUE._7_press_continue_adprize_redeemed);
			}
		}
		
		// Kept so that _DoWinEffect can close the window automatically after a first-ever fairy
		// dust win.
		wasFirstTimeEver = firstTimeEver;
		firstTimeEver = false;

		StartCoroutine( _DoWinEffect(winningPie));
	}

	/// <summary>
	/// Win timeline in seconds from the call: 0.2 glow and segment highlight, 1.55 win message,
	/// 2.35 store button brought forward for dust wins, 3.0 last-day bag explosion, 5.0 dust
	/// explosion and fireworks, 5.2 moves applied and day counter advanced, then further waits for
	/// the last day or for the top message.
	/// </summary>
	IEnumerator _DoWinEffect(Transform pie) {
		yield return new WaitForSeconds(0.2f);
		if(backgroundGlow != null) myTween.Instance.ActivateFade(backgroundGlow.gameObject, true, 0.7f, true);
		
		Image img = pie.GetComponentInChildren<Image>();
		myTween.Instance.ImageColorFade( img.gameObject, Color.white * 1.5f, 0.3f );

		pie.GetComponent<FillPie>().borderEffect.gameObject.SetActive(true);
		myTween.Instance.ActivateParticleSystem(pie.gameObject, true, 0, 0.5f);

		yield return new WaitForSeconds(1.35f);
		myTween.Instance.ActivateParticleSystem(pie.gameObject, false, 0, 0.5f);

		winMessage.localScale = Vector3.one * 1.16f;
		winMessage.GetComponent<WinMessage>().FadeIn(pie);
		
		yield return new WaitForSeconds(0.8f);
		pie.GetComponent<FillPie>().borderEffect.gameObject.SetActive(false);

		if(_fairyDustWon > 0 && wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
			// show the dust thing
			SagaMenu menu = (SagaMenu)GameObject.FindObjectOfType(typeof(SagaMenu));
			// Brings the menu's store button forward for dust prizes so that the flying dust has a
			// visible target.
			menu.BringToFrontStoreButton(true);
		}

		yield return new WaitForSeconds(0.65f);
		if(isLastDay) {
			FairyDustExplosion();
			showldShowRating = true;
		}

		yield return new WaitForSeconds(2f);
		
		bool _hasWonFairyDust = false;
		if(pie.GetComponent<FillPie>().powerupName == "magic") {
			// fairy dust explosion !!!
			_hasWonFairyDust = true;
			
			GameObject fw = finalPrizeExplosion.gameObject;
	        fw.SetActive(true);
	        
	        ExplodeWithGravityPull ewgp = fw.GetComponent<ExplodeWithGravityPull>();
	        // The explosion radius and the target, the menu's dust button position, follow the
	        // window's scale; z is kept at the effect's own depth.
	        ewgp.explosionRadius = 3f * transform.lossyScale.x;
	        ewgp.duration = 1.5f;
	        ewgp.GetComponent<ExplodeWithGravityPull>().bigMassObjectPosition = SagaMenu.fairyDustButtonPosition;
	        ewgp.GetComponent<ExplodeWithGravityPull>().bigMassObjectPosition.z = fw.transform.position.z;
	        
	        
	        // Subscribes only while no handler is attached, so reusing the same object for later
	        // wins does not add the dust more than once.
	        if(ewgp.OnHitTarget == null) {
	            ewgp.OnHitTarget += AnimAddDustEvent;
	        }
	        
	        ewgp.Explode();
	        myTween.Instance.Activate(fw, false, 5f);
			AudioManager.Instance.PlaySfx (AudioManager.SoundList.wheel_prize_explosion);
		}

		{
			GameObject fw = transform.Find("FireworksBig").gameObject;
			fw.SetActive(true);
			fw.GetComponentInChildren<ParticleSystem>().Play();
		}
		AudioManager.Instance.PlaySfx (AudioManager.SoundList.wheel_prize_explosion);
		

		yield return new WaitForSeconds(0.2f);
		// Move prizes are added to the level's move limit and the failed level is resumed; without
		// a ConnectGame in the scene they are dropped.
		if(_extraMovesWon > 0) {
			GlobalVars.context = "map1_in_game";
			AudioManager.Instance.PlayMusic();
			
			ConnectGame _cg = GameObject.FindObjectOfType<ConnectGame>();
			if(_cg != null) {
				_cg.levelData.loseConditionMoves.AddAmount(_extraMovesWon);
				_cg.UndoLevelFailed();
			}
		}

		myTween.Instance.ImageColorFade( img.gameObject, Color.white * 1f, 0.3f );
		
		if(backgroundGlow != null)myTween.Instance.ActivateFade(backgroundGlow.gameObject, false, 0.7f, true);

		myTween.Instance.ActivateParticleSystem(backgroundGlow.gameObject, false, 0.5f, 0.5f);

		LeanTween.scale( winMessage.gameObject, winMessage.localScale * 1.45f, 0.2f );
		Transform prizeTransform = winMessage.GetComponent<WinMessage>().transform;
		
		myTween.Instance.ActivateFade (winMessage.gameObject, false, 0.1f, false);

		// An owed day increases the stored streak; a first-day spin instead stores the server time
		// as the streak start and sets the streak to 1.
		if(mustIncrementDays) {
			mustIncrementDays = false;
			IncrementDays();
		}	else if(isFirstDay) {
			UserData.Instance.SetLastLoginTimePerDay( HttpServerTime.Instance.GetServerTime().Ticks, true);
			UserData.Instance.SetContinousDaysLoggedIn(1);
		}
		isFirstDay = false;

		UpdateNumbersAndCheckmarks();

		// After the last-day prize, the login time is reset to 0 so the next opening starts a new
		// streak at day 1, and the window closes by itself after 5 seconds.
		if(isLastDay) {
			yield return new WaitForSeconds(5f);
			UserData.Instance.SetLastLoginTimePerDay( 0, true );
			OnDefaultButtonPressed();
		}
		isLastDay = false;

		yield return new WaitForSeconds(2f);
		
		FadeTopMessage(1f, 0.7f, 0f);
		SetTopTitleVariant(1);
		
		// After a daily spin, the top text is replaced with the come-back message.
		if(_wasADailySpin) {
			topContent1.text = Locale.GetString("COME_BACK_BUTTON");
		}

		if(_hasWonFairyDust) {
			// A first-ever visit that wins fairy dust in default mode closes the window
			// automatically and closes the overlay too.
			if(wasFirstTimeEver && wheelMode == WheelMode.WheelModeDefault) {
				close_overlay_on_default = true;
				OnDefaultButtonPressed();
			}
		}
		
		// Free-moves spins always close the window right after the effects so that play can go on.
		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			yield return new WaitForSeconds(0.2f);
			OnDefaultButtonPressed();
		}
	}
	
	/// <summary>
	/// Called when the dust explosion reaches its target; it plays a flash at the dust button and
	/// adds the queued dust once, then sets the queue to zero so that later hits add nothing.
	/// </summary>
	void AnimAddDustEvent(Vector3 pos) {
		SpawnSmallFlash(SagaMenu.fairyDustButtonPosition);
        
        if(_fairyDustWon > 0) {
	        UserData.Instance.AddFairyDust(_fairyDustWon);
        	_fairyDustWon = 0;
        }
	}
	
	/// <summary>
	/// Keeps ClosingOperations to a single run even when both close paths fire.
	/// </summary>
	bool _startedClosing = false;

	/// <summary>
	/// Restores the menu state on close, logs the exit, and in daily modes may attach a rating
	/// prompt. In free-moves mode it either offers the powerup window or, when moves were won,
	/// forces the overlay closed.
	/// </summary>
	private void ClosingOperations() {
		if(_startedClosing) return;

		SagaMenu _sagaMenu = (SagaMenu)GameObject.FindObjectOfType(typeof(SagaMenu));
	    
	    if(_sagaMenu != null) {
	        DustContainer _dustContainer = _sagaMenu.GetComponentInChildren<DustContainer>();
	        if(_dustContainer != null) {
	            _dustContainer.delay = 4f;
	        }
			
			_sagaMenu.SwitchDailySpinButton(-1);
	    }

		_startedClosing = true;
		
		if(wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
			myTween.Instance.ActivateParticleSystem(backgroundGlow2.gameObject, false, 0f, 0.5f);
			
			myTween.Instance.ActivateParticleSystem (daysCounter.gameObject, false, 0, 0.5f);

			if(wheelMode == WheelMode.WheelModeFreeSpinAfterVideo) {
				Analytics.LogWheelFTUE(UserData.WheelFTUE._8_press_exit_adwheel);
				Analytics.LogAdWheelFTUE(UserData.WheelFTUE._8_press_exit_adwheel);
			} 
			Analytics.LogWheelFTUE(UserData.WheelFTUE._4a_exit_daily_login);
			
			int day = UserData.Instance.GetContionousDaysLoggedIn();
			
			// Reaching day 3, 6, 9 or 12 also sets the flag for the rating prompt.
			if(day == 3 || day == 6 || day == 9 || day == 12)
				showldShowRating = true;
			
			if(showldShowRating) {
				OnDefaultButton += delegate {
					// The prompt is shown only past level 15, when the rater allows it, and when
					// the player holds no clocks.
					if (UserData.Instance.lastLevelUnlocked > 15 
					&& RateThisApp.instance.CanShowAppRater(false)
					&& !PowerupManager.Instance.HasClocks()) 
						RateThisApp.instance.ShowAppRater(
								Locale.GetString ("APP_RATE_TITLE"), 
								Locale.GetString ("APP_RATE_MESSAGE_GENERIC"),
								Locale.GetString ("APP_RATE_BUTTON_RATE"),
								string.Empty,
								Locale.GetString ("APP_RATE_BUTTON_CANCEL"),
								false);
				};
			}
		}	else {
			ConnectGame _cg = GameObject.FindObjectOfType<ConnectGame>();

			// No moves won: the UsePowerup window opens with the board's dust counter visible, and
			// both of its callbacks hide that counter again.
			if(_extraMovesWon < 1) {
				UsePowerup window = Singleton<UIManager>.Instance.ShowInteractiveWindow<UsePowerup>(
				delegate {
					_cg.boardVisuals.buttonFairyDust.SetActive(false);
				},
				delegate {
					_cg.boardVisuals.buttonFairyDust.SetActive(false);
				});
				window.dustCounter = _cg.boardVisuals.buttonFairyDust;
				myTween.Instance.ActivateFade(window.dustCounter.gameObject, true, 0.0f, false);
			} else {
				force_close_overlay = true;
				myTween.Instance.ActivateFade(_cg.boardVisuals.buttonFairyDust, false, 0.0f, false);
			}
		}

		if(dustButton != null) {
			dustButton.GetComponent<Anchor>().offset.y = -1.5f;
		}
	}
	
	/// <summary>
	/// The back button closes the overlay only when close_overlay_on_default is set, then runs the
	/// same closing work as the default button.
	/// </summary>
	protected override void OnBackButton() {
		close_overlay = close_overlay_on_default;
		ClosingOperations();
		base.OnBackButton ();
	}

	protected override void OnDefaultButtonPressed() {
		ClosingOperations();
		base.OnDefaultButtonPressed ();
	}

	void UpdateTotalCurrencyText() {
	}

	/// <summary>
	/// Decides the lock state. Free-moves mode records a first spin moment if none exists and
	/// always starts locked. The daily streak compares floor(days since the stored login time) with
	/// the stored streak: more means a missed day and a reset, fewer means locked, and equal means
	/// today's spin is open.
	/// </summary>
	void SetupWheel()
	{
		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			long timestamp = UserData.Instance.GetLastFreeMovesSpinMoment();
			
			if(timestamp == 0) {
				DateTime dt = HttpServerTime.Instance.GetServerTime();
				timestamp = dt.Ticks;
				UserData.Instance.SetLastFreeMovesSpinMoment(timestamp);
			}
			
			SetLocked(true, 0f, true);
			
			SetupLooks();
			
			if(!needsPopulatePowerups) {
				GetComponent<PopulatePowerups>().FillItems(wheelSpin.transform, -1);
			}
			
			return;
		}

		UpdateNumbersAndCheckmarks();

		// If an earlier pass already opened today's spin, the wheel is only unlocked again without
		// checking the days.
		if(mustIncrementDays) {
			SetLocked(false, 1f);
			return;
		}

		isFirstDay = false;
		// A stored time of zero starts a new streak at day 1; the real start time is written in
		// _DoWinEffect after the first spin.
		if(UserData.Instance.GetLastLoginTimePerDay() == 0) {
			isFirstDay = true;
			UserData.Instance.SetLastLoginTimePerDay( 0, true );
			UserData.Instance.SetContinousDaysLoggedIn(1);
			daysCounter.ShowItems(0, 0, false, false);
			SetLocked(false, 1f);
			UpdateNumbersAndCheckmarks();
			return;
		}

		int timeSinceLastLogin = (int)Mathf.Floor(UserData.Instance.TimeSinceLastLoginInDays(HttpServerTime.Instance.GetServerTime().Ticks));
		int conseutiveDays = UserData.Instance.GetContionousDaysLoggedIn();

		// With a 3-day streak, 4.1 days since the start gives 4, which is more than 3, so the
		// streak resets. The recursive call then takes the zero-time branch above.
		if(timeSinceLastLogin > conseutiveDays) {
			// a day or more was missed. reset !
			Analytics.LogGameActionDailyLogin(conseutiveDays.ToString(),1);
			UserData.Instance.SetLastLoginTimePerDay( 0, true );
			SetupWheel();
			UpdateNumbersAndCheckmarks();
			return;
		}

		// With a 3-day streak, 2.9 days gives 2, which is fewer than 3, so the wheel stays locked
		// and the counter shows two filled items.
		if(timeSinceLastLogin < conseutiveDays) {
			// less than 1 day. keep lock
			SetLocked(true);
			daysCounter.ShowItems(0, UserData.Instance.GetContionousDaysLoggedIn() - 1, false, false);
			return;
		}

		// With a 3-day streak, 3.4 days gives exactly 3, so the wheel unlocks with the prize table
		// for day 4, and the streak increases once that spin is won.
		if(timeSinceLastLogin == conseutiveDays) {
			// can continue playing today
			// unlock the wheel
			SetLocked(false, 1f);
			if(!needsPopulatePowerups) {
				GetComponent<PopulatePowerups>().FillItemsAsync(wheelSpin.transform, conseutiveDays + 1);
			} else {
				populatePowerupsDay = conseutiveDays + 1;
			}

			daysCounter.ShowItems(0, UserData.Instance.GetContionousDaysLoggedIn(), false, false);

			// A stored streak of 11 makes today day 12, which sets up the last-day branches and
			// sets isLastDay.
			if(UserData.Instance.GetContionousDaysLoggedIn() == 11) {
				SetupDay12Stuff();
			}

			mustIncrementDays = true;

			return;
		}
	}
	
	/// <summary>
	/// Shows a check on every slot before the current day and an arrow on each slot from it onward;
	/// for day 3, slots 0 to 2 are checked and slot 3 onward show arrows. The first day counts as
	/// 0, so every slot shows an arrow. The check canvas needs at least as many children as the
	/// arrow canvas.
	/// </summary>
	void UpdateNumbersAndCheckmarks() {
		if(!barNumbers.gameObject.activeSelf) return;
		
		Transform arrow = barNumbers.GetComponentInChildren<Canvas>().transform;
		Transform check = barNumbersCheckMarks.GetComponentInChildren<Canvas>().transform;

		int day = UserData.Instance.GetContionousDaysLoggedIn();
		if(isFirstDay) day = 0;
		
		for(int i=0; i<arrow.childCount; ++i) {
			arrow.GetChild(i).gameObject.SetActive(true);
			
			check.GetChild(i).gameObject.SetActive(true);
			arrow.GetChild(i).GetComponent<Image>().enabled = i >= day;
			check.GetChild(i).GetComponent<Image>().enabled = i < day;
			
			ImagesFlip iFlip = arrow.GetChild(i).GetComponent<ImagesFlip>();
			if(iFlip != null) iFlip.enabled = arrow.GetChild(i).GetComponent<Image>().enabled;
		}
	}

	void IncrementDays() {
		UserData.Instance.IncrementContinousDaysLoggedIn();
		UpdateNumbersAndCheckmarks();
	}

	/// <summary>
	/// Refreshes the countdown while locked, except in video mode and during the lock fade. Once
	/// the countdown drops below one second, SetupWheel runs again to open the next spin.
	/// </summary>
	void UpdateTimer()
	{
		if(!timeMessage.gameObject.activeSelf) return;
		if(_isLocked <= 0) return;
		if(wheelMode == WheelMode.WheelModeFreeSpinAfterVideo) return;
		if(_isLocking) return;

		TimeSpan t = new TimeSpan(0);

		if(wheelMode == WheelMode.WheelModeDefault) {
			t = PlayerProfile.TimeTillNextDailySpin();
		}

		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			t = PlayerProfile.TimeTillNextFreeSpinForMoves();
		}

		Text text1 = timeMessage.Find("Canvas/TimerText").GetComponent<Text>();
		Text text2 = timeMessage.Find("Canvas/TimerMessage").GetComponent<Text>();

		text2.text = Locale.GetString ("WHEEL_AVAILABLE_IN");

		// The message names the next streak day; with 4 days stored, %1 becomes 5. Free-moves mode
		// replaces the whole message.
		int dayID = UserData.Instance.GetContionousDaysLoggedIn() + 1;
		text2.text = text2.text.Replace("%1", dayID.ToString());
		
		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			text2.text = Locale.GetString ("FREE_SPIN_AVAILABLE_IN");
		}

		// Above one hour the countdown shows total hours, so 25 h 3 min 7 s reads "25:03:07".
		// Below one hour it reads minutes and seconds, such as "45:09". Negative parts are clamped
		// to zero.
		if(t.TotalHours > 1)
		{
			int hours = (int)t.TotalHours;
			int minutes = t.Minutes;
			int secs = Mathf.Max(0, t.Seconds);
			text1.text = hours.ToString ("D2") + ":" + minutes.ToString ("D2") + ":" + secs.ToString ("D2");
		} else {
			
			int minutes = Mathf.Max(0, (int)t.TotalMinutes);
			int secs = Mathf.Max(0, t.Seconds);
			
			text1.text = minutes.ToString ("D2") + ":" + secs.ToString ("D2");
		}

		
		if(t.TotalSeconds < 1) {
			SetupWheel();
		}
		
		// Italian locales shrink the timer message to 0.9 of its size.
		if(Locale.currentLocale.StartsWith("it")) {
			Vector3 newScale = new Vector3(0.9f, 0.9f, 1);
			timeMessage.transform.localScale = newScale;
		}
	}
	
	/// <summary>
	/// The screen size is compared before base.ScaleToScreen stores the new size. On a change, the
	/// dust button is looked up again, and in portrait the window is enlarged by 1.25.
	/// </summary>
	public override void ScaleToScreen() {
		bool first_time = (oldScreenWidth != Screen.width || oldScreenHeight != Screen.height);
		
		base.ScaleToScreen();
		
		if(first_time) {
			dustButton = null;
			if(Screen.width < Screen.height) transform.localScale *= 1.25f;
		}
	}

	/// <summary>
	/// Static check used without a window. It reports locked until the server time arrives, and
	/// otherwise uses the same floor comparison as SetupWheel; a missed day therefore counts as
	/// unlocked.
	/// </summary>
	public static bool IsLocked() {
		if(!HttpServerTime.Instance.HasReceivedServerTime()) return true;

		long t = HttpServerTime.Instance.GetRealServerTime().Ticks;
		int timeSinceLastLogin = (int)Mathf.Floor(UserData.Instance.TimeSinceLastLoginInDays(t));
		int conseutiveDays = UserData.Instance.GetContionousDaysLoggedIn();

		bool val = timeSinceLastLogin < conseutiveDays;
		_wasLocked = val;
		return val;
	}

	/// <summary>
	/// isLastDay is set for day 12, isFirstDay for a new streak, and mustIncrementDays while
	/// today's spin is owed and the streak is not yet increased.
	/// </summary>
	bool isLastDay = false;
	bool isFirstDay = false;
	bool mustIncrementDays = false;

	/// <summary>
	/// Fades the wheel and timer to transparent over 0.6 seconds while the base window closes.
	/// </summary>
	public override void StartClosing ()
	{
		base.StartClosing ();

		Transform wheel = transform.Find("Wheel");

		if(wheel != null) {
			myTween.Instance.SpriteColorFade(wheel.gameObject, new Color(1, 1, 1, 0f), 0.6f, 0);
		}

		myTween.Instance.ActivateParticleSystem(timeMessage.gameObject, false, 0, 0.5f);
		myTween.Instance.SpriteColorFade(timeMessage.gameObject, new Color(1, 1, 1, 0f), 0.6f, 0);
	}

	/// <summary>
	/// Plays a rewarded video for the current mode's location. If none is loaded, a message is
	/// shown and OnVideoFinished(false) brings the button back after 1.5 seconds.
	/// </summary>
	void PlayVideo()
	{
		if(wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
			Analytics.LogWheelFTUE(UserData.WheelFTUE._4b_press_watch_ad);
			Analytics.LogAdWheelFTUE(UserData.WheelFTUE._2_press_watch_ad);
		} else {
			Analytics.LogEventAddAction("video_ad_studio", "video_ad_on_fail", string.Empty, "impression");
		}

		myTween.Instance.ActivateFade (playVideoButton.gameObject, false, 0.5f, false);
		myTween.Instance.ActivateFade (timeMessage.gameObject, false, 0.5f, false);

		MoPubWrapper.Location location = wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves ? MoPubWrapper.Location.FreeMoves
				: MoPubWrapper.Location.DailyReward;

		if(MoPubWrapper.Instance.IsVideoAvailable(location)) {
			if(wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
				Analytics.LogGameActionAdWheelWatchStart(UserData.Instance.GetContionousDaysLoggedIn());
			}
			myTween.Instance.Activate (playVideoButton.gameObject, false, 0.5f);
			myTween.Instance.ActivateFade (timeMessage.gameObject, false, 0.5f, false);
			AudioManager.Instance.PauseMusic();
			MoPubWrapper.Instance.PlayVideo(location);
		} else {
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetString("NO_VIDEO"), null, "Default", -100, 3);
			OnVideoFinished(false);
		}
	}

	/// <summary>
	/// Returns at once when the hint is already in the requested state; otherwise it fades the hint
	/// in or out and runs or freezes its animation.
	/// </summary>
	void ShowTutorial(bool show = true) {
		if(show == tutorialShown) return;

		tutorialShown = show;

		if(show) {
			myTween.Instance.ActivateFade(tutorialObject.gameObject, true, 0f, false);
			Animator _anim = tutorialObject.GetComponentInChildren<Animator>();
			if(_anim != null) _anim.speed = 1;
		} else {
			Animator _anim = tutorialObject.GetComponentInChildren<Animator>();
			if(_anim != null) _anim.speed = 0;
			myTween.Instance.ActivateFade(tutorialObject.gameObject, false, 0.5f, false);
		}
	}

	private bool tutorialShown;

	/// <summary>
	/// Starts each day-12 branch at a random offset between 0 and 1, turns on the butterflies, and
	/// marks the last day, which hides the timer and offers and triggers the bag explosion on win.
	/// </summary>
	void SetupDay12Stuff() {
		if(day12Branches != null) {
		
			foreach(BranchGrow2 o in day12Branches) {
				o.StartAnim(UnityEngine.Random.Range(0f, 1f));
			}
		
		}

		Transform t = transform.Find("Butterflies");
		myTween.Instance.ActivateParticleSystemDirect(t.gameObject,  true);

		isLastDay = true;
	}

	/// <summary>
	/// Plays the dust bag animation for one second at speed 1.3, freezes it, bursts fireworks at
	/// the bags, then fades the bags and stops the particles on the counter's twelfth slot.
	/// </summary>
	IEnumerator _FairyDustExplosion() {

		fairyDustBags.GetComponent<Animator>().speed = 1.3f;
		yield return new WaitForSeconds(1f);
		fairyDustBags.GetComponent<Animator>().speed = 0;
		Transform fireworks = transform.Find("FireworksSmall");
		if(fireworks != null) {
			fireworks.position = fairyDustBags.position;
			fireworks.GetComponentInChildren<ParticleSystem>().startLifetime = 0.8f;
			fireworks.GetComponentInChildren<ParticleSystem>().Play();
		}

		yield return new WaitForSeconds(0.4f);
		myTween.Instance.SpriteColorFade(fairyDustBags.gameObject, new Color(1, 1, 1, 0f), 0.2f, 0);
		myTween.Instance.ActivateParticleSystem(daysCounter.transform.GetChild(11).gameObject, false, 0f, 0.5f);
	}

	void FairyDustExplosion() {
		StartCoroutine( _FairyDustExplosion() );
	}

	/// <summary>
	/// Last result of IsLocked, starting as locked.
	/// </summary>
	static bool _wasLocked = true;

	/// <summary>
	/// Static countdown in seconds; CanBeDisplayedWithAutoShow lowers it by the frame time on each
	/// call.
	/// </summary>
	private static float autoshowTimer;

	protected override void OnDestroy ()
	{
		// Once closed, the wheel shows by itself again only after an hour.
		autoshowTimer = 3600f;

		// The video callback is removed only when a wrapper instance exists.
		if(MoPubWrapper.HasInstance()) {
			MoPubWrapper.Instance.OnVideoFinished -= OnVideoFinished;
		}

		base.OnDestroy ();
	}

	/// <summary>
	/// Variant 2 fades in the ad-wheel title with sparkles; any other value restores the daily
	/// title and its text. Both fades take one second.
	/// </summary>
	void SetTopTitleVariant(int variant) {
		float fadeTopMessageDuration = 1;

		if(variant == 2) {
			topTitleSparkles.Play();

			myTween.Instance.SpriteAlphaFade(topTitle1.gameObject, 0f, fadeTopMessageDuration, 0);
			myTween.Instance.SpriteAlphaFade(topContent1.gameObject, 0f, fadeTopMessageDuration, 0);

			myTween.Instance.SpriteAlphaFade(topTitle2.gameObject, 1f, fadeTopMessageDuration, 0);
			myTween.Instance.SpriteAlphaFade(topContent2.gameObject, 1f, fadeTopMessageDuration, 0);
		} else {
			topContent1.text = Locale.GetString("WHEEL_CONSECUTIVE");
			
			myTween.Instance.SpriteAlphaFade(topTitle1.gameObject, 1f, fadeTopMessageDuration, 0);
			myTween.Instance.SpriteAlphaFade(topContent1.gameObject, 1f, fadeTopMessageDuration, 0);

			myTween.Instance.SpriteAlphaFade(topTitle2.gameObject, 0f, fadeTopMessageDuration, 0);
			myTween.Instance.SpriteAlphaFade(topContent2.gameObject, 0f, fadeTopMessageDuration, 0);
		}
	}

	/// <summary>
	/// Grants an extra spin after a video or a dust payment. The wand effect plays for 3 seconds,
	/// then the wheel unlocks in video mode, or stays in free-moves mode. _isLocked is set
	/// directly, which skips SetLocked and its day logic.
	/// </summary>
	IEnumerator DelayedUnlock() {

		GameObject unlockFX = Instantiate(Resources.Load<GameObject>("SpinWheel/UnlockWheelWand"));
		Vector3 scale = unlockFX.transform.localScale;
		unlockFX.transform.SetParent( transform.Find("MagicWand") );
		// SetParent keeps world scale, so the prefab's own local scale is put back afterwards.
		unlockFX.transform.localScale = scale;

		myTween.Instance.ActivateFade(defaultButton.gameObject, false, 0f, false);

		if(AudioManager.Instance.SfxEnabled) {
			AudioSource _as = unlockFX.transform.GetComponentInChildren<AudioSource>();
			if(_as != null) _as.Play();
		}
		yield return new WaitForSeconds(3f);

		if(wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves)
			wheelMode = WheelMode.WheelModeFreeSpinAfterVideo;
		_isLocked = 0;
		
		SetTopTitleVariant(2);

		float delay = 0.8f;

		myTween.Instance.ActivateFade (defaultButton.gameObject, true, delay + 2, false);

		myTween.Instance.FadeSaturation(wheelSpin.gameObject, 1f, delay, 0f);
		myTween.Instance.FadeSaturation(helloweenRoot.gameObject, 1f, delay, 0f);
		myTween.Instance.ActivateParticleSystem(helloweenRoot.gameObject, true, delay, 0.5f);

		wheelSpin.canSpin = true;
		
		if(wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
			// A video spin uses the prize table for day 1, whatever the streak.
			GetComponent<PopulatePowerups>().FillItemsAsync(wheelSpin.transform, 1);
		}

		yield return new WaitForSeconds(1.5f);
		
		myTween.Instance.ActivateFade (unlockFX, false, 1f, false);
		Destroy(unlockFX.gameObject, 1.5f);
		
		myTween.Instance.ActivateFade (middleDotVideo.gameObject, true, 0f, false);
		myTween.Instance.ActivateFade (middleDotNormal.gameObject, false, 0f, false);
		
		// A free-moves extra spin restarts that mode's cooldown from the current server time.
		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			DateTime _now = HttpServerTime.Instance.GetServerTime();
			UserData.Instance.SetLastFreeMovesSpinMoment(_now.Ticks);
		}
	}
	
	/// <summary>
	/// In free-moves mode the countdown appears only after at least 2 failed levels for dust
	/// spenders, or 4 for other players, and only while more than one second of cooldown remains.
	/// Other modes always show it.
	/// </summary>
	bool CanShowTimeMessage() {
		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			if(PlayerProfile.IsDustSpender()) {
				if(PlayerProfile.GetNumberOfLevelFails() < 2) return false;
			} else {
				if(PlayerProfile.GetNumberOfLevelFails() < 4) return false;
			}
		}
		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) return PlayerProfile.TimeTillNextFreeSpinForMoves().TotalSeconds > 1;
		return true;
	}

	/// <summary>
	/// After the delay, the video button returns and the countdown is shown again if
	/// CanShowTimeMessage allows it.
	/// </summary>
	IEnumerator DelayedReactivation(float delay) {
		yield return new WaitForSeconds(delay);

		myTween.Instance.ActivateFade (playVideoButton.gameObject, true, 0f, false);
		myTween.Instance.ActivateFade (timeMessage.gameObject, CanShowTimeMessage(), 0, false);
	}

	/// <summary>
	/// Reloads the next video for the current mode and resumes music. A completed ad grants the
	/// extra spin; a skipped or failed one only brings back the offer.
	/// </summary>
	void OnVideoFinished(bool ad_was_shown) {
		// reinit the video player
		if(wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
			MoPubWrapper.Instance.InitVideo(MoPubWrapper.Location.DailyReward);
		} else {
			MoPubWrapper.Instance.InitVideo(MoPubWrapper.Location.FreeMoves);
		}
		
		AudioManager.Instance.ResumeMusic();

		if(ad_was_shown) {
			if(wheelMode != WheelMode.WheelModeFreeSpinForFreeMoves) {
				Analytics.LogWheelFTUE(UserData.WheelFTUE._5_watches_ad_returnsto_dailyspin);
				Analytics.LogAdWheelFTUE(UserData.WheelFTUE._3_watches_ad_returnsto_adwheel);
				Analytics.LogGameActionAdWheelWatchClose(UserData.Instance.GetContionousDaysLoggedIn());
			}
			StartCoroutine(DelayedUnlock());
		} else {
			StartCoroutine(DelayedReactivation(1.5f));
		}
	}
	
	IEnumerator DelayedVideoFinished(bool ad_was_shown) {
		yield return new WaitForSeconds(0.6f);
		
	}
	
	/// <summary>
	/// Speeds every segment's border light to 6 for a single lap, waits the duration times the
	/// window's x scale (2.1 times 1.25 gives 2.625 seconds), then fades the borders and restores
	/// speed and lap count. Those values are read from the segment handled last.
	/// </summary>
	IEnumerator _UnlockWheelEffect(float delay, float duration) {
		yield return new WaitForSeconds(delay);
		float initialSpeed = 0f;
		int initialNumLaps = -1;
		
		for(int i=0; i<wheelSpin.transform.childCount; ++i) {
			FillPie pie = wheelSpin.transform.GetChild(i).GetComponent<FillPie>();
			pie.borderEffect.gameObject.SetActive(true);
			
			myTween.Instance.ActivateParticleSystem(pie.borderEffect.gameObject, true, 0, 0.5f);
			
			initialSpeed = pie.borderEffect.GetComponentInChildren<LinearMoveAround>().speed;
			initialNumLaps = pie.borderEffect.GetComponentInChildren<LinearMoveAround>().numLaps;
			
			pie.borderEffect.GetComponentInChildren<LinearMoveAround>().numLaps = 1;
			pie.borderEffect.GetComponentInChildren<LinearMoveAround>().speed = 6;
		}
		
		yield return new WaitForSeconds(duration * transform.lossyScale.x);
		
		for(int i=0; i<wheelSpin.transform.childCount; ++i) {
			FillPie pie = wheelSpin.transform.GetChild(i).GetComponent<FillPie>();
			myTween.Instance.ActivateFade(pie.borderEffect.gameObject, false, 1.5f);
			LinearMoveAround _lma = pie.borderEffect.GetComponentInChildren<LinearMoveAround>();
			if(_lma != null) {
				_lma.speed = initialSpeed;
				_lma.numLaps = initialNumLaps;
			}
		}
	}
	
	/// <summary>
	/// Fades the borders out and sets them to speed 20 with unlimited laps. The loop stops at the
	/// first border that is already inactive.
	/// </summary>
	void StopUnlockWheelEffect() {
		for(int i=0; i<wheelSpin.transform.childCount; ++i) {
			FillPie pie = wheelSpin.transform.GetChild(i).GetComponent<FillPie>();
			if(!pie.borderEffect.gameObject.activeSelf) break;
			myTween.Instance.ActivateFade(pie.borderEffect.gameObject, false, 0.5f);
			LinearMoveAround _lma = pie.borderEffect.GetComponentInChildren<LinearMoveAround>();
			if(_lma != null) {
				_lma.speed = 20f;
				_lma.numLaps = -1;
			}
		}
	}
	
	void UnlockWheelEffect(float delay, float duration) {
		StartCoroutine(_UnlockWheelEffect(delay, duration));
	}

	/// <summary>
	/// Returns true once the countdown from OnDestroy has run out; it only advances when this is
	/// called each frame.
	/// </summary>
	public static bool CanBeDisplayedWithAutoShow() {
		autoshowTimer -= Time.deltaTime;
		return autoshowTimer < 0;
	}

	int showAdsAfterLevel;
	
	/// <summary>
	/// Reads the ad level from the config. A missing or non-numeric value keeps the last parsed
	/// level, which starts at 0.
	/// </summary>
	int getLevelForActivateAds() {
		
		string levelForActivateAds =  MainController.Instance.GetConfigValue("ActivateWheelAdsLevel");
        
        int levelN;
        if(levelForActivateAds != null) {
        	if(int.TryParse(levelForActivateAds, out levelN)) {
            	showAdsAfterLevel = levelN;
        	}
        }
        
        return showAdsAfterLevel;
	}


	public Transform changeEffect;

	/// <summary>
	/// Flies the trail effect along a 5-point spline. The repeated start and end points anchor both
	/// ends, and the middle point is pushed sideways by 15% of the distance; from (0,0) to (10,0)
	/// it becomes (5,1.5). After 2 seconds the trail moves to the end over 0.5 seconds and its
	/// particles stop.
	/// </summary>
	public void MoveDustEffect(Transform start, Transform end) {

		myTween.Instance.ActivateParticleSystem(trailEffect.gameObject, true, 0f, 0.5f);

		Vector3[] path = new Vector3[5];

		path[0] = start.position;
		path[1] = start.position;
		path[3] = end.position;
		path[4] = end.position;

		Vector3 diff = end.position - start.position;
		float h = diff.magnitude;
		diff /= h;

		Vector3 anti = Vector3.Cross(Vector3.forward, diff);
		
		path[2] = (start.position + end.position) / 2 + anti * h * 0.15f;
		
		for(int i=0; i<path.Length; ++i) {
			path[i].z = trailEffect.position.z;
		}

		LeanTween.moveSpline(trailEffect.gameObject, path, 2.0f);

		LeanTween.move(trailEffect.gameObject, path[4], 0.5f).setDelay(2).onComplete += delegate {
			myTween.Instance.ActivateParticleSystem(trailEffect.gameObject, false, 0f, 0.5f);
		};
	}

	/// <summary>
	/// Spawns a copy of changeEffect 50 units nearer on z at the given position, plays its
	/// particles and a tile sound, and destroys it after 2 seconds.
	/// </summary>
	private void SpawnSmallFlash(Vector3 pos) {
		GameObject ps = (GameObject)GameObject.Instantiate( changeEffect.gameObject );

		Vector3 p = pos;
		p.z -= 50f;
		ps.transform.position = p;
		ps.SetActive(true);
		myTween.Instance.ActivateParticleSystemDirect(ps, true);

		AudioManager.Instance.PlaySfx(AudioManager.SoundList.tile_fall_sfx[0]);

		Destroy(ps.gameObject, 2f);
	}

	void FadeTopMessage(float alpha, float duration, float delay = 0) {
		myTween.Instance.CanvasGroupAlphaFade(topMessage.gameObject, alpha, duration, delay);
	}

	/// <summary>
	/// Free-moves mode hides the streak meter, bars, day texts and top message, and swaps the gold
	/// branches and red blur for their alternates. The other modes only pick the red blur and hide
	/// the free-moves branch.
	/// </summary>
	void SetupLooks() {
		Transform go = null;

		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			topMessage.gameObject.SetActive(false);

			go = transform.Find("Wheel/Canvas/Wheel/Background/GoldenBranches/GoldBranch1");
			if(go != null) go.gameObject.SetActive(false);
			
			go = transform.Find("Wheel/Canvas/Wheel/Background/GoldenBranches/GoldBranch2");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("Wheel/Canvas/Wheel/Background/GoldenBranch4");
			if(go != null) go.gameObject.SetActive(true);

			go = transform.Find("Wheel/Canvas/Wheel/Meter");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("Wheel/Canvas/Wheel/VerticalBar");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("Wheel/Canvas/Wheel/FairyDust");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("Wheel/Canvas/Wheel/VerticlalBarCurrentSelection");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("Wheel/Canvas/Wheel/DaysStr");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("BarNumbers");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("BarNumbers_");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("BarNumbersCheckMarks");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("Wheel/Canvas/Wheel/Blur/ImageRed");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("Wheel/Canvas/Wheel/Blur/ImageBlue");
			if(go != null) go.gameObject.SetActive(true);
		} else {
			go = transform.Find("Wheel/Canvas/Wheel/Background/GoldenBranch4");
			if(go != null) go.gameObject.SetActive(false);

			go = transform.Find("Wheel/Canvas/Wheel/Blur/ImageRed");
			if(go != null) go.gameObject.SetActive(true);

			go = transform.Find("Wheel/Canvas/Wheel/Blur/ImageBlue");
			if(go != null) go.gameObject.SetActive(false);
			
		}
	}

	/// <summary>
	/// Must be called before the window's Start, which reads the mode to set up overlays, video
	/// location and looks.
	/// </summary>
	public static void SetWheelMode(WheelMode wm) {
		wheelMode = wm;
	}

	/// <summary>
	/// Swaps the video offer for the dust unlock button with its current price, and shows the
	/// board's dust counter unless moves were already won.
	/// </summary>
	void ShowUnlockWheelWithDustButton(float delay = 0f) {
		myTween.Instance.ActivateFade(playVideoButton.gameObject, false, delay);
		myTween.Instance.ActivateFade(unlockWheelWithDustButton.gameObject, true, delay);
		
		Transform _priceText = unlockWheelWithDustButton.transform.Find("Ammount/Text");
		if(_priceText != null) {
			TextMesh _tm = _priceText.GetComponent<TextMesh>();
			if(_tm != null) {
				_tm.text = PlayerProfile.GetDustForWheelUnlock().ToString();
			}
		}
		
		GetDustButton();
		
		if(_extraMovesWon < 1) {
			myTween.Instance.ActivateFade(dustButton, true, delay);
		}
	}
	
	/// <summary>
	/// With enough dust, it pays the price, grants the extra spin and restarts the free-moves
	/// cooldown. Otherwise it checks the connection and in-app purchase state, then opens the dust
	/// store.
	/// </summary>
	void UnlockWheelByDust() {
		int dustNeeded = PlayerProfile.GetDustForWheelUnlock();
		if(UserData.Instance.GetFairyDust() >= dustNeeded) {
			UserData.Instance.AddFairyDust(-dustNeeded);

			StartCoroutine(DelayedUnlock());
			myTween.Instance.ActivateFade (unlockWheelWithDustButton.gameObject, false, 0.5f, false);
			myTween.Instance.ActivateFade (timeMessage.gameObject, false, 0.5f, false);
			PlayerProfile.ResetFreeSpinForMovesTimer();
			if(dustButton != null) {
				myTween.Instance.ActivateFade(dustButton, false, 1.6f, false);
			}
			myTween.Instance.ActivateFade(defaultButton.gameObject, false, 0f, false);
		} else {
			Vector3 storeOriginalPos = Vector3.zero;
			StoreMenu store = null;
			
			if(Application.internetReachability == NetworkReachability.NotReachable) {
				Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32), null, "DimingMask", 0, 3f);
				return;
			}
			
			if(!InAppPurchase.Instance.IsInAppPurchaseEnabled()) {
				Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22), null, "DimingMask", 0, 3f);
				return;
			}
			
			if(!InAppPurchase.Instance.IsProductListReceived()) {
				Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32), null, "DimingMask", 0, 3f);
				return;
			}

			// When the store closes, it moves back to its saved position and buys the spin again
			// if the player now has enough dust. The handler reads storeOriginalPos as assigned
			// after ShowStoreMenu returns.
			store = Singleton<UIManager>.Instance.ShowStoreMenu(delegate() {
				store.transform.position = storeOriginalPos;

				if(UserData.Instance.GetFairyDust() >= dustNeeded) {
					UnlockWheelByDust();
				}
				
				if(dustButton != null) {
					dustButton.GetComponent<Anchor>().offset.y = -3f;
				}
				return;
			}, StoreMenu.TAB_DUST, false, dustNeeded, true, true);
			
			storeOriginalPos = store.transform.position;
			// The store is shifted 70 units along Vector3.back while it is open over the wheel.
			if(store != null) store.transform.position += Vector3.back * 70;

			if(dustButton != null) {
				dustButton.GetComponent<Anchor>().offset.y = -1.5f;
			}
		}
	}
	
	IEnumerator ShowDelayedWinWindow() {
		yield return new WaitForSeconds(1.2f);
		YouWonFairyDust wnd = Singleton<UIManager>.Instance.ShowWindow<YouWonFairyDust>(null);
	}
	
	void StylizeVideoButton() {
	
		// In free-moves mode the first label is retitled, raised to y 0.12 and enlarged by 1.2,
		// and the second label is cleared.
		if(wheelMode == WheelMode.WheelModeFreeSpinForFreeMoves) {
			TextMesh[] texts = playVideoButton.GetComponentsInChildren<TextMesh>();
			if(texts.Length == 2) {
				texts[0].text = Locale.GetString("FREE_MOVES_CLONE");
				Vector3 pos = texts[0].transform.localPosition;
				texts[0].transform.localPosition = new Vector3(pos.x, 0.12f, pos.z);
				texts[0].transform.localScale = Vector3.one * 1.2f;
				texts[1].text = string.Empty;
				
			}
		}
	}
	
	/// <summary>
	/// Turns on every child whose name matches the active holiday's decorator, except the four gold
	/// branch names, which stay off. If the holiday disables evolution, every child named Evolution
	/// is hidden.
	/// </summary>
	public override void SetHollyDayFluff ()
	{
		HollidaysManager.Holliday holiday = HollidaysManager.Instance.GetFirstActiveHollyday();
		
		if(holiday != null)
        {
			Transform[] children = GetComponentsInChildren<Transform>(true);
			
            if(holiday.window_decorator_name != null) {
                for(int i = 0; i < children.Length; i++) {
                	Transform t = children[i];
                    if(t.gameObject.name == holiday.window_decorator_name) {
                        t.gameObject.SetActive(true);
						
						if(t.gameObject.name == "GoldBranch1")
                        {
                            t.gameObject.SetActive(false);
                        }
						if(t.gameObject.name == "GoldBranch2")
                        {
                            t.gameObject.SetActive(false);
                        }
						if(t.gameObject.name == "GoldBranch3")
                        {
                            t.gameObject.SetActive(false);
                        }
						if(t.gameObject.name == "GoldBranch4")
                        {
                            t.gameObject.SetActive(false);
                        }
						
						if(holiday.disable_window_evolution) {
                        	for(int j = 0; j < children.Length; j++) {
                            	Transform t2 = children[j];
								if(t2.gameObject.name == "Evolution")
                            	{
                                	t2.gameObject.SetActive(false);
                            	}
							}
						}
						
                    }
                }
            }
			
        }
	}
}
