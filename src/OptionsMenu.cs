/*
 * Adds How To Play and About buttons to the options menu; buttonPressed blocks a second press
 * until the opened window's close callback clears it.
 */
using System;
using UnityEngine;

public class OptionsMenu : BaseOptionsMenu
{
	public UITextButton buttonHowToPlay;

	public UITextButton buttonAbout;

	private bool buttonPressed;

	protected override void Start()
	{
		base.Start();
		this.buttonHowToPlay.OnPress += new Action(this.onHowToPlay);
		this.buttonAbout.OnPress += new Action(this.onAbout);
		this.buttonHowToPlay.SetText(Locale.GetString("HOW_TO_PLAY"));
		this.buttonAbout.SetText(Locale.GetString("ABOUT"));
	}

	private void onHowToPlay()
	{
		if (this.buttonPressed)
		{
			return;
		}
		this.buttonPressed = true;
		InAppPurchase.Instance.CancelNoRestoreCoroutine();
		// Both known menu types open the same window, passing NoButtonPressed as the callback that
		// re-enables the buttons.
		switch (base.menuType)
		{
		case "OptionsMenu1":
			Singleton<UIManager>.Instance.ShowInteractiveWindow<HowToPlay>(new Action(this.NoButtonPressed), null);
			break;
		case "OptionsMenu2":
			Singleton<UIManager>.Instance.ShowInteractiveWindow<HowToPlay>(new Action(this.NoButtonPressed), null);
			break;
		}
	}

	private void onAbout()
	{
		if (this.buttonPressed)
		{
			return;
		}
		this.buttonPressed = true;
		// Cancels InAppPurchase's pending no-restore coroutine before another window takes over.
		InAppPurchase.Instance.CancelNoRestoreCoroutine();
		switch (base.menuType)
		{
		case "OptionsMenu1":
			Singleton<UIManager>.Instance.ShowInteractiveWindow<About>(new Action(this.NoButtonPressed), null);
			break;
		case "OptionsMenu2":
			Singleton<UIManager>.Instance.ShowInteractiveWindow<About>(new Action(this.NoButtonPressed), null);
			break;
		}
	}

	private void NoButtonPressed()
	{
		this.buttonPressed = false;
	}
}
