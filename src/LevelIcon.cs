/*
 * Drives one level-select button by comparing its level number with UserData every frame. Update
 * adds a padlock prefab for locked or hidden levels. A hidden level shows a countdown "ComingSoon"
 * prefab if it is also the last unlocked level; otherwise it is hidden. When a level stops being
 * hidden, the normal sprite, text and stars come back. OnDown pairs with OnPressed or OnCancel
 * through the down flag: OnDown scales the icon up, tints it and saves the text colour, and the
 * other two undo this.
 */
using System;
using UnityEngine;

public class LevelIcon : MonoBehaviour {
	[NonSerialized]
	public bool		isLocked;

	[NonSerialized]
	public int		numStars = 2;

	public int		levelNum = 1;
	public bool		fairyLevel;

	private SpriteRenderer	starSpriteRenderer;

	[HideInInspector]
	public TextMesh		levelText;

	public bool		down;

	private Color		oldColor;
	private GameObject	padlock;
	/// <summary>
	/// Cached in Awake so Update can spot when UserData reports a different first hidden level and
	/// rebuild the pumpkin.
	/// </summary>
	private int		currentFirstHiddenLevel;
	private GameObject	pumpkinObject;
	private DateTime	dueDate;
	private bool		fileExists = true;

	/// <summary>
	/// Reset to true at the start of every Update and cleared only for hidden levels that do not
	/// get the countdown.
	/// </summary>
	private bool isVisible = true;


	/// <summary>
	/// Sets the padlock Animator's StartClinging flag, and does nothing if there is no padlock or
	/// it has no Animator.
	/// </summary>
	private void EnableClingAnim(bool enable) {
		if (padlock != null && padlock.GetComponent<Animator>() != null)
			padlock.GetComponent<Animator>().SetBool("StartClinging", enable);
	}

	/// <summary>
	/// The levelText and stars children must exist, or every later method that uses them fails.
	/// </summary>
	void Awake() {
		levelText = transform.FindChild("levelText").GetComponent<TextMesh>();
		starSpriteRenderer = transform.FindChild("stars").GetComponent<SpriteRenderer>();

		currentFirstHiddenLevel = UserData.Instance.GetFirstHiddenLevel();
	}

	void ShowOriginalElements(bool show = true) {
		GetComponent<SpriteRenderer>().enabled = show;
		levelText.gameObject.SetActive(show);
		if (padlock != null) {
			padlock.SetActive(show);
		}
		starSpriteRenderer.enabled = show;
	}

	void ShowPumpkin(bool show = false) {
		if (pumpkinObject != null) {
			pumpkinObject.SetActive(show);
		}
	}

	/// <summary>
	/// Creates the padlock once, because a padlock that already exists is kept. The icon sprite is
	/// turned off because the padlock replaces it.
	/// </summary>
	void CreatePadlockIfLocked() {
		if (isLocked || UserData.Instance.IsLevelHidden(levelNum)) {
			if(padlock == null) {
				padlock = Instantiate(Resources.Load("Prefabs/padlock")) as GameObject;
				padlock.transform.SetParent(this.transform);
				padlock.transform.localPosition = Vector3.zero;
				padlock.transform.localScale = Vector3.one;
				padlock.transform.localRotation = Quaternion.identity;

				padlock.SetActive(true);

				EnableClingAnim(false);
				GetComponent<SpriteRenderer>().enabled = false;
			}
		}
	}

	/// <summary>
	/// With no_effects the prefab is removed at once. Otherwise it plays fireworks, fades the
	/// sprite and text, and is destroyed after 1.8 s.
	/// </summary>
	void DestroyPumpkin(bool no_effects = false) {
		if (pumpkinObject == null) return;

		if (no_effects) {
			Destroy(pumpkinObject);
			pumpkinObject = null;
			return;
		}
		
		if (pumpkinObject != null) {
			Transform trans;
			trans = pumpkinObject.transform.Find("Fireworks");
			trans.GetComponent<ParticleSystem>().Play();
			
			LeanTween.alpha(pumpkinObject.transform.Find("Sprite").gameObject, 0, 0.4f).setDelay(0.3f);
			LeanTween.scale(pumpkinObject.transform.Find("Sprite/Glow").gameObject, Vector3.one * 0.001f, 0.1f);
			LeanTween.alpha(pumpkinObject.transform.Find("Text").gameObject, 0, 0.4f).setDelay(0.3f);
			
			trans = pumpkinObject.transform.Find("Sprite/SoonEffect");
			trans.GetComponent<ParticleSystem>().Stop();
			
			Destroy(pumpkinObject, 1.8f);
		} else {
			Destroy(pumpkinObject);
		}
		
		// The field is cleared before the delayed Destroy finishes, so CreatePumpkin can build a
		// new prefab in the same frame.
		pumpkinObject = null;
		
		levelText.text = levelNum.ToString() ;
	}

