using UnityEngine;

/// <summary>
/// Map controller of the anniversary event, on the object "AnniversarySagaScreenLogic" beside the
/// normal or endless saga screen. The other screen hands the map over to it (SagaTransition) when
/// the player presses the menu's anniversary button, and takes it back through the same button or
/// SwitchSaga. The event's map has a single chapter, and its levels keep their own progress (the
/// Anniversary level stage). The event runs only when eventActive is set in the scene; otherwise
/// the button stays hidden, the screen stays switched off and leaves the input to the other screen.
/// </summary>
public class AnniversarySagaScreen : SagaScreenBase
{
	/// <summary>
	/// Set in the scene while the event runs and its chapter is present.
	/// </summary>
	public bool eventActive = false;

	/// <summary>
	/// Starts switched on only when an event level was the last one played (the other screen has
	/// handed the map over in its Start), and then takes the event's level stage as the button's
	/// switch does; otherwise off: LateUpdate then leaves UIInputManager to the screen in charge,
	/// and LevelPlay reads IsSagaEnabled() as false. Without the event
	/// nothing is loaded; Update stays idle because isLoading, set in Awake, is never cleared.
	/// </summary>
	protected override void Start()
	{
		sagaEnabled = eventActive && PlayerPrefs.GetString(LAST_SAGA_TYPE) == GetType().ToString();
		if (sagaMap)
			sagaMap.gameObject.SetActive(sagaEnabled);
		if (sagaEnabled)
			SetEnableSaga();

		if (eventActive)
			base.Start();
	}

	/// <summary>
	/// Called by the other screen when it shows its menu, which this screen then shares while the
	/// event runs (the menu shows the anniversary button only then). A press switches this screen
	/// first (it takes the event's level stage), then the other screen hands the map over.
	/// </summary>
	public void SetupAnniversaryButton(SagaMenu menu)
	{
		if (menu == null || menu.anniversaryButton == null || !eventActive)
			return;

		this.menu = menu;
		menu.anniversaryButton.OnPress += SwitchAnniversarySaga;
	}

	/// <summary>
	/// Loads the event's only chapter and its level list, switched off until the player opens it.
	/// </summary>
	protected override void SagaScreenPostStart()
	{
		base.SagaScreenPostStart();

		levels.SelectActiveChapter(0);
		levels.GetLevelList().PopulateLevelList(sagaEnabled);
		levels.GetLevelList().UpdateLevelListVisuals();
		levels.GetLevelList().OnNextLevelTransition += OnNextLevelTransition;
		CenterOnLastLevel();
		// While switched off, Update stays idle (no map input, no popups of its own).
		isLoading = !sagaEnabled;
	}

	/// <summary>
	/// Turning on marks the event as the current level stage. Turning off hands the map back to
	/// the other saga screen in the scene, with the same transition that brought it here.
	/// </summary>
	public override void SetEnableSaga(bool enabled = true)
	{
		if (enabled)
		{
			if (!eventActive)
				return;
			UserData.Instance.SetLevelsStage(UserData.LevelStage.Anniversary);
			// The event's first visit starts its progress: its first level unlocked.
			if (UserData.Instance.lastLevelUnlocked == 0)
				UserData.Instance.ResetAnniversaryProgress();
		}
		else
		{
			SagaScreenBase other = OtherScreen();
			if (other != null)
			{
				StartCoroutine(SagaTransition(this, other));
			}
			else
			{
				base.SetEnableSaga(false);
			}
		}
	}

	/// <summary>
	/// The transition ends by switching this screen on or off, like the other saga screens.
	/// </summary>
	protected override void EndSagaTransition(bool enableSaga = true)
	{
		base.EndSagaTransition(enableSaga);
		base.SetEnableSaga(enableSaga);
		isLoading = !enableSaga;
	}

	/// <summary>
	/// The saga screen this one hands the map back to.
	/// </summary>
	SagaScreenBase OtherScreen()
	{
		foreach (SagaScreenBase screen in FindObjectsOfType<SagaScreenBase>())
		{
			if (screen != this)
				return screen;
		}
		return null;
	}

	#region Chapters: the event map has a single one
	public override void OnNextChapter()
	{
	}

	public override void OnPrevChapter()
	{
	}

	public override void OnChapter(int chapter)
	{
	}
	#endregion

	/// <summary>
	/// After the unlock walk to a new level, prompts for it, as the normal map does, while the
	/// event map is the one shown and the player has lives.
	/// </summary>
	public override void OnNextLevelTransition()
	{
		if (!sagaEnabled || isDoingShoeAnimation)
			return;

		int level = UserData.Instance.lastLevelUnlocked;
		LevelManager.SetCurrentLevel(level, levelType);

		if (UserData.Instance.GetLives() > 0)
		{
			isLoading = true;
			Singleton<UIManager>.Instance.ShowLevelPrompt(delegate ()
			{
				StartLevel(level);
			}, delegate ()
			{
				isLoading = false;
			}, level);
		}
	}

	/// <summary>
	/// The unlock-next cheat, as on the other maps: the level list is rebuilt after the unlock.
	/// </summary>
	public override void OnUnlockNext()
	{
		if (!sagaEnabled || GlobalVars.unlockNextLevelAnim)
			return;

		Singleton<UIManager>.Instance.ShowInteractiveWindow<UnlockLevel>(null, delegate ()
		{
			levels.GetLevelList().PopulateLevelList(sagaEnabled);
			levels.GetLevelList().UpdateLevelListVisuals();
			levels.GetLevelList().UnlockLevel();
		});
	}

	/// <summary>
	/// Saves the screen type, so the level scene returns here, and opens the level.
	/// </summary>
	protected override void StartLevel(int levelNum)
	{
		base.StartLevel(levelNum);

		Singleton<UIManager>.Instance.CloseAllWindows();
		if (sagaMap)
			GlobalVars.mapZoom = sagaMap.zoomLevel;
		MainController.Instance.StartSceneTransition("mixedScene");
	}

	/// <summary>
	/// The map-switch buttons lead out of the event, back to the map it was opened from. As in
	/// SagaScreen.SwitchSaga, the other screen is switched back on first (which restores its level
	/// stage), then this one hands the map over.
	/// </summary>
	protected override void SwitchSaga()
	{
		LeaveEvent();
	}

	protected override void SwitchEndlessSaga()
	{
		LeaveEvent();
	}

	void LeaveEvent()
	{
		if (!sagaEnabled || isDoingShoeAnimation)
			return;

		SagaScreenBase other = OtherScreen();
		if (other != null)
			other.SwitchAnniversarySaga();
		SwitchAnniversarySaga();
	}
}
