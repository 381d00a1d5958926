/*
 * Drives the pre-level window. It shows the level's title, objective text and up to three goal
 * icons, and it offers three character buttons. The choice made there goes through
 * LevelManager.OverrideCharacter and PowerupManager to set the character and powerup for the
 * level. Awake hides two overlay cameras. Start records the buttons' starting positions, fills in
 * the level text and goals, lays out the buttons and schedules ShowCameras, which turns the
 * cameras back on, attaches the button handlers and makes the first selection. Selectable powerups
 * at list indexes 0 to 3 belong to button 0 and higher indexes to button 1, while button 2 follows
 * the FGM unlock and tutorial flags; Update watches for FGM unlocking while the window is open and
 * re-runs the availability pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelPlay : UIInteractiveWindow {
    /// <summary>
    /// Star sprites used by DisplayStars: for a level with N stars, the first N children of
    /// StarContainer get fullStar and the rest get emptyStar.
    /// </summary>
    public Sprite fullStar;
    public Sprite emptyStar;
    /// <summary>
    /// Three goal slots. Slot k of goalDisplay pairs with slot k of goalIcon, and
    /// DisplayTargetScore fills at most three of them.
    /// </summary>
    public TextMesh[] goalDisplay = new TextMesh[3];
    public SpriteRenderer[] goalIcon = new SpriteRenderer[3];
    public Sprite goalIconGoal;
    public Sprite goalIconStag;
    public Sprite goalIconBreak;
    public Sprite goalIconColorSlot;
    public Sprite goalIconLinkSlot;
    public Sprite goalIconTrap;
    public Sprite goalIconBreakBlocker;
    public Sprite goalIconSpreader;
    public Sprite goalIconPrince;
    public Sprite goalIconSpider;
    public Sprite goalIconCloth;
    public Sprite goalIconPumpkin;
    public Sprite goalIconCoach;
    public Sprite goalIconWishMagic;
    public Sprite goalIconSpreadSlot;
    /// <summary>
    /// Indexed by the tile colour's numeric value minus one, so a NormalTile goal whose colour
    /// value is 1 uses element 0.
    /// </summary>
    public Sprite[] goalIconColors;
    /// <summary>
    /// Character buttons. Index 0 covers selectable powerups 0 to 3, index 1 covers those past
    /// index 3, and index 2 is the FGM button; getPowerupButtons returns this array.
    /// </summary>
    public MousePowerUpDualStateButton[] _powerupButtonsStage2;
    public GameObject deedsScroll;
    public GameObject separator;
    public GameObject earnDust;
    public TextMesh earnDustText;
    /// <summary>
    /// Pointer shown during the FGM tutorial; DisplayPowerups and RefreshPowerups keep its x equal
    /// to button 2's x.
    /// </summary>
    public GameObject FGMArrow;
    /// <summary>
    /// True while the FGM tutorial runs. In that state only button 2 accepts presses, and Play is
    /// ignored until button 2 is down.
    /// </summary>
    public bool fgm_tutorial;
    /// <summary>
    /// Holds the FGM unlock state seen at Start, or last acted on, so Update reacts only once when
    /// it changes from locked to unlocked.
    /// </summary>
    public bool has_start_fgm;

    /// <summary>
    /// Powerup list from PowerupManager. Entries may be null, and its indexes are the values
    /// returned by the enforced and preferred selection getters.
    /// </summary>
    List<Powerup> selectablePowerups;

    /// <summary>
    /// The button loops cover indexes start_button to start_button + buttons_in_set - 1. With 0 and
    /// 3, they address the three buttons directly.
    /// </summary>
    int buttons_in_set = 3;
    int start_button = 0;

    /// <summary>
    /// The buttons' authored world positions, captured in Start before DisplayPowerups moves them.
    /// Every repositioning is computed from these originals, so moves do not compound.
    /// </summary>
    List<Vector3> initial_button_positions = new List<Vector3>();

    /// <summary>
    /// Characters are selectable when the level allows it, when the FGM button is shown, or when
    /// the saga is enabled. This needs a scene object named AnniversarySagaScreenLogic that carries
    /// a SagaScreenBase.
    /// </summary>
    private bool canSelectCharacters() {
        return LevelManager.GetCurrentLevel().canSelectCharacters || shouldDisplayFGM() || GameObject.Find("AnniversarySagaScreenLogic").GetComponent<SagaScreenBase>().IsSagaEnabled();
    }

    /// <summary>
    /// Decides whether the FGM button is shown at all, separately from whether it is unlocked. It
    /// is true past level index 21 or while the saga is enabled.
    /// </summary>
    private bool shouldDisplayFGM() {
        return LevelManager.CurrentLevelIndex() > 21 || GameObject.Find("AnniversarySagaScreenLogic").GetComponent<SagaScreenBase>().IsSagaEnabled();
    }

    /// <summary>
    /// Reads the stored flag from UserData on every call, so the result can change while the window
    /// is open; Update depends on that.
    /// </summary>
    private bool IsFGMUnlocked() {
        return UserData.Instance.GetFGMAvailable();
    }

    /// <summary>
    /// Decides whether button 1 is shown and how buttons 0 and 2 are spaced. It is true past level
    /// index 130 or while the saga is enabled.
    /// </summary>
    private bool IsPrinceUnlocked() {
        return LevelManager.CurrentLevelIndex() > 130 || GameObject.Find("AnniversarySagaScreenLogic").GetComponent<SagaScreenBase>().IsSagaEnabled();
    }

    private MousePowerUpDualStateButton[] getPowerupButtons() {
        return _powerupButtonsStage2;
    }

    /// <summary>
    /// The cameras are hidden before the base Awake so they stay off through the opening
    /// transition; ShowCameras turns them back on.
    /// </summary>
    protected override void Awake() {
        HideCameras();
        base.Awake();
    }

    protected override void Start() {
        // close_overlay_on_default is false. Closing through Play therefore sets close_overlay to
        // false, while other closes keep it true.
        close_overlay = true;
        open_overlay = true;
        close_overlay_on_default = false;
		
		int enforced_powerup = PowerupManager.Instance.GetEnforcedPowerupSelection();
		int forced_character = LevelManager.GetCurrentLevel().forceCharacterIndex;

        // Positions must be copied before DisplayPowerups runs below, because it scales the x of
        // buttons 0 and 2 when the prince is locked.
        for (int i = 0; i < _powerupButtonsStage2.Length; i++) {
            initial_button_positions.Add(new Vector3(_powerupButtonsStage2[i].transform.position.x, _powerupButtonsStage2[i].transform.position.y, _powerupButtonsStage2[i].transform.position.z));
        }

        // The FGM tutorial starts only when all of these hold: the button is shown and unlocked,
        // no other character is forced, the level has no tutorial steps of its own, and the
        // tutorial has not been completed.
        if (shouldDisplayFGM() && IsFGMUnlocked()) {
            if (forced_character == -1 || forced_character == 2) {
                if (LevelManager.GetCurrentLevel().NumTutorialSteps() == 0 && UserData.Instance.GetFGMAvailable() && !UserData.Instance.GetFGMTutorial()) {
                    fgm_tutorial = true;
                    FGMArrow.SetActive(true);
                }
            }
        }
        // Recording the unlock state here keeps Update from announcing an unlock that was already
        // in place when the window opened.
        has_start_fgm = IsFGMUnlocked();
        DisplayLevel();
        DisplayTargetScore();
        earnDust.SetActive(false);

        // Must be loaded before DisplayPowerups, which uses it to decide which buttons have
        // powerups.
        selectablePowerups = PowerupManager.Instance.GetSelectablePowerups();

        buttons_in_set = 3;

        DisplayPowerups();

        defaultButton.SetText(Locale.GetString("MENU_PLAY"));

        // The cameras come back only after the opening transition; with transitionInTime 0.5 that
        // is 0.9 seconds. ShowCameras also attaches the press handlers, so the buttons do nothing
        // before then.
        Invoke("ShowCameras", transitionInTime * 1.8f);

        base.Start();
    }

    /// <summary>
    /// Applies a character choice. It sets the character override for index 0, 1 or 2, puts the
    /// chosen button down and the others up, and then picks a powerup from the refreshed list.
    /// During the FGM tutorial, any index other than 2 is rejected before anything changes, and
    /// choosing 2 hides the arrow.
    /// </summary>
    void SelectPowerupButton(int index) {
        if (fgm_tutorial && index != 2) return;
        if (fgm_tutorial)FGMArrow.SetActive(false);
        MousePowerUpDualStateButton[] powerups_buttons = getPowerupButtons();
        LevelData level = LevelManager.GetCurrentLevel();
        if (index == 0) {
            // An empty character index on the level means the fixed default string for that button
            // is used instead.
            if (level.cindyCharacterIndex.CompareTo(string.Empty) == 0) {
                LevelManager.OverrideCharacter("Poor2");
            } else {
                LevelManager.OverrideCharacter(LevelManager.GetCurrentLevel().cindyCharacterIndex);
            }
        } else if (index == 1) {
            if (level.princeCharacterIndex.CompareTo(string.Empty) == 0) {
                LevelManager.OverrideCharacter("Prince");
            } else {
                LevelManager.OverrideCharacter(LevelManager.GetCurrentLevel().princeCharacterIndex);
            }
        } else if (index == 2) {
            LevelManager.OverrideCharacter("FairyGodMother");
        }
        // Fetched again after OverrideCharacter, so the powerup chosen below comes from the list
        // as it stands after the override.
        selectablePowerups = PowerupManager.Instance.GetSelectablePowerups();
        // Exactly one button of the set ends Down. OnDown and OnCancel run alongside each state
        // change so each button's own press and release handling fires.
        for (int i = 0; i < buttons_in_set; i++) {
            if (i == index) {
                powerups_buttons[i + start_button].SetState(UIDualStateButton.State.Down);
                powerups_buttons[i + start_button].OnDown();
            } else {
                powerups_buttons[i + start_button].SetState(UIDualStateButton.State.Up);
                powerups_buttons[i + start_button].OnCancel();
            }
        }
		int enforced_powerup = PowerupManager.Instance.GetEnforcedPowerupSelection ();
		int prefered_powerup = PowerupManager.Instance.GetPreferedPowerupSelection ();
		// Priority is the enforced index, then the preferred index, then the first non-null entry
		// among indexes 0 to 3. Both stored indexes must be below the list's Count. If the first
		// four entries are all null, no powerup is set.
		if (enforced_powerup != -1) {
			SelectPowerup(selectablePowerups[enforced_powerup].Type);
		} else if (prefered_powerup != -1) {
			SelectPowerup(selectablePowerups[prefered_powerup].Type);
		} else {
	        for (int i = 0; i < 4 && i < selectablePowerups.Count; i++) {
	            if (selectablePowerups[i] != null) {
	                SelectPowerup(selectablePowerups[i].Type);
	                break;
	            }
	        }
		}
    }

    /// <summary>
    /// Press handler for button 0, attached in ShowCameras; SelectPowerup2 does the same for button
    /// 1.
    /// </summary>
    void SelectPowerup1() {
        SelectPowerupButton(0);
    }

    void SelectPowerup2() {
        SelectPowerupButton(1);
    }

    /// <summary>
    /// Press handler for button 2. In buy mode while not available, the press starts a purchase
    /// path instead of selecting. If the FGM product is available, an active FGM promo is shown;
    /// with no network, a login-failed message shows for 3 seconds. Otherwise, or when the product
    /// is unavailable, the press has no effect.
    /// </summary>
    void SelectPowerup3() {
        MousePowerUpDualStateButton[] powerups_buttons = getPowerupButtons();
        if (powerups_buttons[2].buy && !powerups_buttons[2].available) {
            bool fgm_available = PurchaseConsumer.Instance.IsAvailable("FGM");
            if (fgm_available) {
                PromoEntry fgm_promo = Singleton<PromoManager>.Instance.GetFGMPromo();
                if (fgm_promo != null && fgm_promo.active) {
                    Singleton<UIManager>.Instance.ShowPromo(fgm_promo, null, null);
                } else if (Application.internetReachability == NetworkReachability.NotReachable) {
                    Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32), null, "DimingMask", 0, 3.0f);
                }
            }
        } else {
            SelectPowerupButton(2);
        }
    }

    /// <summary>
    /// Only records the powerup type with PowerupManager; button states are handled by
    /// SelectPowerupButton.
    /// </summary>
    void SelectPowerup(Powerup.Types type) {
        PowerupManager.Instance.SetSelectedPowerup(type);
    }

    /// <summary>
    /// Lays out and enables the three character buttons for the current level, and collapses the
    /// companion area when no character can be chosen. Must run after initial_button_positions is
    /// filled.
    /// </summary>
    void DisplayPowerups() {
        MousePowerUpDualStateButton[] powerups_buttons = getPowerupButtons();
        // With button 1 hidden, buttons 0 and 2 are pulled toward x = 0 by scaling their authored
        // x by 0.6. For example, an x of -2 becomes -1.2.
        if (!IsPrinceUnlocked()) {
            powerups_buttons[0].gameObject.transform.position = new Vector3(initial_button_positions[0].x * 0.6f, initial_button_positions[0].y, initial_button_positions[0].z);
            powerups_buttons[2].gameObject.transform.position = new Vector3(initial_button_positions[2].x * 0.6f, initial_button_positions[2].y, initial_button_positions[2].z);
        }
        FGMArrow.transform.position = new Vector3(powerups_buttons[2].gameObject.transform.position.x, FGMArrow.transform.position.y, FGMArrow.transform.position.z);
        bool has_any_powerup = false;
        // powerups_available[k] tells whether button k has any powerup. With non-null entries at
        // indexes 2 and 5, buttons 0 and 1 both get true; button 2's entry is never set here.
        bool[] powerups_available = new bool[powerups_buttons.Length];
        for (int i = 0; i < powerups_available.Length; i++) powerups_available[i] = false;
        int current_button = 0;
        for (int i = 0; i < selectablePowerups.Count; i++) {
            if (selectablePowerups[i] != null) {
                if (i > 3) {
                    current_button = 1;
                } else {
                    current_button = 0;
                }
                powerups_available[current_button] = true;
                has_any_powerup = true;
            }
        }
        // The parent of button 0 holds the whole button group. It stays active only when at least
        // one powerup exists and characters are selectable.
        if (has_any_powerup && canSelectCharacters()) {
            powerups_buttons[0].transform.parent.gameObject.SetActive(true);
        } else {
            powerups_buttons[0].transform.parent.gameObject.SetActive(false);
        }
		int enforced_powerup = PowerupManager.Instance.GetEnforcedPowerupSelection();
        int forced_character = LevelManager.GetCurrentLevel().forceCharacterIndex;
		// An enforced powerup implies its character: index 3 forces button 0 and index 4 forces
		// button 1. A forced 0 or 1 also leaves button 2 unavailable below.
		if (enforced_powerup != -1) {
			if (enforced_powerup < 4) {
				forced_character = 0;
			} else {
				forced_character = 1;
			}
		}
        for (int i = 0; i < buttons_in_set; i++) {
            // Every button starts with the default description; buttons 1 and 2 replace it in
            // their branches.
            powerups_buttons[start_button + i].desc = Locale.GetWrappedString("CINDERELLA_DESCRIPTION");
            if (i == 2) {
                // Button 2's visibility follows shouldDisplayFGM, but its availability depends on
                // the unlock, the forced character and tutorial steps. A level with tutorial steps
                // hides it. Otherwise it is available only when unlocked and not blocked by
                // another forced character, and shown as unavailable in every other case.
                if (shouldDisplayFGM()) {
                    powerups_buttons[start_button + i].gameObject.SetActive(true);
                } else {
                    powerups_buttons[start_button + i].gameObject.SetActive(false);
                }
                if (IsFGMUnlocked()) {
                    if (forced_character == -1 || forced_character == i) {
                        if (LevelManager.GetCurrentLevel().NumTutorialSteps() == 0) {
                            powerups_buttons[start_button + i].SetAvailable(true, false);
                        } else {
                            if (LevelManager.GetCurrentLevel().NumTutorialSteps() > 0) {
                                powerups_buttons[start_button + i].gameObject.SetActive(false);
                            } else {
                                powerups_buttons[start_button + i].SetAvailable(false, false);
                            }
                        }
                    } else {
                        if (LevelManager.GetCurrentLevel().NumTutorialSteps() > 0) {
                            powerups_buttons[start_button + i].gameObject.SetActive(false);
                        } else {
                            powerups_buttons[start_button + i].SetAvailable(false, false);
                        }
                    }
                } else {
                    if (LevelManager.GetCurrentLevel().NumTutorialSteps() > 0) {
                            powerups_buttons[start_button + i].gameObject.SetActive(false);
                        } else {
                            powerups_buttons[start_button + i].SetAvailable(false, false);
                        }
                }
                // Buy mode is on while FGM is locked on a level without tutorial steps.
                // SelectPowerup3 combines it with availability to choose between the purchase path
                // and a normal selection.
                powerups_buttons[start_button + i].buy = (!IsFGMUnlocked() && LevelManager.GetCurrentLevel().NumTutorialSteps() == 0);
                powerups_buttons[start_button + i].desc = Locale.GetWrappedString("FGM_DESCRIPTION");
            } else {
                if (i == 1) {
                    if (IsPrinceUnlocked()) {
                        powerups_buttons[start_button + i].gameObject.SetActive(true);
                    } else {
                        powerups_buttons[start_button + i].gameObject.SetActive(false);
                    }
                    powerups_buttons[start_button + i].desc = Locale.GetWrappedString("PRINCE_DESCRIPTION");
                }
                // Buttons 0 and 1 are available when nothing is forced and their range holds a
                // powerup, or when they are the forced character even with no powerup in range.
                if ((forced_character == -1 && powerups_available[i]) || forced_character == i) {
                    powerups_buttons[start_button + i].SetAvailable(true, false);
                } else {
                    powerups_buttons[start_button + i].SetAvailable(false, false);
                }
            }
        }
        TextMesh select_txt = transform.FindChild("SelectPowerup").GetComponent<TextMesh>();
        select_txt.text = Locale.GetString("LEVEL_CHOOSE_COMPANION");
        // When no character can be chosen, the prompt's alpha is divided by 4 before the prompt is
        // deactivated. Every button is then hidden, the ornament moves down 1.5 units, and the
        // objective text and goal icons move down 2.2 units into the freed space.
        if (!has_any_powerup || !canSelectCharacters()) {
            select_txt.gameObject.GetComponent<Renderer>().material.color = new Color(select_txt.gameObject.GetComponent<Renderer>().material.color.r, select_txt.gameObject.GetComponent<Renderer>().material.color.g, select_txt.gameObject.GetComponent<Renderer>().material.color.b, select_txt.gameObject.GetComponent<Renderer>().material.color.a / 4f);
            select_txt.gameObject.SetActive(false);

            for (int i = 0; i < powerups_buttons.Length; i++) {
                powerups_buttons[i].gameObject.SetActive(false);
            }

            GameObject ornament_objects = transform.FindChild("Ornament").gameObject;
            ornament_objects.transform.position += Vector3.down * 1.5f;

            TextMesh target_score = transform.FindChild("TextTargetScore").GetComponent<TextMesh>();
            target_score.gameObject.transform.position += Vector3.down * 2.2f;

            // The fixed count of three matches the three goal slots.
            for (int i = 0; i < 3; i++) {
                goalIcon[i].gameObject.transform.position += Vector3.down * 2.2f;
            }
        }
        // activeInHierarchy is also false when the group parent was deactivated above. With button
        // 2 hidden, a lone button 0 is centred at x = 0; otherwise buttons 0 and 1 take 0.6 of the
        // authored x of buttons 0 and 2.
        if (!powerups_buttons[2].gameObject.activeInHierarchy) {
            if (!IsPrinceUnlocked()) {
                powerups_buttons[0].gameObject.transform.position = new Vector3(0, initial_button_positions[0].y, initial_button_positions[0].z);
            } else {
                powerups_buttons[0].gameObject.transform.position = new Vector3(initial_button_positions[0].x * 0.6f, initial_button_positions[0].y, initial_button_positions[0].z);
                powerups_buttons[1].gameObject.transform.position = new Vector3(initial_button_positions[2].x * 0.6f, initial_button_positions[2].y, initial_button_positions[2].z);
            }
        }
    }

	/// <summary>
	/// FGM levels show a fixed title. Other levels show the localized level label followed by the
	/// normalized level number, and the Russian locale uses font size 84.
	/// </summary>
	void DisplayLevel() {
		TextMesh level_name = transform.FindChild("TextLevelName").GetComponent<TextMesh>();
		if (LevelManager.CurrentLevelIsFGM()) {
			level_name.text = Locale.GetString("FAIRY_GODMOTHER");
		} else {
			level_name.text = Locale.GetString("LEVEL_NAME") + " " + UserData.NormalizeLevelNumber(LevelManager.CurrentLevelIndex()).ToString();
		}
		if (Locale.currentLocale == "ru_RU") {
			level_name.fontSize = 84;
		}
	}



    /// <summary>
    /// The level index is one-based, so index - 1 is passed as the stored score slot. A score of 0
    /// or less empties and hides the text object.
    /// </summary>
    void DisplayScore() {
        TextMesh score_txt = transform.FindChild("TextBestScore").GetComponent<TextMesh>();

        int current_level_index = LevelManager.CurrentLevelIndex();
        int score = UserData.Instance.GetLevelScore(LevelManager.CurrentLevelIsFGM(), UserData.Instance.GetLevelsStage(), current_level_index - 1);
        if (score > 0) {
            score_txt.text = Locale.GetString("BEST_SCORE") + " " + UserData.Instance.GetLevelScore(LevelManager.CurrentLevelIsFGM(), UserData.Instance.GetLevelsStage(), current_level_index - 1).ToString();
        } else {
            score_txt.text = string.Empty;
            score_txt.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// FGM levels clear every star sprite. Other levels fill stars from the left, so 2 stars over 3
    /// children gives full, full, empty, and a count at or above the child count fills them all.
    /// </summary>
    void DisplayStars() {
        Transform stars_container = this.transform.FindChild("StarContainer");
        if (LevelManager.CurrentLevelIsFGM()) {
            for (int i = 0; i < stars_container.childCount; i++) {
                SpriteRenderer star_sprite = stars_container.GetChild(i).GetComponent<SpriteRenderer>();
                star_sprite.sprite = null;
            }
        } else {
            int stars = UserData.Instance.GetLevelStars(LevelManager.CurrentLevelIndex() - 1);

            for (int i = 0; i < stars_container.childCount; i++) { 
                SpriteRenderer star_sprite = stars_container.GetChild(i).GetComponent<SpriteRenderer>();
                if (i + 1 <= stars) star_sprite.sprite = fullStar;
                else star_sprite.sprite = emptyStar;
            }
        }
    }

    /// <summary>
    /// Fills the objective text and up to three goal icons from the current level's win conditions.
    /// The text takes the first match in this order: deeds; the first tile condition with a
    /// non-zero required amount and a listed type; the lasso, wish magic and spreadable slot
    /// conditions; a timed score; and finally plain score.
    /// </summary>
    void DisplayTargetScore() {
        TextMesh objective_text = transform.FindChild("TextTargetScore").GetComponent<TextMesh>();
        LevelData level = LevelManager.GetCurrentLevel();
        bool isSameGoalAsText = false;
        if (level.NumDeeds() > 0) {
            objective_text.text = Locale.GetString("MAP_OBJECTIVE_DEEDS");
            isSameGoalAsText = true;
            deedsScroll.SetActive(true);
            separator.SetActive(false);
        } else {
            deedsScroll.SetActive(false);
        }

        // Conditions with amountRequired 0 are skipped. A condition whose type has no branch
        // leaves the loop running, so a later condition can still set the text.
        if (level.winConditionsTiles.Count > 0 && !isSameGoalAsText) {
            foreach (WinConditionTiles tile in level.winConditionsTiles) {
                if (tile.amountRequired == 0) continue;
                if (tile.tileType == typeof(GoalTile)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_DROP_TILES");	
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(BreakableSlot)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_SOOT");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(ColorSlot)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_MATCH");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(LinkSlot)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_SEW_SPACE");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(TrappedTile)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_TRAPPED");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(SpreaderTile)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_PAWPRINT");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(BlockerBreakTile)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_CINDER");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(DeerTile)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_STAG");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(NormalTile)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_TARGET_TILES");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(AmberTile)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_AMBER");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(PrinceTile)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_PRINCE");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(SpiderTile)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_SPIDER");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(PumpkinTile)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_PUMPKIN");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(Coach)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_SLIPPER");
                    isSameGoalAsText = true;
                    break;
                } else if (tile.tileType == typeof(DressFragment)) {
                    objective_text.text = Locale.GetString("MAP_OBJECTIVE_RIBBONS");
                    isSameGoalAsText = true;
                    break;
                }
            }
        }
        if (!isSameGoalAsText) {
            if (level.winConditionLasso != null) {
                objective_text.text = Locale.GetString("MAP_OBJECTIVE_LOOP");
            } else if (level.winConditionWishMagic != null) {
                objective_text.text = Locale.GetString("MAP_OBJECTIVE_WISH_MAGIC");
            } else if (level.winConditionSpreadableSlot != null) {
                objective_text.text = Locale.GetString("MAP_OBJECTIVE_SPREAD_SLOT");
            } else if (level.loseConditionTime.Active) {
                objective_text.text = Locale.GetString("MAP_OBJECTIVE_SCORE_TIME");
            } else {
                objective_text.text = Locale.GetString("MAP_OBJECTIVE_SCORE");
            }
        }
        // goalsDisplaying counts the filled slots and is also the index of the next free slot.
        int goalsDisplaying = 0;

        // Incomplete deeds fill slots in order, at most three.
        if (level.NumDeeds() > 0) {
            for (int i = 0; i < level.NumDeeds(); i++) {
                WinConditionTiles tile = level.GetDeed(i).winConditionsTile;
                if (!tile.IsComplete()) {
                    goalDisplay[goalsDisplaying].text = string.Empty;

                    if (tile.tileType == typeof(NormalTile)) {
                        // tileColor must be 1 or more for this index to fall inside
                        // goalIconColors.
                        goalIcon[goalsDisplaying].sprite = goalIconColors[(int)tile.tileColor - 1];
                    } else if (tile.tileType == typeof(GoalTile)) {
                        goalIcon[goalsDisplaying].sprite = goalIconGoal;
                    } else if (tile.tileType == typeof(DeerTile)) {
                        goalIcon[goalsDisplaying].sprite = goalIconStag;
                    } else if (tile.tileType == typeof(BreakableSlot)) {
                        goalIcon[goalsDisplaying].sprite = goalIconBreak;
                    } else if (tile.tileType == typeof(ColorSlot)) {
                        goalIcon[goalsDisplaying].sprite = goalIconColorSlot;
                    } else if (tile.tileType == typeof(LinkSlot)) {
                        goalIcon[goalsDisplaying].sprite = goalIconLinkSlot;
                    } else if (tile.tileType == typeof(TrappedTile)) {
                        goalIcon[goalsDisplaying].sprite = goalIconTrap;
                    } else if (tile.tileType == typeof(BlockerBreakTile)) {
                        goalIcon[goalsDisplaying].sprite = goalIconBreakBlocker;
                    } else if (tile.tileType == typeof(SpreaderTile)) {
                        goalIcon[goalsDisplaying].sprite = goalIconSpreader;
                    } else if (tile.tileType == typeof(AmberTile)) {
                        goalIcon[goalsDisplaying].sprite = goalIconSpider;
                    } else if (tile.tileType == typeof(SpiderTile)) {
                        goalIcon[goalsDisplaying].sprite = goalIconSpider;
                    } else if (tile.tileType == typeof(PumpkinTile)) {
                        goalIcon[goalsDisplaying].sprite = goalIconPumpkin;
                    } else if (tile.tileType == typeof(Coach)) {
                        goalIcon[goalsDisplaying].sprite = goalIconCoach;
                    } else if (tile.tileType == typeof(DressFragment)) {
                        goalIcon[goalsDisplaying].sprite = goalIconCloth;
                    }

                    // Each deed icon starts fully transparent, and UnfadeIcon brings it in after
                    // 0.2 seconds.
                    goalIcon[goalsDisplaying].color = new Color(1, 1, 1, 0);
                    goalIcon[goalsDisplaying].transform.localScale = new Vector3(1, 1, 1.2f);
                    StartCoroutine(UnfadeIcon( goalIcon[goalsDisplaying], 0.2f));

                    goalsDisplaying++;
                }

                if (goalsDisplaying >= 3) {
                    break;
                }
            }
            // Forcing the count to 3 means that, on a level with deeds, everything below is
            // skipped: the tile and extra passes, the centring, and the clearing of unused slots.
            goalsDisplaying = 3;
        }
        // Tile conditions fill the remaining slots in order, skipping completed ones. These icons
        // are set without the fade used for deeds.
        for (int i = 0; i < level.winConditionsTiles.Count && goalsDisplaying < 3; i++) {
            WinConditionTiles tile = level.winConditionsTiles[i];
            if (!tile.IsComplete()) {
                goalDisplay[goalsDisplaying].text = string.Empty;

                if (tile.tileType == typeof(NormalTile)) {
                    goalIcon[goalsDisplaying].sprite = goalIconColors[(int)tile.tileColor - 1];
                } else if (tile.tileType == typeof(GoalTile)) {
                    goalIcon[goalsDisplaying].sprite = goalIconGoal;
                } else if (tile.tileType == typeof(DeerTile)) {
                    goalIcon[goalsDisplaying].sprite = goalIconStag;
                } else if (tile.tileType == typeof(BreakableSlot)) {
                    goalIcon[goalsDisplaying].sprite = goalIconBreak;
                } else if (tile.tileType == typeof(ColorSlot)) {
                    goalIcon[goalsDisplaying].sprite = goalIconColorSlot;
                } else if (tile.tileType == typeof(LinkSlot)) {
                    goalIcon[goalsDisplaying].sprite = goalIconLinkSlot;
                } else if (tile.tileType == typeof(TrappedTile)) {
                    goalIcon[goalsDisplaying].sprite = goalIconTrap;
                } else if (tile.tileType == typeof(BlockerBreakTile)) {
                    goalIcon[goalsDisplaying].sprite = goalIconBreakBlocker;
                } else if (tile.tileType == typeof(SpreaderTile)) {
                    goalIcon[goalsDisplaying].sprite = goalIconSpreader;
                } else if (tile.tileType == typeof(AmberTile)) {
                    goalIcon[goalsDisplaying].sprite = goalIconSpider;
                } else if (tile.tileType == typeof(PrinceTile)) {
                    goalIcon[goalsDisplaying].sprite = goalIconPrince;
                    // The prince icon alone is enlarged, to 1.5 on x and y.
                    goalIcon[goalsDisplaying].gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
                } else if (tile.tileType == typeof(SpiderTile)) {
                    goalIcon[goalsDisplaying].sprite = goalIconSpider;
                } else if (tile.tileType == typeof(PumpkinTile)) {
                    goalIcon[goalsDisplaying].sprite = goalIconPumpkin;
                } else if (tile.tileType == typeof(Coach)) {
                    goalIcon[goalsDisplaying].sprite = goalIconCoach;
                } else if (tile.tileType == typeof(DressFragment)) {
                    goalIcon[goalsDisplaying].sprite = goalIconCloth;
                }
                goalsDisplaying++;
            }
            if (goalsDisplaying >= 3) {
                break;
            }
        }

        // Lasso, wish magic and spreadable slot conditions each take one more slot when a slot is
        // free and the condition is not complete. Their text is emptied and right-aligned.
        if (goalsDisplaying < 3) {
            if (level.winConditionLasso != null && !level.winConditionLasso.IsComplete()) {
                goalDisplay[goalsDisplaying].text = string.Empty;
                goalDisplay[goalsDisplaying].alignment = TextAlignment.Right;
                goalDisplay[goalsDisplaying].anchor = TextAnchor.MiddleRight;
                goalIcon[goalsDisplaying].sprite = goalIconSpider;
                goalsDisplaying++;
            }
            if (goalsDisplaying < 3 && level.winConditionWishMagic != null && !level.winConditionWishMagic.IsComplete()) {
                goalDisplay[goalsDisplaying].text = string.Empty;
                goalDisplay[goalsDisplaying].alignment = TextAlignment.Right;
                goalDisplay[goalsDisplaying].anchor = TextAnchor.MiddleRight;
                goalIcon[goalsDisplaying].sprite = goalIconWishMagic;
                goalsDisplaying++;
            }
            if (goalsDisplaying < 3 && level.winConditionSpreadableSlot != null && !level.winConditionSpreadableSlot.IsComplete()) {
                goalDisplay[goalsDisplaying].text = string.Empty;
                goalDisplay[goalsDisplaying].alignment = TextAlignment.Right;
                goalDisplay[goalsDisplaying].anchor = TextAnchor.MiddleRight;
                goalIcon[goalsDisplaying].sprite = goalIconSpreadSlot;
                goalsDisplaying++;
            }
        }

        // Layout by count. With no goals, slot 0 shows the target score as centred text with no
        // icon and counts as one goal. One icon is centred at x = 0, and two icons sit at x = -1
        // and 1, both on the y and z of text slot 0. Three icons keep their authored positions.
        if (goalsDisplaying == 0) {
            WinConditionScore score = level.winConditionScore;
            goalIcon[0].sprite = null;
            goalDisplay[0].text = "" + score.targetScore;
            goalDisplay[0].gameObject.transform.position = new Vector3(0f, goalDisplay[0].gameObject.transform.position.y, goalDisplay[0].gameObject.transform.position.z);
            goalDisplay[0].alignment = TextAlignment.Center;
            goalDisplay[0].anchor = TextAnchor.MiddleCenter;

            goalsDisplaying++;
        } else if (goalsDisplaying == 1) {
            goalIcon[0].gameObject.transform.position = new Vector3(0f, goalDisplay[0].gameObject.transform.position.y, goalDisplay[0].gameObject.transform.position.z);
        } else if (goalsDisplaying == 2) {
            goalIcon[0].gameObject.transform.position = new Vector3(-1f, goalDisplay[0].gameObject.transform.position.y, goalDisplay[0].gameObject.transform.position.z);
            goalIcon[1].gameObject.transform.position = new Vector3(1f, goalDisplay[0].gameObject.transform.position.y, goalDisplay[0].gameObject.transform.position.z);
        }

        // Slots past the last goal are cleared; after the zero-goal case this clears slots 1 and
        // 2.
        if (goalsDisplaying < 3) {
            for (int i = goalsDisplaying; i < 3; i++) {
                goalDisplay[i].text = string.Empty;
                goalIcon[i].sprite = null;
            }
        }
    }

    /// <summary>
    /// Waits delay seconds when delay is positive, then starts a LeanTween alpha tween to 1 over
    /// 0.5 seconds. The coroutine ends without waiting for the tween.
    /// </summary>
    private IEnumerator UnfadeIcon(SpriteRenderer icon, float delay = 0) {
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }
        LeanTween.alpha(icon.gameObject, 1, 0.5f);
    }

    /// <summary>
    /// During the FGM tutorial, Play is ignored until button 2 is down; pressing it then records
    /// the tutorial as done before closing. Either way, OnDefaultButton becomes the close callback
    /// and close_overlay is set from close_overlay_on_default.
    /// </summary>
    protected override void OnDefaultButtonPressed() {
        if (fgm_tutorial) {
            MousePowerUpDualStateButton[] powerups_buttons = getPowerupButtons();
            if (powerups_buttons[2].state != UIDualStateButton.State.Down) return;
            UserData.Instance.SetFGMTutorial(true);
            OnWindowClosed = OnDefaultButton;
            close_overlay = close_overlay_on_default;
            StartClosing();
        } else {
            OnWindowClosed = OnDefaultButton;
            close_overlay = close_overlay_on_default;
            StartClosing();
        }
    }

    /// <summary>
    /// Clears the goal renderer and icon sprite references before the base teardown.
    /// </summary>
    protected override void OnDestroy() {
        for (int i = 0; i < goalIcon.Length; i++) {
            goalIcon[i] = null;
        }
        goalIconGoal = null;
        goalIconBreak = null;
        goalIconColorSlot = null;
        goalIconLinkSlot = null;
        goalIconSpreader = null;
        goalIconTrap = null;
        goalIconBreakBlocker = null;
        goalIconSpider = null;
        goalIconPrince = null;
        goalIconCloth = null;
        goalIconPumpkin = null;
        for (int i = 0; i < goalIconColors.Length; i++) {
            goalIconColors[i] = null;
        }

        // leave UIInteractiveWindow.OnDestroy() call as the last line of this function
        base.OnDestroy();
    }

    /// <summary>
    /// The cameras are turned off and buttons 0 and 1 are deactivated before the base class starts
    /// its closing transition.
    /// </summary>
    public override void StartClosing() {
        HideCameras();
        MousePowerUpDualStateButton[] powerups_buttons = getPowerupButtons();
        powerups_buttons[0].gameObject.SetActive(false);
        powerups_buttons[1].gameObject.SetActive(false);

        base.StartClosing();
    }

    /// <summary>
    /// Both cameras are found by object name, and either may be missing. Unity's bool test on a
    /// Camera skips one that is null or destroyed.
    /// </summary>
    public void HideCameras() {
        Camera cameraPowerups = null;
        GameObject obCameraPowerups = GameObject.Find("PowersCamera");
        if (obCameraPowerups != null) {
            cameraPowerups = obCameraPowerups.GetComponent<Camera>();
        }

        Camera cameraNumber = null;
        GameObject obCameraNumber = GameObject.Find("NumbersCamera");
        if (obCameraNumber != null) {
            cameraNumber = obCameraNumber.GetComponent<Camera>();
        }
        if (cameraNumber) {
            cameraNumber.enabled = false;
        }
            
        if (cameraPowerups) {
            cameraPowerups.enabled = false;
        }
    }

    /// <summary>
    /// Runs through Invoke from Start and re-enables both cameras. Only when some powerup is
    /// selectable does it attach the press handlers and make the opening selection; each further
    /// call would add the handlers again.
    /// </summary>
    public void ShowCameras() {

        Camera cameraPowerups = null;
        GameObject obCameraPowerups = GameObject.Find("PowersCamera");
        if (obCameraPowerups != null) {
            cameraPowerups = obCameraPowerups.GetComponent<Camera>();
        }

        Camera cameraNumber = null;
        GameObject obCameraNumber = GameObject.Find("NumbersCamera");
        if (obCameraNumber != null) {
            cameraNumber = obCameraNumber.GetComponent<Camera>();
        }

        MousePowerUpDualStateButton[] powerups_buttons = getPowerupButtons();
        if (cameraNumber) {
            cameraNumber.enabled = true;
        }

        if (cameraPowerups) {
            cameraPowerups.enabled = true;
        }

        if (selectablePowerups.Count > 0) {
            powerups_buttons[0].OnPress += SelectPowerup1;
            powerups_buttons[1].OnPress += SelectPowerup2;
            powerups_buttons[2].OnPress += SelectPowerup3;
            int enforced_powerup = PowerupManager.Instance.GetEnforcedPowerupSelection();
            int prefered_powerup = PowerupManager.Instance.GetPreferedPowerupSelection();
			int forced_character = LevelManager.GetCurrentLevel().forceCharacterIndex;
			// A forced character selects its own button. Otherwise an enforced, then a preferred,
			// index picks button 0 for indexes 0 to 3 and button 1 above; the index is then read
			// again after SelectPowerupButton and applied if still set. With neither, button 0 is
			// chosen. During the FGM tutorial, nothing is selected unless the forced character is
			// 2.
			if (forced_character != -1) {
				SelectPowerupButton(forced_character);
			} else if (enforced_powerup != -1) {
				if (enforced_powerup < 4) {
					SelectPowerupButton(0);
				} else {
					SelectPowerupButton(1);
				}
				enforced_powerup = PowerupManager.Instance.GetEnforcedPowerupSelection();
				if (enforced_powerup != -1)
					SelectPowerup(selectablePowerups[enforced_powerup].Type);
			} else if (prefered_powerup != -1) {
				if (prefered_powerup < 4) {
					SelectPowerupButton(0);
				} else {
					SelectPowerupButton(1);
				}
				prefered_powerup = PowerupManager.Instance.GetPreferedPowerupSelection();
				if (prefered_powerup != -1)
					SelectPowerup(selectablePowerups[prefered_powerup].Type);
			} else {
				SelectPowerupButton(0);
			}
        }
    }

    /// <summary>
    /// Re-runs the tutorial check and the availability pass of DisplayPowerups once FGM unlocks
    /// while the window is open, using the stored powerup list. It does not move the buttons or
    /// collapse the companion area.
    /// </summary>
    void RefreshPowerups() {
        MousePowerUpDualStateButton[] powerups_buttons = getPowerupButtons();
        int enforced_powerup = PowerupManager.Instance.GetEnforcedPowerupSelection();
        int forced_character = LevelManager.GetCurrentLevel().forceCharacterIndex;

        if (shouldDisplayFGM() && IsFGMUnlocked()) {
            if (forced_character == -1 || forced_character == 2) {
                if (LevelManager.GetCurrentLevel().NumTutorialSteps() == 0 && UserData.Instance.GetFGMAvailable() && !UserData.Instance.GetFGMTutorial()) {
                    fgm_tutorial = true;
                    FGMArrow.SetActive(true);
                }
            }
        }
        // Only the arrow's x is updated here; no button positions change.
        FGMArrow.transform.position = new Vector3(powerups_buttons[2].gameObject.transform.position.x, FGMArrow.transform.position.y, FGMArrow.transform.position.z);
        bool has_any_powerup = false;
        bool[] powerups_available = new bool[powerups_buttons.Length];
        for (int i = 0; i < powerups_available.Length; i++) powerups_available[i] = false;
        int current_button = 0;
        for (int i = 0; i < selectablePowerups.Count; i++) {
            if (selectablePowerups[i] != null) {
                if (i > 3) {
                    current_button = 1;
                } else {
                    current_button = 0;
                }
                powerups_available[current_button] = true;
                has_any_powerup = true;
            }
        }
        if (has_any_powerup && canSelectCharacters()) {
            powerups_buttons[0].transform.parent.gameObject.SetActive(true);
        } else {
            powerups_buttons[0].transform.parent.gameObject.SetActive(false);
        }
        if (enforced_powerup != -1) {
            if (enforced_powerup < 4) {
                forced_character = 0;
            } else {
                forced_character = 1;
            }
        }
        for (int i = 0; i < buttons_in_set; i++) {
            powerups_buttons[start_button + i].desc = Locale.GetWrappedString("CINDERELLA_DESCRIPTION");
            if (i == 2) {
                if (shouldDisplayFGM()) {
                    powerups_buttons[start_button + i].gameObject.SetActive(true);
                } else {
                    powerups_buttons[start_button + i].gameObject.SetActive(false);
                }
                if (IsFGMUnlocked()) {
                    if (forced_character == -1 || forced_character == i) {
                        if (LevelManager.GetCurrentLevel().NumTutorialSteps() == 0) {
                            powerups_buttons[start_button + i].SetAvailable(true, false);
                        } else {
                            if (LevelManager.GetCurrentLevel().NumTutorialSteps() > 0) {
                                powerups_buttons[start_button + i].gameObject.SetActive(false);
                            } else {
                                powerups_buttons[start_button + i].SetAvailable(false, false);
                            }
                        }
                    } else {
                        if (LevelManager.GetCurrentLevel().NumTutorialSteps() > 0) {
                            powerups_buttons[start_button + i].gameObject.SetActive(false);
                        } else {
                            powerups_buttons[start_button + i].SetAvailable(false, false);
                        }
                    }
                } else {
                    if (LevelManager.GetCurrentLevel().NumTutorialSteps() > 0) {
                            powerups_buttons[start_button + i].gameObject.SetActive(false);
                        } else {
                            powerups_buttons[start_button + i].SetAvailable(false, false);
                        }
                }
                powerups_buttons[start_button + i].buy = (!IsFGMUnlocked() && LevelManager.GetCurrentLevel().NumTutorialSteps() == 0);
                powerups_buttons[start_button + i].desc = Locale.GetWrappedString("FGM_DESCRIPTION");
            } else {
                if (i == 1) {
                    if (IsPrinceUnlocked()) {
                        powerups_buttons[start_button + i].gameObject.SetActive(true);
                    } else {
                        powerups_buttons[start_button + i].gameObject.SetActive(false);
                    }
                    powerups_buttons[start_button + i].desc = Locale.GetWrappedString("PRINCE_DESCRIPTION");
                }
                if ((forced_character == -1 && powerups_available[i]) || forced_character == i) {
                    powerups_buttons[start_button + i].SetAvailable(true, false);
                } else {
                    powerups_buttons[start_button + i].SetAvailable(false, false);
                }
            }
        }
    }

    /// <summary>
    /// Catches FGM becoming unlocked after Start. has_start_fgm is set at once, so the unlock
    /// message shows a single time, and the message's callback runs RefreshPowerups.
    /// </summary>
    protected override void Update() {
        base.Update();
        if (!has_start_fgm && IsFGMUnlocked()) {
            Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("FGM_UNLOCK"), 2f, () => {
                RefreshPowerups();
            }, "Default");
            has_start_fgm = true;
        }
    }
}
