/*
 * Offers a way to continue after a level is lost on moves or time. If the player owns the
 * lose-condition powerup, the window starts in the use state; otherwise it starts in the buy
 * state, which prices the matching product in fairy dust. When the player lacks the dust, the
 * store opens, and Update keeps polling until the dust covers the price, then finishes the
 * purchase. A give-up path shows an optional interstitial and the failed window, then counts a
 * fail and an attempt. When the player's dust-spender profile allows it and a video is loaded, a
 * rewarded video button replaces give-up and leads to a free-moves spin.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class UsePowerup : UIInteractiveWindow {
	/// <summary>
	/// Window states. A value of -1 means no state has been entered yet.
	/// </summary>
	public const int STATE_BUY = 0;
	public const int STATE_USE = 1;

	public UITextButton yesButton;
	public UITextButton noButton;
	public TextMesh powerButtonText;
	public SpriteRenderer powerButtonSprite;
	public UITextButton xButton;
	public UITextButton playVideoButton;
	public TextMesh failText;
	public Sprite addMovesSprite;
	public Sprite addTimeSprite;
	public Sprite fairyDustSprite;
	public GameObject dustCounter;

	Powerup usablePowerup;
	InAppPurchase.Product product;
	/// <summary>
	/// Dust price of the product, read once in Start.
	/// </summary>
	int dust_needed;
	int state = -1;

	/// <summary>
	/// Set only after the store opens from the buy path. UpdateBuy uses it to finish the purchase
	/// once enough dust arrives.
	/// </summary>
	bool store_opened;

	// Use this for initialization
	protected override void Start()
	{
		base.Start();

		GlobalVars.context = "map1_post_game";
		yesButton.OnPress += onYesButton;
		noButton.OnPress += onNoButton;
		xButton.OnPress += onNoButton;
		playVideoButton.OnPress += onPlayVideoButton;

		DisplayPowerup();
		DisplayScores();

		LevelData levelData = LevelManager.GetCurrentLevel();

		// Time-limited levels get the time product; every other level gets the moves product.
		if(levelData.loseConditionTime.Active)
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

		noButton.SetText(Locale.GetString("GIVE_UP"));

		usablePowerup = PowerupManager.Instance.GetLoseConditionPowerup();
		dust_needed = PurchaseConsumer.Instance.GetDustPrice(product);

		// Resetting to -1 makes SetState see a change, so the chosen state's Enter method always
		// runs.
		state = -1;
		if(usablePowerup.Count > 0)
		{
			SetState(STATE_USE);
		}
		else
		{
			SetState(STATE_BUY);
		}

		playVideoButton.transform.Find("Text1").GetComponent<TextMesh>().text = Locale.GetString("FREE_MOVES");

		Singleton<MoPubWrapper>.Instance.InitInterstitial(MoPubWrapper.Location.GiveUp);
		Singleton<MoPubWrapper>.Instance.InitVideo(MoPubWrapper.Location.FreeMoves);

		// The video is hidden when the level fails the player's dust-spender check or no video is
		// loaded. In that case give-up is shown instead; otherwise the video replaces give-up, and
		// the X button still gives up.
		if( (PlayerProfile.IsDustSpender() && !PlayerProfile.LevelValidForNoDustSpender())
		 || (!PlayerProfile.IsDustSpender() && !PlayerProfile.LevelValidForDustSpender())
		 || !Singleton<MoPubWrapper>.Instance.IsVideoAvailable(MoPubWrapper.Location.FreeMoves) )
		{
			playVideoButton.gameObject.SetActive(false);
			noButton.gameObject.SetActive(true);
		}
		else
		{
			playVideoButton.gameObject.SetActive(true);
			Analytics.LogOfferExtended ("use_powerup");
			noButton.gameObject.SetActive(false);
		}

	}

	protected override void Update()
	{
		base.Update();

		// The state handlers run only while this window is on top, so a store opened above it
		// pauses the polling.
		if (!onTop)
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
	/// The target-score line set first is always replaced, either by a goal message or by the
	/// LOSE_SCORE fallback. Deeds take priority over tile goals. Among tile goals, the first unmet
	/// one wins. Lasso, wish magic and spreadable-slot goals are checked last and override anything
	/// set earlier, in that order.
	/// </summary>
	private void DisplayScores()
	{
		TextMesh targetScore = transform.FindChild("TextTargetScore").GetComponent<TextMesh>();

		LevelData ld = GameObject.Find("Board").GetComponent<ConnectGame>().levelData;

		targetScore.text = Locale.GetString("LEVEL_TARGET_SCORE") + " " + GameObject.Find("Board").GetComponent<ConnectGame>().levelData.targetScore.ToString();

		//Check win conditions
		bool found = false;
		if(ld.NumDeeds() > 0)
		{
			targetScore.text = Locale.GetString("LOSE_DEEDS");
			found = true;
		}
		if(ld.winConditionsTiles.Count > 0 && !found)
		{
			foreach(WinConditionTiles wctile in ld.winConditionsTiles)
			{
				// Goals that are already met are skipped, so the message names a goal that is
				// still open.
				if(wctile.amountRequired <= wctile.currentAmount)
					continue; //already met this win condition, check next

				if(wctile.tileType == typeof(GoalTile))
				{
					targetScore.text = Locale.GetString("LOSE_DROP_TILES");
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(BreakableSlot))
				{
					targetScore.text = Locale.GetString("LOSE_SOOT");
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(ColorSlot))
				{
					targetScore.text = Locale.GetString("LOSE_MATCH");
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(LinkSlot))
				{
					targetScore.text = Locale.GetString("LOSE_SEW_SPACE");
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(TrappedTile))
				{
					targetScore.text = Locale.GetString("LOSE_TRAPPED");
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(SpreaderTile))
				{
					targetScore.text = Locale.GetString("LOSE_PAWPRINT");
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(BlockerBreakTile))
				{
					targetScore.text = Locale.GetString("LOSE_CINDERS");
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(NormalTile))
				{
					targetScore.text = Locale.GetString("LOSE_RECIPE");
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(DeerTile))
				{
					targetScore.text = Locale.GetWrappedString("LOSE_STAG",24);
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(AmberTile))
				{
					targetScore.text = Locale.GetWrappedString("LOSE_AMBER",24);
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(PrinceTile))
				{
					targetScore.text = Locale.GetWrappedString("LOSE_PRINCE",24);
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(SpiderTile))
				{
					targetScore.text = Locale.GetWrappedString("LOSE_SPIDER",24);
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(PumpkinTile))
				{
					targetScore.text = Locale.GetWrappedString("LOSE_PUMPKIN",24);
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(Coach))
				{
					targetScore.text = Locale.GetWrappedString("LOSE_SLIPPER",24);
					found = true;
					break;
				}
				else if(wctile.tileType == typeof(DressFragment))
				{
					targetScore.text = Locale.GetWrappedString("LOSE_RIBBONS",24);
					found = true;
					break;
				}
			}
		}

		if(ld.winConditionLasso != null)
		{
			targetScore.text = Locale.GetWrappedString("LOSE_LOOP",24);
			found = true;
		}

		if(ld.winConditionWishMagic != null)
		{
			targetScore.text = Locale.GetWrappedString("LOSE_WISH_MAGIC",24);
			found = true;
		}

		if(ld.winConditionSpreadableSlot != null)
		{
			targetScore.text = Locale.GetWrappedString("LOSE_SPREAD_SLOT",24);
			found = true;
		}

		if(found == false)
		{
			targetScore.text = Locale.GetString("LOSE_SCORE");
		}
	}

	/// <summary>
	/// Shows the owned count, or "+" when there is none. EnterBuy later replaces this with the dust
	/// sprite and price.
	/// </summary>
	private void DisplayPowerup()
	{
		usablePowerup = PowerupManager.Instance.GetLoseConditionPowerup();

		if(usablePowerup.Count > 0)
		{
			powerButtonText.text = usablePowerup.Count.ToString();
		}
		else
		{
			powerButtonText.text = "+";
		}

		if(usablePowerup.Type == PowerupManager.POWERUP_ADD_MOVES)
		{
			powerButtonSprite.sprite = addMovesSprite;
		}
		else
		{
			powerButtonSprite.sprite = addTimeSprite;
		}
	}

	/** Event Handlers **/

	private void onYesButton()
	{
		switch(state)
		{
		case STATE_BUY:
				// The buy succeeds only when the current dust is at least the price. For example,
				// a price of 30 with 45 dust leaves 15.
				if(dust_needed <= UserData.Instance.GetFairyDust())	//Can afford the products
				{
					//Success
					PurchaseConsumer.Instance.AddProductsToGame(product);
					UserData.Instance.AddFairyDust( -dust_needed );
					Analytics.LogEventInAppCurrencyAction(product, -dust_needed);
					// Set before StartClosing. The close callback resumes play by restoring the
					// context and music, applying the powerup and running the default action.
					force_close_overlay = true;
					StartClosing( () => {
						GlobalVars.context = "map1_in_game";
						Singleton<AudioManager>.Instance.PlayMusic();
						PowerupManager.Instance.UseActivePowerup(false);
						OnDefaultButton();
					});

				}
				else	//Bring up the store
				{
					// Three checks come before the store: no network, purchases disabled, and no
					// product list. Each one shows a 3 second message and leaves the window open.
					if (Application.internetReachability == NetworkReachability.NotReachable)
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT",32), null, "DimingMask", 0, 3f);
						break;
					}
					else if (InAppPurchase.Instance.IsInAppPurchaseEnabled() == false)
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE",22), null, "DimingMask", 0, 3f);
						break;
					}
					else if (InAppPurchase.Instance.IsProductListReceived() == false)
					{
						Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT",32), null, "DimingMask", 0, 3f);
						break;
					}
					else
					{
						Analytics.LogGameActionStoreLaunch("postgame");
						// Opens the dust tab with the missing amount. The store is put on the
						// DimingMask layer and given this window's dust counter; store_opened is
						// set only if the store actually appeared.
						StoreMenu store_menu = Singleton<UIManager>.Instance.ShowStoreMenu(null, StoreMenu.TAB_DUST, false, dust_needed);
						if(store_menu != null)
						{
							store_menu.must_have_product = InAppPurchase.Product.invalid;
							store_menu.SetLayer("DimingMask");	// make sure we are not clicked
							store_menu.dustCounter = dustCounter;
							store_opened = true;
						}
					}
				}
			break;

		case STATE_USE:
			// Using an owned powerup costs no dust. This path also removes the loading overlay
			// after resuming.
			StartClosing( () => {
				GlobalVars.context = "map1_in_game";
				Singleton<AudioManager>.Instance.PlayMusic();
				PowerupManager.Instance.UseActivePowerup(false);
				OnDefaultButton();
				MainController.Instance.RemoveLoadingOverlay(() => { });
			});
			break;
		}
	}

	override protected void OnBackButton()
	{
		onNoButton();
	}

	/// <summary>
	/// Gives up the level. The overlay flags are cleared, and on close the board's dust button is
	/// hidden and an interstitial is shown if loaded. Next comes the failed window, or its
	/// anniversary variant, whose callbacks return to the saga screen. Finally, a fail and an
	/// attempt are recorded at index minus one, so level index 5 updates slot 4.
	/// </summary>
	private void onNoButton()
	{
		close_overlay = false;
		close_overlay_on_default = false;

		StartClosing( () => {
			GameObject.Find("Board").GetComponent<ConnectGame>().boardVisuals.buttonFairyDust.SetActive(false);

			if(Singleton<MoPubWrapper>.HasInstance())
			{
				if( Singleton<MoPubWrapper>.Instance.IsInterstitialAvailable(MoPubWrapper.Location.GiveUp) )
					Singleton<MoPubWrapper>.Instance.ShowInterstitial(MoPubWrapper.Location.GiveUp);
			}

			if(UserData.Instance.GetLevelsStage() == UserData.LevelStage.Anniversary)
			{
				LevelFailedAnniversary failed_window = 
					Singleton<UIManager>.Instance.ShowInteractiveWindow<LevelFailedAnniversary>(() => 
						{ 
							GameObject.Find("Board").GetComponent<ConnectGame>().ReturnToSagaScreen();
						}, () => {
							MainController.Instance.RemoveLoadingOverlay();
						}
					);
			}
			else
			{
				//Game Over screen
				Singleton<UIManager>.Instance.ShowWindow<LevelFailed>(()=>{
					GameObject.Find("Board").GetComponent<ConnectGame>().ReturnToSagaScreen();
				});
			}

			//Update endless mode fails for current level
			int lvl_index = LevelManager.CurrentLevelIndex();
			UserData.Instance.IncreaseLevelFails( lvl_index - 1 );

			Analytics.LogGameActionFail();
			UserData.Instance.IncreaseLevelAttempts( lvl_index - 1 );
		});
	}
	
	private void onPlayVideoButton()
	{
		// Without a loaded video, a 3 second message is shown and the window stays open.
		if(!Singleton<MoPubWrapper>.Instance.IsVideoAvailable(MoPubWrapper.Location.FreeMoves))
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetString("NO_VIDEO"), null, "DimingMask", -100, 3f);
			return;
		}

		// Closes without an overlay and switches the wheel into free-moves mode before showing the
		// spin.
		dustCounter.SetActive(false);

		close_overlay = false;
		close_overlay_on_default = false;
		Close();
		SpinWheelStage2.SetWheelMode(SpinWheelStage2.WheelMode.WheelModeFreeSpinForFreeMoves);
		Singleton<UIManager>.Instance.ShowDailySpin (2);
	}

	/** State Machine */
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

	private void ExitBuy()
	{
	}

	private void EnterBuy()
	{
		// In the buy state, the powerup button shows the dust icon and the price instead of the
		// owned count.
		powerButtonSprite.sprite = fairyDustSprite;
		powerButtonText.text = dust_needed.ToString();

		yesButton.gameObject.SetActive(true);
		noButton.gameObject.SetActive(true);
	}

	private void UpdateBuy()
	{
		// If the lose-condition powerup count becomes positive while buying, the powerup icon and
		// the count from usablePowerup are shown again. The state stays buy.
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

		// Completes a purchase made through the store once the dust covers the price. The flag is
		// cleared first so the product is granted only once.
		if(store_opened && dust_needed <= UserData.Instance.GetFairyDust())
		{
			store_opened = false;
			//Let player buy the moves!
			PurchaseConsumer.Instance.AddProductsToGame(product);
			UserData.Instance.AddFairyDust( -dust_needed );
			Analytics.LogEventInAppCurrencyAction(product, -dust_needed);

			//We jost got fails moves/time powerup. So no need to play this init post-fail new powerup!
			force_close_overlay = true;
			StartClosing( () => {
				GlobalVars.context = "map1_in_game";
				Singleton<AudioManager>.Instance.PlayMusic();
				PowerupManager.Instance.UseActivePowerup(false);
				OnDefaultButton();
			});

		}
	}

	private void ExitUse()
	{
	}

	private void EnterUse()
	{
		// Both buttons are shown; the power button keeps the count set by DisplayPowerup.
		yesButton.gameObject.SetActive(true);
		noButton.gameObject.SetActive(true);

		if(usablePowerup.Type == PowerupManager.POWERUP_ADD_MOVES)
		{
			string word = Locale.GetWrappedString("LOSE_CONTINUE_MOVES",32);
			word = word.Replace("%1", usablePowerup.Count.ToString());
		}
		else
		{
			string word = Locale.GetWrappedString("LOSE_CONTINUE_TIME",32);
			word = word.Replace("%1", usablePowerup.Count.ToString());
		}
	}

	private void UpdateUse()
	{
	}

	/// <summary>
	/// Public entry point for the back action, with the same result as giving up.
	/// </summary>
	public void OnBackButtonPressed()
	{
		//same as no!!
		onNoButton();
	}
}
