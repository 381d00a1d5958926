/*
 * Popup whose single button grants one life and one WishMagicTile powerup, marks the progress gift
 * as given, then closes; in landscape it is shrunk slightly.
 */
using System;
using UnityEngine;

public class ProgressRestoreGiftPopUp : UIInteractiveWindow
{
	public UITextButton giftButton;

	public TextMesh title;

	public TextMesh subTitle;

	protected override void Start()
	{
		base.Start();
		this.title.text = Locale.GetWrappedString("THANK_YOU_PROMO", 24, false);
		this.subTitle.text = Locale.GetWrappedString("FREE_GIFT_PROMO", 24, false);
		this.giftButton.SetText(Locale.GetString("MESSAGE_THANKS"));
		this.giftButton.OnPress += new Action(this.Gift);
	}

	public void Gift()
	{
		this.GiveGifts();
		this.StartClosing();
	}

	public void GiveGifts()
	{
		UserData.Instance.AddLives(1, false, true);
		PowerupManager.Instance.AddPowerup(Powerup.Types.WishMagicTile, 1);
		UserData.Instance.SetProgressGiftGiven(true);
	}

	public override void ScaleToScreen()
	{
		// Compared before base.ScaleToScreen runs, so it reflects the size stored from the
		// previous call.
		bool sizeChanged = this.oldScreenWidth != Screen.width || this.oldScreenHeight != Screen.height;
		base.ScaleToScreen();
		// The 0.85 shrink applies only in landscape on a call where the size changed; 1920x1080
		// after a rotation, for example, scales localScale by 0.85.
		if (sizeChanged && Screen.width > Screen.height)
		{
			base.transform.localScale *= 0.85f;
		}
	}
}
