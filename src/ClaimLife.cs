/*
 * Reward window whose default button adds one life through UserData, then forces the overlay
 * closed and starts closing; Start localizes the button and title.
 */
using UnityEngine;

public class ClaimLife : UIInteractiveWindow
{
	public TextMesh title;

	protected override void Start()
	{
		this.close_overlay = true;
		this.open_overlay = true;
		this.close_overlay_on_default = false;
		base.Start();
		this.defaultButton.transform.Find("Text").GetComponent<TextMesh>().text = Locale.GetString("CLAIM");
		this.title.text = Locale.GetString("YOU_EARNED");
	}

	protected override void OnDefaultButtonPressed()
	{
		UserData.Instance.AddLives(1, false, true);
		this.force_close_overlay = true;
		this.StartClosing();
	}
}
