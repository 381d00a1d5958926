/*
 * Builds the game's main menu: it wires button handlers in Start, hides or shows the
 * GameFacebookManager and GPGManager buttons according to the stored AgeGateShown value, and lays
 * the Play and Facebook buttons out for the current aspect ratio. Start records the Play button's
 * position after ScaleToScreen, and every later layout pass, including on screen-size changes,
 * starts again from that stored position. Update polls the Facebook login state about once a
 * second and swaps the Google login and achievements buttons every frame. Play hides the main-menu
 * banner and moves to the saga or endless-saga scene through a coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class MainMenu : UIInteractiveWindow
{
	public UITextButton buttonPlay;

	public UITextButton buttonFacebook;

	public UITextButton buttonMoreCytera;

	public UITextButton buttonOptions;

	public UITextButton buttonGoogleLogin;

	public UITextButton buttonGoogleAchievements;

	public UITextButton buttonTestRestoreProgress;

	protected bool menu_active;

	private float check_facebook_time;

	/// <summary>
	/// Vertical gap from the Play button to the Facebook button, taken in Start before any
	/// repositioning.
	/// </summary>
	private float facebookButtonOffsetY;

	private Vector3 initalButtonPlayPositioning;

	private bool mainMenuBanner;

	/// <summary>
	/// Set in Start from AgeGateShown, using 1 when the key is missing; any value under 16 counts
	/// as a child and keeps both Google buttons hidden.
	/// </summary>
	private bool ageGateChild = true;

	/// <summary>
	/// Derives both button positions from the stored Play position, never from their current ones,
	/// so repeated calls do not compound the scaling.
	/// </summary>
	private void RepositionPlayFacebookButtons()
	{
		float aspect = (float)Screen.width / (float)Screen.height;
		Vector3 playPosition = this.initalButtonPlayPositioning;
		Vector3 facebookPosition = this.initalButtonPlayPositioning;
		Anchor loginAnchor = this.buttonGoogleLogin.GetComponent<Anchor>();
		Anchor achievementsAnchor = this.buttonGoogleAchievements.GetComponent<Anchor>();
		// Narrow screens such as 720x1280 (0.5625) stack the buttons: with a stored Play y of 1.0
		// and an offset of -1.5, Play moves to 1.2 and Facebook to 1.2 - 1.5 = -0.3.
		if (aspect < 0.8f)
		{
			facebookPosition.y *= 1.2f;
			facebookPosition.y += this.facebookButtonOffsetY;
			playPosition.y *= 1.2f;
			loginAnchor.verticalAlign = Anchor.VAlign.Top;
			loginAnchor.horizontalAlign = Anchor.HAlign.Center;
			loginAnchor.offset = new Vector3(0f, -1f, 0f);
			achievementsAnchor.verticalAlign = Anchor.VAlign.Top;
			achievementsAnchor.horizontalAlign = Anchor.HAlign.Center;
			achievementsAnchor.offset = new Vector3(0f, -1f, 0f);
		}
		else
		{
			// Wider screens put the buttons side by side at x = -3 and 3 only while Facebook is
			// active; otherwise both keep the stored Play position.
			if (this.buttonFacebook.isActiveAndEnabled)
			{
				facebookPosition.x = 3f;
				playPosition.x = -3f;
				facebookPosition.y *= 0.94f;
				playPosition.y *= 0.94f;
			}
			loginAnchor.verticalAlign = Anchor.VAlign.Bottom;
			loginAnchor.horizontalAlign = Anchor.HAlign.Left;
			loginAnchor.offset = new Vector3(1f, 0.75f, 0f);
			achievementsAnchor.verticalAlign = Anchor.VAlign.Bottom;
			achievementsAnchor.horizontalAlign = Anchor.HAlign.Left;
			achievementsAnchor.offset = new Vector3(1f, 0.75f, 0f);
		}
		this.buttonPlay.transform.localPosition = playPosition;
		this.buttonFacebook.transform.localPosition = facebookPosition;
	}

	protected override void Start()
	{
		this.scale = false;
		this.use_pause_overlay = false;
		base.Start();
		this.buttonPlay.OnPress += new Action(this.onButtonPlay);
		this.buttonFacebook.OnPress += new Action(this.onButtonFacebook);
		this.buttonOptions.OnPress += new Action(this.onButtonOptions);
		UnityEngine.Object.Destroy(this.buttonMoreCytera.gameObject);
		this.buttonTestRestoreProgress.gameObject.SetActive(false);
		this.buttonGoogleAchievements.gameObject.SetActive(false);
		// Asks GPGManager for authentication with false here, whereas the login button passes
		// true.
		if (GPGManager.Instance.CanTrySilentAuthentication)
		{
			GPGManager.Instance.Authenticate(false);
		}
		// Example: a stored 14 makes this a child (14 < 16), so the Google buttons stay hidden,
		// but Facebook stays visible below because 14 is not under 13.
		this.ageGateChild = (PlayerPrefs.GetInt("AgeGateShown", 1) < 16);
		if (this.ageGateChild)
		{
			this.buttonGoogleLogin.gameObject.SetActive(false);
			this.buttonGoogleAchievements.gameObject.SetActive(false);
		}
		else
		{
			this.buttonGoogleLogin.OnPress += new Action(this.onButtonGoogleLogin);
			this.buttonGoogleAchievements.OnPress += new Action(this.onButtonGoogleAchievements);
		}
		this.buttonPlay.SetText(Locale.GetString("MENU_PLAY"));
		this.buttonFacebook.SetText(Locale.GetString("FACEBOOK_LOGIN"));
		// GetInt without a default reads 0 for a missing key, so the Facebook button is hidden
		// until an age of at least 13 is stored.
		if (PlayerPrefs.GetInt("AgeGateShown") < 13)
		{
			this.buttonFacebook.gameObject.SetActive(false);
		}
		else if (Singleton<GameFacebookManager>.Instance.IsLoggedIn())
		{
			this.buttonFacebook.SetText(Locale.GetString("FACEBOOK_LOGOUT"));
		}
		else
		{
			this.buttonFacebook.SetText(Locale.GetString("FACEBOOK_LOGIN"));
		}
		Analytics.LogGameActionFTUE(Analytics.FTUEvent.main_menu_displayed, 0);
		this.ScaleToScreen();
		// Captured after ScaleToScreen and before RepositionPlayFacebookButtons, because that call
		// overwrites localPosition and needs the unmodified value as its base.
		this.initalButtonPlayPositioning = this.buttonPlay.transform.localPosition;
		this.facebookButtonOffsetY = this.buttonFacebook.transform.localPosition.y - this.buttonPlay.transform.localPosition.y;
		this.RepositionPlayFacebookButtons();
	}

	/// <summary>
	/// Only removes the screen-size handler, and only when a ScreenSizeListener instance exists;
	/// base.OnDestroy is not called.
	/// </summary>
	protected override void OnDestroy()
	{
		if (Singleton<ScreenSizeListener>.HasInstance())
		{
			Singleton<ScreenSizeListener>.Instance.OnScreenSizeChanged -= new ScreenSizeListener.OnScreenSizeChangedDelegate(this.OnScreenSizeChanged);
		}
	}

	public override void OnScreenSizeChanged(int w, int h)
	{
		if (this.HasFinishedShowing())
		{
			this.mainMenuBanner = false;
		}
		this.ScaleToScreen();
		this.RepositionPlayFacebookButtons();
	}

	private void onButtonPlay()
	{
		this.menu_active = true;
		Singleton<MoPubWrapper>.Instance.HideBanner(MoPubWrapper.Location.MainMenu);
		base.StartCoroutine(this.WaitAndLoadNextScene(0f));
		Analytics.LogGameActionFTUE(Analytics.FTUEvent.play_button_pressed, 0);
	}

	/// <summary>
	/// Toggles the login: offline shows a timed failure message, logged in logs out and clears the
	/// AndroidFacebookLoggedIn flag, otherwise starts a login.
	/// </summary>
	private void onButtonFacebook()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "Default", 0, -1f);
		}
		else if (Singleton<GameFacebookManager>.Instance.IsLoggedIn())
		{
			Singleton<GameFacebookManager>.Instance.ClearNextAction();
			Singleton<GameFacebookManager>.Instance.Logout();
			PlayerPrefs.SetInt("AndroidFacebookLoggedIn", 0);
			// Resetting the poll timer makes Update wait a full second before it re-reads the
			// login state.
			this.check_facebook_time = 0f;
		}
		else
		{
			Singleton<GameFacebookManager>.Instance.ClearNextAction();
			Singleton<GameFacebookManager>.Instance.Login();
		}
	}

	private void checkFBLogin()
	{
	}

	private void onButtonOptions()
	{
		this.menu_active = true;
		// menu_active stays true until the options window runs its close callback.
		Singleton<UIManager>.Instance.ShowWindow<OptionsMenu1>(delegate
		{
			this.menu_active = false;
		});
		// Calls a static Android Java method and discards its result.
		new AndroidJavaClass("com.norneria.Cinderella.plugins.CinderellaController").CallStatic("getChannelId", new object[0]);
	}

	private void onButtonGoogleLogin()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Singleton<UIManager>.Instance.ShowTimedMessage(Locale.GetWrappedString("LOGIN_FAILED_TEXT"), null, "DimingMask", 0, 3f);
		}
		else if (!GPGManager.Instance.IsAuthenticating && !GPGManager.Instance.Authenticated)
		{
			GPGManager.Instance.Authenticate(true);
		}
	}

	private void onButtonGoogleAchievements()
	{
		if (GPGManager.Instance.Authenticated)
		{
			Social.ShowAchievementsUI();
		}
	}

	protected override void OnBackButton()
	{
		Singleton<UIManager>.Instance.ShowWindow<ExitAppConfirm>(null);
	}

	private IEnumerator WaitAndLoadNextScene(float time)
	{
		yield return new WaitForSeconds(time);
		// Chooses the scene from the saved level type: EndlessSaga or saga.
		if (UserData.Instance.GetLevelTypeEndlessSaga())
		{
			MainController.Instance.StartSceneTransition("EndlessSaga");
		}
		else
		{
			MainController.Instance.StartSceneTransition("saga");
		}
		yield break;
	}

	protected override void Update()
	{
		base.Update();
		this.mainMenuBanner = false;
		// Accumulates frame time so the Facebook checks below run roughly once per second rather
		// than every frame.
		this.check_facebook_time += Time.deltaTime;
		if (this.check_facebook_time >= 1f)
		{
			this.check_facebook_time = 0f;
			if (PlayerPrefs.GetInt("AgeGateShown") < 13)
			{
				this.buttonFacebook.gameObject.SetActive(false);
			}
			else if (Singleton<GameFacebookManager>.Instance.IsLoggedIn())
			{
				this.checkFBLogin();
				this.buttonFacebook.SetText(Locale.GetString("FACEBOOK_LOGOUT"));
			}
			else
			{
				this.buttonFacebook.SetText(Locale.GetString("FACEBOOK_LOGIN"));
				// When the stored flag is 1 but the manager reports logged out, the button handler
				// runs again and takes its login path; while offline it shows the failure message
				// on each poll instead.
				if (PlayerPrefs.GetInt("AndroidFacebookLoggedIn", 0) == 1)
				{
					this.onButtonFacebook();
				}
			}
		}
		// Runs every frame for non-children, showing exactly one of the two Google buttons
		// according to mAuthenticated.
		if (!this.ageGateChild && GPGManager.Instance != null)
		{
			if (GPGManager.Instance.mAuthenticated)
			{
				this.buttonGoogleLogin.gameObject.SetActive(false);
				this.buttonGoogleAchievements.gameObject.SetActive(true);
			}
			else
			{
				this.buttonGoogleLogin.gameObject.SetActive(true);
				this.buttonGoogleAchievements.gameObject.SetActive(false);
			}
		}
	}
}
