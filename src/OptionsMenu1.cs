/*
 * Extends the options menu with restore-purchases and Google Play sign-in buttons, setting
 * menuType to OptionsMenu1 so the inherited handlers open their windows. Start removes the Google
 * Play button when the stored AgeGateShown is under 16 and the restore button when in-app purchase
 * is disabled, and each removal slides the other buttons down to close the gap. Update rewrites
 * the Google Play label every frame from GPGManager's mAuthenticated state, and the button toggles
 * between SignOut and Authenticate. Restore sets GlobalVars.restore to true before restoring;
 * Promo.BuyProduct sets it false before buying.
 */
using System;
using UnityEngine;

public class OptionsMenu1 : OptionsMenu
{
	public UITextButton buttonRestorePurchases;

	public UITextButton buttonToggleNotifications;

	public UITextButton buttonGooglePlay;

	private float check_gpg_time;

	protected override void Start()
	{
		base.Start();
		this.buttonRestorePurchases.OnPress += new Action(this.onRestorePurchase);
		// Set after base.Start; the inherited button handlers only read menuType when pressed.
		base.menuType = "OptionsMenu1";
		this.buttonRestorePurchases.SetText(Locale.GetString("RESTORE_IAP_BUTTON"));
		// A missing key reads as 0 here, so the Google Play button is removed until an age of at
		// least 16 is stored.
		if (PlayerPrefs.GetInt("AgeGateShown") < 16)
		{
			this.RemoveGooglePlayButton();
		}
		else
		{
			this.buttonGooglePlay.OnPress += new Action(this.onGooglePlay);
			if (GPGManager.Instance.mAuthenticated)
			{
				// The login and logout labels reuse the FACEBOOK_LOGIN and FACEBOOK_LOGOUT locale
				// keys.
				this.buttonGooglePlay.SetText(Locale.GetString("FACEBOOK_LOGOUT"));
			}
			else
			{
				this.buttonGooglePlay.SetText(Locale.GetString("FACEBOOK_LOGIN"));
			}
		}
		// Runs after the Google Play check, so both removals can stack: SFX, Music, How To Play
		// and About then drop 0.75 + 0.5 = 1.25 in total.
		if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
		{
			this.RemoveRestoreButton();
		}
	}

	/// <summary>
	/// Cancels the no-restore coroutine and unsubscribes from screen-size changes; base.OnDestroy
	/// is not called.
	/// </summary>
	protected override void OnDestroy()
	{
		InAppPurchase.Instance.CancelNoRestoreCoroutine();
		if (Singleton<ScreenSizeListener>.HasInstance())
		{
			Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged -= new ScreenSizeListener.OnScreenSizeChangedDelegate(this.OnScreenSizeChanged);
		}
	}

	private void RemoveGooglePlayButton()
	{
		this.buttonGooglePlay.gameObject.SetActive(false);
		float shift = 0.75f;
		Vector3 localPosition;
		localPosition = this.buttonSFX.transform.localPosition;
		localPosition.y -= shift;
		this.buttonSFX.transform.localPosition = localPosition;
		localPosition = this.buttonMusic.transform.localPosition;
		localPosition.y -= shift;
		this.buttonMusic.transform.localPosition = localPosition;
		localPosition = this.buttonHowToPlay.transform.localPosition;
		localPosition.y -= shift;
		this.buttonHowToPlay.transform.localPosition = localPosition;
		localPosition = this.buttonAbout.transform.localPosition;
		localPosition.y -= shift;
		this.buttonAbout.transform.localPosition = localPosition;
		// Restore takes the Google Play slot and then drops 0.75 like the others: a slot at y -1.0
		// puts it at -1.75.
		this.buttonRestorePurchases.transform.localPosition = this.buttonGooglePlay.transform.localPosition;
		localPosition = this.buttonRestorePurchases.transform.localPosition;
		localPosition.y -= shift;
		this.buttonRestorePurchases.transform.localPosition = localPosition;
	}

	private void RemoveRestoreButton()
	{
		this.buttonRestorePurchases.gameObject.SetActive(false);
		float shift = 0.5f;
		Vector3 localPosition;
		localPosition = this.buttonSFX.transform.localPosition;
		localPosition.y -= shift;
		this.buttonSFX.transform.localPosition = localPosition;
		localPosition = this.buttonMusic.transform.localPosition;
		localPosition.y -= shift;
		this.buttonMusic.transform.localPosition = localPosition;
		localPosition = this.buttonHowToPlay.transform.localPosition;
		localPosition.y -= shift;
		this.buttonHowToPlay.transform.localPosition = localPosition;
		localPosition = this.buttonAbout.transform.localPosition;
		localPosition.y -= shift;
		this.buttonAbout.transform.localPosition = localPosition;
		// Google Play drops with the rest, so it also moves when it is already hidden.
		localPosition = this.buttonGooglePlay.transform.localPosition;
		localPosition.y -= shift;
		this.buttonGooglePlay.transform.localPosition = localPosition;
	}

	private void onRestorePurchase()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, 3f);
		}
		else if (!InAppPurchase.Instance.IsInAppPurchaseEnabled())
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("GPLAY_P_UNAVAILABLE", 22, false), null, "DimingMask", 0, 3f);
		}
		else
		{
			// Requests the product list first when it has not arrived, then starts the restore
			// without waiting for it.
			if (!InAppPurchase.Instance.IsProductListReceived())
			{
				InAppPurchase.Instance.RetrieveProductList();
			}
			// Shared flag read by unshown purchase code; Promo.BuyProduct clears it.
			GlobalVars.restore = true;
			InAppPurchase.Instance.RestorePurchases();
		}
	}

	private void onToggleNotifications()
	{
	}

	private void onGooglePlay()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, 3f);
		}
		else if (GPGManager.Instance.Authenticated)
		{
			GPGManager.Instance.SignOut();
		}
		else
		{
			GPGManager.Instance.Authenticate(true);
		}
	}

	/// <summary>
	/// Refreshes the label each frame, so sign-in changes made elsewhere show up without reopening
	/// the menu.
	/// </summary>
	private void Update()
	{
		base.Update();
		if (GPGManager.Instance.mAuthenticated)
		{
			this.buttonGooglePlay.SetText(Locale.GetString("FACEBOOK_LOGOUT"));
		}
		else
		{
			this.buttonGooglePlay.SetText(Locale.GetString("FACEBOOK_LOGIN"));
		}
	}
}
