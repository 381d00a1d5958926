/*
 * Window telling the player no more levels are available yet, with a countdown to the unlock
 * moment. Start sets the fixed upper text and button label, then turns the countdown on. Update
 * rebuilds the lower rich-text line from PlayerProfile.TimeTillLevelsUnlock every frame. Under two
 * days it shows hours, minutes and seconds, otherwise a localized day count. The remaining caption
 * goes before the time for Spanish and Portuguese and after it for other languages.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ComingSoonLevels : UIInteractiveWindow
{
	public Text TitleUp;
	public Text TitleDown;

	private DateTime dueDate;
	private bool hasCountdown = false;

	protected override void Start()
	{
		this.SetTextDown(string.Empty);

		this.close_overlay = false;
		this.open_overlay = false;
		this.close_overlay_on_default = false;

		this.SetButtonText(Locale.GetString("OK"));
		this.SetTextUp(Locale.GetString("ENDING_MESSAGE"));

		base.Start();

		this.dueDate = PlayerProfile.LevelUnlockMoment();
		// Set last, so Update builds no countdown text until Start has finished.
		this.hasCountdown = true;
	}

	void Update()
	{
		base.Update();
		if ( this.hasCountdown )
		{
			TimeSpan timeRemaining = PlayerProfile.TimeTillLevelsUnlock();

			// Days are rounded up and clamped at zero: 1.2 days gives 2 and the day format, 0.5
			// gives 1 and the clock format.
			int daysRemaining = Mathf.Max(0, (int) Mathf.Ceil((float) timeRemaining.TotalDays) );

			string timeRemainingHumanizedText = "<color=#c19b43>";

			string lang = Locale.DetectLocale();
			if ( lang.StartsWith("es") || lang.StartsWith("pt") )
			{
				timeRemainingHumanizedText = timeRemainingHumanizedText + Locale.GetString("LEVELS_REMAINING") + "\n<size=16></size>";
			}

			if ( daysRemaining < 2 )
			{
				// A negative Hours field means the unlock moment is at least an hour past, and the
				// clock then shows zeros.
				if ( timeRemaining.Hours < 0 )
				{
					timeRemainingHumanizedText += "00:00:00";
				}
				else
				{
					timeRemainingHumanizedText += ( timeRemaining.Hours.ToString("D2") + ":" + timeRemaining.Minutes.ToString("D2") + ":" + timeRemaining.Seconds.ToString("D2") );
				}
			}
			else
			{
				string daysNumber = daysRemaining.ToString();
				string daysText = Locale.GetString("LEVELS_DAYS");
				// The %1 placeholder in the localized text takes the day count, for example 5.
				daysText = daysText.Replace("%1", daysNumber);
				timeRemainingHumanizedText += daysText;
			}

			if ( !(lang.StartsWith("es") || lang.StartsWith("pt")) )
			{
				timeRemainingHumanizedText = timeRemainingHumanizedText + "\n<size=16>" + Locale.GetString("LEVELS_REMAINING") + "</size>";
			}

			timeRemainingHumanizedText += "</color>";

			this.SetTextDown(timeRemainingHumanizedText);
		}
	}

	public void SetTextUp(string s)
	{
		this.TitleUp.text = s;
	}

	public void SetTextDown(string s)
	{
		this.TitleDown.text = s;
	}

	public void SetButtonText(string s)
	{
		TextMesh buttonText = this.defaultButton.GetComponentInChildren<TextMesh>();

		if (buttonText != null)
		{
			buttonText.text = s;
		}
	}
}
