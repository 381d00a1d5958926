/*
 * Tutorial window that plays a cinematic at reduced speed and shows localized fairy-dust text,
 * with the tap message box hidden at first. ScaleToScreen picks a landscape or portrait reference
 * size, using fixed sizes when particles is set, and scales the window uniformly so it fits the
 * orthographic camera view. On the first sizing with scale on, the window grows into place from a
 * tenth of its size through iTween. The back button acts like the default button, and only while
 * that button exists and is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DustTutorialWindow : UIInteractiveWindow
{
	public GameObject cinematic;
	public Text message;
	public Text message_tap;
	public GameObject message_box;
	public GameObject message_box_tap;
	public GameObject message_bgd1;
	public GameObject message_bgd2;
	public GameObject message_bgd3;
	public GameObject message_bgd4;
	public GameObject blurr;
	
	protected override void Start()
	{
		base.Start();

		string msg = Locale.GetWrappedString("JUST_EARNED_FAIRY_DUST", 36);
		// The %1 placeholder in the localized text is filled with a fixed 60.
		msg = msg.Replace("%1", "60");
		this.message.text = msg;
		
		this.message_tap.text = Locale.GetWrappedString("TAP_CONTINUE", 36);
		
		this.cinematic.GetComponent<Animator>().speed = 0.6f;
		this.message_box_tap.SetActive(false);
	}
	
	public override void ScaleToScreen()
	{
		// Resizes only when the screen size has changed since the last call; the -1 check below
		// marks the first sizing.
		if (this.oldScreenWidth != Screen.width || this.oldScreenHeight != Screen.height)
		{
			float width;
			float height;
			if (Screen.width > Screen.height)
			{
				width = this.referenceWidth;
				height = this.referenceHeight;

				if(this.particles != null)
				{
					width = 16.5888f;
					height = 12.4416f;
				}
			}
			else
			{
				width = this.referenceHeight;
				height = this.referenceWidth;

				if(this.particles != null)
				{
					width = 11.0592f;
					height = 14.7456f;
				}
			}

			
			float newCamSizeY = Camera.main.orthographicSize * 2;
			// View width comes from height times aspect: orthographic size 5 at 1920x1080 gives a
			// 10 by 17.78 view.
			float newCamSizeX = newCamSizeY / Screen.height * Screen.width;
			
			float xScaler = newCamSizeX / width;
			float yScaler = newCamSizeY / height;
			
			// The smaller ratio makes the window fit both ways: a 17.78x10 view against
			// 16.5888x12.4416 gives 1.07 and 0.80, so 0.80.
			float scaler = (xScaler < yScaler) ? xScaler : yScaler;
			
			base.transform.localScale = new Vector3(scaler, scaler, scaler);
			
			// These stored scales are the target of the grow animation below.
			this.x_scale = base.transform.localScale.x;
			this.y_scale = base.transform.localScale.y;

			if ( this.oldScreenWidth == -1 && this.oldScreenHeight == -1 && this.scale == true )
			{
				base.transform.localScale = new Vector3(x_scale/10f, y_scale/10f, x_scale/10f);
				iTween.ScaleTo(base.gameObject, new Vector3(x_scale, y_scale, x_scale), this.transitionInTime);
			}
			
			this.oldScreenWidth = Screen.width;
			this.oldScreenHeight = Screen.height;
		}
	}
	
	protected override void OnBackButton()
	{
		// When the default button is missing or hidden, back does nothing.
		if( this.defaultButton != null && this.defaultButton.gameObject != null && this.defaultButton.gameObject.activeSelf )
		{
			this.OnDefaultButtonPressed();
		}
	}
}
