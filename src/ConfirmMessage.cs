/*
 * Dialog with a title, a message body and a continue button that closes it; callers fill both
 * texts through SetText. Start localizes the button and gives Japanese, Chinese and Korean locales
 * wider line spacing than other languages.
 */
using System;
using UnityEngine;

public class ConfirmMessage : UIInteractiveWindow
{
	public UITextButton continueButton;
	public TextMesh titleText;
	public TextMesh messageText;

	protected override void Start()
	{
		base.Start();

		this.continueButton.OnPress += this.StartClosing;

		this.continueButton.SetText(Locale.GetString("CONTINUE"));

		string lang = Locale.DetectLocale();
		if (lang.StartsWith("ja") || lang.StartsWith("zh") || lang.StartsWith("ko"))
		{
			this.messageText.lineSpacing = 1.3f;
		}
		else
		{
			this.messageText.lineSpacing = 0.9f;
		}
	}

	public void SetText(string title, string message)
	{
		this.titleText.text = title;
		this.messageText.text = message;
	}
}
