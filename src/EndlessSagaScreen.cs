/*
 * Drives the endless saga map screen on top of SagaScreenBase. Start builds the map's background
 * sprites and level markers from two JSON files, then SagaScreenPostStart records the stage, wires
 * the SagaMenu buttons, fills the level list and clamps or unlocks the player's progress against
 * the number of markers. Button handlers open windows, and most of them set isLoading until the
 * window's callback clears it. SwitchSaga and SwitchEndlessSaga change UserData's level stage and
 * either load another scene or play the chapter wipe in ChapterTransition. After a transition or
 * an unlock, _CheckHiddenLevels and UnhideLevels reveal levels that had been hidden.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EndlessSagaScreen : SagaScreenBase {

	/// <summary>
	/// PlayerPrefs key that SwitchSaga writes with the chapter it jumps to.
	/// </summary>
	public const string LAST_CHAPTER = "LastChapterPlayed";
	/// <summary>
	/// PlayerPrefs key set to 1 the first time the player's unlocked level is raised from 0.
	/// </summary>
	public const string ENDLESS_LAST_LEVEL = "EndlessLastLevelPlayed";
	
	public AnniversarySagaScreen anniversarySagaScreen;
	public bool mustShowPumpkinExplosion;
	/// <summary>
	/// Written by _CheckHiddenLevels and read by UnhideLevels as the first level to reveal from.
	/// </summary>
	public int previousFirstHiddenLevel;
	[SerializeField] private Transform _levelsRoot;
	[SerializeField] private Transform _backgroundRoot;

	[NonSerialized]
	private float endlessSagaT = -1f;
	
	/// <summary>
	/// Number of level icons on the map, taken from the populated LevelList; OnNextLevelTransition
	/// compares unlocked levels against it.
	/// </summary>
	private int lastLevelNum = -1;

	protected override void SagaScreenPostStart() {
		base.SagaScreenPostStart();
		
		isLoading = false;
		
		// Records the stage as it stands before the SetLevelsStage call two lines below overwrites
		// it.
		PlayerPrefs.SetInt("LastNormalSaga", (int)UserData.Instance.GetLevelsStage());

		UserData.Instance.SetLevelsStage(UserData.LevelStage.EndlessSaga);
		PlayerPrefs.SetString(LAST_SAGA_TYPE, GetType().ToString());
		
		// First visit, with nothing unlocked: level 1 is unlocked and saved, and the unlock
		// animation is flagged.
		if(UserData.Instance.lastLevelUnlocked == 0) {
			UserData.Instance.lastLevelUnlocked = 1;
			UserData.Instance.Save();
			GlobalVars.unlockNextLevelAnim = true;
			PlayerPrefs.SetInt(ENDLESS_LAST_LEVEL, 1);
		}
		
		ShowSagaMenu();
		
		levels.SelectActiveChapter(-1);
		
		LevelList levelList = levels.GetLevelList();
		levelList.PopulateLevelList(sagaEnabled);
		levelList.UpdateLevelListVisuals();
		// The count is taken after PopulateLevelList. For example, 120 icons with 125 levels
		// unlocked takes the branch below: the message is shown and the count is clamped to 120.
		lastLevelNum = levelList.icons.Count;
		
		CenterOnLastLevel();
		
		if (sagaEnabled) {
			// Unlocked beyond the last level on the map: the player is told the map has ended and
			// the count is clamped to the map's size. The loading overlay is then removed and the
			// server time requested, as below.
			if (UserData.Instance.lastLevelUnlocked > lastLevelNum) {
				Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString ("ENDING_MESSAGE", 32), 4f, null);
				UserData.Instance.lastLevelUnlocked = lastLevelNum;
				GlobalVars.unlockNextLevelAnim = false;
			}
			else {
				// Runs only while progress still fits on the map.
				levels.GetLevelList().UnlockLevel();
			}
		}
		
		MainController.Instance.RemoveLoadingOverlay(delegate {}, 0f);
		
		HttpServerTime.Instance.RequestServerTime();
	}
	
	protected void ShowSagaMenu ()
	{
		// Takes the SagaMenu that is in the scene and hooks every button handler onto it; each
		// handler checks this screen's flags before acting.
		menu = (SagaMenu)FindObjectOfType(typeof(SagaMenu));
		
		anniversarySagaScreen.SetupAnniversaryButton(menu);

		menu.main_screen = this;
		menu.buttonOptions.OnPress += ShowOptionsMenu;
		menu.buttonUnlockNext.OnPress += OnUnlockNext;
		menu.buttonCourage.OnPress += ShowRewardsInfo;
		menu.buttonLives.OnPress += ShowLivesShopWindow;
		menu.buttonDailySpin.OnPress += ShowDailySpinWindow2;
		menu.buttonFairyDust.OnPress += ShowFairyDustWindow;
		// Stored on the base class as buttonDust so it can be used there.
		buttonDust = menu.buttonFairyDust;
		menu.buttonPromo.OnPress += ShowPromoShopWindowButton;
		menu.buttonDynamicSale.OnPress += ShowDynamicSale;
		menu.theBallButton.OnPress += SwitchSaga;
		menu.endlessSagaButton.OnPress += SwitchEndlessSaga;
		menu.anniversaryButton.OnPress += SwitchAnniversarySaga;
		menu.SwitchDailySpinButton(-1);
		menu.UpdateBallEndLessAnniversaryButtons(true);
		
		// Fires when the level list finishes moving to the next level; see OnNextLevelTransition.
		levels.GetLevelList().OnNextLevelTransition += OnNextLevelTransition;
	}
	
	public void ShowDailySpinWindow2()
	{
		// Set before the coroutine starts, so ShowRewardsInfo refuses to open while the wheel is
		// up.
		showWheel = true;
		StartCoroutine (_ShowDailySpinWindow2());
	}
	
	protected void ShowOptionsMenu() {
		if (!dust_tutorial && !isDoingShoeAnimation){
			// Stays true until the options window's close callback runs.
			isLoading = true;
		
			Singleton<UIManager>.Instance.ShowWindow<OptionsMenu2>(delegate() {
				isLoading = false;
			});
		}
	}
	
	public override void OnUnlockNext() {
		// Allowed while either the unlocked level or the user's first hidden level is below
		// MAX_LEVELS, and only when no unlock animation is already running.
		if((UserData.Instance.lastLevelUnlocked < UserData.MAX_LEVELS) || 
			UserData.Instance.GetFirstHiddenLevel() < UserData.MAX_LEVELS) {
			if(GlobalVars.unlockNextLevelAnim == false) {
			
				Singleton<UIManager>.Instance.ShowInteractiveWindow<UnlockLevel>(null, delegate() {
					// Once the unlock window completes, the list is rebuilt first so that
					// CheckHiddenLevels and UnlockLevel see the new progress.
					levels.GetLevelList().PopulateLevelList(sagaEnabled);
					levels.GetLevelList().UpdateLevelListVisuals();
		
					CheckHiddenLevels();
					
					levels.GetLevelList().UnlockLevel();
				});
			}
		}
	}
	
	public void ShowRewardsInfo() {
		// Blocked while the wheel, an unlock animation, the dust tutorial or the shoe animation is
		// in progress.
		if(showWheel == false &&
			GlobalVars.unlockNextLevelAnim == false &&
			dust_tutorial == false && !isDoingShoeAnimation) {
			isLoading = true;
		
			RewardInfo ri = Singleton<UIManager>.Instance.ShowInteractiveWindow<RewardInfo>(delegate() {
					isLoading = false;
				}, delegate() {
					isLoading = false;
				});
			// ActiveChapterNo is zero-based, and the window receives a one-based chapter.
			ri.chapter = levels.ActiveChapterNo + 1;
		}
	}
	
	public override void OnChapter(int chapter) {
	}
	public override void OnNextChapter() {
	}
	
	public override void OnNextLevelTransition() {
		// Read before the overlay check, but the current level is set only when no loading overlay
		// is visible.
		int level = UserData.Instance.lastLevelUnlocked;
		
		// don't update level if in loading overlay
		if (MainController.Instance.loadingOverlay.visible) {
			return;
		}
		
		LevelManager.SetCurrentLevel(level, levelType);

		// The play prompt appears only for a level that exists on the map, while teaiInchisDinIcs
		// is false and the player has at least one life. For example, with 120 markers, level 120
		// gets the prompt and level 121 gets the ending message below.
		if (level <= lastLevelNum && !Singleton<UIManager>.Instance.teaiInchisDinIcs && UserData.Instance.GetLives() > 0) {
			Singleton<UIManager>.Instance.teaiInchisDinIcs = false;
			isLoading = true;
			Singleton<UIManager>.Instance.ShowLevelPrompt(delegate() {
				StartLevel(level);
			}, delegate() {
				isLoading = false;
			}, level);
		}
		
		if (level > lastLevelNum) {
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString ("ENDING_MESSAGE", 32), 4f, null);		
		}
	}
	public override void OnPrevChapter() {
	}
	
	protected override void SwitchEndlessSaga() {
		// Shares endlessSagaT with SwitchSaga, so a recent switch of either kind blocks this one.
		if(endlessSagaT != -1f) {
			if(Time.time - endlessSagaT < 200.0f) {
				return;
			}
		} else {
			endlessSagaT = Time.time;
		}
		
		menu.HideButtons();
		menu.EnableButtons(false);
		
		// From the Anniversary stage this reloads the EndlessSaga scene; from any other stage it
		// goes to Normal and loads the "saga" scene.
		if(UserData.Instance.GetLevelsStage() == UserData.LevelStage.Anniversary) {
			UserData.Instance.SetLevelsStage(UserData.LevelStage.EndlessSaga);
			
			MainController.Instance.StartSceneTransition("EndlessSaga");
		} else {
			UserData.Instance.SetLevelsStage(UserData.LevelStage.Normal);
			
			MainController.Instance.StartSceneTransition("saga");
		}
		
		endlessSagaT = Time.time;
	}
	
	protected override void SwitchSaga() {

		// When the saga is disabled or the shoe animation is running, the else branch switches to
		// the anniversary saga instead. That branch does no timer check but still stamps
		// endlessSagaT at the end.
		if (sagaEnabled && !isDoingShoeAnimation){
			if(endlessSagaT != -1f) {
				if(Time.time - endlessSagaT < 200.0f) {
					return;
				}
			} else {
				endlessSagaT = Time.time;
			}
			
			menu.EnableButtons(false);
			
			UserData.LevelStage newLevelStage;
			// Compares the stage's numeric value: 0 moves to Ball and anything else moves back to
			// Normal.
			if((int)UserData.Instance.GetLevelsStage() == 0) {
				newLevelStage = UserData.LevelStage.Ball;
			} else {
				newLevelStage = UserData.LevelStage.Normal;
			}
			UserData.Instance.SetLevelsStage(newLevelStage);
			if (newLevelStage == UserData.LevelStage.Ball) {
				// Both screens get the flag so that neither accepts input until ShoeGlowBurst
				// clears it.
				isDoingShoeAnimation = true;
				anniversarySagaScreen.isDoingShoeAnimation = true;
			}

			// unlock level 311
			if (UserData.Instance.lastLevelUnlocked < 311 && newLevelStage == UserData.LevelStage.Ball) {
				UserData.Instance.lastLevelUnlocked = 311;
				UserData.Instance.Save ();
			}
			
			// Holds the chapter wipe back until the shoe animation is nearly over: 5.1 s if the
			// player has reached 311 before, otherwise 9.1 s. ShoeGlowBurst's white flash comes at
			// 4.65 s or 8.65 s, so the wipe starts 0.45 s after it.
			float extra_delay = 0.0f;
			if (newLevelStage == UserData.LevelStage.Ball) {
				StartCoroutine(ShoeGlowBurst());
				if (UserData.Instance.getMaxLastLevelUnlocked() >= 311) {// did you excess 311?
					extra_delay = 5.0f + 0.1f;				
				} else {
					extra_delay = 9.0f + 0.1f;
				}
			}

			int chapter = levels.GetLastUnlockedChapter();
			// Keeps the chapter inside the target stage: Normal uses chapters below 11 and Ball
			// starts at 11. For example, a last unlocked chapter of 4 becomes 11 when switching to
			// Ball, and 13 becomes 0 when switching back to Normal.
			if (newLevelStage == UserData.LevelStage.Normal && chapter >= 11) {
				chapter = 0;
			}
			if (newLevelStage == UserData.LevelStage.Ball && chapter < 11) {
				chapter = 11;
			}

			if (GlobalVars.ball_just_purchased) {
				// A fresh purchase always shows the congratulations popup, and the flag is
				// consumed so that it shows once. The noWaits argument is true only for the Ball
				// switch, since extra_delay is then above 1.
				StartCoroutine(ChapterTransition(chapter, extra_delay, extra_delay > 1.0f, true));
				GlobalVars.ball_just_purchased = false;
			}
			else {
				StartCoroutine(ChapterTransition(chapter, extra_delay, extra_delay > 1.0f, GlobalVars.force_ball_anim));
			}
			PlayerPrefs.SetInt(LAST_CHAPTER, chapter);
			// Stores the stage after the switch, unlike the same key in SagaScreenPostStart.
			PlayerPrefs.SetInt("LastNormalSaga", (int)UserData.Instance.GetLevelsStage());
		}
		else {
			SwitchAnniversarySaga();
			anniversarySagaScreen.SwitchAnniversarySaga();

		}
		endlessSagaT = Time.time;
	}
	
	/// <summary>
	/// Steps one chapter forward or back with a shader wipe. It copies the current map sprites and
	/// effect into the transition images, moves the chapter, rebuilds the level list, and then
	/// animates _time from 0 to about 2 over about 30 steps of 1/30 s.
	/// </summary>
	IEnumerator ChapterTransition(bool prev) {
		HideFGMArrow();
		SagaMenu menu = (SagaMenu) FindObjectOfType(typeof(SagaMenu));

		levels.GetLevelList().FadeButtons();

		yield return new WaitForSeconds(0.01f);

		menu.HideButtons();
		
		sagaMap.transitionTopImage.sprite = sagaMap.topImage.sprite;
		sagaMap.transitionBottomImage.sprite = sagaMap.bottomImage.sprite;
		
		sagaMap.transitionTopImage.material.SetFloat("_EffectAmount", sagaMap.topImage.material.GetFloat("_EffectAmount"));
		sagaMap.transitionBottomImage.material.SetFloat("_EffectAmount", sagaMap.bottomImage.material.GetFloat("_EffectAmount"));
		
		yield return new WaitForSeconds(0.5f);
		Singleton<UIInputManager>.Instance.DisableScreenRotation();
		sagaMap.transitionTopImage.enabled = true;
		sagaMap.transitionBottomImage.enabled = true;
		
		sagaMap.transitionTopImage.transform.parent.transform.position = sagaMap.transform.position;
		sagaMap.transitionTopImage.transform.parent.transform.localScale = sagaMap.transform.localScale;
			
		// The _a_factor and _aa_factor values are swapped between directions, so the wipe runs the
		// opposite way for a previous chapter.
		if (prev) {
			levels.onPrevButton();
			sagaMap.transitionTopImage.material.SetFloat("_a_factor", 0.0f);
			sagaMap.transitionBottomImage.material.SetFloat("_a_factor", 0.0f);
			sagaMap.transitionTopImage.material.SetFloat("_aa_factor", 1.0f);	
			sagaMap.transitionBottomImage.material.SetFloat("_aa_factor", 1.0f);	
		}
		else {
			levels.onNextButton();
			sagaMap.transitionTopImage.material.SetFloat("_a_factor", 1.0f);
			sagaMap.transitionBottomImage.material.SetFloat("_a_factor", 1.0f);	
			sagaMap.transitionTopImage.material.SetFloat("_aa_factor", 0.0f);
			sagaMap.transitionBottomImage.material.SetFloat("_aa_factor", 0.0f);	
		}

		GameObject extra_stuff = null;
		// A chapter past the last unlocked one gets _EffectAmount 1, and its ExtraStuff object is
		// kept hidden.
		if (levels.ActiveChapterNo <= levels.GetLastUnlockedChapter()) {
			sagaMap.topImage.material.SetFloat("_EffectAmount", 0.0f);
			sagaMap.bottomImage.material.SetFloat("_EffectAmount", 0.0f);
		}
		else {
			sagaMap.topImage.material.SetFloat("_EffectAmount", 1.0f);
			sagaMap.bottomImage.material.SetFloat("_EffectAmount", 1.0f);
			extra_stuff = GameObject.Find ("ExtraStuff");
		}

		sagaMap.transitionTopImage.material.SetFloat("_dx", 0.0f);
		sagaMap.transitionBottomImage.material.SetFloat("_dx", 0.0f);

		sagaMap.transitionTopImage.material.SetFloat("_dy", 1.0f);
		sagaMap.transitionBottomImage.material.SetFloat("_dy", 0.0f);

		LevelList levelList = levels.GetLevelList();
		levelList.PopulateLevelList(sagaEnabled);
		levelList.UpdateLevelListVisuals();

		CheckHiddenLevels();

		// The list is rebuilt before the zoom-out and the centring, so CenterOnLastLevel sees the
		// new chapter's icons.
		sagaMap.Zoom(sagaMap.zoomMin);
		
		CenterOnLastLevel();
		
		menu.HideButtons();
		
		float time = 0.0f;
		sagaMap.transitionTopImage.material.SetFloat("_time", time);
		sagaMap.transitionBottomImage.material.SetFloat("_time", time);
		float timestep = 0.033333335f;
		
		// The ExtraStuff object is looked up again on every step and deactivated, so it stays off
		// if it only turns up after the chapter change.
		if (levels.ActiveChapterNo > levels.GetLastUnlockedChapter()) {
			if (extra_stuff == null) {
				extra_stuff = GameObject.Find("ExtraStuff");
			}
		}
		if (extra_stuff != null) {
			extra_stuff.SetActive(false);
		}
		
		while (time < 1.0f) {
			
			if (levels.ActiveChapterNo > levels.GetLastUnlockedChapter()) {
				if (extra_stuff == null) {
					extra_stuff = GameObject.Find("ExtraStuff");
				}
			}
			if (extra_stuff != null) {
				extra_stuff.SetActive(false);
			}
			time += timestep;
			sagaMap.transitionTopImage.material.SetFloat("_time", time*2);
			sagaMap.transitionBottomImage.material.SetFloat("_time", time*2);
			yield return new WaitForSeconds(timestep);
		}
		
		sagaMap.transitionTopImage.enabled = false;
		sagaMap.transitionBottomImage.enabled = false;
		Singleton<UIInputManager>.Instance.EnableScreenRotation();

		menu.ShowButtons(false, false, true);
		
		SetChapterButtons(true);
		
		levels.GetLevelList().UpdateMapAvatars();

		ShowFGMArrow();
		
		isLoading = false;
		
		RescalechapterButtons(levels.ActiveChapterNo);
		// RewardCheck gets the one-based chapter and whether the stage is Ball. When it reports a
		// reward, the window opens with should_show_anim off, so no unlock animation follows it.
		if (RewardManager.Instance.RewardCheck(levels.ActiveChapterNo + 1, UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball)) {
			should_show_anim = false;
			ShowRewardWindow();
		}
	}
	
	
	/// <summary>
	/// Jumps straight to a given chapter, with the same wipe as the stepping version. The delay
	/// runs first. noWaits drops the 0.01 s pause and every per-step wait, so the wipe loop
	/// finishes within one frame while the 0.5 s pause still applies. show_ball ends with the
	/// congratulations popup and a prompt for level 311.
	/// </summary>
	IEnumerator ChapterTransition(int chapter, float delay = 0.0f, bool noWaits = false, bool show_ball = false) {
		if (delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}

		HideFGMArrow();
		SagaMenu menu = (SagaMenu) FindObjectOfType(typeof(SagaMenu));

		levels.GetLevelList().FadeButtons();

		if (!noWaits) {
			yield return new WaitForSeconds(0.01f);
		}

		menu.HideButtons();
		
		sagaMap.transitionTopImage.sprite = sagaMap.topImage.sprite;
		sagaMap.transitionBottomImage.sprite = sagaMap.bottomImage.sprite;
		
		sagaMap.transitionTopImage.material.SetFloat("_EffectAmount", sagaMap.topImage.material.GetFloat("_EffectAmount"));
		sagaMap.transitionBottomImage.material.SetFloat("_EffectAmount", sagaMap.bottomImage.material.GetFloat("_EffectAmount"));
		
		yield return new WaitForSeconds(0.5f);
		
		Singleton<UIInputManager>.Instance.DisableScreenRotation();
		sagaMap.transitionTopImage.enabled = true;
		sagaMap.transitionBottomImage.enabled = true;
		
		sagaMap.transitionTopImage.transform.parent.transform.position = sagaMap.transform.position;
		sagaMap.transitionTopImage.transform.parent.transform.localScale = sagaMap.transform.localScale;
		
		// Compared before the jump, while ActiveChapterNo is still the chapter left.
		bool prev = chapter <= levels.ActiveChapterNo;

		levels.JumpToChapter(chapter);

		if (prev) {
			sagaMap.transitionTopImage.material.SetFloat("_a_factor", 0.0f);
			sagaMap.transitionBottomImage.material.SetFloat("_a_factor", 0.0f);
			sagaMap.transitionTopImage.material.SetFloat("_aa_factor", 1.0f);	
			sagaMap.transitionBottomImage.material.SetFloat("_aa_factor", 1.0f);	
		}
		else {
			sagaMap.transitionTopImage.material.SetFloat("_a_factor", 1.0f);
			sagaMap.transitionBottomImage.material.SetFloat("_a_factor", 1.0f);	
			sagaMap.transitionTopImage.material.SetFloat("_aa_factor", 0.0f);
			sagaMap.transitionBottomImage.material.SetFloat("_aa_factor", 0.0f);	
		}

		GameObject extra_stuff = null;
		if (levels.ActiveChapterNo <= levels.GetLastUnlockedChapter()) {
			sagaMap.topImage.material.SetFloat("_EffectAmount", 0.0f);
			sagaMap.bottomImage.material.SetFloat("_EffectAmount", 0.0f);
		}
		else {
			sagaMap.topImage.material.SetFloat("_EffectAmount", 1.0f);
			sagaMap.bottomImage.material.SetFloat("_EffectAmount", 1.0f);
			extra_stuff = GameObject.Find ("ExtraStuff");
		}

		sagaMap.transitionTopImage.material.SetFloat("_dx", 0.0f);
		sagaMap.transitionBottomImage.material.SetFloat("_dx", 0.0f);

		sagaMap.transitionTopImage.material.SetFloat("_dy", 1.0f);
		sagaMap.transitionBottomImage.material.SetFloat("_dy", 0.0f);

		LevelList levelList = levels.GetLevelList();
		levelList.PopulateLevelList(sagaEnabled);
		levelList.UpdateLevelListVisuals();

		CheckHiddenLevels();

		sagaMap.Zoom(sagaMap.zoomMin);
		
		CenterOnLastLevel();
		
		menu.HideButtons();
		
		float time = 0.0f;
		sagaMap.transitionTopImage.material.SetFloat("_time", time);
		sagaMap.transitionBottomImage.material.SetFloat("_time", time);
		float timestep = 0.033333335f;
		
		if (levels.ActiveChapterNo > levels.GetLastUnlockedChapter()) {
			if (extra_stuff == null) {
				extra_stuff = GameObject.Find("ExtraStuff");
			}
		}
		if (extra_stuff != null) {
			extra_stuff.SetActive(false);
		}
		
		while (time < 1.0f) {
			
			if (levels.ActiveChapterNo > levels.GetLastUnlockedChapter()) {
				if (extra_stuff == null) {
					extra_stuff = GameObject.Find("ExtraStuff");
				}
			}
			if (extra_stuff != null) {
				extra_stuff.SetActive(false);
			}
			time += timestep;
			sagaMap.transitionTopImage.material.SetFloat("_time", time*2);
			sagaMap.transitionBottomImage.material.SetFloat("_time", time*2);
			if (!noWaits) {
				yield return new WaitForSeconds(timestep);
			}
		}
		
		sagaMap.transitionTopImage.enabled = false;
		sagaMap.transitionBottomImage.enabled = false;
		Singleton<UIInputManager>.Instance.EnableScreenRotation();

		menu.ShowButtons(false, false, true);
		
		SetChapterButtons(true);
		
		menu.ScrollChapterButtonIntoPosition();

		levels.GetLevelList().UpdateMapAvatars();
		
		menu.SwitchDailySpinButton(-1);

		ShowFGMArrow();
		
		isLoading = false;
		// Rescales using the requested chapter rather than reading ActiveChapterNo back.
		RescalechapterButtons(chapter);
		if (RewardManager.Instance.RewardCheck(levels.ActiveChapterNo + 1, UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball)) {
			should_show_anim = false;
			ShowRewardWindow();
		}

		menu.EnableButtons();
		// isLoading is set again here and cleared only by the level prompt's cancel callback.
		if (show_ball) {
			isLoading = true;
			yield return new WaitForSeconds(1.5f);

			//popup ball unlocked here!
			TheBallCongrats msg = Singleton<UIManager>.Instance.ShowWindow<TheBallCongrats>(delegate() {
					int level = 311;
					LevelManager.SetCurrentLevel(level, levelType);
					Singleton<UIManager>.Instance.ShowLevelPrompt(delegate() {
						StartLevel(level);
					}, delegate() {
						isLoading = false;
					}, level);
				});
		}
	}
	
	public void CheckHiddenLevels() {
		StartCoroutine(_CheckHiddenLevels());
	}
	/// <summary>
	/// Reveals levels once the hidden-level timer has run out. When the remaining time is negative,
	/// the config value is reset to "0". A null config value skips everything, and an unparsable
	/// one ends the coroutine without touching UserData.
	/// </summary>
	IEnumerator _CheckHiddenLevels() {
		mustShowPumpkinExplosion = false;
		
		TimeSpan timeSpan = PlayerProfile.TimeTillLevelsUnlock();	
		if(timeSpan.TotalSeconds < 0) {
			MainController.Instance.SetConfigValue("FirstHiddenLevel", "0");
		}
		
		string firstHiddenLevelStr = MainController.Instance.GetConfigValue("FirstHiddenLevel");
		
		if(firstHiddenLevelStr != null) {
			int firstHiddenLevel = 0;
			if(int.TryParse(firstHiddenLevelStr, out firstHiddenLevel) == false) {
				yield break;
			}
			
			// A config value of 0 while the user still has a hidden level means the levels should
			// be revealed. The level number is stored in previousFirstHiddenLevel after a 1.5 s
			// wait.
			if(firstHiddenLevel == 0) {
				if(UserData.Instance.GetFirstHiddenLevel() > 0) {
					yield return new WaitForSeconds(1.5f);
					int fh = UserData.Instance.GetFirstHiddenLevel();
					previousFirstHiddenLevel = fh;
					
					bool allFilesExists = false;
					int lastIndex = levels.GetLevelList().GetLastLevelIndex();
					if(lastIndex < fh) {
						yield break;
					}
					// Every level file from fh up to, but not including, the last index must
					// exist. For example, fh=50 and lastIndex=55 checks levels 50 to 54. When fh
					// equals lastIndex the loop never runs, allFilesExists stays false, and
					// nothing is revealed.
					for(int i=fh; i<lastIndex; i++) {
						allFilesExists = true;
						if(LevelManager.LevelExists(i) == false) {
							allFilesExists = false;
							break;
						}
					}
					if(!allFilesExists) {
						yield break;
					}
					mustShowPumpkinExplosion = true;
				}
			}
			// Reached only when no early break happened. A value of 0 clears the user's hidden
			// level.
			UserData.Instance.SetFirstHiddenLevel(firstHiddenLevel);
		}
		if(mustShowPumpkinExplosion) {
			StartCoroutine(UnhideLevels());
		}
	}
	
	/// <summary>
	/// Animates the newly revealed icons. Icon positions come from levelNum minus the first icon's
	/// levelNum, so icons must not be empty. The first loop shrinks and hides every icon after
	/// previousFirstHiddenLevel at once. The second loop then marks the current level and grows and
	/// fades each icon back in, one every 0.1 s. For example, with icons starting at level 1 and
	/// previousFirstHiddenLevel 50, the reveal starts at icon index 50 (level 51). Either loop
	/// stops at the first level that has no icon.
	/// </summary>
	IEnumerator UnhideLevels() {
		isLoading = true;

		LevelList ll = levels.GetLevelList();
		for(int i=previousFirstHiddenLevel+1; i<=ll.GetLastLevelIndex(); i++) {
			int index = i - ll.icons[0].levelNum;
			if(index < 0 || index > ll.icons.Count-1) {
				break;
			}
			LevelIcon icon = ll.icons[index];
			
			LeanTween.alpha(icon.gameObject, 0 /*targetAlpha*/, 0.0001f /*duration*/);
			LeanTween.scale(icon.gameObject, Vector3.one*0.00001f, 0.0001f /*duration*/);
		}
		for(int i=previousFirstHiddenLevel; i<=ll.GetLastLevelIndex(); i++) {
			int index = i - ll.icons[0].levelNum;
			if(index < 0 || index > ll.icons.Count-1) {
				break;
			}
			LevelIcon icon = ll.icons[index];
			if(icon.levelNum == UserData.Instance.lastLevelUnlocked) {
				icon.GetComponent<SpriteRenderer>().sprite = ll.currentlevelIcon;  //markers
			}
			if (i > previousFirstHiddenLevel) {
				LeanTween.alpha(icon.gameObject, 1 /*targetAlpha*/, 0.4f /*duration*/);
				LeanTween.scale(icon.gameObject, Vector3.one, 0.2f /*duration*/);
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		isLoading = false;
	}
	
	protected void HideFGMArrow() {
		if (sagaMap != null) {
			sagaMap.FGMArrow.SetActive(false);
		}
	}
	
	public void ShowRewardWindow() {	
		// The reward window's callback is the only place this flag is set or read.
		bool showLives = false;
		isLoading = true;
		Singleton<UIManager>.Instance.ShowWindow<CouragePinRewards>(delegate() {
			// Carries should_show_anim over to the global flag, which is also what runs the unlock
			// animations.
			GlobalVars.unlockNextLevelAnim = should_show_anim;
			if(GlobalVars.unlockNextLevelAnim) {
				levels.GetLevelList().TryUnlockAnims(false);
			}
			// The lives shop opens only when the player has no lives and no unlock animation is
			// about to play. On that path isLoading is left to the shop window.
			if(UserData.Instance.GetLives() <= 0 && GlobalVars.unlockNextLevelAnim == false) {
				showLives = true;
			}
			if(showLives) {
				ShowLivesShopWindow();
			} else {
				isLoading = false;
			}
		});
		
	}


	/// <summary>
	/// Plays the slipper reveal that accompanies the switch to Ball. The slipper pops in at 0.3 s,
	/// flies to the centre and grows while spinning, and then bursts to scale 15 behind a white
	/// flash. isDoingShoeAnimation is cleared 7.25 s after the start, or 11.25 s for a player who
	/// has not reached level 311, and the flash is destroyed 4 s after that.
	/// </summary>
	IEnumerator ShoeGlowBurst() {
		GameObject shoe = null;
		GameObject flash = null;
		
		shoe = Instantiate(Resources.Load<GameObject>("Prefabs/splipper"));
		flash = Instantiate(Resources.Load<GameObject>("Prefabs/WhiteFlash"));
		
		flash.SetActive(false);
		shoe.SetActive(true);

		Singleton<myTween>.Instance.FadeEmissive(shoe.gameObject, Vector3.zero, 0, 0);
		
		Transform dust = shoe.transform.Find("slipper/pixie_dust_slipper");

		Singleton<myTween>.Instance.ActivateParticleSystemDirect(shoe, false);
		// The particle children stay off until the pop-in scale tween completes.
		ParticleSystem[] dustFX = shoe.transform.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem ps in dustFX) {
			ps.gameObject.SetActive(false);
		}

		// Starts just in front of the ball button, slightly above it, at a near-zero scale.
		shoe.transform.position = menu.theBallButton.transform.position - Vector3.forward*10.0f + Vector3.up*0.2f;
		shoe.transform.localScale = Vector3.one*0.001f;
		// rotation is a copy, so the new one is set whole.
		shoe.transform.Find("slipper").rotation = Quaternion.Euler(270, 180, 0);
		shoe.GetComponentInChildren<RotateMe>().enabled = false;
		shoe.GetComponentInChildren<RotateMe>().interpolate = true;

		yield return new WaitForSeconds(0.3f);

		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.slipper_appear);
		LeanTween.scale(shoe, Vector3.one * 0.65f, 0.75f).setEase(LeanTweenType.easeOutBack).setOnComplete(delegate() {
			foreach (ParticleSystem ps in dustFX) {
				ps.gameObject.SetActive(true);
			}
		});
		
		Singleton<myTween>.Instance.ActivateParticleSystem(shoe, true, 0.2f, 0.5f);

		menu.HideButtons();
		
		yield return new WaitForSeconds(0.85f);
		
		shoe.GetComponentInChildren<RotateMe>().enabled = true;
		shoe.GetComponentInChildren<RotateMe>().RotationSpeed = -8.0f;
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.slipper_spin);

		Vector3 dest = Vector3.zero;
		dest.z = shoe.transform.position.z;
		float dur = 1.6f;
		LeanTween.scale(shoe, Vector3.one*4.0f, dur).setEase(LeanTweenType.easeInOutBack);
		LeanTween.move(shoe, dest, dur).setEase(LeanTweenType.easeInOutBack).setOnComplete(delegate() {
			shoe.GetComponentInChildren<RotateMe>().RotationSpeed = -3.0f;
		});

		// The longer hold mirrors the 9.1 s extra_delay that SwitchSaga uses for a player below
		// level 311.
		if (UserData.Instance.getMaxLastLevelUnlocked() >= 311) {
			yield return new WaitForSeconds(3.5f);
		}
		else {
			yield return new WaitForSeconds(7.5f);
		}
		flash.SetActive(true);
		flash.transform.position = Vector3.back*40.0f;
		shoe.GetComponentInChildren<RotateMe>().RotationSpeed = -8.0f;
		
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.slipper_objective);
		LeanTween.scale(shoe, Vector3.one*15, 0.8f).setEase(LeanTweenType.easeOutBack);
		Singleton<myTween>.Instance.FadeEmissive(shoe.gameObject, Vector3.one, 0.25f, 0);
		
		yield return new WaitForSeconds(0.6f);

		Singleton<myTween>.Instance.FadeEmissive(shoe.gameObject, Vector3.zero, 0, 0);
		shoe.SetActive(false);
		Destroy(shoe);
		
		yield return new WaitForSeconds(2.0f);
		isDoingShoeAnimation = false;
		anniversarySagaScreen.isDoingShoeAnimation = false;
	
		yield return new WaitForSeconds(4.0f);
		flash.SetActive(false);
		Destroy(flash);
		
		yield return null;
	}
	
	protected override void Start() {
		// These fields and the level stage are set before base.Start() runs.
		levelType = LevelManager.LevelTypes.EndlessSaga;
		UserData.Instance.SetLevelsStage(UserData.LevelStage.EndlessSaga);
		levels.SelectActiveChapter(-1);
		allowDailySpin = true;
		
		base.Start();
		
		// An empty path means no downloaded file exists, so the Resources text asset with the same
		// base name is used instead. Empty JSON logs the problem and returns, which leaves the map
		// without backgrounds or levels.
		string filePath = OnlineContentServerManager.Instance.endlessSagaDataServerManager.GetFilePath("EndlessSaga.json");
		string JSONString = string.Empty;
		if (filePath == string.Empty) {
			filePath = "EndlessSaga";
			TextAsset jsonFile = Resources.Load(filePath) as TextAsset;
			JSONString = jsonFile.text;				
		}
		else {
			JSONString = StorageUtility.FileReadAllText(filePath);
		}
		
		if (JSONString == string.Empty) {
			Debug.Log("Cannot load texts for Endless Saga from file " + filePath);
			return;
		}
		
		SpriteObject[] spriteObjects = JsonHelper.FromJson<SpriteObject>(JSONString);
		Sprite[] sprites = Resources.LoadAll<Sprite>("EndlessSaga");
		IDictionary<string,Sprite> dictionary = new Dictionary<string,Sprite>();
		// Sprites are keyed by name. Two sprites with the same name make Dictionary.Add throw.
		foreach (Sprite s in sprites) {
			dictionary.Add(s.name, s);
		}
		
		foreach (SpriteObject o in spriteObjects) {
			GameObject instance = new GameObject();
			instance.name = o.spriteName;
			instance.AddComponent<SpriteRenderer>();
			SpriteRenderer spriteRenderer = instance.GetComponent<SpriteRenderer>();
			instance.transform.parent = _backgroundRoot;
			instance.transform.localPosition = o.position;
			instance.transform.eulerAngles = o.rotation;
			instance.transform.localScale = o.scale;
			Sprite sprite;
			// An unknown spriteName leaves sprite null, so that object is created with an empty
			// renderer.
			dictionary.TryGetValue(o.spriteName, out sprite);
			spriteRenderer.sprite = sprite;
			spriteRenderer.flipX = o.flipx;
			spriteRenderer.flipY = o.flipy;
			spriteRenderer.sortingOrder = o.orderInLayer;
		}
		
		filePath = OnlineContentServerManager.Instance.endlessSagaDataServerManager.GetFilePath("EndlessSagaLevels.json");
		JSONString = string.Empty;
		if (filePath == string.Empty) {
			filePath = "EndlessSagaLevels";
			TextAsset jsonFile = Resources.Load(filePath) as TextAsset;
			JSONString = jsonFile.text;				
		}
		else {
			JSONString = StorageUtility.FileReadAllText(filePath);
		}
		
		if (JSONString == string.Empty) {
			Debug.Log("Cannot load texts for Endless Saga Levels from file " + filePath);
			return;
		}
		
		LevelObject[] levelObjects = JsonHelper.FromJson<LevelObject>(JSONString);
		Vector3 offset = new Vector3(0, endlessSagaMap.ChapterLevelsOffset, 0);
		Vector3 offsetBackGround = new Vector3(0, endlessSagaMap.BackGroundOffset, 0);
		// The offsets are added to the roots' current positions, not assigned, and are applied
		// before the level markers are placed under _levelsRoot.
		_levelsRoot.transform.localPosition += offset;
		_backgroundRoot.transform.localPosition += offsetBackGround;
		foreach (LevelObject o in levelObjects) {
			// Each entry becomes an EndlessLevel prefab instance that carries its number and its
			// display text.
			GameObject levelInstance = Instantiate(Resources.Load("EndlessLevel") as GameObject);
			levelInstance.transform.parent = _levelsRoot;
			levelInstance.transform.localPosition = o.position;
			levelInstance.transform.eulerAngles = o.rotation;
			levelInstance.transform.localScale = o.scale;
			EndlessLevel endlessLevel = levelInstance.GetComponent<EndlessLevel>();
			endlessLevel.SetLevelIconText(o.levelNum);
			endlessLevel.SetText(o.levelNumText);
		}
	}

	public override void Update() {
		base.Update();
	}
	
	void UpdateMapAvatars() {
		// Refreshes the avatars once after the leaderboards load; the flag is cleared only when
		// the refresh actually runs, so a busy screen leaves it set for a later call.
		if (GlobalVars.leader_boards_loaded) {
			if (isLoading) {
				return;
			}
			if (GlobalVars.unlockNextLevelAnim) {
				return;
			}

			levels.GetLevelList().UpdateMapAvatars();
			GlobalVars.leader_boards_loaded = false;
		}
	}
	
	protected override void StartLevel(int levelNum) {
		base.StartLevel(levelNum);
		fgm_tutorial = false;
		Singleton<UIManager>.Instance.CloseAllWindows();
		
		// The map zoom is saved globally before the scene change to "mixedScene".
		GlobalVars.mapZoom = endlessSagaMap.zoomLevel;
		MainController.Instance.StartSceneTransition("mixedScene");
	}
	
	void ShowDynamicSale() {
		if (!GlobalVars.unlockNextLevelAnim && !isDoingShoeAnimation) {
			// A flash-sale promo takes priority and returns early; otherwise the window opens only
			// if IsDynamicSaleActive2 reports an active sale.
			PromoEntry promo = Singleton<PromoManager>.Instance.GetFirstActivePromo(true);
			if (promo != null && promo.product == InAppPurchase.Product.promoFlashSale) {
				isLoading = true;
				Singleton<UIManager>.Instance.ShowWindow<DynamicSale>(delegate() {
					isLoading = false;
				
				});			
				return;
			}


			if (UserData.Instance.IsDynamicSaleActive2()) {
				isLoading = true;
				Singleton<UIManager>.Instance.ShowWindow<DynamicSale>(delegate() {
					isLoading = false;
				
				});			
			}
		}
	}
	
	public override void SetEnableSaga(bool enabled = true)
	{
		if (enabled) {
			UserData.Instance.SetLevelsStage(UserData.LevelStage.EndlessSaga);
		}
		else {
			// When disabled, this screen hands over to the anniversary screen's logic object. If
			// that object is missing, nothing happens.
			GameObject go = GameObject.Find("AnniversarySagaScreenLogic");
			if (go != null) {
				SagaScreenBase screen = go.GetComponent<SagaScreenBase>();
				StartCoroutine(SagaTransition(this, screen));
			}
		}
	}
	
	protected override void EndSagaTransition(bool enableSaga = true) {
		base.EndSagaTransition(enableSaga);
		// Calls the base version directly, not this override, so ending a transition does not
		// start a new SagaTransition.
		base.SetEnableSaga(enableSaga);
	}
}
