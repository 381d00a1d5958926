/*
 * Shows the daily wheel progress screen. Start reads the login streak and wheel counts from
 * UserData to fill the bars, pick the title and button label, and hide the button. ShowContinue
 * waits 1.5 seconds, then writes the lower text and shows the button. Meanwhile Update blinks a
 * range of barIntermediate items, and blinkTimer's starting value holds off the first blink for
 * about the same delay.
 */
using UnityEngine;
using System.Collections;

public class SpinWheelStage1 : UIInteractiveWindow {
	public UnityEngine.UI.Text TitleUp;
	public UnityEngine.UI.Text TitleDown;

	public FillBar barOn;
	public FillBar barOff;
	public FillBar barIntermediate;

	/// <summary>
	/// True when the consecutive-days count is negative; it picks the first-launch texts and the
	/// full 0–6 blink.
	/// </summary>
	bool secondBoot;

	bool blinkOn;
	/// <summary>
	/// Login streak modulo 3. In C# a negative streak gives a value from -2 to 0, which only
	/// happens when secondBoot is set.
	/// </summary>
	int daysPassed = -1;
	/// <summary>
	/// Starts below zero, so from -1.1 it takes 1.5 seconds of frames to reach 0.4 and blink first.
	/// </summary>
	float blinkTimer = -1.1f;

	protected override void Start() {
		SetTextDown(string.Empty);

		close_overlay = false;
		open_overlay = false;
		close_overlay_on_default = false;

		barOff.ShowItems(0, 6, true, false);
		barOn.ShowItems(0, -1, true, false);
		barIntermediate.ShowItems(0, -1, true, false);

		secondBoot = UserData.Instance.GetContionousDaysLoggedIn() < 0;
		int filledItems = UserData.Instance.GetTicketsForWheelNormalized();
		daysPassed = UserData.Instance.GetContionousDaysLoggedIn() % 3;

		defaultButton.gameObject.SetActive(false);

		if (secondBoot) {
			barOn.ShowItems(0, -1, true, false);
		}
		else {
			// Earlier items are drawn with one flag pair, and items gained since the previous
			// count with the other.
			barOn.ShowItems(0, UserData.Instance.GetPreviousTicketsForWheel() - 1, true, false);
			barOn.ShowItems(UserData.Instance.GetPreviousTicketsForWheel(), filledItems - 1, false, true);
		}

		SetButtonText(Locale.GetString("CONTINUE"));
		// Every seventh filled item means a spin is available, so the button leads to the wheel.
		if (secondBoot || filledItems % 7 == 0)
			SetButtonText(Locale.GetString("WHEEL_BUTTON"));

		if (daysPassed < 0)
			SetTextUp(Locale.GetString("DAILY_REWARD_WELCOME"));
		else
			SetTextUp(Locale.GetString("DAILY_WISH_TITLE"));

		StartCoroutine(ShowContinue());

		base.Start();
	}

	IEnumerator ShowContinue() {
		yield return new WaitForSeconds(1.5f);
		int tickets = UserData.Instance.GetTicketsForWheelNormalized();
		if (secondBoot) {
			SetTextDown(string.Empty);
		}
		else if (tickets % 7 == 0) {
			SetTextDown("Your spin is ready.");
		}
		else {
			string s = Locale.GetString("DAILY_FAIRY_DUST");
			// Fairy dust doubles across the three-day cycle. For example, a streak of 5 gives 5 %
			// 3 = 2 and 1 << 2 = 4. A negative daysPassed never gets here, because secondBoot
			// catches it first.
			string count = string.Empty + (1 << daysPassed);
			s = s.Replace("%1", count);
			SetTextDown(s);
		}

		defaultButton.gameObject.SetActive(true);
	}

	void Update() {
		base.Update();

		int filledItems = UserData.Instance.GetTicketsForWheelNormalized();
		// secondBoot implies daysPassed is 0 or below, so at most one BlinkItems call runs per
		// frame and the shared timer is not advanced twice.
		if (daysPassed == 1) {
			BlinkItems(filledItems, filledItems + 1);
		}
		if (daysPassed == 2) {
			BlinkItems(filledItems, filledItems + 3);
		}

		if (secondBoot) {
			BlinkItems(0, 6);
		}
	}

	void BlinkItems(int start, int end) {
		blinkTimer += Time.deltaTime;
		if (blinkTimer < 0.4f) return;

		// Alternates between showing the range and clearing it with (0, -1), once every 0.4
		// seconds.
		if (blinkOn) {
			barIntermediate.ShowItems(start, end, true, false);
		}
		else {
			barIntermediate.ShowItems(0, -1, true, false);
		}

		blinkTimer = 0;
		blinkOn = !blinkOn;
	}

	public void SetTextUp(string s) {
		this.TitleUp.text = s;
	}

	public void SetTextDown(string s) {
		this.TitleDown.text = s;
	}

	public void SetButtonText(string s) {
		// If the button has no child TextMesh, the label is left unchanged.
		var textMesh = defaultButton.GetComponentInChildren<TextMesh>();
		if (textMesh != null) {
			textMesh.text = s;
		}
	}
}
