/*
 * Congratulation pop-up that fills its title and unlock texts from locale keys and labels its
 * button. It switches its particle systems off directly and then back on through the tween helper.
 */
using UnityEngine;

public class TheBallCongrats : UIInteractiveWindow
{
	PromoEntry promo;

	public TextMesh sale;

	public TextMesh title;
	public TextMesh subtitle;
	public TextMesh subtitle2;
	public TextMesh description;

	public UITextButton buyButton;

	protected override void Start()
	{
		base.Start();

		title.text = Locale.GetString("FEEDBACK_CASCADE");
		subtitle.text = string.Empty;
		subtitle2.text = Locale.GetString("BALL_UNLOCK");

		description.text = string.Empty;

		buyButton.SetText(Locale.GetString("GO_NOW"));

		Singleton<myTween>.Instance.ActivateParticleSystemDirect(gameObject, false);
		Singleton<myTween>.Instance.ActivateParticleSystem(gameObject, true, 0.4f, 0.5f);
	}

	/// <summary>
	/// firstTime is read before the base call, so the extra 15% landscape shrink applies only when
	/// the screen size differed from the stored one on entry, not on every call.
	/// </summary>
	public override void ScaleToScreen()
	{
		bool firstTime = oldScreenWidth != Screen.width || oldScreenHeight != Screen.height;
		base.ScaleToScreen();
		if(firstTime && Screen.width > Screen.height)
		{
			transform.localScale *= 0.85f;
		}
	}
	
	/// <summary>
	/// The default button only closes the window, with force_close_overlay set.
	/// </summary>
	protected override void OnDefaultButtonPressed()
	{
		force_close_overlay = true;
		StartClosing();
	}
}