	/// <summary>
	/// Picks between the hour counter and the day counter from the time left until hidden levels
	/// unlock.
	/// </summary>
	void UpdateTimeCounterText() {
		if (pumpkinObject == null) return;
		
		Transform trans;
		
		trans = pumpkinObject.transform.Find("Text/Remaining");
		trans.GetComponent<TextMesh>().text = Locale.GetString("LEVELS_REMAINING");
		
		TimeSpan ts = PlayerProfile.TimeTillLevelsUnlock();
		// For 1.5 days left, Ceil gives 2 and the days branch shows "2". For 20 hours left,
		// Ceil(0.83) is 1, so the clock shows 20:00:00. A negative span is clamped to 0 days.
		int totalDays = Mathf.Max(0, (int)Mathf.Ceil((float)ts.TotalDays));
		if (totalDays < 2) {
			trans = pumpkinObject.transform.Find("Text/HoursCounter");
			trans.gameObject.SetActive(true);
			
			trans = pumpkinObject.transform.Find("Text/Days");
			trans.gameObject.SetActive(false);
			
			trans = pumpkinObject.transform.Find("Text/HoursCounter/Text");
			
			if(ts.TotalHours < 0) {
				trans.GetComponent<TextMesh>().text = "00:00:00";
			}else {
				trans.GetComponent<TextMesh>().text = ts.Hours.ToString("D2")+":"+ts.Minutes.ToString("D2")+":"+ts.Seconds.ToString("D2");
			}
			
			// Once the unlock moment has passed, FirstHiddenLevel is set to "0" and SagaScreen is
			// asked to re-check hidden levels.
			if(ts.TotalSeconds < 0) {
				MainController.Instance.SetConfigValue("FirstHiddenLevel", "0");
				var saga = (SagaScreen)FindObjectOfType(typeof(SagaScreen));
				saga.CheckHiddenLevels();
			}
		} else {
			trans = pumpkinObject.transform.Find("Text/HoursCounter");
			trans.gameObject.SetActive(false);
			
			trans = pumpkinObject.transform.Find("Text/Days");
			trans.gameObject.SetActive(true);
			
			trans = pumpkinObject.transform.Find("Text/Days/DaysString/Text");
			trans.GetComponent<TextMesh>().text = Locale.GetString("DAYS");
			
			trans = pumpkinObject.transform.Find("Text/Days/DaysCounter/Text");
			trans.GetComponent<TextMesh>().text = totalDays.ToString();
		}
	}
	
	/// <summary>
	/// Builds the prefab only if none exists, and records the unlock moment when it does.
	/// </summary>
	void CreatePumpkin() {
		if (pumpkinObject != null) return;
		
		pumpkinObject = Instantiate(Resources.Load("Prefabs/ComingSoon")) as GameObject;
		pumpkinObject.transform.SetParent(this.transform);
		pumpkinObject.transform.localPosition = Vector3.zero;
		pumpkinObject.transform.localScale = Vector3.one;
		pumpkinObject.transform.localRotation = Quaternion.identity;
		
		dueDate = PlayerProfile.LevelUnlockMoment();
	}

	/// <summary>
	/// Runs every frame, so each branch below must be harmless to repeat.
	/// </summary>
	public void Update() {
		this.isVisible = true;
		CreatePadlockIfLocked();
		if (UserData.Instance.GetFirstHiddenLevel() != currentFirstHiddenLevel) {
			//If first hidden level number stored and first hidden level number sent by server don't match, destroy existing pumpkins and
			//create them again if required
			currentFirstHiddenLevel = UserData.Instance.GetFirstHiddenLevel();
			// The fade-out plays here, and the hidden check below can recreate the pumpkin in this
			// same frame.
			DestroyPumpkin();
			ShowOriginalElements();
		}
		
		//If is a hidden level, don't show it's content and display pumpkin instead
		if(UserData.Instance.IsLevelHidden(this.levelNum)) {
			ShowOriginalElements(false);
			
			//If it is the first hidden level, show pumpkin and time remaining until unlocking it. Otherwise hide pumpkin
			if(UserData.Instance.lastLevelUnlocked == this.levelNum && UserData.Instance.IsFirstLevelHidden(this.levelNum)) {
				CreatePumpkin();
				UpdateTimeCounterText();
			} else {
				this.isVisible = false;
				ShowPumpkin(false);
			}
		} else {
			// Uses the instant removal because the level has just stopped being hidden.
			if(pumpkinObject != null) {
				DestroyPumpkin(true);
				ShowOriginalElements();
			}
			
			// The padlock is only dropped once isLocked is false. A level that is still locked
			// keeps it even when it is not hidden.
			if (!isLocked && padlock) {
				Destroy(padlock);
				padlock = null;
				GetComponent<SpriteRenderer>().enabled = true;
			}

			// Keeps the base sprite hidden for as long as a padlock is shown.
			if (padlock && GetComponent<SpriteRenderer>().enabled)  {
				GetComponent<SpriteRenderer>().enabled = false;
			}
		}
	}

