/*
 * Drives the main level-map screen: on start it picks whether this saga is active, then
 * SagaScreenPostStart builds the level list, menu and chapter buttons and queues one start-up
 * popup by priority. Chapter changes run as coroutines that hide the menu, swap the shader-driven
 * transition images, jump the level list to the new chapter and fade back in over about a second.
 * SwitchSaga toggles UserData's levels stage between Normal and Ball, adjusts lastLevelUnlocked
 * and may play ShoeGlowBurst before a delayed chapter jump. Shared flags (isLoading,
 * isDoingShoeAnimation, dust_tutorial and GlobalVars.unlockNextLevelAnim) gate the button handlers
 * so that only one transition, tutorial or window runs at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LorbeRel;

public class SagaScreen : SagaScreenBase
{
    /// <summary>
    /// PlayerPrefs key names; StartLevel and SwitchSaga write the chapter and level here so the map
    /// can reopen where the player left it.
    /// </summary>
    public const string LAST_CHAPTER		= "LastChapterPlayed";
    public const string LAST_UNLOCKED_CHAPTER = "LastChapterUnlocked";
    public const string LAST_LEVEL			= "LastLevelPlayed";

    #region local
    public TextMesh tutorial_text;
    #endregion

    #region Updated for anniversary saga

    /// <summary>
    /// Paired screen that receives the menu and the shoe-animation flag, so both screens block
    /// input during the same animation.
    /// </summary>
    public AnniversarySagaScreen anniversarySagaScreen;

    /// <summary>
    /// Added for pumpkin explosion
    /// </summary>
    public bool mustShowPumpkinExplosion;

    /// <summary>
    /// Added for pumpkin explosion
    /// </summary>
    public int previousFirstHiddenLevel;

    #endregion

    private bool prevWebConnection;

    private static bool onlyOnce = true;

    /// <summary>
    /// levelType is set before base.Start so any level set up from the base start path uses Normal
    /// levels.
    /// </summary>
    protected override void Start()
    {
        levelType = LevelManager.LevelTypes.Normal;

        string sagaType = PlayerPrefs.GetString(LAST_SAGA_TYPE);
        // The saga stays enabled when no saga type has been saved (GetString returns an empty
        // string for a missing key), when the saved type is this class's own name, or when it is
        // "EndlessSagaScreen"; any other saved type hands over to the anniversary screen.
        SetEnableSaga((sagaType == string.Empty
                       || sagaType.Equals(this.GetType().ToString())
                       || sagaType.Equals("EndlessSagaScreen")));

        base.Start();
    }



    #region Empty Methods for independence

    /// <summary>
    /// Overrides the base enable so that enabling also picks the levels stage, and disabling
    /// triggers a transition to another screen instead of simply switching off.
    /// </summary>
    public override void SetEnableSaga(bool enabled = true)
    {
        if (enabled)
        {
            // Selects the correct prefs based on map thread!
            UserData.Instance.SetLevelsStage(levels.ActiveChapterNo >= 11 ? UserData.LevelStage.Ball : UserData.LevelStage.Normal);
        }
        else
        {
            // Check if screen are loaded
            GameObject obj = GameObject.Find("AnniversarySagaScreenLogic");

            // The handover is skipped while the stage is EndlessSaga, and also when no object
            // named "AnniversarySagaScreenLogic" exists in the scene; in both cases nothing is
            // disabled here.
            if (obj != null && UserData.Instance.GetLevelsStage() != UserData.LevelStage.EndlessSaga)
            {
                SagaScreenBase newSaga = obj.GetComponent<SagaScreenBase>();
                StartCoroutine(SagaTransition(this, newSaga, 0, false, false));                
            }            
        }
    }

    /// <summary>
    /// Calls base.SetEnableSaga rather than this class's override, because the override with false
    /// would start another SagaTransition and loop.
    /// </summary>
    protected override void EndSagaTransition(bool enableSaga = true)
    {
        base.EndSagaTransition(enableSaga);
        base.SetEnableSaga(enableSaga);
    }

    /// <summary>
    /// Runs once the base start has finished. The levels stage is forced to Normal while the map is
    /// built and restored to its original value on the last line, so any stage changes made in
    /// between last only as long as this method runs.
    /// </summary>
    protected override void SagaScreenPostStart()
    {
        base.SagaScreenPostStart();

        UserData.LevelStage originalLevelsStage = UserData.Instance.GetLevelsStage();
        UserData.Instance.SetLevelsStage(UserData.LevelStage.Normal);

        GlobalVars.context = "map1_store";
        // lastLevelUnlocked of 0 means no progress has been saved: level 1 is unlocked and saved,
        // chapter 0 and level 1 become the last played, and the unlock animation is requested for
        // it.
        if (UserData.Instance.lastLevelUnlocked == 0)
        {
            UserData.Instance.SetLevelsStage(UserData.LevelStage.Normal);

            UserData.Instance.lastLevelUnlocked = 1;
            UserData.Instance.Save(true);
            GlobalVars.unlockNextLevelAnim = true;
            PlayerPrefs.SetInt(LAST_CHAPTER, 0);
            PlayerPrefs.SetInt(LAST_LEVEL, 1);
        }

        GlobalVars.newUnlockedLevel = false;

        // Passing -1 lets the level list choose the chapter itself; ActiveChapterNo is read
        // afterwards to pick the stage.
        levels.SelectActiveChapter(-1);

        // A forced Ball animation takes the place of the level unlock animation, so the unlock
        // animation is cleared before should_show_anim copies it.
        if (GlobalVars.force_ball_anim)
        {
            GlobalVars.unlockNextLevelAnim = false;
        }

        should_show_anim = GlobalVars.unlockNextLevelAnim;

        int show_level = UserData.Instance.lastLevelUnlocked;

        // When a clocks window or the dust tutorial will appear first, the unlock animation is
        // held back and newUnlockedLevel records that one was pending. For example, with level 9
        // unlocked and store tutorial 1 not yet done, unlockNextLevelAnim becomes false and
        // newUnlockedLevel takes the earlier should_show_anim value.
        if (PowerupManager.Instance.HasClocks() || (show_level >= 8 && !UserData.Instance.GetStoreTutorial1()))
        {
            GlobalVars.unlockNextLevelAnim = false;
            GlobalVars.newUnlockedLevel = should_show_anim;
        }

        // The stage now follows the chapter that was selected, so PopulateLevelList builds Ball
        // levels for chapters 11 and up.
        UserData.Instance.SetLevelsStage(levels.ActiveChapterNo >= 11 ? UserData.LevelStage.Ball : UserData.LevelStage.Normal);
        levels.GetLevelList().PopulateLevelList(sagaEnabled);
        levels.GetLevelList().UpdateLevelListVisuals();
        // The camera is centred before UnlockLevel and the hidden-level check, so any unlock or
        // reveal animation plays in view.
        CenterOnLastLevel();

        if (sagaEnabled)
        {
            levels.GetLevelList().UnlockLevel();
        }

        CheckHiddenLevels();

        ShowSagaMenu();

        // The fairy dust button stays hidden until level 8 is unlocked, which is also the level at
        // which the dust tutorial can start.
        if (show_level < 8)
        {
            buttonDust.transform.gameObject.SetActive(false);
        }

        if (sagaEnabled)
        {
            levels.GetLevelList().StartSagaChapterAnimation();
        }

        SetChapterButtons(true);

        // More than 15 unlocked levels sets the achievement filter to 0; otherwise it is -1.
        if (UserData.Instance.lastLevelUnlocked > 15)
        {
            GPGManager.Instance.AchFilter = 0;
        }
        else
        {
            GPGManager.Instance.AchFilter = -1;
        }

        // The server time is reset only when the lives shop will not open, so a pending lives
        // purchase keeps its cached time; a new request is made in both cases.
        if (!GlobalVars.showBuyLives)
        {
            HttpServerTime.Instance.ResetServerTime();
        }

        HttpServerTime.Instance.RequestServerTime();
        PurchaseConsumer.Instance.LoadProducts();
        PromoManager.Instance.RefreshPromos();

        // Once the loading overlay is gone, exactly one start-up action runs, in this priority
        // order: forced Ball switch, chapter reward, dust tutorial, clocks-to-moves window, lives
        // shop, then promo. Only the last two set allowDailySpin. isLoading is cleared at the end
        // whichever branch ran, even when that branch opened its own window.
        MainController.Instance.RemoveLoadingOverlay(() =>
        {
            // The stage is set to Normal first because SwitchSaga toggles it, so the switch always
            // ends in Ball.
            if (GlobalVars.force_ball_anim)
            {
                UserData.Instance.SetLevelsStage(UserData.LevelStage.Normal);
                SwitchSaga();
                GlobalVars.force_ball_anim = false;
            }
            else
            if (RewardManager.Instance.RewardCheck(levels.ActiveChapterNo + 1, UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball))
            {
                ShowRewardWindow();
            }
            else if (show_level >= 8 && !UserData.Instance.GetStoreTutorial1())
            {
                // Without a network connection or a received product list the tutorial cannot
                // reach the store, so the dust button is hidden and the tutorial is left for a
                // later visit.
                if (Application.internetReachability == NetworkReachability.NotReachable || !InAppPurchase.Instance.IsProductListReceived())
                {
                    menu.buttonFairyDust.transform.gameObject.SetActive(false);
                }
                else
                {
                    StartCoroutine(StartDustTutorial());
                }
            }
            else
            if (PowerupManager.Instance.HasClocks())
            {
                ShowClocksToMovesWindow();
            }
            else
            if (GlobalVars.showBuyLives)
            {
                GlobalVars.showBuyLives = false;
                allowDailySpin = true;
                ShowLivesShopWindow();
            }
            else
            {
                allowDailySpin = true;
                ShowPromoShopWindow();
            }

            isLoading = false;
        }, 0);

        // When the level just unlocked is the first hidden level, the coming-soon window opens
        // alongside the unlock animation.
        if (GlobalVars.unlockNextLevelAnim && UserData.Instance.lastLevelUnlocked == UserData.Instance.GetFirstHiddenLevel() && UserData.Instance.lastLevelUnlocked > 0)
        {
            UIManager.Instance.ShowComingSoonLevelsWindow(2.5f, null);
        }

        if (sagaEnabled)
        {
            // Records the stage used to build this map, before the original stage is restored on
            // the next line.
            PlayerPrefs.SetInt("LastNormalSaga", (int)UserData.Instance.GetLevelsStage());
        }

        UserData.Instance.SetLevelsStage(originalLevelsStage);
    }

    #endregion



    #region SAGA MENU

    /// <summary>
    /// Shows a new SagaMenu window and attaches every button handler to it; because handlers are
    /// added with +=, each call expects a fresh menu instance.
    /// </summary>
    protected void ShowSagaMenu()
    {
        menu = UIManager.Instance.ShowWindow<SagaMenu>(null);
        anniversarySagaScreen.SetupAnniversaryButton(menu);
        menu.main_screen = this;

        menu.buttonOptions.OnPress       += ShowOptionsMenu;
        menu.buttonUnlockNext.OnPress    += OnUnlockNext;
        menu.buttonLives.OnPress         += ShowLivesShopWindow;
        menu.buttonCourage.OnPress       += ShowRewardsInfo;
        menu.buttonDailySpin.OnPress     += ShowDailySpinWindow2;
        menu.buttonFairyDust.OnPress     += ShowFairyDustWindow;
        // Cached for later calls such as StartDustTutorial and the level-8 check in
        // SagaScreenPostStart, which use it after the menu is built.
        buttonDust = menu.buttonFairyDust;
        
        menu.buttonPromo.OnPress         += ShowPromoShopWindowButton;
        menu.buttonDynamicSale.OnPress   += ShowDynamicSale;

        menu.theBallButton.OnPress += SwitchSaga;
        menu.endlessSagaButton.OnPress += SwitchEndlessSaga;
        menu.anniversaryButton.OnPress += SwitchAnniversarySaga;

        SetChapterButtons(true);
        ManageChapterButtons();
        // The level list raises OnNextLevelTransition when the player taps the next level; the
        // handler opens the level prompt.
        levels.GetLevelList().OnNextLevelTransition += OnNextLevelTransition;
        menu.SwitchDailySpinButton(-1);
    }


    /// <summary>
    /// Only disables and drops the reference; the subscribed handlers stay on the old menu object.
    /// </summary>
    protected void HideSagaMenu()
    {
        if (menu != null)
        {
            menu.enabled = false;
            menu = null;
        }
    }

    /// <summary>
    /// Blocked while an unlock or shoe animation runs. A flash-sale promo and an active dynamic
    /// sale both open the same DynamicSale window; unlike ShowPromoShopWindow, the button ignores
    /// the entry's active flag and WAS_FLASHSALE_SHOWN.
    /// </summary>
    private void ShowDynamicSale()
    {
        if (!GlobalVars.unlockNextLevelAnim && !isDoingShoeAnimation)
        {
            PromoEntry entry = PromoManager.Instance.GetFirstActivePromo(true);
            if (entry != null && entry.product == InAppPurchase.Product.promoFlashSale)
            {
                isLoading = true;
                UIManager.Instance.ShowWindow<DynamicSale>(() =>
                {
                    isLoading = false;
                });
            }
            else if (UserData.Instance.IsDynamicSaleActive2())
            {
                isLoading = true;
                UIManager.Instance.ShowWindow<DynamicSale>(() =>
                {
                    isLoading = false;
                });
            }
        }
    }

    #endregion
    #region Hidden Types

    /// <summary>
    /// Runs the check as a coroutine because it may wait 1.5 seconds before revealing levels.
    /// </summary>
    public void CheckHiddenLevels()
    {
        StartCoroutine(_CheckHiddenLevels());
    }

    /// <summary>
    /// Reads the "FirstHiddenLevel" config value. A value of 0 while UserData still holds a hidden
    /// level above 0 means levels have just been released; after checking that their files exist it
    /// sets mustShowPumpkinExplosion and starts the reveal animation.
    /// </summary>
    private IEnumerator _CheckHiddenLevels()
    {
        mustShowPumpkinExplosion = false;

        // Once the countdown to the levels unlock has run out, the config value is forced to "0",
        // which releases the hidden levels.
        if (PlayerProfile.TimeTillLevelsUnlock().TotalSeconds < 0)
        {
            MainController.Instance.SetConfigValue("FirstHiddenLevel", "0");
        }

        string s = MainController.Instance.GetConfigValue("FirstHiddenLevel");
        if (s != null)
        {
            int index;
            // A missing config value skips straight to the end without changing UserData; a value
            // that is not an integer ends the coroutine.
            if (!int.TryParse(s, out index))
            {
                yield break;
            }
            if (index == 0 && UserData.Instance.GetFirstHiddenLevel() > 0)
            {
                // The delay gives the map time to finish its own setup animations before the
                // reveal starts.
                yield return new WaitForSeconds(1.5f);

                int firstHiddenLevel = UserData.Instance.GetFirstHiddenLevel();
                // Stored in a field because UnhideLevels runs as a separate coroutine and starts
                // its fade from this level.
                previousFirstHiddenLevel = firstHiddenLevel;

                bool allFilesExists = false;

                // If the map's last level index is below the first hidden level, the hidden levels
                // are not on this map and the coroutine exits early.
                int lastIndex = levels.GetLevelList().GetLastLevelIndex();

                if (lastIndex < firstHiddenLevel)
                {
                    yield break;
                }

                // Checks level files from firstHiddenLevel up to, but not including, lastIndex;
                // the first missing one stops the loop and cancels the reveal. For example, with
                // firstHiddenLevel 50 and lastIndex 60, levels 50 to 59 are checked.
                for (int i = firstHiddenLevel; i < lastIndex; ++i)
                {
                    allFilesExists = true;

                    if (!LevelManager.LevelExists(i))
                    {
                        allFilesExists = false;
                        break;
                    }
                }

                // Exiting here skips SetFirstHiddenLevel, so the old hidden level is kept and the
                // check runs again on the next call.
                if (!allFilesExists)
                {
                    yield break;
                }
                mustShowPumpkinExplosion = true;
            }
            // Reached with any parsed index, so a non-zero config value also updates the stored
            // first hidden level without an explosion.
            UserData.Instance.SetFirstHiddenLevel(index);
        }

        if (mustShowPumpkinExplosion)
        {
            StartCoroutine(UnhideLevels());
        }
    }

    #endregion

    protected void ManageChapterButtons()
    {

    }

    protected void ShowTimedMessage(string text)
    {
        UIManager.Instance.ShowTimedMessage(text, null, "Default");
    }

    /// <summary>
    /// isLoading is cleared when the window closes; callers set it beforehand.
    /// </summary>
    private void ShowAnniversary()
    {
        UIManager.Instance.ShowWindow<AnniversaryMenu>(() =>
        {
            isLoading = false;
        });
    }

    private void ShowAnniversaryPopup()
    {
        UIManager.Instance.ShowWindow<AnniversaryPopUp>(() =>
        {
            isLoading = false;
        });
    }

    #region windows

    /// <summary>
    /// Opens the clocks-to-moves prompt. Its callback converts the clocks, restores the unlock
    /// animation that SagaScreenPostStart held back, and opens the lives shop only when the player
    /// has no lives and no unlock animation is pending.
    /// </summary>
    public void ShowClocksToMovesWindow()
    {
        bool showLives = false;

        isLoading = true;

        UIManager.Instance.ShowClocksToMOves(Locale.GetString("CLOCKS_TO_MOVES_TITLE"), Locale.GetWrappedString("CLOCKS_TO_MOVES"), () =>
        {
            PowerupManager.Instance.ConvertClocksToMoves();

            // should_show_anim holds the unlock request saved before this window was chosen, so
            // the animation plays after the window instead of under it.
            GlobalVars.unlockNextLevelAnim = should_show_anim;
            if (GlobalVars.unlockNextLevelAnim)
            {
                levels.GetLevelList().TryUnlockAnims(false);
            }
            // isLoading stays true when the lives shop opens next; otherwise it is cleared here.
            if (UserData.Instance.GetLives() <= 0 && !GlobalVars.unlockNextLevelAnim)
            {
                showLives = true;
            }

            if (showLives)
            {
                ShowLivesShopWindow();
            }
            else
            {
                isLoading = false;
            }

        });

    }

    /// <summary>
    /// Same flow as ShowClocksToMovesWindow, but for the CouragePinRewards window, with no
    /// conversion step.
    /// </summary>
    public void ShowRewardWindow()
    {
        bool showLives = false;

        isLoading = true;
        UIManager.Instance.ShowWindow<CouragePinRewards>(() =>
        {
            GlobalVars.unlockNextLevelAnim = should_show_anim;
            if (GlobalVars.unlockNextLevelAnim)
            {
                levels.GetLevelList().TryUnlockAnims(false);
            }
            if (UserData.Instance.GetLives() <= 0 && !GlobalVars.unlockNextLevelAnim)
            {
                showLives = true;
            }

            if (showLives)
            {
                ShowLivesShopWindow();
            }
            else
            {
                isLoading = false;
            }
        });
    }

    /// <summary>
    /// Returns true only when a window was opened. OnNextLevelTransition depends on this: a true
    /// result stops the level prompt from opening on the same tap.
    /// </summary>
    public bool ShowPromoShopWindow()
    {
        if (!GlobalVars.unlockNextLevelAnim && !isDoingShoeAnimation)
        {


            PromoEntry entry = PromoManager.Instance.GetFirstActivePromo(true);
            // An active flash sale is shown once, tracked by PromoManager.WAS_FLASHSALE_SHOWN;
            // after that the method returns false without trying the other promo branches.
            if (entry != null && entry.product == InAppPurchase.Product.promoFlashSale && entry.active)
            {


                // Because this returns, a second call with the same flash sale falls through to
                // the level prompt in OnNextLevelTransition.
                if (PromoManager.Instance.WAS_FLASHSALE_SHOWN)
                {
                    return false;
                }


                isLoading = true;

                UIManager.Instance.ShowWindow<DynamicSale>(() =>
                {
                    isLoading = false;
                });
                PromoManager.Instance.WAS_FLASHSALE_SHOWN = true;
                return true;
            }
            else if (entry != null)
            {
                isLoading = true;

                UIManager.Instance.ShowPromo(entry, () =>
                {
                    isLoading = false;
                });
                return true;
            }
            else if (UserData.Instance.IsDynamicSaleActive())
            {

                isLoading = true;

                UIManager.Instance.ShowWindow<DynamicSale>(() =>
                {
                    isLoading = false;
                });
                return true;
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Refuses to move past the last chapter index. For example, with 15 chapters and
    /// ActiveChapterNo 14, 15 &gt; 14 and nothing happens. The move is also blocked during the
    /// unlock animation, the dust tutorial or the shoe animation.
    /// </summary>
    public override void OnNextChapter()
    {
        if (levels.ActiveChapterNo + 1 > levels.ChapterList.Length - 1)
        {
            return;
        }
        if (!GlobalVars.unlockNextLevelAnim && !dust_tutorial && !isDoingShoeAnimation)
        {
            isLoading = true;

            StartCoroutine(ChapterTransition(false));
        }
    }

    /// <summary>
    /// Mirror of OnNextChapter, stopping at chapter 0.
    /// </summary>
    public override void OnPrevChapter()
    {
        if (levels.ActiveChapterNo - 1 < 0)
        {
            return;
        }
        if (!GlobalVars.unlockNextLevelAnim && !dust_tutorial && !isDoingShoeAnimation)
        {
            isLoading = true;
            StartCoroutine(ChapterTransition(true));
        }
    }

    /// <summary>
    /// Jumps straight to a chapter; selecting the chapter already shown does nothing.
    /// </summary>
    public override void OnChapter(int chapter)
    {
        if (!GlobalVars.unlockNextLevelAnim && !dust_tutorial && !isDoingShoeAnimation
            && chapter != levels.ActiveChapterNo)
        {
            // The first visit to chapter 11 or higher from Normal, before the Ball has been
            // unlocked, plays the full SwitchSaga sequence instead of a plain jump.
            if (chapter >= 11 && !UserData.Instance.BallWasUnlocked() && UserData.Instance.GetLevelsStage() == UserData.LevelStage.Normal)
            {
                SwitchSaga();
                return;
            }

            isLoading = true;
            StartCoroutine(ChapterTransition(chapter));

            // The stage is changed after StartCoroutine returns. The coroutine has already paused
            // at its first wait, so the stage is in place before JumpToChapter and
            // PopulateLevelList run.
            if (chapter >= 11 && UserData.Instance.GetLevelsStage() == UserData.LevelStage.Normal)
            {
                UserData.Instance.SetLevelsStage(UserData.LevelStage.Ball);
            }
            if (chapter < 11 && UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball)
            {
                UserData.Instance.SetLevelsStage(UserData.LevelStage.Normal);
            }
        }
    }

    /// <summary>
    /// Works only while unlocked levels or the first hidden level are below MAX_LEVELS and no
    /// unlock animation is running.
    /// </summary>
    public override void OnUnlockNext()
    {


        if (UserData.Instance.lastLevelUnlocked < UserData.MAX_LEVELS
            || UserData.Instance.GetFirstHiddenLevel() < UserData.MAX_LEVELS)
        {
            if (!GlobalVars.unlockNextLevelAnim)
            {
                // After the unlock window is used, the list is rebuilt and the hidden-level check
                // runs before UnlockLevel, so a reveal and the unlock animation start from the
                // same list.
                UIManager.Instance.ShowInteractiveWindow<UnlockLevel>(null, () =>
                {
                    levels.GetLevelList().PopulateLevelList(sagaEnabled);
                    levels.GetLevelList().UpdateLevelListVisuals();

                    CheckHiddenLevels();
                    levels.GetLevelList().UnlockLevel();

                    SetChapterButtons(true);
                    ManageChapterButtons();
                });
            }
        }
    }

    // used when "unhide" levels are enabled
    private IEnumerator UnhideLevels()
    {
        // Sets isLoading to block input during the reveal; it is cleared only after the last icon
        // has been stepped through.
        isLoading = true;

        LevelList ll = levels.GetLevelList();

        // First pass: every icon after previousFirstHiddenLevel is made invisible and tiny at
        // once, so the second pass can grow them back one by one.
        for (int i = previousFirstHiddenLevel + 1; i <= ll.GetLastLevelIndex(); ++i)
        {
            // Icons are indexed relative to the first icon's level number. For example, with icons
            // starting at level 41 and i = 51, the index is 10. Any index outside the list ends
            // the loop.
            int index = i - ll.icons[0].levelNum;

            if (index < 0 || index > (ll.icons.Count - 1))
            {
                break;
            }

            var icon = ll.icons[index];

            LeanTween.alpha(icon.gameObject, 0f, 0.0001f);
            LeanTween.scale(icon.gameObject, Vector3.one * 0.00001f, 0.0001f);
        }

        // Second pass starts at previousFirstHiddenLevel itself so that its sprite can be updated,
        // but only levels after it are faded and scaled in.
        for (int i = previousFirstHiddenLevel; i <= ll.GetLastLevelIndex(); ++i)
        {
            int index = i - ll.icons[0].levelNum;

            if (index < 0 || index > (ll.icons.Count - 1))
            {
                break;
            }

            var icon = ll.icons[index];

            // The icon of the last unlocked level gets the current-level sprite.
            if (icon.levelNum == UserData.Instance.lastLevelUnlocked)
            {
                icon.GetComponent<SpriteRenderer>().sprite = ll.currentlevelIcon;
            }

            if (i > previousFirstHiddenLevel)
            {
                LeanTween.alpha(icon.gameObject, 1f, 0.4f);
                LeanTween.scale(icon.gameObject, Vector3.one, 0.2f);
            }

            // Each icon waits 0.1 seconds, so revealing ten levels takes about one second.
            yield return new WaitForSeconds(0.1f);
        }

        isLoading = false;
    }

    /// <summary>
    /// Called when the player taps the next level. The tap is ignored while the loading overlay is
    /// up; otherwise a promo takes the tap first, and only without a promo or shoe animation does
    /// the level prompt open.
    /// </summary>
    public override void OnNextLevelTransition()
    {
        int level = UserData.Instance.lastLevelUnlocked;
        if (MainController.Instance.loadingOverlay.visible == true)
            return;
        LevelManager.SetCurrentLevel(level, levelType);

        if (!ShowPromoShopWindow() && !isDoingShoeAnimation)
        {
            // The prompt needs the level to be available, the UIManager flag teaiInchisDinIcs to
            // be false and at least one life. isLoading is cleared by the prompt's second
            // callback.
            if (level <= UserData.Instance.GetAvailableLevels() && !UIManager.Instance.teaiInchisDinIcs && UserData.Instance.GetLives() > 0)
            {
                UIManager.Instance.teaiInchisDinIcs = false;
                isLoading = true;

                UIManager.Instance.ShowLevelPrompt(() => { StartLevel(level); }, () => { isLoading = false; }, level);
            }

            // end game stuff
            if (level > UserData.MAX_LEVELS)
            {
                // Levels above MAX_LEVELS show the ending message for 4 seconds instead of a
                // prompt.
                UIManager.Instance.ShowTimedMessage(Locale.GetWrappedString("ENDING_MESSAGE"), 4.0f, null, "Default");
            }
        }
    }

    /// <summary>
    /// First-time dust tutorial. Phase 0 waits for the store button, then the tutorial window plays
    /// until its bounce loop, waits for a tap (or about 8 seconds), and opens the store on the dust
    /// tab. It then grants tutorial dust, logs analytics and marks store tutorial 1 as done.
    /// </summary>
    private IEnumerator StartDustTutorial()
    {
        // dust_tutorial blocks the chapter handlers until the tutorial ends at its last steps.
        dust_tutorial = true;
        dust_tutorial_phase = 0;

        // The store button is brought in front of the tutorial mask so that it stays tappable.
        menu.BringToFrontStoreButton(false);

        tutorial_text.gameObject.SetActive(false);
        sagaMap.tutorialMask.gameObject.SetActive(true);

        buttonDust.transform.gameObject.GetComponentInChildren<DustContainer>().ActivateTutorial();

        sagaMap.tutorialMask.ScaleToScreen(true);
        sagaMap.tutorialMask.FadeIn(0.75f);

        // wait for store button to be pushed
        while (dust_tutorial_phase == 0)
        {
            // dust_tutorial_phase is polled every 0.2 seconds; the code that moves it past 0
            // belongs to the base class or the menu, not to this method.
            yield return new WaitForSeconds(0.2f);
        }

        Analytics.LogGameActionCurrencyTutorial("1_click_store");

        buttonDust.transform.gameObject.GetComponentInChildren<DustContainer>().StopTutorial();

        isLoading = true;
        // isLoading stays true from here until the store menu's close callback.
        DustTutorialWindow tutorial = UIManager.Instance.ShowDustTutorialWindow(null, null);

        Animator anim = tutorial.GetComponentInChildren<Animator>();

        // Polls the animator's base layer every 0.1 seconds until it reaches the
        // "DustBoxBounceLoop" state.
        while (!anim.GetCurrentAnimatorStateInfo(0).IsName("DustBoxBounceLoop"))
        {
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(1.5f);

        LeanTween.alpha(tutorial.message_box, 0f, 0.3f);

        tutorial.message_box_tap.SetActive(true);
        LeanTween.alpha(tutorial.message_box_tap, 1f, 0.3f).setFrom(0f);

        // tap is reset before waiting, so a tap made earlier in the tutorial does not skip this
        // step.
        tap = false;

        int count = 0;
        while (!tap)
        {
            ++count;
            // 80 polls of 0.1 seconds give about 8 seconds, after which the step ends as if the
            // player had tapped.
            if (count > 80) // 8 sec
            {
                tap = true;
            }
            yield return new WaitForSeconds(0.1f);
        }

        tutorial.message_box.SetActive(false);
        tutorial.message_box_tap.SetActive(false);

        LeanTween.alpha(tutorial_text.gameObject, 0f, 0.3f);

        anim.SetBool("TapToSkipp", true);

        yield return new WaitForSeconds(0.5f);

        // The close callback restores the menu, clears isLoading and the mask, and plays any
        // held-back unlock animation; it runs only when the player closes the store, which may
        // happen before or after the steps below.
        StoreMenu store = UIManager.Instance.ShowStoreMenuTutorial(() =>
        {
            menu.SendToBackStoreButton(false);
            isLoading = false;

            int index = UserData.Instance.lastLevelUnlocked;

            tutorial_text.gameObject.SetActive(false);
            sagaMap.tutorialMask.gameObject.SetActive(false);

            menu.ShowButtons(false, false, true);

            GlobalVars.unlockNextLevelAnim = should_show_anim;
            if (GlobalVars.unlockNextLevelAnim)
            {
                levels.GetLevelList().TryUnlockAnims(true);
            }
        }, StoreMenu.TAB_DUST);

        // The store is given the dust button as the counter its added dust is shown against.
        store.dustCounter = buttonDust.gameObject;
        store.SetVisible();
        menu.BringToFrontStoreButton(false);

        GameObject bag = gameObject;

        // Moves the tutorial's blur object to this screen's position over 10/12 of a second.
        LeanTween.move(tutorial.blurr, bag.transform.position, 10f / 12f);

        yield return new WaitForSeconds(0.19999999f);

        Analytics.LogGameActionCurrencyTutorial("2_finish_animation");
        // The tutorial dust is added after about 0.2 seconds, and the same grant of 60 dustSmall
        // is logged as a currency action, a tutorial step and an earned reward.
        store.AddTutorialDust();

        Analytics.LogEventInAppCurrencyAction(InAppPurchase.Product.dustSmall, 60, null, null, "currency_tutorial_ftue");
        Analytics.LogGameActionCurrencyTutorial("3b_purchase");
        Analytics.LogGameActionEarnReward("currency_tutorial_ftue", InAppPurchase.Product.dustSmall.ToString(), "60");

        tutorial_text.gameObject.SetActive(true);
        tutorial_text.text = Locale.GetWrappedString("EARN_OR_BUY_FAIRY_DUST");
        LeanTween.alpha(tutorial_text.gameObject, 1f, 0.3f).setFrom(0f);

        tutorial.Close();

        // The hint text stays on screen for 4.5 seconds before the mask is removed.
        yield return new WaitForSeconds(4.5f);

        sagaMap.tutorialMask.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.5f);
        sagaMap.tutorialMask.FadeOut(0.75f);

        store.tutorial = false;
        dust_tutorial = false;

        // Saving the flag stops the level-8 checks in SagaScreenPostStart from starting the
        // tutorial again.
        UserData.Instance.SetStoreTutorial1(true);

        Analytics.LogGameActionCurrencyTutorial("3a_exit_store");

        menu.UpdateBallEndLessAnniversaryButtons(true);
    }

    public override void Update()
    {
        base.Update();
        UpdateMapAvatars();
    }

    private void HideFGMArrow()
    {
        sagaMap.FGMArrow.SetActive(false);
    }

    /// <summary>
    /// GlobalVars.leader_boards_loaded works as a one-shot signal: it is consumed only on a frame
    /// with no loading and no unlock animation, so the avatar refresh waits until the map is idle.
    /// </summary>
    private void UpdateMapAvatars()
    {
        if (GlobalVars.leader_boards_loaded == true)
        {
            if (this.isLoading)
            {
                return;
            }
            if (GlobalVars.unlockNextLevelAnim)
            {
                return;
            }
            this.levels.GetLevelList().UpdateMapAvatars();
            GlobalVars.leader_boards_loaded = false;
        }
    }

    /// <summary>
    /// Saves the chapter, level and map zoom, closes all windows and loads "mixedScene", so the map
    /// can be restored when the level ends.
    /// </summary>
    protected override void StartLevel(int levelNum)
    {
        base.StartLevel(levelNum);

        fgm_tutorial = false;
        PlayerPrefs.SetInt(LAST_CHAPTER, levels.ActiveChapterNo);
        PlayerPrefs.SetInt(LAST_LEVEL, levelNum);
        UIManager.Instance.CloseAllWindows();
        GlobalVars.mapZoom = sagaMap.zoomLevel;
        MainController.Instance.StartSceneTransition("mixedScene");
        Analytics.LogGameActionStart();

        Analytics.LogGameActionFTUE(Analytics.FTUEvent.level_1_play_button_pressed, levelNum);
    }

    /// <summary>
    /// Animates a move by one chapter. The current map images are copied to the transition images,
    /// the level list moves one chapter, and the shader blend runs over about one second; the prev
    /// flag picks the direction through _a_factor and _aa_factor. This version does not scroll the
    /// chapter buttons or refresh the daily spin button.
    /// </summary>
    private IEnumerator ChapterTransition(bool prev)
    {
        HideFGMArrow();
        // This local menu is found in the scene and shadows the field.
        SagaMenu menu = (SagaMenu)FindObjectOfType(typeof(SagaMenu));
        levels.GetLevelList().FadeButtons();
        yield return new WaitForSeconds(0.01f);

        menu.HideButtons();

        // The copy is taken before onPrevButton or onNextButton, so the transition images show the
        // chapter being left.
        sagaMap.transitionTopImage.sprite = sagaMap.topImage.sprite;
        sagaMap.transitionBottomImage.sprite = sagaMap.bottomImage.sprite;

        // _EffectAmount is copied as well, so a locked chapter's effect stays the same while it
        // blends out.
        sagaMap.transitionTopImage.materials[0].SetFloat("_EffectAmount", sagaMap.topImage.materials[0].GetFloat("_EffectAmount"));
        sagaMap.transitionBottomImage.materials[0].SetFloat("_EffectAmount", sagaMap.bottomImage.materials[0].GetFloat("_EffectAmount"));

        yield return new WaitForSeconds(0.5f);

        // Screen rotation is disabled during the blend and enabled again after the loop.
        UIInputManager.Instance.DisableScreenRotation(true);

        sagaMap.transitionTopImage.enabled = true;
        sagaMap.transitionBottomImage.enabled = true;

        sagaMap.transitionTopImage.transform.parent.transform.position = sagaMap.transform.position;
        sagaMap.transitionTopImage.transform.parent.transform.localScale = sagaMap.transform.localScale;

        if (prev)
        {
            levels.onPrevButton();

            sagaMap.transitionTopImage.materials[0].SetFloat("_a_factor", 0);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_a_factor", 0);

            sagaMap.transitionTopImage.materials[0].SetFloat("_aa_factor", 1);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_aa_factor", 1);
        }
        else
        {
            levels.onNextButton();

            sagaMap.transitionTopImage.materials[0].SetFloat("_a_factor", 1);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_a_factor", 1);

            sagaMap.transitionTopImage.materials[0].SetFloat("_aa_factor", 0);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_aa_factor", 0);
        }

        GameObject extra_stuff = null;

        // The new chapter gets _EffectAmount 0 if it is unlocked and 1 if it is not; only locked
        // chapters look for the "ExtraStuff" object.
        if (levels.ActiveChapterNo <= levels.GetLastUnlockedChapter())
        {
            sagaMap.topImage.materials[0].SetFloat("_EffectAmount", 0f);
            sagaMap.bottomImage.materials[0].SetFloat("_EffectAmount", 0f);
        }
        else
        {
            sagaMap.topImage.materials[0].SetFloat("_EffectAmount", 1f);
            sagaMap.bottomImage.materials[0].SetFloat("_EffectAmount", 1f);

            extra_stuff = GameObject.Find("ExtraStuff");
        }

        // Fixed directions: the top image uses _dy 1 and the bottom image _dy 0, with no
        // horizontal offset.
        sagaMap.transitionTopImage.materials[0].SetFloat("_dx", 0f);
        sagaMap.transitionBottomImage.materials[0].SetFloat("_dx", 0f);

        sagaMap.transitionTopImage.materials[0].SetFloat("_dy", 1f);
        sagaMap.transitionBottomImage.materials[0].SetFloat("_dy", 0f);

        // The level list for the new chapter is built while the transition images cover the map.
        levels.GetLevelList().PopulateLevelList(sagaEnabled);
        levels.GetLevelList().UpdateLevelListVisuals();
        CheckHiddenLevels();

        sagaMap.Zoom(sagaMap.zoomMin);
        CenterOnLastLevel();
        menu.HideButtons();


        

        float time = 0.0f;
        sagaMap.transitionTopImage.materials[0].SetFloat("_time", time);
        sagaMap.transitionBottomImage.materials[0].SetFloat("_time", time);

        // Each step adds 1/30 and waits that long, so the loop runs about 30 times, roughly one
        // second, while _time is sent as twice the value and so ends near 2.
        float timestep = 1f / 30f;

        // "ExtraStuff" is searched for again before and during the loop, because it may appear
        // only after the list is rebuilt; each time it is found it is hidden.
        if (levels.ActiveChapterNo > levels.GetLastUnlockedChapter() && extra_stuff == null)
        {
            extra_stuff = GameObject.Find("ExtraStuff");
        }

        if (extra_stuff != null)
        {
            extra_stuff.SetActive(false);
        }

        while (time < 1.0f)
        {
            if (levels.ActiveChapterNo > levels.GetLastUnlockedChapter() && extra_stuff == null)
            {
                extra_stuff = GameObject.Find("ExtraStuff");
            }

            if (extra_stuff != null)
            {
                extra_stuff.SetActive(false);
            }
            time += timestep;
            sagaMap.transitionTopImage.materials[0].SetFloat("_time", time * 2);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_time", time * 2);
            yield return new WaitForSeconds(timestep);
        }

        sagaMap.transitionTopImage.enabled = false;
        sagaMap.transitionBottomImage.enabled = false;

        UIInputManager.Instance.EnableScreenRotation(true);

        menu.ShowButtons(false, false, true);

        SetChapterButtons(true);
        ManageChapterButtons();

        levels.GetLevelList().UpdateMapAvatars();
        ShowFGMArrow();
        isLoading = false;

        RescalechapterButtons(levels.ActiveChapterNo);
        // Reaching a chapter with an unclaimed reward opens the reward window and cancels the
        // held-back unlock animation.
        if (RewardManager.Instance.RewardCheck(levels.ActiveChapterNo + 1, UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball))
        {
            should_show_anim = false;
            ShowRewardWindow();
        }
    }

    /// <summary>
    /// Jumps to any chapter. delay postpones the start, noWaits makes the blend loop and the first
    /// short wait run without pausing, and show_ball opens TheBallCongrats afterwards. Unlike the
    /// one-step version, this one also scrolls the chapter buttons, refreshes the daily spin button
    /// and enables the menu buttons.
    /// </summary>
    private IEnumerator ChapterTransition(int chapter, float delay = 0, bool noWaits = false, bool show_ball = false)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        HideFGMArrow();
        SagaMenu menu = (SagaMenu)FindObjectOfType(typeof(SagaMenu));
        levels.GetLevelList().FadeButtons();

        if (!noWaits)
        {
            yield return new WaitForSeconds(0.01f);
        }

        menu.HideButtons();

        sagaMap.transitionTopImage.sprite = sagaMap.topImage.sprite;
        sagaMap.transitionBottomImage.sprite = sagaMap.bottomImage.sprite;

        sagaMap.transitionTopImage.materials[0].SetFloat("_EffectAmount", sagaMap.topImage.materials[0].GetFloat("_EffectAmount"));
        sagaMap.transitionBottomImage.materials[0].SetFloat("_EffectAmount", sagaMap.bottomImage.materials[0].GetFloat("_EffectAmount"));

        yield return new WaitForSeconds(0.5f);

        UIInputManager.Instance.DisableScreenRotation(true);

        sagaMap.transitionTopImage.enabled = true;
        sagaMap.transitionBottomImage.enabled = true;

        sagaMap.transitionTopImage.transform.parent.transform.position = sagaMap.transform.position;
        sagaMap.transitionTopImage.transform.parent.transform.localScale = sagaMap.transform.localScale;

        // Compared before the jump, while ActiveChapterNo is still the chapter left.
        bool prev = chapter <= levels.ActiveChapterNo;

        // JumpToChapter changes ActiveChapterNo, so every chapter read after this line refers to
        // the target chapter.
        levels.JumpToChapter(chapter);

        if (prev)
        {
            sagaMap.transitionTopImage.materials[0].SetFloat("_a_factor", 0);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_a_factor", 0);

            sagaMap.transitionTopImage.materials[0].SetFloat("_aa_factor", 1);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_aa_factor", 1);
        }
        else
        {
            sagaMap.transitionTopImage.materials[0].SetFloat("_a_factor", 1);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_a_factor", 1);

            sagaMap.transitionTopImage.materials[0].SetFloat("_aa_factor", 0);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_aa_factor", 0);
        }

        GameObject extra_stuff = null;

        if (levels.ActiveChapterNo <= levels.GetLastUnlockedChapter())
        {
            sagaMap.topImage.materials[0].SetFloat("_EffectAmount", 0f);
            sagaMap.bottomImage.materials[0].SetFloat("_EffectAmount", 0f);
        }
        else
        {
            sagaMap.topImage.materials[0].SetFloat("_EffectAmount", 1f);
            sagaMap.bottomImage.materials[0].SetFloat("_EffectAmount", 1f);

            extra_stuff = GameObject.Find("ExtraStuff");
        }

        sagaMap.transitionTopImage.materials[0].SetFloat("_dx", 0f);
        sagaMap.transitionBottomImage.materials[0].SetFloat("_dx", 0f);

        sagaMap.transitionTopImage.materials[0].SetFloat("_dy", 1f);
        sagaMap.transitionBottomImage.materials[0].SetFloat("_dy", 0f);

        levels.GetLevelList().PopulateLevelList(sagaEnabled);
        levels.GetLevelList().UpdateLevelListVisuals();
        CheckHiddenLevels();

        sagaMap.Zoom(sagaMap.zoomMin);
        CenterOnLastLevel();
        menu.HideButtons();

        float time = 0.0f;
        sagaMap.transitionTopImage.materials[0].SetFloat("_time", time);
        sagaMap.transitionBottomImage.materials[0].SetFloat("_time", time);

        float timestep = 1f / 30f;

        if (levels.ActiveChapterNo > levels.GetLastUnlockedChapter() && extra_stuff == null)
        {
            extra_stuff = GameObject.Find("ExtraStuff");
        }

        if (extra_stuff != null)
        {
            extra_stuff.SetActive(false);
        }

        while (time < 1.0f)
        {
            if (levels.ActiveChapterNo > levels.GetLastUnlockedChapter() && extra_stuff == null)
            {
                extra_stuff = GameObject.Find("ExtraStuff");
            }

            if (extra_stuff != null)
            {
                extra_stuff.SetActive(false);
            }
            time += timestep;
            sagaMap.transitionTopImage.materials[0].SetFloat("_time", time * 2);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_time", time * 2);

            // With noWaits set, all the steps run in one frame and _time goes straight to its end
            // value.
            if (!noWaits)
            {
                yield return new WaitForSeconds(timestep);
            }
        }

        sagaMap.transitionTopImage.enabled = false;
        sagaMap.transitionBottomImage.enabled = false;

        UIInputManager.Instance.EnableScreenRotation(true);

        menu.ShowButtons(false, false, true);

        SetChapterButtons(true);
        ManageChapterButtons();
        menu.ScrollChapterButtonIntoPosition();

        levels.GetLevelList().UpdateMapAvatars();
        menu.SwitchDailySpinButton(-1);
        ShowFGMArrow();
        isLoading = false;

        RescalechapterButtons(chapter);
        if (RewardManager.Instance.RewardCheck(levels.ActiveChapterNo + 1, UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball))
        {
            should_show_anim = false;
            ShowRewardWindow();
        }

        // Menu buttons are enabled again here because SwitchSaga disables them before starting
        // this transition.
        menu.EnableButtons(true, 0f);

        // show_ball is passed by SwitchSaga after a Ball purchase or a forced Ball animation.
        // isLoading is set again and stays true until the level prompt is dismissed.
        if (show_ball)
        {
            isLoading = true;
            yield return new WaitForSeconds(1.5f);
            TheBallCongrats msg = UIManager.Instance.ShowWindow<TheBallCongrats>(() =>
            {
                // After the congratulations window closes, the level prompt opens for level 311,
                // which SwitchSaga uses as the lowest lastLevelUnlocked for the Ball stage.
                int level = 311;

                LevelManager.SetCurrentLevel(level, levelType);

                UIManager.Instance.ShowLevelPrompt(() =>
                {
                    StartLevel(level);
                }, () =>
                {
                    isLoading = false;
                }, level);
            });
        }
    }

    /// <summary>
    /// Saves the map zoom before dropping the references, and removes the screen-size handlers only
    /// if the listener still exists.
    /// </summary>
    protected void OnDestroy()
    {
        base.OnDestroy();

        if (sagaMap)
        {
            GlobalVars.mapZoom = sagaMap.zoomLevel;
        }
        sagaMap = null;
        levels = null;

        if (ScreenSizeListener.HasInstance())
        {
            ScreenSizeListener.Instance.OnScreenSizeChanged -= OnScreenSizeChanged;
            ScreenSizeListener.Instance.OnScreenSizeChangedSecondary -= OnScreenSizeChangedSecondary;
        }
    }

    /// <summary>
    /// Rescales only when the size changes: tutorial text is 0.6 in portrait (w &lt; h) and 0.8
    /// otherwise. For example, 720x1280 gives 0.6. Its active state is recorded and restored, so
    /// the call leaves its visibility unchanged.
    /// </summary>
    public override void ScaleToScreen(int w, int h)
    {
        if ((oldScreenWidth != w) || (oldScreenHeight != h))
        {
            bool state = tutorial_text.gameObject.activeInHierarchy;
            tutorial_text.gameObject.SetActive(true);
            if (w < h)
            {
                tutorial_text.gameObject.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
            }
            else
            {
                tutorial_text.gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            }
            tutorial_text.gameObject.SetActive(state);

            oldScreenWidth = w;
            oldScreenHeight = h;
        }
    }

    /// <summary>
    /// Time of the last SwitchEndlessSaga call; -1 means it has never been called.
    /// </summary>
    private float t = -1;
    protected override void SwitchEndlessSaga()
    {
        // Unlocking the endless map is checked on every press, before the time check below.
        if (UserData.Instance.getMaxLastLevelUnlocked() > UserData.MAX_LEVELS)
        {
            UserData.Instance.SetEndlessSagaMapUnlocked(true);
        }

        // The first press always goes through. A later press within 200 seconds of the previous
        // one returns early without updating t; once through, t is set again at the end.
        if (t == -1)
        {
            t = Time.time;
        }
        else if (Time.time - t < 200.0f)
        {
            return;
        }

        // When the endless saga is enabled, the current stage is saved under SAGA_BEFORE_ENDLESS
        // so it can be restored later, the stage becomes EndlessSaga and the "EndlessSaga" scene
        // loads.
        if (this.endlessSagaEnabled)
        {
            PlayerPrefs.SetString(LAST_SAGA_TYPE, "EndlessSagaScreen");

            menu.EnableButtons(false);

            UserData.LevelStage levelsStage = UserData.Instance.GetLevelsStage();

            PlayerPrefs.SetInt(SAGA_BEFORE_ENDLESS, (int)levelsStage);

            UserData.Instance.SetLevelsStage(UserData.LevelStage.EndlessSaga);

            MainController.Instance.StartSceneTransition("EndlessSaga");
            menu.HideButtons();
        }
        t = Time.time;
    }

    /// <summary>
    /// Toggles between the Normal and Ball stages. Ball needs lastLevelUnlocked of at least 311 and
    /// plays ShoeGlowBurst before the chapter jump; Normal brings lastLevelUnlocked back to the
    /// last base level. Both save progress, jump to a chapter of the new stage and store it as the
    /// last chapter.
    /// </summary>
    protected override void SwitchSaga()
    {
        if (sagaEnabled && !isDoingShoeAnimation)
        {
            menu.EnableButtons(false);

            UserData.LevelStage newStage = UserData.Instance.GetLevelsStage() == UserData.LevelStage.Normal ? UserData.LevelStage.Ball : UserData.LevelStage.Normal;
            UserData.Instance.SetLevelsStage(newStage);

            // Both screens get the shoe flag, so input is blocked on either one until
            // ShoeGlowBurst clears it.
            if (newStage == UserData.LevelStage.Ball)
            {
                isDoingShoeAnimation = true;
                anniversarySagaScreen.isDoingShoeAnimation = true;
            }

            if (newStage == UserData.LevelStage.Ball && UserData.Instance.lastLevelUnlocked < 311)
            {
                UserData.Instance.lastLevelUnlocked = 311;
                UserData.Instance.Save(true);
            }

            // Going back to Normal from 311 or more restores the highest base level, so the Normal
            // map does not show a Ball level as current.
            if (newStage == UserData.LevelStage.Normal && UserData.Instance.lastLevelUnlocked >= 311)
            {
                UserData.Instance.lastLevelUnlocked = UserData.Instance.GetLastBaseLevelUnlocked();
                UserData.Instance.Save(true);
            }

            // The two delays differ by 4 seconds, matching the 3.5 and 7.5 second waits in
            // ShoeGlowBurst, so in both cases the chapter transition starts about 0.45 seconds
            // after the white flash (4.65 and 8.65 seconds into the burst).
            float delay = 0f;
            if (newStage == UserData.LevelStage.Ball)
            {
                StartCoroutine(ShoeGlowBurst());

                if (UserData.Instance.getMaxLastLevelUnlocked() >= 311)
                {
                    delay = 5.1f;
                }
                else
                {
                    delay = 9.1f;
                }
            }

            // The last unlocked chapter is moved into the range of the new stage. For example,
            // chapter 13 going to Normal becomes 0, and chapter 4 going to Ball becomes 11.
            int next_chapter = levels.GetLastUnlockedChapter();

            if (newStage == UserData.LevelStage.Normal && next_chapter >= 11)
            {
                next_chapter = 0;
            }
            if (newStage == UserData.LevelStage.Ball && next_chapter < 11)
            {
                next_chapter = 11;
            }
            // Any delay over 1 second (which means a shoe burst) also sets noWaits, so the blend
            // completes in one frame while the flash covers the screen.
            if (GlobalVars.ball_just_purchased)
            {
                StartCoroutine(ChapterTransition(next_chapter, delay, delay > 1, true));
                GlobalVars.ball_just_purchased = false;
            }
            else
            {
                StartCoroutine(ChapterTransition(next_chapter, delay, delay > 1, GlobalVars.force_ball_anim));
            }

            // The stage saved here is already the new one, because it was set at the top of this
            // block.
            PlayerPrefs.SetInt(LAST_CHAPTER, next_chapter);
            PlayerPrefs.SetInt("LastNormalSaga", (int)UserData.Instance.GetLevelsStage());
        }
        else
        {
            // When the saga is disabled or the shoe animation is running, the call goes to the
            // anniversary switch instead, on both this screen and the anniversary screen.
            SwitchAnniversarySaga();
            anniversarySagaScreen.SwitchAnniversarySaga();
        }
    }

    /// <summary>
    /// Shoe animation that runs about 13 seconds with long waits (9 with short ones): the shoe
    /// appears at the Ball button, grows and spins to the screen centre, flashes, and is destroyed;
    /// the shoe flag is cleared 2 seconds after that and the white flash is removed 4 seconds
    /// later.
    /// </summary>
    private IEnumerator ShoeGlowBurst()
    {
        GameObject shoe = null;
        GameObject flash = null;

        shoe = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/splipper"));
        flash = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/WhiteFlash"));

        // The flash is created now but kept hidden until the shoe reaches its largest size.
        flash.SetActive(false);

        shoe.SetActive(true);

        myTween.Instance.FadeEmissive(shoe.gameObject, Vector3.zero, 0f, 0f);
        Transform dust = shoe.transform.Find("slipper/pixie_dust_slipper");

        myTween.Instance.ActivateParticleSystemDirect(shoe.gameObject, false);

        ParticleSystem[] dustFX = shoe.transform.GetComponentsInChildren<ParticleSystem>();

        // Particle objects start inactive and are switched on when the first scale tween finishes,
        // so no dust shows while the shoe is tiny.
        foreach (ParticleSystem ps in dustFX)
        {
            ps.gameObject.SetActive(false);
        }

        // Placed at the Ball button, 10 units nearer the camera along -z and slightly raised; it
        // starts at 0.001 scale and grows from there.
        shoe.transform.position = menu.theBallButton.transform.position - Vector3.forward * 10 + Vector3.up * 0.2f;
        shoe.transform.localScale = Vector3.one * 0.001f;
        // rotation is a copy, so the new one is set whole.
        shoe.transform.Find("slipper").rotation = Quaternion.Euler(270, 180, 0);
        shoe.GetComponentInChildren<RotateMe>().enabled = false;
        shoe.GetComponentInChildren<RotateMe>().interpolate = true;

        yield return new WaitForSeconds(0.3f);

        AudioManager.Instance.PlaySfx(AudioManager.SoundList.slipper_appear);

        // Grows to 0.65 scale over 0.75 seconds with an overshooting ease, then turns the
        // particles on.
        LeanTween.scale(shoe, Vector3.one * 0.65f, 0.75f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
        {
            foreach (ParticleSystem ps in dustFX)
            {
                ps.gameObject.SetActive(true);
            }
        });
        myTween.Instance.ActivateParticleSystem(shoe, true, 0.2f, 0.5f);

        menu.HideButtons();

        yield return new WaitForSeconds(0.85f);

        shoe.GetComponentInChildren<RotateMe>().enabled = true;
        shoe.GetComponentInChildren<RotateMe>().RotationSpeed = -8;

        AudioManager.Instance.PlaySfx(AudioManager.SoundList.slipper_spin);

        // The destination keeps the shoe's own z, so the shoe moves to the screen centre without
        // changing depth.
        Vector3 dest = Vector3.zero;
        dest.z = shoe.transform.position.z;

        float dur = 1.6f;
        LeanTween.scale(shoe, Vector3.one * 4, dur).setEase(LeanTweenType.easeInOutBack);
        LeanTween.move(shoe, dest, dur).setEase(LeanTweenType.easeInOutBack).setOnComplete(() =>
        {
            shoe.GetComponentInChildren<RotateMe>().RotationSpeed = -3;
        });

        // With 311 or more already reached, the shoe holds for 3.5 seconds instead of 7.5;
        // SwitchSaga's delay depends on the same test.
        if (UserData.Instance.getMaxLastLevelUnlocked() >= 311)
        {
            yield return new WaitForSeconds(3.5f);
        }
        else
        {
            yield return new WaitForSeconds(7.5f);
        }

        flash.SetActive(true);
        flash.transform.position = Vector3.back * 40;

        shoe.GetComponentInChildren<RotateMe>().RotationSpeed = -8;

        AudioManager.Instance.PlaySfx(AudioManager.SoundList.slipper_objective);

        LeanTween.scale(shoe, Vector3.one * 15, 0.8f).setEase(LeanTweenType.easeOutBack);
        myTween.Instance.FadeEmissive(shoe.gameObject, Vector3.one, 0.25f, 0f);

        // The shoe is destroyed 0.6 seconds after the final burst starts, before its 0.8-second
        // scale tween ends.
        yield return new WaitForSeconds(0.6f);

        myTween.Instance.FadeEmissive(shoe.gameObject, Vector3.zero, 0f, 0f);
        shoe.SetActive(false);
        GameObject.Destroy(shoe);

        // Input stays blocked for 2 more seconds, which covers the start of the chapter
        // transition.
        yield return new WaitForSeconds(2.0f);
        isDoingShoeAnimation = false;
        anniversarySagaScreen.isDoingShoeAnimation = false;

        yield return new WaitForSeconds(4f);

        flash.SetActive(false);
        GameObject.Destroy(flash);

        yield return null;
    }
}
