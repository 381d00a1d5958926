/*
 * Shows the localized life-lost message, then schedules StartClosing after transitionInTime plus
 * duration.
 */
using UnityEngine;

public class LostLife : UIWindow
{
	public TextMesh messageText;

	public float duration;

	protected override void Start()
	{
		base.Start();
		base.Invoke("StartClosing", this.duration + this.transitionInTime);
		this.messageText.text = Locale.GetString("LIFE_LOST");
	}
}
