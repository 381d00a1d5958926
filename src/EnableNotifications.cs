/*
 * Shows the push-notification prompt with localized texts, puts "2" in place of "%1" in the
 * description, and labels the default and close buttons as allow and decline.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EnableNotifications : UIInteractiveWindow
{
	public TextMesh livesText;
	public TextMesh enableText;

	protected override void Start()
	{
        // The overlay flags are set before base.Start so they are already in place when the base
        // start-up runs.
        close_overlay = true;
        open_overlay  = true;
        close_overlay_on_default = true;
        base.Start();
        livesText = gameObject.transform.FindChild("BuyMore").GetComponent<TextMesh>();
        enableText = gameObject.transform.FindChild("Enable").GetComponent<TextMesh>();
        livesText.text = Locale.GetWrappedString("PUSH_ENABLE",32);
        enableText.text = Locale.GetWrappedString("PUSH_DESCRIPTION",32);
        enableText.text = enableText.text.Replace("%1", "2");

        ((UITextButton)defaultButton).SetText(Locale.GetString("PUSH_ALLOW"));
        ((UITextButton)closeButton).SetText(Locale.GetString("PUSH_DONT"));    
	}
}