	/// <summary>
	/// Reads UserData directly, so it can differ from the isLocked field. For example, levelNum 12
	/// with lastLevelUnlocked 10 counts as locked.
	/// </summary>
	private bool IsLocked() {
		return UserData.Instance.lastLevelUnlocked < levelNum;
	}

	/// <summary>
	/// Numeric text is passed through UserData.NormalizeLevelNumber before it is shown. The text is
	/// 0.85 alpha black, or 0.45 alpha when the level is locked.
	/// </summary>
	public void SetLevelText(string text) {
		int levelNumber;

		if (int.TryParse(text, out levelNumber))
			text = UserData.NormalizeLevelNumber(levelNumber).ToString();

		levelText.text = text;
		levelText.color = new Color(0f, 0f, 0f, 0.85f);
		if (IsLocked()) {
			levelText.color = new Color(0f, 0f, 0f, 0.45f);
		}
		levelText.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		levelText.fontStyle = FontStyle.BoldAndItalic;

		float yShift = 0.2f;

		// Text of three or more characters sits at x -0.07, and shorter text at -0.09.
		if (text.Length < 3) {
			if (text.Length > 0 && text[0] == '1') {
				levelText.transform.localPosition = new Vector3(-0.09f, yShift, -0.15f);
			} else {
				levelText.transform.localPosition = new Vector3(-0.09f, yShift, -0.15f);
			}
		} else {
			levelText.transform.localPosition = new Vector3(-0.07f, yShift, -0.15f);
		}
	}

	public void SetStarSprite(Sprite sprite) {
		if (starSpriteRenderer == null) {
			starSpriteRenderer = transform.FindChild("stars").GetComponent<SpriteRenderer>();
		}

		starSpriteRenderer.sprite = sprite;
	}

	/// <summary>
	/// The level text is refreshed only while lastLevelUnlocked is below UserData.MAX_LEVELS.
	/// </summary>
	public void UpdateVisuals() {
		if (UserData.MAX_LEVELS > UserData.Instance.lastLevelUnlocked) {
			SetLevelText("" + levelNum);
		}
	}

	/// <summary>
	/// Undoes OnDown only if down is set, so a release without a matching press changes nothing.
	/// </summary>
	public void OnPressed() {
		if (IsLocked())
			return;

		if (padlock != null && padlock.activeSelf)
			EnableClingAnim(false);

		if (down) {
			down = false;

			if (padlock == null || !padlock.activeSelf) {
				// Both x and y are derived from the current x scale. A scale of 1.1 set by OnDown
				// returns to 1.0 here.
				gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x - 0.1f, gameObject.transform.localScale.x - 0.1f, 1);
			}

			SpriteRenderer renderer = GetComponent<SpriteRenderer>();
			if (renderer != null && renderer.enabled) {
				renderer.color = Color.white;
			}

			if (levelText != null) {
				levelText.color = oldColor;
			}
		}
	}

	/// <summary>
	/// The down flag stops repeated presses from adding 0.1 more than once or overwriting the saved
	/// text colour.
	/// </summary>
	public void OnDown() {
		if (IsLocked())
			return;

		if (!down) {
			down = true;

			if (padlock == null || !padlock.activeSelf) {
				gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x + 0.1f, gameObject.transform.localScale.x + 0.1f, 1);
			}

			SpriteRenderer renderer = GetComponent<SpriteRenderer>();
			if (renderer != null && renderer.enabled) {
				renderer.color = Color.gray;
			}

			if (levelText != null) {
				// Saved here so that OnPressed or OnCancel can restore the text colour.
				oldColor   = levelText.color;
				levelText.color   = Color.white;
			}

			if (padlock != null && padlock.activeSelf) {
				EnableClingAnim(true);
				Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.panel_out_sfx);
			}
		}
	}

	public void OnCancel() {
		if (IsLocked())
			return;

		if (padlock != null && padlock.activeSelf)
			EnableClingAnim(false);

		if (down) {
			down = false;

			if (padlock == null || !padlock.activeSelf) {
				gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x - 0.1f, gameObject.transform.localScale.x - 0.1f, 1);
			}

			SpriteRenderer renderer = GetComponent<SpriteRenderer>();
			if (renderer != null && renderer.enabled) {
				renderer.color = Color.white;
			}

			if (levelText != null) {
				levelText.color = oldColor;
			}
		}
	}

	public bool IsVisible() { 
		return this.isVisible;
	}
	
	/// <summary>
	/// Only a fade to zero affects the pumpkin: its glow shrinks and the SoonEffect particles stop
	/// over the same duration.
	/// </summary>
	public void OnFadeTo(float target, float duration) {
		if(target == 0 && pumpkinObject != null) {
			LeanTween.scale(pumpkinObject.transform.Find("Sprite/Glow").gameObject, Vector3.one * 0.001f, duration);
			pumpkinObject.transform.Find("Sprite/SoonEffect").GetComponent<ParticleSystem>().Stop();
		}
	}
}
