/*
 * Offers a continue after a failed anniversary level: spend an owned lose-condition powerup, or
 * buy extra moves or time with fairy dust. Start picks the product from the level's lose
 * condition, reads its dust price and enters STATE_USE if a powerup is owned, otherwise STATE_BUY.
 * SetState runs the old state's exit hook and the new state's enter hook. Update runs the current
 * state's per-frame method only while the window is on top. Without enough dust the store opens,
 * and UpdateBuy completes the purchase once the balance covers the price. Start also resets
 * anniversary progress.
 */
using UnityEngine;

public class LevelFailedAnniversary : UIInteractiveWindow
{
    /// <summary>
    /// Values for state; -1 means no state yet, so the first SetState runs no exit hook.
    /// </summary>
    public const int STATE_BUY = 0;
    public const int STATE_USE = 1;

    public UITextButton yesButton;
    public TextMesh powerButtonText;
    public SpriteRenderer powerButtonSprite;

    public UITextButton xButton;

    public TextMesh questionText;
    public TextMesh failText;

    public Sprite addMovesSprite;
    public Sprite addTimeSprite;
    public Sprite fairyDustSprite;
    private int state = -1;
    private Powerup usablePowerup;
    private InAppPurchase.Product product;
	/// <summary>
	/// Dust price of product, read once in Start.
	/// </summary>
	private int dust_needed;
    /// <summary>
    /// Set when the store was opened for lack of dust. UpdateBuy checks it each frame and clears it
    /// on completing the purchase, so the purchase happens once.
    /// </summary>
    private bool store_opened;

    /// <summary>
    /// Passed to the opened store as its dustCounter.
    /// </summary>
    public GameObject dustCounter;

    protected override void Start()
    {
        base.Start();

		GlobalVars.context = "map1_post_game";

        yesButton.OnPress += onYesButton;
        xButton.OnPress += onNoButton;
        DisplayPowerup();

        LevelData levelData = LevelManager.GetCurrentLevel();
        // Time-limited levels sell the small time product; all others sell the small moves
        // product.
        if (levelData.loseConditionTime.Active)
        {
            failText.text = Locale.GetString("LOSE_TIME");
            yesButton.SetText(Locale.GetString("STORE_DESCRIPTION_CLOCK"));
            product = InAppPurchase.Product.timeSmall;
        }
        else
        {
            failText.text = Locale.GetString("LOSE_MOVES");
            yesButton.SetText(Locale.GetString("FAIL_5MOVES"));
            product = InAppPurchase.Product.movesSmall;
        }

        usablePowerup = PowerupManager.Instance.GetLoseConditionPowerup();
		dust_needed = PurchaseConsumer.Instance.GetDustPrice(product);
		// Resetting to -1 makes SetState see a change and run the enter hook.
		state = -1;
		if(usablePowerup.Count <= 0)
		{
			SetState(STATE_BUY);
		}
		else
		{
			SetState(STATE_USE);
		}

		// Prepares the give-up interstitial shown by onNoButton and a free-moves video.
		Singleton<MoPubWrapper>.Instance.InitInterstitial(MoPubWrapper.Location.GiveUp);
		Singleton<MoPubWrapper>.Instance.InitVideo(MoPubWrapper.Location.FreeMoves);
		questionText.text = Locale.GetWrappedString("EVENT_LOSE_CONFIRM", 30);
        UserData.Instance.ResetAnniversaryProgress();
    }

	protected override void Update()
	{
		base.Update();

		if(!onTop)
			return;

		switch(state)
		{
			case STATE_BUY:
				UpdateBuy();
				break;
			case STATE_USE:
				UpdateUse();
				break;
		}
	}

	/// <summary>
	/// Shows the owned count, or "+" when none. In the buy state EnterBuy then replaces the sprite
	/// and text with the dust icon and price.
	/// </summary>
	private void DisplayPowerup()
    {
		usablePowerup = PowerupManager.Instance.GetLoseConditionPowerup();
        if (usablePowerup.Count > 0)
        {
            powerButtonText.text = usablePowerup.Count.ToString();
        }
        else
        {
			powerButtonText.text = "+";
        }

        if (usablePowerup.Type == PowerupManager.POWERUP_ADD_MOVES)
        {
            powerButtonSprite.sprite = addMovesSprite;
        }
        else
        {
            powerButtonSprite.sprite = addTimeSprite;
        }
    }

