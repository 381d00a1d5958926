/*
 * Keeps a stack of open dialog windows and builds new ones from prefabs that are loaded at Awake
 * from Resources and keyed by each prefab's window component type. The Show methods create windows
 * through CreateWindow, which only instantiates a prefab at a fixed position and attaches close or
 * default callbacks. The stack, currentWindow and the onTop flags change only when a window
 * reports back through OnWindowShown, OnWindowClosing and OnWindowClosed. Showing a window pushes
 * it, places it in front of the current one and fades out the previous window's dim mask. Closing
 * a window removes it and makes the new top current, and navigation and page views are sent to
 * Analytics along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIManager : Singleton<UIManager>
{
    /// <summary>
    /// Used as a stack: the last element is the topmost window, which PopWindow reads and
    /// OnWindowClosed makes current again.
    /// </summary>
    private List<UIWindowBase> windowsStack = new List<UIWindowBase>();
    /// <summary>
    /// Name of the last pressed button, sent as the source of every navigation event logged in
    /// OnWindowShown and OnWindowClosing.
    /// </summary>
    private string lastButtonPressed;
    /// <summary>
    /// Every window is instantiated at this position. OnWindowShown then moves each window in front
    /// of the current one, and force_z in the message methods can override z.
    /// </summary>
    private Vector3 defaultWindowPos = new Vector3(0f, 0f, -20);

    public string LastButtonPressed
    {
        get { return lastButtonPressed; }
        set { lastButtonPressed = value; }
    }

    public bool teaiInchisDinIcs = false;
    /// <summary>
    /// Set only when ShowWindow or ShowInteractiveWindow is called with T being StoreMenu, and
    /// holds that call's closeAction, which may be null.
    /// </summary>
    public System.Action lastShopCloseACtion;
    public void PushWindow(UIWindowBase window)
    {
        windowsStack.Add(window);
    }

    public UIWindowBase PopWindow()
    {
        // Returns the top window without removing it; removal happens through RemoveWindow in
        // OnWindowClosed.
        int size = windowsStack.Count;
        if (size > 0)
        {
            UIWindowBase window = windowsStack[size - 1];
            return window;
        }

        return null;
    }

    public void RemoveWindow(UIWindowBase window)
    {
        windowsStack.Remove(window);
    }

    public void CloseAllWindows()
    {
        // The loop ends only once the stack empties or currentWindow turns null, so each Close
        // call must lead back to OnWindowClosed, which removes the window and moves currentWindow
        // down the stack.
        while (windowsStack.Count > 0 && null != currentWindow)
        {
            CloseCurrentWindow();
        }
    }

    /// <summary>
    /// Returns the current window
    /// </summary>
    /// <returns>The current window.</returns>
    public UIWindowBase GetCurrentWindow()
    {
        return currentWindow;
    }

    /// <summary>
    /// Closes the current window and invokes the action on close
    /// </summary>
    /// <param name="action">Action.</param>
    public void CloseCurrentWindow(Action action)
    {
        if (null != currentWindow)
        {
            if (null != action)
            {
                // Plain assignment replaces any handlers attached earlier with +=, including a
                // closeAction given to a Show method, so only this action runs on close.
                currentWindow.OnWindowClosed = action;
            }
            CloseCurrentWindow();
        }
        else if (null != action)
        {
            // With no open window the action still runs at once, so callers can rely on it being
            // invoked either way.
            action();
        }
    }

    public void CloseCurrentWindow()
    {
        if (null != currentWindow)
        {
            currentWindow.Close();
        }
    }

    public bool HasActiveWindow()
    {
        return (null != currentWindow);
    }

    /// <summary>
    /// Topmost shown window. It is set only in OnWindowShown and OnWindowClosed, and it is null
    /// once the stack is empty.
    /// </summary>
    private UIWindowBase currentWindow = null;
    public void OnWindowShown(UIWindowBase window)
    {
        AudioManager.Instance.PlaySfx(AudioManager.SoundList.panel_in_sfx);
        if (null != currentWindow)
        {
            currentWindow.onTop = false;
            // Places the new window 10 units nearer on z than the current one so it draws in
            // front; for example, a current window at -20 puts the new one at -30.
            window.transform.position = new Vector3(window.transform.position.x, window.transform.position.y, currentWindow.transform.position.z - 10f);
        }
        // Captured before the push so that it holds the window being covered, which is used below
        // for the dim fade and the navigation event.
        lastWindow = GetCurrentWindow();
        PushWindow(window);
        currentWindow = window;
        window.onTop = true;

        if (lastWindow != null)
        {
            if (lastWindow is UIInteractiveWindow)
            {
                GameObject dim = (lastWindow as UIInteractiveWindow).dimMask;
                if (dim != null)
                {
                    if (dim.activeInHierarchy)
                    {
                        // Fades the covered window's dim mask fully out over half a second,
                        // leaving only the new window's mask visible until OnWindowClosing fades
                        // it back.
                        LeanTween.alpha(dim.gameObject, 0f, .5f);
                    }
                }
            }
            Analytics.LogEventNavigationAction(LastButtonPressed, lastWindow.name, window.name);
        }
    }

    /// <summary>
    /// The window just below the closing one in the stack has its dim mask faded back to 0.75 alpha.
    /// </summary>
    public void OnWindowClosing(UIWindowBase window)
    {
        // Looks up the window itself rather than using currentWindow, so a window closed from
        // below the top still finds its own neighbour. An index of -1 (not in the stack) or 0
        // (bottom) gives null, which skips the fade and the event.
        int index = windowsStack.IndexOf(window);
        lastWindow = index > 0 ? windowsStack[index - 1] : null;
        if (lastWindow != null)
        {
            if (lastWindow is UIInteractiveWindow)
            {
                GameObject dim = (lastWindow as UIInteractiveWindow).dimMask;
                if (dim != null)
                {
                    if (dim.activeInHierarchy)
                    {
                        LeanTween.alpha(dim.gameObject, .75f, .2f);
                    }
                }
            }
            Analytics.LogEventNavigationAction(LastButtonPressed, lastWindow.name, window.name);
        }
    }

    public void OnWindowClosed(UIWindowBase window)
    {
        AudioManager.Instance.PlaySfx(AudioManager.SoundList.panel_out_sfx);
        // A mismatch is only logged; the window is still removed and currentWindow is reset to the
        // top of the stack.
        if (currentWindow != window)
        {
            Debug.Log("OnWindowClosed received from non-current window");
        }
        RemoveWindow(window);
        // With stack [A, B] and B closing, A becomes current and is marked on top; with only B on
        // the stack, currentWindow becomes null.
        currentWindow = PopWindow();
        if (currentWindow != null)
        {
            currentWindow.onTop = true;
        }
    }

    private GameObject[] uiPrefabs;
    private Dictionary<Type, GameObject> windowDictionary;
    /// <summary>
    /// Shared scratch field, overwritten by each OnWindowShown and OnWindowClosing call.
    /// </summary>
    private UIWindowBase lastWindow;

    private void LoadUIPrefabs()
    {
        // Loads every GameObject under this Resources path. Each one must carry a UIWindowBase
        // component, or calling GetType on the null result throws.
        uiPrefabs = Resources.LoadAll<GameObject>("UIPrefabs/Dialogs");
        windowDictionary = new Dictionary<Type, GameObject>(uiPrefabs.Length);
        for (int i = 0; i < uiPrefabs.Length; ++i)
        {
            GameObject prefab = uiPrefabs[i];
            UIWindowBase window = prefab.GetComponent<UIWindowBase>();
            // Keyed by the component's exact runtime type, so two prefabs with the same type leave
            // only the later one in the dictionary.
            windowDictionary[window.GetType()] = prefab;
        }
    }

    protected T CreateWindow<T>() where T : UIWindowBase
    {
        // The indexer throws KeyNotFoundException when no prefab's component is exactly T, so T
        // must be the concrete window type, not a base class.
        GameObject prefab = windowDictionary[typeof(T)];
        // Only instantiates the prefab; the new window is not on the stack until OnWindowShown
        // receives it.
        GameObject instance = Instantiate(prefab, defaultWindowPos, Quaternion.identity) as GameObject;

        return instance.GetComponent<T>();
    }

    public T ShowWindow<T>(Action closeAction) where T : UIWindowBase
    {
        T window = CreateWindow<T>();
        if (null != closeAction)
        {
            // Added with +=, so this callback runs alongside any handlers already attached to
            // OnWindowClosed.
            window.OnWindowClosed += closeAction;
        }
        if (typeof(T) == typeof(StoreMenu))
        {
            lastShopCloseACtion = closeAction;
        }
        // Only this method logs a page view; ShowInteractiveWindow and the direct CreateWindow
        // calls below log none.
        Analytics.LogEventPageView(window.name, string.Empty, string.Empty);
        return window;
    }

    public T ShowInteractiveWindow<T>(Action closeAction, Action defaultAction) where T : UIInteractiveWindow
    {
        T window = CreateWindow<T>();
        if (null != closeAction)
        {
            window.OnWindowClosed += closeAction;
        }
        if (null != defaultAction)
        {
            window.OnDefaultButton += defaultAction;
        }
        if (typeof(T) == typeof(StoreMenu))
        {
            lastShopCloseACtion = closeAction;
        }
        return window;
    }

    #region Menus

    public void ShowFreePowerupMessage(Action action)
    {
        FreePowerupsDialog window = CreateWindow<FreePowerupsDialog>();
        if (null != action) window.OnWindowClosed += action;
    }

    public void ShowFreeDustMessage(Action action)
    {
        FreeDustDialog window = CreateWindow<FreeDustDialog>();
        if (null != action) window.OnWindowClosed += action;
    }

    public void ShowFreeThirdPanel(Action action)
    {
        FreeThirdDialog window = CreateWindow<FreeThirdDialog>();
        if (null != action) window.OnWindowClosed += action;
    }

    public DustTutorialWindow ShowDustTutorialWindow(Action closeAction, Action defaultAction)
    {
        DustTutorialWindow window = CreateWindow<DustTutorialWindow>();
        if (null != closeAction) window.OnWindowClosed += closeAction;
        if (null != defaultAction) window.OnDefaultButton += defaultAction;
        return window;
    }

    public void ShowPurchaseItemWindow(InAppPurchase.Product product, Action closeAction, Action defaultAction, bool force_close = false)
    {
        PurchaseItem window = CreateWindow<PurchaseItem>();
        window.SetProduct(product);
        window.force_close_overlay = force_close;
        if (null != closeAction) window.OnWindowClosed += closeAction;
        if (null != defaultAction) window.OnDefaultButton += defaultAction;
    }

    public void ShowPurchaseDustWindow(int price, Action closeAction, Action defaultAction)
    {
        PurchaseDust window = CreateWindow<PurchaseDust>();
        window.SetPrice(price);
        if (null != closeAction) window.OnWindowClosed += closeAction;
        if (null != defaultAction) window.OnDefaultButton += defaultAction;
    }

    public void ShowTimedMessage(string text, System.Action action = null, string layer = "Default", int force_z = 0, float duration = -1)
    {
        Debug.Log("show timed message:" + text);
        UITimedMessage window = CreateWindow<UITimedMessage>();
        // A duration of zero or below, including the default of -1, keeps the duration the prefab
        // already has.
        if (duration > 0)
        {
            window.duration = duration;
        }
        window.SetText(text);
        if (null != action) window.OnWindowClosed += action;
        // Moves the root and every child, inactive ones included, onto the named layer;
        // GetComponentsInChildren also returns the root's own Transform.
        window.gameObject.layer = LayerMask.NameToLayer(layer);
        foreach (Transform child in window.GetComponentsInChildren<Transform>(true))
        {
            if (child == null) continue;
            child.gameObject.layer = LayerMask.NameToLayer(layer);
        }
        // Zero keeps the z from defaultWindowPos; for example, force_z = -50 puts the message at z
        // -50 instead of -20.
        if (force_z != 0) window.gameObject.transform.position = new Vector3(window.gameObject.transform.position.x, window.gameObject.transform.position.y, force_z);
    }

    public void ShowWinMessage(string text, System.Action action = null, string layer = "Default", int force_z = 0)
    {
        UIWinMessage window = CreateWindow<UIWinMessage>();
        window.SetText(text);
        if (null != action) window.OnWindowClosed += action;
        window.gameObject.layer = LayerMask.NameToLayer(layer);
        foreach (Transform child in window.GetComponentsInChildren<Transform>(true))
        {
            if (child == null) continue;
            child.gameObject.layer = LayerMask.NameToLayer(layer);
        }
        if (force_z != 0) window.gameObject.transform.position = new Vector3(window.gameObject.transform.position.x, window.gameObject.transform.position.y, force_z);
    }

    public void ShowRoundMessage(string text, System.Action action = null, string layer = "Default", int force_z = 0)
    {
        UIFreeFallMessage window = CreateWindow<UIFreeFallMessage>();
        window.SetText(text);
        if (null != action) window.OnWindowClosed += action;
        window.gameObject.layer = LayerMask.NameToLayer(layer);
        foreach (Transform child in window.GetComponentsInChildren<Transform>(true))
        {
            if(child==null) continue;
            child.gameObject.layer = LayerMask.NameToLayer(layer);
        }
        if (force_z!=0) window.gameObject.transform.position = new Vector3(window.gameObject.transform.position.x, window.gameObject.transform.position.y, force_z);
    }
    
    public void ShowTimedMessage(string text, float duration, System.Action action = null, string layer = "Default")
    {
        UITimedMessage window = CreateWindow<UITimedMessage>();
        // Unlike the other overload, this one always applies the duration and never overrides z.
        window.duration = duration;
        window.SetText(text);
        if (null != action) window.OnWindowClosed += action;
        window.gameObject.layer = LayerMask.NameToLayer(layer);
        foreach (Transform child in window.GetComponentsInChildren<Transform>(true))
        {
            if (child == null) continue;
            child.gameObject.layer = LayerMask.NameToLayer(layer);
        }
    }

    public void ShowConfirmationMessage(string title, string message, Action action)
    {
        ConfirmMessage window = CreateWindow<ConfirmMessage>();
        window.SetText(title, message);
        if (null != action) window.OnWindowClosed += action;
    }

    public void ShowClocksToMOves(string title, string message, Action action)
    {
        ClocksToMOves window = CreateWindow<ClocksToMOves>();
        window.SetText(title, message);
        if (null != action) window.OnWindowClosed += action;
    }

    public void ShowIAPConfirmationMessage(string title, string message, Action action)
    {
        ConfirmMessage window = CreateWindow<ConfirmMessage>();
        window.SetText(title, message);
        // Hides the close button and drops the window's reference to it.
        window.closeButton.gameObject.SetActive(false);
        window.closeButton = null;
        // GetInt returns 0 for a missing key, so close_overlay stays off until AgeGateShown has
        // been stored as a nonzero value.
        if(PlayerPrefs.GetInt("AgeGateShown")==0)window.close_overlay = false;
        // Marked as shown as soon as the window is created, before the user responds.
        PlayerPrefs.SetInt("IAPDisclaimerShown",1);
        if (null != action) window.OnWindowClosed += action;
    }

    public void ShowAgeGate(Action action = null)
    {
        ShowWindow<AgeGateCustom>(action);
    }

    public void ShowInGameMenu(float delay, System.Action action = null)
    {
        // The menu appears after delay seconds of scaled game time through the coroutine below. If
        // this object is disabled first, the coroutine stops and no menu is shown.
        StartCoroutine(ShowInGameMenuDelayed(delay, action));
    }

    IEnumerator ShowInGameMenuDelayed(float delay, System.Action action = null)
    {
        yield return new WaitForSeconds(delay);
        ShowWindow<InGameMenu>(action);
    }

    public void ShowExitConfirmation(Action action = null)
    {
        ShowWindow<ExitAppConfirm>(action);
    }

    public void ShowLevelCompleteDialog(System.Action action = null)
    {
        ShowWindow<LevelComplete>(action);
    }

    public void ShowLevelPrompt(Action playAction, Action closeAction, int currentLevel)
    {
        LevelPlay window = CreateWindow<LevelPlay>();

        if (null != closeAction) window.OnWindowClosed += closeAction;
        if (null != playAction) window.OnDefaultButton += playAction;

        if (currentLevel == 1)
        {
            Analytics.LogGameActionFTUE(Analytics.FTUEvent.level_1_node_button_pressed, 0);
        }
    }

    // Returns StoreMenu for optionall setting powerup tab
    public StoreMenu ShowStoreMenu(Action closeAction, int tab, bool force_close_overlay = true, int must_have_dust = 0, bool close_on_enough_dust=false, bool hide_tabs = true)
    {
        // When offline, a 3-second message is shown on the DimingMask layer and null is returned,
        // so callers must check the result before using it.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIManager.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, 3);
            return null;
        }

        // Requests the product list only when it has not arrived yet; either way, the window below
        // is created in the same call.
        if (!InAppPurchase.Instance.IsProductListReceived())
        {
            InAppPurchase.Instance.RetrieveProductList();

        }
        PurchaseConsumer.Instance.LoadProducts();

        // Passing null sets lastShopCloseACtion to null. The closeAction is attached directly
        // below instead, and += with null adds nothing.
        StoreMenu window = UIManager.Instance.ShowWindow<StoreMenu>(null);
        window.force_close_overlay = force_close_overlay;
        window.must_have_dust = must_have_dust;
        window.close_on_enough_dust = close_on_enough_dust;
        window.OnWindowClosed += closeAction;
        if (hide_tabs)
        {
            window.HideTabs();
        }
        window.SetTab(tab);


        return window;
    }
    // Returns StoreMenu for optionall setting powerup tab
    public StoreMenu ShowStoreMenuTutorial(Action closeAction, int tab, bool force_close_overlay = true, int must_have_dust = 0, bool close_on_enough_dust = false, bool hide_tabs = false)
    {
        // Same setup as ShowStoreMenu, but with no reachability check, tabs shown by default, and
        // SetTutorial applied after the tab is set.
        if (!InAppPurchase.Instance.IsProductListReceived())
        {
            InAppPurchase.Instance.RetrieveProductList();

        }
        PurchaseConsumer.Instance.LoadProducts();

        StoreMenu window = UIManager.Instance.ShowWindow<StoreMenu>(null);
        window.force_close_overlay = force_close_overlay;
        window.must_have_dust = must_have_dust;
        window.close_on_enough_dust = close_on_enough_dust;
        window.OnWindowClosed += closeAction;
        if (hide_tabs)
        {
            window.HideTabs();
        }
        window.SetTab(tab);

        window.SetTutorial();

        return window;
    }

    // Returns StoreMenu for optionall setting powerup tab
    public StoreMenu ShowStoreMenu(Action closeAction, Powerup.Types powerupId, bool force_close_overlay = true, int must_have_dust = 0, bool close_on_enough_dust = false, bool hide_tabs = false)
    {
        if (!InAppPurchase.Instance.IsProductListReceived())
        {
            InAppPurchase.Instance.RetrieveProductList();

        }
        PurchaseConsumer.Instance.LoadProducts();

        StoreMenu window = UIManager.Instance.ShowWindow<StoreMenu>(null);
        window.force_close_overlay = force_close_overlay;
        window.must_have_dust = must_have_dust;
        window.close_on_enough_dust = close_on_enough_dust;
        // The tab is looked up before the fallback below, which only changes tab 0.
        int tab = window.GetPowerUpTab(powerupId);

        window.OnWindowClosed += closeAction;
		window.powerupId = powerupId;

		// Tab 0 falls back to tab 1 when offline, when in-app purchase is disabled, or when the
		// product list is still missing after the request above. For example, GetPowerUpTab
		// returning 0 with no network gives tab 1.
		if(tab == 0)
		{
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                tab = 1;
            }
            else if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
            {
                tab = 1;
            }
            else if (!InAppPurchase.Instance.IsProductListReceived())
            {
                tab = 1;
            }
		}

        if (hide_tabs)
        {
            window.HideTabs();
        }

		window.SetTab(tab);

        return window;
    }

    // Returns StorePowerUpMenu for optionall setting powerup tab
    public StorePowerUpMenu ShowPowerUpStoreMenu(Action closeAction, Powerup.Types powerupId, bool force_close_overlay = true)
    {
        if (!InAppPurchase.Instance.IsProductListReceived())
        {
            InAppPurchase.Instance.RetrieveProductList();

        }
        PurchaseConsumer.Instance.LoadProducts();

        StorePowerUpMenu window = UIManager.Instance.ShowWindow<StorePowerUpMenu>(null);
        window.force_close_overlay = force_close_overlay;
        window.OnWindowClosed += closeAction;

        window.SetPowerup(powerupId);

        return window;
    }

    public void ShowLostLife(System.Action action=null, float duration = -1)
    {        
        LostLife window = CreateWindow<LostLife>();

        // As with timed messages, a duration of zero or below keeps the prefab's duration.
        if (duration > 0)
        {
            window.duration = duration;
        }

       
        if (null != action) window.OnWindowClosed += action;
    }

    public void ShowPromo(PromoEntry promo, Action close_action = null, Action default_action = null )
    {
        // Each product is tested separately. A promo for any other product opens no window, and
        // close_action runs at once.
        if (promo.product == InAppPurchase.Product.FGM)
        {
            Promo window = CreateWindow<Promo>();

            window.Init(promo);
            if (null != default_action) window.OnDefaultButton += default_action;
            if (null != close_action) window.OnWindowClosed += close_action;
            return;
        }

        if (promo.product == InAppPurchase.Product.ballPackage)
        {
            TheBallSale window = CreateWindow<TheBallSale>();
            window.Init(promo);
            if (null != default_action) window.OnDefaultButton += default_action;
            if (null != close_action) window.OnWindowClosed += close_action;
            return;
        }


        // The endless sale is skipped once the highest unlocked level is above 710.
        if (promo.product == InAppPurchase.Product.endlessPackage && UserData.Instance.getMaxLastLevelUnlocked() <= UserData.MAX_LEVELS)
        {
            EndlessSagaSale window = CreateWindow<EndlessSagaSale>();

            window.Init(promo);
            if (null != default_action) window.OnDefaultButton += default_action;
            if (null != close_action) window.OnWindowClosed += close_action;
            return;
        }

        // The endless package also reaches this line when its level check fails, so that case
        // likewise opens nothing and runs close_action.
        if (null != close_action) close_action();
    }

    public void ShowDailySpin(int stage, Action close_action = null, Action default_action = null)
    {
        // Only stage 2 builds a window. Stages 1 and 3, and any other value, return without
        // calling either action, unlike ShowPromo.
        UIInteractiveWindow window = null;
        switch (stage)
        {
            case 1:
                break;
            case 2:
                window = CreateWindow<SpinWheelStage2>();
                break;
            case 3:

                break;

        }

        if (window == null) return;

        if (null != default_action) window.OnDefaultButton += default_action;
        if (null != close_action) window.OnWindowClosed += close_action;
    }

    public void ShowComingSoonLevelsWindow(float delay = 0, Action close_action = null, Action default_action = null)
    {
        StartCoroutine(_ShowComingSoonLevelsWindow(delay, close_action, default_action));
    }
    /// <summary>
    /// Runs as a coroutine on this manager's GameObject, so the window is created only if the
    /// manager stays active for the full delay, and callbacks are attached only after it.
    /// </summary>
    IEnumerator _ShowComingSoonLevelsWindow(float delay, Action close_action = null, Action default_action = null)
    {
        yield return new WaitForSeconds(delay);
        UIInteractiveWindow wnd = CreateWindow<ComingSoonLevels>();
        if (wnd == null) yield break;

        if (null != default_action) wnd.OnDefaultButton += default_action;
        if (null != close_action) wnd.OnWindowClosed += close_action;
    }

    #endregion

    private void Awake()
    {
        // Prefabs must load here before any CreateWindow call, since CreateWindow reads
        // windowDictionary.
        LoadUIPrefabs();
        // Keeps the manager, its window stack and its loaded prefabs alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }
}
