/*
 * Runs a Unity level-select map screen. At start it probes connectivity, may download online
 * content and asset bundles while showing a progress percentage, and then calls
 * SagaScreenPostStart. Each frame, Update either returns early while isLoading is set or updates
 * the saga or endless map, turns taps into level prompts, and can auto-open the spin wheel or a
 * free-game hint. isLoading is the shared input gate: windows opened here set it, and their close
 * callbacks clear it. Subclasses supply chapter navigation and saga switching, and SagaTransition
 * animates between two screens before calling EndSagaTransition on each.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

public abstract class SagaScreenBase : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key under which StartLevel stores the runtime type name of the screen that
    /// started a level.
    /// </summary>
    public const string LAST_SAGA_TYPE = "LastSagaType";
    public const string SAGA_BEFORE_ENDLESS = "SagaBeforeEndless";

    /// <summary>
    /// Several window openers dereference this without a null check, so it must be assigned before
    /// they run; only _ShowDailySpinWindow2 guards against null.
    /// </summary>
    protected UIButton buttonDust;
    public Levels levels;
    public SagaMap sagaMap;
    public EndlessSagaMap endlessSagaMap;
    /// <summary>
    /// While true, Update only watches for clicks and skips map updates, taps, timers and the
    /// wheel. Window-close callbacks and the end of SagaTransition clear it.
    /// </summary>
    public bool isLoading;

    protected SagaMenu menu;

    /// <summary>
    /// A size of -1 never matches a real screen, so the first ScaleToScreen call always counts as a
    /// change.
    /// </summary>
    protected int oldScreenWidth = -1;
    protected int oldScreenHeight = -1;
    /// <summary>
    /// The level icon currently shown as pressed. handleLevelTap cancels it when a drag leaves it,
    /// on any release, or when a click lands elsewhere.
    /// </summary>
    protected LevelIcon currentIcon;
    protected bool should_show_anim = false;

    protected bool autoShowSpinWheel = true;

    protected bool showWheel = false;
    
    /// <summary>
    /// Counts downloads started in DownloadContentAsync; SagaScreenWaitForDl divides 100 by it to
    /// get download_step.
    /// </summary>
    protected int dowloads_started = 0;
    public bool isDoingShoeAnimation = false;
    protected bool allowDailySpin = false;

    /// <summary>
    /// Target percentage for the loading display. Each finished download adds download_step, capped
    /// at 90, and SagaScreenWaitForDl supplies the last stretch to 100 after the waiting ends.
    /// </summary>
    protected int download_percent = 100;

    /// <summary>
    /// Points added per finished download. It is reset to 10 in DownloadContentAsync and then
    /// replaced by 100 / dowloads_started, for example 33 when 3 downloads started.
    /// </summary>
    protected int download_step = 10;

    protected bool tap = true;

    /// <summary>
    /// While the dust tutorial is on, map input, the wheel and most windows are blocked, and the
    /// dust button only moves dust_tutorial_phase to 1.
    /// </summary>
    protected bool dust_tutorial = false;
    protected int dust_tutorial_phase = 0;

    /// <summary>
    /// Set once in ShowFGMTutorial. It stops the hint from repeating, holds back the auto-shown
    /// wheel, and enables ShowFGMArrow.
    /// </summary>
    protected bool fgm_tutorial = false;

    /// <summary>
    /// Toggled by SetEnableSaga. When false, LateUpdate stops polling input, Update skips map
    /// updates and taps, and product callbacks are ignored.
    /// </summary>
    protected bool sagaEnabled = true;
    protected bool endlessSagaEnabled = true;

    /// <summary>
    /// Seconds added only in frames that reach the map-update branch of Update, so time spent
    /// loading or behind a window does not count.
    /// </summary>
    private float getTimeFromServerTimer = 0f;

    /// <summary>
    /// Passed to LevelManager.SetCurrentLevel for levels chosen on this screen;
    /// OnProductsAddedToGame passes LevelTypes.Normal instead.
    /// </summary>
    protected LevelManager.LevelTypes levelType;

    #region Unity Methods Overrides
    void Awake()
    {
        // Prevent FPS from going crazy on PC.
        Application.targetFrameRate = GlobalVars.fpsLimit;

        // Input stays blocked from the first frame until something clears the flag.
        isLoading = true;
        currentIcon = null;

        // Both size events end in ScaleToScreen; the secondary one first clears the cached size so
        // that even an unchanged size is handled as new.
        Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged += new ScreenSizeListener.OnScreenSizeChangedDelegate(OnScreenSizeChanged);
        Singleton<ScreenSizeListener>.Instance.OnScreenSizeChangedSecondary += new ScreenSizeListener.OnScreenSizeChangedSecondaryDelegate(OnScreenSizeChangedSecondary);
    }

    protected virtual void Start()
    {
        // Check for launches without wheel
        string value = MainController.Instance.GetConfigValue("AutoShowSpinWheel");
        // Only the exact string "no" turns auto-show off; a missing value or any other text leaves
        // it on.
        if (value != null && value.Equals("no"))
        {
            autoShowSpinWheel = false;
        }

        // Seeds the time-server list only when it is empty, before any RequestServerTime call made
        // from Update or the wheel.
        if (HttpServerTime.Instance.timeServers.Count == 0)
        {
            HttpServerTime.Instance.InitTimeServerList("http://www.connectivity-check.example");
        }

        levels.SelectActiveBackgound();

        // The probe is a coroutine, so the rest of Start runs before its callback. The connected
        // path goes through DownloadContentAsync and SagaScreenWaitForDl to SagaScreenPostStart;
        // the offline path sets StartedAmps and calls SagaScreenPostStart directly.
        StartCoroutine(checkInternetConnection(
        (isConnected) =>
        {
            Debug.Log("[AMPS-SagaScreen]: isConnected = " + isConnected);

            if (isConnected)
            {
                Debug.Log("[AMPS-SagaScreen]: Starting download content async.");
                StartCoroutine(DownloadContentAsync());
            }
            else
            {
                OnlineContentServerManager.Instance.StartedAmps = true;
                SagaScreenPostStart();
            }
        }));

        // Initial layout pass with the current size, which also fills the cached width and height.
        ScaleToScreen(Screen.width, Screen.height);

        // Interstitial setup and its click handler are wired only when the helper instance already
        // exists.
        if(Singleton<GoogleAdsHelper>.HasInstance())
        {
            Singleton<GoogleAdsHelper>.Instance.PreparePreGameInterstitial();
            Singleton<GoogleAdsHelper>.Instance.OnPreGameInterstitialClick += PreGameInterstitialPurchase;
        }

        // OnDestroy removes this handler, so the two lines must stay paired.
        PurchaseConsumer.Instance.OnProductsAdded += OnProductsAddedToGame;

        // load hollidays
        HollidaysManager.Instance.LoadHollidays();

        // Captures the map's starting sprites so EndSagaTransition can restore them and
        // SagaTransition can copy them into another screen; the null check keeps sprites that are
        // already set.
        if(sagaMap != null && sagaMap.originalTopSprite == null)
        {
            sagaMap.originalTopSprite = sagaMap.topImage.sprite;
            sagaMap.originalBottomSprite = sagaMap.bottomImage.sprite;
        }

        Debug.Log("end saga screen base start");
    }

    public virtual void Update()
    {
        // Lives are updated every frame, even while loading.
        UserData.Instance.UpdateLives();

        // The early return below stops everything after this point, including the server-time
        // timer and the automatic windows.
        if (isLoading)
        {
            if (!tap)
            {
                UIInputEvent ev = Singleton<UIInputManager>.Instance.GetClickEvent();
                if (ev != null)
                    tap = true;
            }
            return;
        }

        Singleton<AudioManager>.Instance.CheckUserMusic();

        // Stop updating the map if there is an active window
        if (Singleton<UIManager>.Instance.HasActiveWindow() && Singleton<UIManager>.Instance.GetCurrentWindow().GetType() != typeof(SagaMenu))
        {
            // With a window other than SagaMenu open, only zoom keeps updating, and only when no
            // unlock animation, dust tutorial or shoe animation is running.
            if (!GlobalVars.unlockNextLevelAnim && !dust_tutorial && !isDoingShoeAnimation)
            {
                // The EndlessSaga stage drives endlessSagaMap; every other stage drives sagaMap.
                if (UserData.Instance.GetLevelsStage() != UserData.LevelStage.EndlessSaga)
                {
                    if (sagaMap)
                        sagaMap.UpdateZoom();
                }
                else
                {
                    if (endlessSagaMap)
                        endlessSagaMap.UpdateZoom();
                }
            }

            return;
        }
        else
        {
            //ingnore events if the wheel or the level anim are causing a collapse

            if (!GlobalVars.unlockNextLevelAnim && !dust_tutorial && !isDoingShoeAnimation && sagaEnabled)
            {
                // Same map choice as the zoom branch, but this runs a full map update followed by
                // tap handling.
                if (UserData.Instance.GetLevelsStage() != UserData.LevelStage.EndlessSaga)
                {
                    if (sagaMap)
                        sagaMap.UpdateSagaMap();
                }
                else
                {
                    if (endlessSagaMap)
                        endlessSagaMap.UpdateSagaMap();
                }

                // Taps are handled only in frames where the map itself is updated.
                handleLevelTap();
            }

            // While the last unlocked level is at or below the wheel's activation level, the wheel
            // cannot auto-open.
            if (UserData.Instance.lastLevelUnlocked <= SagaMenu.getLevelForActivateWheel())
                allowDailySpin = false;

            // 216000 seconds is 60 hours of counted frames. After that the server time is
            // requested again unless the wheel is showing, and the timer restarts either way.
            getTimeFromServerTimer += Time.deltaTime;
            if (getTimeFromServerTimer > 216000)
            {
                if (!IsShowingDailySpin())
                    HttpServerTime.Instance.RequestServerTime();
                getTimeFromServerTimer = 0;
            }

            // Daily Spin
            if (HttpServerTime.Instance.HasReceivedServerTime() && !isLoading && allowDailySpin && !fgm_tutorial && !IsShowingDailySpin()
                && allowDailySpin && autoShowSpinWheel
                && SpinWheelStage2.CanBeDisplayedWithAutoShow()
                && !SpinWheelStage2.IsLocked())
            {
                // Activate the overlay
                menu.SwitchDailySpinButton(-1);
                // Once the wheel is the current window, IsShowingDailySpin stops this branch. If
                // ShowDailySpinWindow declines, nothing here changes, so the test runs again on
                // the next frame.
                ShowDailySpinWindow();
			}
                
            // Needs last unlocked level above 19, a free game available and not yet tutored.
            // fgm_tutorial is set inside ShowFGMTutorial, so the hint fires once per screen
            // instance.
            if(!IsShowingDailySpin() && !GlobalVars.unlockNextLevelAnim && !dust_tutorial && !isDoingShoeAnimation && ShouldDisplayFGM() && UserData.Instance.GetFGMAvailable() && !UserData.Instance.GetFGMTutorial() && !fgm_tutorial)
            {
                // Indicate to the player that there is a free game round!
                ShowFGMTutorial();
            }
        }
    }

    /// <summary>
    /// Reads down, drag, up and click events in that order each frame. Down, drag and up only
    /// change the pressed look through currentIcon; only a click can open a prompt, a promo or the
    /// lives shop. Icons that are invisible or whose first level is hidden count as misses.
    /// </summary>
    void handleLevelTap()
    {
        if (isLoading)
            return;

        UIInputEvent downEv = Singleton<UIInputManager>.Instance.GetDownEvent();
        if (downEv != null)
        {
            LevelIcon icon = GetTappedObject<LevelIcon>(downEv);

            if (icon != null)
            {
                // Filters out icons the player should not be able to press.
                if (!icon.IsVisible() || UserData.Instance.IsFirstLevelHidden(icon.levelNum))
                    icon = null;
            }

            if (icon != null)
            {
                icon.OnDown();

                // If another icon is already pressed and the new icon is unlocked, the old one
                // gets OnDown again and the new one takes over. A locked icon, or no pressed icon,
                // simply becomes current.
                if (currentIcon != null && !icon.isLocked)
                {
                    if (currentIcon != icon)
                    {
                        currentIcon.OnDown();
                        currentIcon = icon;
                    }

                }
                else
                {
                    currentIcon = icon;
                }
            }
        }

        UIInputEvent dragEv = Singleton<UIInputManager>.Instance.GetDragEvent();
        if (dragEv != null)
        {
            LevelIcon icon = GetTappedObject<LevelIcon>(dragEv);

            if (icon != null)
            {
                if (!icon.IsVisible() || UserData.Instance.IsFirstLevelHidden(icon.levelNum))
                    icon = null;
            }

            // Dragging off the pressed icon, or onto empty space, cancels the press.
            if (currentIcon != null && currentIcon != icon)
            {
                currentIcon.OnCancel();
                currentIcon = null;
            }
        }

        UIInputEvent upEv = Singleton<UIInputManager>.Instance.GetUpEvent();
        if (upEv != null)
        {
            // Any release clears the pressed look; the click event below decides whether anything
            // starts.
            if (currentIcon != null)
            {
                currentIcon.OnCancel();
                currentIcon = null;
            }
        }

        UIInputEvent clickEv = Singleton<UIInputManager>.Instance.GetClickEvent();
        if (clickEv != null)
        {
            LevelIcon icon = GetTappedObject<LevelIcon>(clickEv);

            // Prompt hidden levels pop up
            if (icon != null && UserData.Instance.IsFirstLevelHidden(icon.levelNum) && icon.IsVisible())
            {
                Singleton<UIManager>.Instance.ShowComingSoonLevelsWindow();
                icon = null;
            }
            if (icon != null && !icon.IsVisible())
            {
                icon = null;
            }

            if (icon != null && icon.levelNum >= 311 && !UserData.Instance.BallWasUnlocked())
            {
                if (!icon.isLocked)
                    BuyBallLevels();
                icon = null;
            }
            // In the endless stage, level 1 is gated by the endless unlock the same way. Locked
            // icons are dropped without showing a promo.
            if (icon != null && UserData.Instance.GetLevelsStage() == UserData.LevelStage.EndlessSaga && icon.levelNum == 1 && !UserData.Instance.EndlessSagaMapWasUnlocked())
            {
                if (!icon.isLocked)
                    BuyEndlessLevels();
                icon = null;
            }

            // Clears the pressed icon when the click landed on a different icon or on nothing.
            if (currentIcon != null && currentIcon != icon)
            {
                currentIcon.OnCancel();
                currentIcon = null;
            }

            if (icon != null && (!icon.isLocked))
            {
                // A level past MAX_LEVELS shows the ending message and returns before the current
                // level is set.
                if (icon.levelNum > UserData.MAX_LEVELS)
                {
                    Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("ENDING_MESSAGE", 32), 4, null);
                    return;
                }

                // The current level is set before the lives check, so it is also set when the
                // lives shop opens instead.
                LevelManager.SetCurrentLevel(icon.levelNum, levelType);

                if (UserData.Instance.GetLives() > 0)
                {
                    // Keeps the map frozen while the prompt is open. The cancel callback clears
                    // the flag; the base StartLevel does not.
                    isLoading = true;
                    Singleton<UIManager>.Instance.ShowLevelPrompt(delegate ()
                    {
                        StartLevel(icon.levelNum);
                    }, delegate ()
                    {
                        isLoading = false;
                    },
                    icon.levelNum);
                }
                else
                {
                    ShowLivesShopWindow();
                }
            }
        }
    }

    /// <summary>
    /// Input is advanced after Update has read this frame's events, and only while the saga is
    /// enabled.
    /// </summary>
    public void LateUpdate()
    {
        if(sagaEnabled)
            Singleton<UIInputManager>.Instance.UpdateInput();
    }
    #endregion

    #region Event Methods
    /// <summary>
    /// Only ballPackage is handled. In the Ball stage, closing the congrats window opens the level
    /// 311 prompt; in other stages BallPurchased switches saga after a delay.
    /// </summary>
    void OnProductsAddedToGame(InAppPurchase.Product product)
    {
        if (!sagaEnabled)
            return;

        if (product == InAppPurchase.Product.ballPackage)
        {
            if (UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball)
            {
                TheBallCongrats msg = Singleton<UIManager>.Instance.ShowWindow<TheBallCongrats>(delegate ()
                {
                    int level = 311;
                    LevelManager.SetCurrentLevel(level, LevelManager.LevelTypes.Normal);
                    Singleton<UIManager>.Instance.ShowLevelPrompt(delegate ()
                    {
                        StartLevel(level);
                    }, delegate ()
                    {
                        isLoading = false;
                    }, level);
                });
            }
            else
                StartCoroutine(BallPurchased());
        }
    }
    
    void PreGameInterstitialPurchase()
    {
        // Buys whatever PromoManager reports as the first active promo when the pre-game
        // interstitial is clicked.
        PromoEntry firstActivePromoInventory = Singleton<PromoManager>.Instance.GetFirstActivePromo();
        Promo.BuyProduct(firstActivePromoInventory);
    }

    public void OnScreenSizeChanged(int w, int h)
    {
        ScaleToScreen(w, h);
    }

    public void OnScreenSizeChangedSecondary(int w, int h)
    {
        // Resetting the cached size forces ScaleToScreen to treat the call as a change.
        oldScreenWidth = oldScreenHeight = -1;
        ScaleToScreen(w, h);
    }

    /// <summary>
    /// The base version only records the newest size when it differs; layout work belongs to
    /// overrides.
    /// </summary>
    public virtual void ScaleToScreen(int w, int h)
    {
        if (oldScreenWidth != w || oldScreenHeight != h)
        {
            oldScreenWidth = w;
            oldScreenHeight = h;
        }
    }
    #endregion

    /// <summary>
    /// Waits in 1-second steps, at most 5 times, for the request to finish. It reports true only if
    /// the request finished with an empty error. For example, a reply in the third second ends the
    /// loop after 3 waits; a request still running after 5 waits reports false.
    /// </summary>
    IEnumerator checkInternetConnection(System.Action<bool> action)
    {
        Debug.Log("[AMPS-SagaScreen]: Testing WWW to connectivity-check.example.");
        WWW www = new WWW("http://www.connectivity-check.example/");
        int retryCount = 0;

        while (www.isDone == false && retryCount < 5)
        {
            retryCount++;
            Debug.Log("[AMPS-SagaScreen]: Waiting 1000ms. (" + retryCount + ")");
            yield return new WaitForSeconds(1);
        }

        if(www != null && www.isDone)
        {
            if(string.IsNullOrEmpty(www.error))
            {
                Debug.Log("[AMPS-SagaScreen]: Internet connection seems ok.");
                action(true);
            } else {
                Debug.Log("[AMPS-SagaScreen]: Internet connection has errors.");
                action(false);
            }
        } else {
            Debug.Log("[AMPS-SagaScreen]: Internet connection is slow or absent");
            action(false);
        }        
    }
    
    IEnumerator DownloadContentAsync()
    {
        // The short delay lets the rest of Start and the first frames run before downloading
        // begins.
        yield return new WaitForSeconds(0.2f);
        // DateTime ticks are 100 ns units, and TimeSpan turns the difference into seconds. The
        // 14400-second (4-hour) check combines with should_download.
        long nowTime = System.DateTime.Now.Ticks;
        long elapsedTime = nowTime - GlobalVars.last_download_time;

        System.TimeSpan elapsedSpan = new System.TimeSpan(elapsedTime);
        double elapsedSeconds = elapsedSpan.TotalSeconds;

        dowloads_started = 0;
        download_percent = 0;
        download_step = 10;

        if (elapsedSeconds > 14400 && GlobalVars.should_download)
        {
            // The timestamp is stored before any result arrives, so a failed download is not
            // retried until the interval passes again.
            GlobalVars.last_download_time = nowTime;
            // Each started download is counted. Each callback, whether it succeeds or fails, adds
            // download_step to download_percent, capped at 90.
            dowloads_started++;
            OnlineContentServerManager.Instance.levelsServerManager.Download((e) =>
            {
                if (e.Result)
                    Debug.Log("[AMPS-SagaScreen]: levelsServerManager callback OK.");
                else
                    Debug.Log("[AMPS-SagaScreen]: levelsServerManager fucked up.");

                download_percent += download_step;
                if (download_percent > 90)
                    download_percent = 90;
            });

            dowloads_started++;
            OnlineContentServerManager.Instance.localizationServerManager.Download((e) =>
            {
                if (e.Result)
                {
                    Debug.Log("[AMPS-SagaScreen]: localizationServerManager callback ok.");
                    // Reloads the current locale so newly downloaded strings apply right away.
                    Locale.LoadLocale(Locale.currentLocale);
                }
                else
                {
                    Debug.Log("[AMPS-SagaScreen]: localizationServerManager fucked up.");
                }
                download_percent += download_step;
                if (download_percent > 90)
                    download_percent = 90;
            });

            dowloads_started++;
            OnlineContentServerManager.Instance.storeServerManager.Download((e) =>
            {
                if (e.Result)
                {
                    Debug.Log("[AMPS-SagaScreen]: storeServerManager callback ok.");
                    // Reloads products so new store data is used.
                    PurchaseConsumer.Instance.LoadProducts();
                }
                else
                    Debug.Log("[AMPS-SagaScreen]: storeServerManager fucked up.");

                download_percent += download_step;
                if (download_percent > 90)
                    download_percent = 90;
            });

            dowloads_started++;
            OnlineContentServerManager.Instance.endlessSagaDataServerManager.Download((e) =>
            {
                if (e.Result)
                {
                    Debug.Log("[AMPS-EndLessSagaScreen]: EndlessSagaData callback ok.");
                }
                else
                    Debug.Log("[AMPS-EndLessSagaScreen]: EndlessSagaData fucked up.");

                download_percent += download_step;
                if (download_percent > 90)
                    download_percent = 90;
            });
            
            dowloads_started++;
        }


        // download level assets required for the next 10 levels
        List<string> bundles = OnlineContentServerManager.Instance.GetAssetsToDownload(levels.GetActiveChapter(false) + 1, levels.ChapterList.Length);

        // Download beta assets anyways.
        if (UserData.Instance.lastLevelUnlocked < 40 && HollidaysManager.Instance.GetFirstActiveHollyday() == null)
        {
            // With fewer than 40 levels unlocked and no active holiday, no bundle downloads start;
            // the screen only waits on downloads already running.
            yield return new WaitForSeconds(.01f);
            StartCoroutine(SagaScreenWaitForDl(bundles));
        }
        else
        {
            // Bundle downloads start only on LAN reachability, that is Wi-Fi or cable, not a
            // mobile carrier network.
            if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                foreach (AMPServerManagerBase serverManager in OnlineContentServerManager.Instance.dlAssetsServerManagers)
                {
                    // Managers are matched to the requested bundles by FolderName, the same match
                    // isDownloadInProgress uses.
                    if (bundles.Contains(serverManager.FolderName))
                    {
                        Debug.Log("[AMPS-SagaScreen]: Going for: " + serverManager.FileName);
                        dowloads_started++;
                        serverManager.Download((e) =>
                        {
                            if (e.Result)
                            {
                                Debug.Log("[AMPS-SagaScreen]: assetBundlesServerManager is OK for: " + e.Name);
                                if (e.FilePath != string.Empty)
                                {
                                    Debug.Log("[AMPS-SagaScreen]: Creating bundle from " + e.FilePath);
                                    Debug.Log("[OnlineContentServerManager] e.Name "+ e.Name);
                                    AssetBundle _assetCheck = OnlineContentServerManager.Instance.GetAsset(e.Name);
                                    // A bundle already registered under this name is not loaded
                                    // twice. A file that LoadFromFile cannot open is deleted
                                    // instead of registered.
                                    if(_assetCheck == null)
                                    {
                                        AssetBundle _asset = AssetBundle.LoadFromFile(e.FilePath);
                                        if (_asset == null)
                                        {
                                            Debug.Log("[AMPS-SagaScreen]: deleting previous asset bundle as it is incompatible");
                                            File.Delete(e.FilePath);
                                        }
                                        else
                                            OnlineContentServerManager.Instance.AddAsset(e.Name, _asset);
                                    }
                                }
                            }
                            else
                            {
                                Debug.Log("[AMPS-SagaScreen]: assetBundlesServerManager fucked up for: " + e.Name);
                            }
                            download_percent += download_step;
                            if (download_percent > 90)
                                download_percent = 90;
                        });
                    }
                }
            }
            // Wait a bit so that every serverManager object  starts the downloading
            yield return new WaitForSeconds(.2f);
            // Both branches end in SagaScreenWaitForDl, which calls SagaScreenPostStart.
            StartCoroutine(SagaScreenWaitForDl(bundles));
        }
    }

    protected IEnumerator BallPurchased()
    {
        // After 2 seconds the flag is set and the subclass switches saga.
        yield return new WaitForSeconds(2f);
        GlobalVars.ball_just_purchased = true;
        SwitchSaga();
    }
    
    IEnumerator SagaScreenWaitForDl(List<string> bundles)
    {
        int count = 0;

        if (dowloads_started > 0)
        {
            // Integer division, for example 3 started gives 33. With nothing started, the value
            // from DownloadContentAsync stays.
            download_step = 100 / dowloads_started;
        }

        int fakedownloadpercent = 0;

        // Polls every 0.05 s for at most 190 rounds. The shown percentage stays at 0 for the first
        // 10 rounds, so quick downloads never show the message; after that it rises by 1 per round
        // toward download_percent.
        while ((isDownloadInProgress(bundles) || OnlineContentServerManager.Instance.IsDownloadInProgress()) && count < 190)
        {
            count++;

            MainController.Instance.SetDownlodingPercent(fakedownloadpercent);
            if (count > 10)
            {
                MainController.Instance.SetDownlodingMessage();

                if (fakedownloadpercent < download_percent)
                    fakedownloadpercent++;
            }

            yield return new WaitForSeconds(.05f);
        }

        // Only a visible progress display is finished. For example, a display stopped at 29 climbs
        // the remaining 71 points at 0.03 s each, about 2.1 s, before post-start.
        if (count > 10)
        {
            while (fakedownloadpercent < 100)
            {
                fakedownloadpercent++;
                MainController.Instance.SetDownlodingPercent(fakedownloadpercent);
                yield return new WaitForSeconds(.03f);
            }
        }

        SagaScreenPostStart();
    }

    //DAILY SPIN
    public IEnumerator _ShowDailySpinWindow2()
    {
        // No wheel during the dust tutorial or the shoe animation.
        if (dust_tutorial || isDoingShoeAnimation)
        {
            // Clears the showWheel flag set by ShowDailySpinWindow2, so the lives shop, rewards
            // and dust windows are not left blocked.
            showWheel = false;
            yield break;
        }

        // A fresh request is made, then the loop checks once per frame. If no server time arrives
        // within 2 seconds of wall-clock time, a connect message is shown and showWheel is
        // cleared.
        HttpServerTime.Instance.RequestServerTime();

        DateTime _st = DateTime.Now;
        // Waits a frame at a time, for up to 2 s, for the server time.
        while (true)
        {
            if (HttpServerTime.Instance.HasReceivedServerTime())
            {
                // The analytics steps are logged only when the wheel actually opens.
                Analytics.LogWheelFTUE(UserData.WheelFTUE._1_press_wheel_map);
                Analytics.LogAdWheelFTUE(UserData.WheelFTUE._1_press_adwheel_on_map);

                if (buttonDust != null && buttonDust.transform.gameObject.GetComponentInChildren<DustContainer>() != null)
                {
                    buttonDust.transform.gameObject.GetComponentInChildren<DustContainer>().updateInterval = 0.2f;
                }

                SpinWheelStage2.SetWheelMode(SpinWheelStage2.WheelMode.WheelModeDefault);

                // The close callback clears showWheel, which several window openers check.
                Singleton<UIManager>.Instance.ShowDailySpin(2, null, () => { showWheel = false; });

                break;
            }
            else
            {
                DateTime _end = DateTime.Now;
                TimeSpan _dif = _end.Subtract(_st);
                if (_dif.TotalSeconds > 2)
                {
                    Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetString("CONNECT_REWARD"), null, "Default", 0, -1.0f);
                    showWheel = false;
                    break;
                }
                yield return null;
            }
        }
        
        yield return null;
    }

    /// <summary>
    /// True if any manager whose FolderName is in the list is still in progress; an empty list
    /// gives false.
    /// </summary>
    bool isDownloadInProgress(List<string> bundles)
    {
        bool IsInProgress = false;
        foreach (AMPServerManagerBase serverManager in OnlineContentServerManager.Instance.dlAssetsServerManagers)
        {
            // Bundles are named as DownloadContentAsync selects their managers, by FolderName.
            if (bundles.Contains(serverManager.FolderName))
                IsInProgress = IsInProgress || serverManager.IsInProgress;
        }
        return IsInProgress;
    }

    protected T GetTappedObject<T>(UIInputEvent e) where T : MonoBehaviour
    {
        // Converts the event's screen position with the main camera and runs a zero-length 2D
        // raycast, which acts as a point-overlap query.
        Vector3 worldClick = Camera.main.ScreenToWorldPoint(e.position);

        RaycastHit2D[] raycasts = Physics2D.RaycastAll(new Vector2(worldClick.x, worldClick.y), Vector2.zero, 0f);
        T tappedObject = null;

        // Dont do anything if the click is out of screen bounds, or is the same place as the last one.
        if (!Singleton<UIInputManager>.Instance.MustIgnoreEvent(e))
        {
            // Colliders on the UI layer are skipped. Only the first non-UI hit in the returned
            // array is examined, and if it lacks a T component the result is null.
            int uiLayer = LayerMask.NameToLayer("UI");
            for (int i = 0; i < raycasts.Length; ++i)
            {
                RaycastHit2D raycast = raycasts[i];

                if (raycast.collider.gameObject.layer == uiLayer)
                    continue;

                if (raycast.collider != null && raycast.collider.gameObject != null)
                {
                    tappedObject = raycast.collider.gameObject.GetComponent<T>();
                }
                break;
            }
        }

        // The event is consumed only when a T was found, so misses stay available to other readers
        // of the same event.
        if (tappedObject != null)
            Singleton<UIInputManager>.Instance.ConsumeEvent(e);

        return tappedObject;
    }

	bool IsShowingDailySpin() {
        // Uses exact type equality, so a window whose type derives from SpinWheelStage2 does not
        // count.
        return Singleton<UIManager>.Instance.HasActiveWindow() && Singleton<UIManager>.Instance.GetCurrentWindow().GetType() == typeof(SpinWheelStage2);
	}

    bool ShouldDisplayFGM() {
        // The same above-19 threshold is used when ShowFGMArrow picks an icon.
        return UserData.Instance.lastLevelUnlocked > 19;
    }

    #region Button Methods
    public void ShowDailySpinWindow()
    {
        // Does nothing until server time has been received; ShowDailySpinWindow2 is the variant
        // that requests the time and waits for it.
        if (!dust_tutorial && !isDoingShoeAnimation && !levels.GetLevelList().saga_chapter_animation && HttpServerTime.Instance.HasReceivedServerTime())
        {
				// showWheel stays true until the wheel's close callback clears it.
				showWheel = true;
				buttonDust.transform.gameObject.GetComponentInChildren<DustContainer>().updateInterval = 0.2f;
				SpinWheelStage2.SetWheelMode(SpinWheelStage2.WheelMode.WheelModeDefault);
				Singleton<UIManager>.Instance.ShowDailySpin(2, null, () => { showWheel = false; });
        }
    }

    void ShowFGMTutorial()
    {
        // The flag is set before the message so Update cannot trigger the hint again; the arrow
        // appears after the 2-second message.
        fgm_tutorial = true;
        Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("FGM_UNLOCK", 24), 2f, delegate ()
        {
            ShowFGMArrow();
        });
	}

    void BuyBallLevels()
    {
        PromoEntry promo = Singleton<PromoManager>.Instance.GetBallPromo();
        if (promo != null)
        {
            // Map input stays frozen until the promo closes. With no ball promo, a 3-second
            // LOGIN_FAILED_TEXT message is shown instead.
            isLoading = true;
            Singleton<UIManager>.Instance.ShowPromo(promo, delegate ()
            {
                isLoading = false;
            }, null);
        }
        else
        {
            Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32), null, "DimingMask", 0, 3.0f);
        }
    }

    void BuyEndlessLevels()
    {
        PromoEntry promo = Singleton<PromoManager>.Instance.GetEndlessSagaPromo();
        //endless way
        if (promo != null)
        {
            // Same flow as BuyBallLevels, using the endless promo.
            isLoading = true;
            Singleton<UIManager>.Instance.ShowPromo(promo, delegate ()
            {
                isLoading = false;
            }, null);
        }
        else
        {
            Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT", 32), null, "DimingMask", 0, 3.0f);
        }
    }

    public void ShowLivesShopWindow()
    {
        // Opens only below the lives cap and with no wheel, unlock animation, dust tutorial or
        // shoe animation. The store button comes to the front and is sent back in the close
        // callback.
        if (UserData.Instance.GetLives() < GlobalVars.maxLives && !showWheel && !GlobalVars.unlockNextLevelAnim && !dust_tutorial && !isDoingShoeAnimation)
        {
            isLoading = true;
            menu.BringToFrontStoreButton();

            BuyLifes buyLifes = Singleton<UIManager>.Instance.ShowInteractiveWindow<BuyLifes>(delegate ()
            {
                GlobalVars.context = "map1_store";
                isLoading = false;
                menu.SendToBackStoreButton();
            }, null);
            // Gives the window the dust button object as its dust counter.
            buyLifes.dustCounter = buttonDust.gameObject;
        }
    }
    
    #region Fragile Glass FGM
    protected void ShowFGMArrow()
    {
        // The arrow is hidden first, so it stays hidden whenever no icon qualifies.
        if(sagaMap)
            sagaMap.FGMArrow.SetActive(false);

        if (fgm_tutorial)
        {
            LevelList levelList = levels.GetLevelList();

            // Falls back to the last unlocked level so CurrentLevelIndex has a level to read.
            if (LevelManager.GetCurrentLevel() == null)
            {
                int ll = UserData.Instance.lastLevelUnlocked;
                LevelManager.SetCurrentLevel(ll, levelType);
            }

            int currentLevelNumber = LevelManager.CurrentLevelIndex();

            bool found = false;
            LevelIcon icon = null;

            // Pass one looks for the icon of the current level, which must be above 19, unlocked,
            // visible and without tutorial steps.
            for (int i = levelList.icons.Count - 1; i >= 0; i--)
            {
                icon = levelList.icons[i];
                if (icon != null && !icon.isLocked && icon.IsVisible() && icon.levelNum > 19 && icon.levelNum == currentLevelNumber && LevelManager.GetCurrentLevel().NumTutorialSteps() == 0)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                // Pass two scans from the end of the icon list and calls SetCurrentLevel on each
                // candidate to test its tutorial steps. The current level is therefore left at the
                // last candidate tested, even if none qualifies.
                for (int i = levelList.icons.Count - 1; i >= 0; i--)
                {
                    icon = levelList.icons[i];
                    if (icon != null && !icon.isLocked && icon.IsVisible() && icon.levelNum > 19)
                    {
                        LevelManager.SetCurrentLevel(icon.levelNum, levelType);
                        if (LevelManager.GetCurrentLevel().NumTutorialSteps() == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }

            if (found && sagaMap)
            {
                // Places the arrow at the chosen icon, shifted by Vector3.back.
                sagaMap.FGMArrow.transform.position = icon.transform.position + Vector3.back;
                sagaMap.FGMArrow.SetActive(true);
            }
        }
    }
	#endregion

    public void ShowRewardsInfo()
    {
        if (!showWheel && !GlobalVars.unlockNextLevelAnim && !dust_tutorial && !isDoingShoeAnimation)
        {
            isLoading = true;
            RewardInfo info = Singleton<UIManager>.Instance.ShowInteractiveWindow<RewardInfo>(delegate ()
            {
                isLoading = false;
            }, delegate ()
            {
                isLoading = false;
            });
            // Passes the chapter as ActiveChapterNo + 1, so active chapter 0 becomes chapter 1,
            // the same offset used in the reward check of SagaTransition.
            info.chapter = levels.ActiveChapterNo + 1;
        }
    }

    public void ShowDailySpinWindow2()
    {
        // Setting showWheel before the coroutine starts blocks the other windows at once; the
        // coroutine clears it if the wheel cannot open.
        showWheel = true;
        StartCoroutine(_ShowDailySpinWindow2());
    }

    public void ShowFairyDustWindow()
    {
        if (isDoingShoeAnimation || showWheel)
            return;
            
        // During the dust tutorial, the button only moves the tutorial to phase 1 instead of
        // opening the store.
        if (dust_tutorial)
        {
            dust_tutorial_phase = 1;
        }
        else if (!GlobalVars.unlockNextLevelAnim)
        {
            isLoading = true;
            menu.BringToFrontStoreButton();
            
            Analytics.LogGameActionStoreLaunch("map");
            
            StoreMenu storeMenu = Singleton<UIManager>.Instance.ShowStoreMenu(delegate () {
                isLoading = false;
                menu.SendToBackStoreButton();
            }, StoreMenu.TAB_DUST);
            // If no store window came back, the close callback will never run, so the loading flag
            // and store button are restored here.
            if (storeMenu != null)
            {
                storeMenu.dustCounter = buttonDust.gameObject;
            }
            else
            {
                isLoading = false;    
                menu.SendToBackStoreButton();
            }
        }
    }

    public void ShowPromoShopWindowButton()
    {
        if (!GlobalVars.unlockNextLevelAnim)
        {
            PromoEntry promo = Singleton<PromoManager>.Instance.GetFirstActivePromo();
            // Does nothing when there is no active promo.
            if (promo != null)
            {
                isLoading = true;
                Singleton<UIManager>.Instance.ShowPromo(promo, delegate ()
                {
                    isLoading = false;
                }, null);
            }
        }
    }

    protected void SetChapterButtons(bool showBallButton = true)
    {
        // Updates the menu's buttons, then enlarges the active chapter's button.
        menu.UpdateBallEndLessAnniversaryButtons(showBallButton);
        menu.SetChapterButtons(levels.GetLastUnlockedChapter(), levels.ActiveChapterNo);

        RescalechapterButtons(levels.ActiveChapterNo);
    }

    protected void ShowOptionsMenu()
    {
        if(!dust_tutorial && !isDoingShoeAnimation)
        { 
            isLoading = true;

            Singleton<UIManager>.Instance.ShowWindow<OptionsMenu2>(delegate ()
            {
                isLoading = false;
            });
            
        }
    }

    public void RescalechapterButtons(int chapter)
    {
        //This is to adjust the button size acording to the selected chapter
        SagaMenu sagamenu = (SagaMenu)FindObjectOfType(typeof(SagaMenu));

        int chapterDif = 0;
        int chapterButtonLength = 0;
        
        // In the Saga stage, chapter i maps to button i for at most 11 buttons. In other stages
        // chapters start at 11, so chapter 13 resizes button 2. The selected chapter is scaled 1.6
        // and the others 1.2.
        if (UserData.Instance.GetLevelsStage() == UserData.LevelStage.Saga)
        {
	        chapterDif = 0;
	
	        chapterButtonLength = Math.Min(sagamenu.chapterButtons.Length, 11);
	    }
	    else
	    {
            chapterDif = 11;
	        chapterButtonLength = sagamenu.chapterButtons.Length;
	    }
	        
        for (int i = chapterDif; i < chapterButtonLength; i++)
        {
            int j = i - chapterDif;
            if (i == chapter)
            {
                sagamenu.chapterButtons[j].transform.localScale = new Vector3(1.6f, 1.6f, 1.6f);
            }
            else
            {
                sagamenu.chapterButtons[j].transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            }
        }
    }

    public virtual void SetEnableSaga(bool enabled = true)
    {
        // Shows or hides the map object. When enabling, _EffectAmount is 0 for unlocked chapters
        // and 1 for locked ones.
        sagaEnabled = enabled;
        if (sagaMap)
            sagaMap.gameObject.SetActive(enabled);
        if (enabled)
        {
            if(sagaMap)
            {
                if (levels.ActiveChapterNo <= levels.GetLastUnlockedChapter())
                {
                    sagaMap.topImage.materials[0].SetFloat("_EffectAmount", 0);
                    sagaMap.bottomImage.materials[0].SetFloat("_EffectAmount", 0);
                }
                else
                {
                    sagaMap.topImage.materials[0].SetFloat("_EffectAmount", 1);
                    sagaMap.bottomImage.materials[0].SetFloat("_EffectAmount", 1);
                }
            }
        }
    }

    public bool IsSagaEnabled()
    {
        return sagaEnabled;
    }

    protected void CenterOnLastLevel()
    {
        // sagaMap takes precedence; endlessSagaMap is used only when sagaMap is missing.
        if (sagaMap)
            sagaMap.CenterOnPoint(levels.GetLastLevelPosition());
        else if (endlessSagaMap)
            endlessSagaMap.CenterOnPoint(levels.GetLastLevelPosition());
    }

    public void SwitchAnniversarySaga()
    {
        // Blocked during the shoe animation and the dust tutorial.
        if(!isDoingShoeAnimation && !dust_tutorial)
            SetEnableSaga(!sagaEnabled);
    }
    #endregion

    #region Abstract methods
    public abstract void OnNextChapter();
    public abstract void OnPrevChapter();
    public abstract void OnNextLevelTransition();
    public abstract void OnUnlockNext();
    public abstract void OnChapter(int chapter);
    #endregion

    #region Virtual methods
    protected virtual void StartLevel( int levelNum )
    {
        // Stores the concrete runtime type name, so overrides that skip the base call leave the
        // key unchanged.
        PlayerPrefs.SetString(LAST_SAGA_TYPE, GetType().ToString());
    }

    protected virtual void SagaScreenPostStart()
    {
        // Requests the product list only if it has not arrived yet.
        if (!InAppPurchase.Instance.IsProductListReceived())
        {
            InAppPurchase.Instance.RetrieveProductList();
        }
    }
    
    protected abstract void SwitchSaga();

    protected abstract void SwitchEndlessSaga();

    protected virtual void EndSagaTransition(bool enableSaga = true)
    {
        // Restores the captured original sprites only for the side being enabled.
        if(enableSaga && sagaMap)
        {
            sagaMap.topImage.sprite = sagaMap.originalTopSprite;
            sagaMap.bottomImage.sprite = sagaMap.originalBottomSprite;
        }
    }
    #endregion

    #region Transition coroutine
    protected IEnumerator SagaTransition(SagaScreenBase currentSaga, SagaScreenBase nextSaga, float delay = 0, bool noWaits = false, bool show_ball = false)
    {
        // Menu will be null if in anniversary
        SagaMenu menu = (SagaMenu)FindObjectOfType(typeof(SagaMenu));

        // The local menu hides the field of the same name. Without a menu, both screens finish
        // immediately with no animation.
        if (menu == null)
        {
            EndSagaTransition(false);
            nextSaga.EndSagaTransition(true);
            yield break;
        }

        levels.GetLevelList().FadeButtons();
        menu.HideButtons();

        if (sagaMap)
        {
            // The transition layer takes the current look, so the old page stays visible while the
            // base images are switched underneath.
            sagaMap.transitionTopImage.sprite = sagaMap.topImage.sprite;
            sagaMap.transitionBottomImage.sprite = sagaMap.bottomImage.sprite;

            sagaMap.transitionTopImage.materials[0].SetFloat("_EffectAmount", sagaMap.topImage.materials[0].GetFloat("_EffectAmount"));
            sagaMap.transitionBottomImage.materials[0].SetFloat("_EffectAmount", sagaMap.bottomImage.materials[0].GetFloat("_EffectAmount"));
        }

        yield return new WaitForSeconds(0.5f); // until opening the menu ends

        // Rotation stays disabled until the animation loop finishes.
        Singleton<UIInputManager>.Instance.DisableScreenRotation();

        if (sagaMap)
        {
            sagaMap.transitionTopImage.enabled = true;
            sagaMap.transitionBottomImage.enabled = true;

            sagaMap.transitionTopImage.transform.parent.transform.position = sagaMap.transform.position;
            sagaMap.transitionTopImage.transform.parent.transform.localScale = sagaMap.transform.localScale;
        }

        // The next screen jumps to its active chapter before its sprites, level list and centering
        // are applied.
        nextSaga.levels.JumpToChapter(nextSaga.levels.ActiveChapterNo);

        if (sagaMap && nextSaga.sagaMap)
        {
            sagaMap.topImage.sprite = nextSaga.sagaMap.originalTopSprite;
            sagaMap.bottomImage.sprite = nextSaga.sagaMap.originalBottomSprite;
        }

        if (sagaMap)
        {
            // The two shader factors are set to opposite values depending on whether the next
            // chapter is unlocked.
            if (nextSaga.levels.ActiveChapterNo <= nextSaga.levels.GetLastUnlockedChapter())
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
        }
        
        GameObject extra_stuff = null;

        if (sagaMap)
        {
            if (nextSaga.levels.ActiveChapterNo <= nextSaga.levels.GetLastUnlockedChapter())
            {
                sagaMap.topImage.materials[0].SetFloat("_EffectAmount", 0);
                sagaMap.bottomImage.materials[0].SetFloat("_EffectAmount", 0);
            }
            else
            {
                sagaMap.topImage.materials[0].SetFloat("_EffectAmount", 1);
                sagaMap.bottomImage.materials[0].SetFloat("_EffectAmount", 1);

                // ExtraStuff is looked up on the locked path so it can be hidden during the
                // transition.
                extra_stuff = GameObject.Find("ExtraStuff");
            }

            sagaMap.transitionTopImage.materials[0].SetFloat("_dx", 0);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_dx", 0);

            sagaMap.transitionTopImage.materials[0].SetFloat("_dy", 1);
            // _dy differs between the top and bottom transition images.
            sagaMap.transitionBottomImage.materials[0].SetFloat("_dy", 0);
        }

        nextSaga.levels.GetLevelList().PopulateLevelList(sagaEnabled);
        nextSaga.levels.GetLevelList().UpdateLevelListVisuals();
        CenterOnLastLevel();

        menu.HideButtons();
        float time = 0f;

        if (sagaMap)
        {
            sagaMap.transitionTopImage.materials[0].SetFloat("_time", time);
            sagaMap.transitionBottomImage.materials[0].SetFloat("_time", time);
        }
        
        // Each round adds 1/30 to time, so the loop runs about 30 rounds and the shaders receive
        // _time from near 0 up to about 2.
        float timestep = 1 / 30f;
        
        // Search for the ExtraStuff object currently in the scene.
        if (nextSaga.levels.ActiveChapterNo > nextSaga.levels.GetLastUnlockedChapter() && extra_stuff == null || nextSaga is AnniversarySagaScreen)
        {
            // Because && binds tighter than ||, this runs when the next chapter is locked and
            // nothing was found yet, or whenever the next saga is an AnniversarySagaScreen.
            extra_stuff = GameObject.Find("ExtraStuff");
        }

        //just to make sure it shouldnt show copyright before page changes
        if (extra_stuff != null)
            extra_stuff.SetActive(false);


        while (time < 1f)
        {
            // Search for the ExtraStuff object currently in the scene.
            if (nextSaga.levels.ActiveChapterNo > nextSaga.levels.GetLastUnlockedChapter() && extra_stuff == null)
            {
                // Keeps looking each round in case ExtraStuff appears during the transition.
                extra_stuff = GameObject.Find("ExtraStuff");
            }

            if (extra_stuff != null)
                extra_stuff.SetActive(false);

            time += timestep;

            if (sagaMap)
            {
                sagaMap.transitionTopImage.materials[0].SetFloat("_time", time * 2);
                sagaMap.transitionBottomImage.materials[0].SetFloat("_time", time * 2);
            }
            // With noWaits, the whole loop runs within a single frame.
            if (!noWaits)
                yield return new WaitForSeconds(timestep);
        }

        if (sagaMap)
        {
            sagaMap.transitionTopImage.enabled = false;
            sagaMap.transitionBottomImage.enabled = false;
        }

        Singleton<UIInputManager>.Instance.EnableScreenRotation();

        // Button flags follow the type of this screen; the third flag is false only when leaving
        // an endless screen.
        if (currentSaga is EndlessSagaScreen)
            menu.ShowButtons(this is EndlessSagaScreen, this is EndlessSagaScreen, false);
        else
            menu.ShowButtons(this is SagaScreen, this is SagaScreen, true);

        // normalSaga is whichever side is a SagaScreen, otherwise whichever side is an
        // EndlessSagaScreen.
        SagaScreenBase normalSaga = currentSaga is SagaScreen ? currentSaga as SagaScreen : nextSaga as SagaScreen;
        if (normalSaga == null) normalSaga = currentSaga is EndlessSagaScreen ? currentSaga as EndlessSagaScreen : nextSaga as EndlessSagaScreen;
        // The ball button is shown if either side is a plain SagaScreen.
        bool showBallButton = currentSaga is SagaScreen || nextSaga is SagaScreen;

        nextSaga.SetChapterButtons(showBallButton);

        nextSaga.menu.ScrollChapterButtonIntoPosition();
        nextSaga.levels.GetLevelList().UpdateMapAvatars();

        // Displayer Daily Spin Button of preceding chapter completion
        menu.SwitchDailySpinButton(-1);

        // Indicator of FGM on the previous sagamap!
        ShowFGMArrow();

        // Input is released before chapter buttons are rescaled and rewards are checked.
        isLoading = false;
        currentSaga.RescalechapterButtons(currentSaga.levels.ActiveChapterNo);
        normalSaga.RescalechapterButtons(normalSaga.levels.ActiveChapterNo);


        // A true reward check turns off should_show_anim for this chapter.
        if (RewardManager.Instance.RewardCheck((levels.ActiveChapterNo + 1), UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball))
            should_show_anim = false;
        menu.EnableButtons();

        // Input is held again for 1.5 seconds and then the congrats window opens. Closing it
        // prompts level 311 using levelType, unlike the Normal type passed in
        // OnProductsAddedToGame.
        if (show_ball)
        {
            isLoading = true;

            yield return new WaitForSeconds(1.5f);
            TheBallCongrats msg = Singleton<UIManager>.Instance.ShowWindow<TheBallCongrats>(delegate ()
            {
                int level = 311;
                LevelManager.SetCurrentLevel(level, levelType);
                Singleton<UIManager>.Instance.ShowLevelPrompt(delegate ()
                {
                    StartLevel(level);
                }, delegate ()
                {
                    isLoading = false;
                }, level);
            });
        }
        
        // This screen ends with false and keeps its sprites; the next screen ends with true and
        // restores its originals.
        EndSagaTransition(false);
        nextSaga.EndSagaTransition(true);
        // When leaving an endless screen, the endless map is hidden.
        if (currentSaga is EndlessSagaScreen && endlessSagaMap)
        {
            endlessSagaMap.gameObject.SetActive(false);
        }
    }
    #endregion

    public bool DustTutorialActive() { return dust_tutorial; }

    #region OnDestroy
    protected void OnDestroy()
    {
        // Removes the product handler added in Start.
        PurchaseConsumer.Instance.OnProductsAdded -= OnProductsAddedToGame;
    }
	#endregion
}