	/// <summary>
	/// With enough dust the product is granted and dust deducted at once. The close callback then
	/// resumes music, calls UseActivePowerup(false) and OnDefaultButton. Otherwise, after three
	/// checks that each show a 3 s message and return, the store opens on the dust tab with the
	/// needed amount. store_opened is set only if a store was returned.
	/// </summary>
	private void onYesButton()
    {
		switch(state)
		{
			case STATE_BUY:
                if (dust_needed <= UserData.Instance.GetFairyDust())
                {
                    PurchaseConsumer.Instance.AddProductsToGame(product);
                    UserData.Instance.AddFairyDust(-dust_needed);
                    Analytics.LogEventInAppCurrencyAction(product, -dust_needed);
                    StartClosing(delegate
                    {
                        GlobalVars.context = "map1_in_game";
                        Singleton<AudioManager>.Instance.PlayMusic();

                        PowerupManager.Instance.UseActivePowerup(false);
                        OnDefaultButton();
                    });

                }
                else
                {
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        UIManager.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, 3f);
                        return;
                    }
                    if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
                    {
                        UIManager.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22), null, "DimingMask", 0, 3f);
                        return;
                    }
                    if (!InAppPurchase.Instance.IsProductListReceived())
                    {
                        UIManager.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, 3f);
                        return;
                    }
                    Analytics.LogGameActionStoreLaunch("postgame");
                    StoreMenu store = UIManager.Instance.ShowStoreMenu(null, StoreMenu.TAB_DUST, false, dust_needed, true, true);
                    if (store != null)
                    {
                        store.dustCounter = dustCounter;
                        store_opened = true;
                    }
                }
				break;
			case STATE_USE:
				StartClosing(delegate {

					GlobalVars.context = "map1_in_game";
					Singleton<AudioManager>.Instance.PlayMusic();

					PowerupManager.Instance.UseActivePowerup(false);
					OnDefaultButton();
				});
				break;
		}
    }

    /// <summary>
    /// Overlay flags are cleared before closing. On close the board's fairy dust button is hidden,
    /// the interstitial is shown if available, and lives are updated before returning.
    /// </summary>
    private void onNoButton()
    {
		close_overlay = false;
		close_overlay_on_default = false;

		StartClosing(delegate {	
			GameObject.Find("Board").GetComponent<ConnectGame>().boardVisuals.buttonFairyDust.SetActive(false);
			if(Singleton<MoPubWrapper>.HasInstance() && Singleton<MoPubWrapper>.Instance.IsInterstitialAvailable(MoPubWrapper.Location.GiveUp))
				Singleton<MoPubWrapper>.Instance.ShowInterstitial(MoPubWrapper.Location.GiveUp);

			UserData.Instance.UpdateLives();
			// The fail and the attempt were counted by UsePowerup when the player gave up there.
			GameObject.Find("Board").GetComponent<ConnectGame>().ReturnToSagaScreen();
		});
    }

	/// <summary>
	/// Does nothing when the state is unchanged.
	/// </summary>
	void SetState(int new_state)
	{
		if(state != new_state)
		{
			switch(state)
			{
				case STATE_BUY:
					ExitBuy();
					break;
				case STATE_USE:
					ExitUse();
					break;
			}
			
			state = new_state;
			switch(state)
			{
				case STATE_BUY:
					EnterBuy();
					break;
				case STATE_USE:
					EnterUse();
					break;
			}
		}
	}

	void ExitBuy()
	{
	}

	void EnterBuy()
	{
		powerButtonSprite.sprite = fairyDustSprite;
        powerButtonText.text = dust_needed.ToString();
		yesButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// While a lose-condition powerup is owned, its icon and count replace the dust price on the
	/// button every frame.
	/// </summary>
	void UpdateBuy()
	{
		if(PowerupManager.Instance.GetLoseConditionPowerup().Count > 0)
		{
			if(usablePowerup.Type == PowerupManager.POWERUP_ADD_MOVES)
			{
				powerButtonSprite.sprite = addMovesSprite;
			}
			else
			{
				powerButtonSprite.sprite = addTimeSprite;
			}

            powerButtonText.text = usablePowerup.Count.ToString();
		}

        if (store_opened && dust_needed <= UserData.Instance.GetFairyDust())
        {
            store_opened = false;
            PurchaseConsumer.Instance.AddProductsToGame(product);
            UserData.Instance.AddFairyDust(-dust_needed);
            Analytics.LogEventInAppCurrencyAction(product, -dust_needed);
            // Set only on this path, the purchase completed after returning from the store.
            force_close_overlay = true;
            StartClosing(delegate
            {
                GlobalVars.context = "map1_in_game";
                Singleton<AudioManager>.Instance.PlayMusic();

                PowerupManager.Instance.UseActivePowerup(false);
                OnDefaultButton();
            });
        }
	}


	void ExitUse()
	{

	}

	/// <summary>
	/// Shows the yes button for spending the owned powerup.
	/// </summary>
	void EnterUse()
	{
		yesButton.gameObject.SetActive(true);
		if(usablePowerup.Type == PowerupManager.POWERUP_ADD_MOVES)
		{
			string usePowerupText = Locale.GetWrappedString("LOSE_CONTINUE_MOVES");
			usePowerupText = usePowerupText.Replace("%1", usablePowerup.Count.ToString());
		}
		else
		{
			string usePowerupText = Locale.GetWrappedString("LOSE_CONTINUE_TIME");
			usePowerupText = usePowerupText.Replace("%1", usablePowerup.Count.ToString());
		}
	}

	void UpdateUse()
	{

	}
}
