/*
 * Shows the result screen after a wheel spin. It sets the thank-you text, the result text and the
 * next-goal text from the wheel stage count, then fills the prize images from
 * SpinWheelStage2.winningItems. When the stage count is 4, pressing the button changes the wheel
 * count and opens daily spin screens 2 and then 3 before the normal button handling runs.
 */
using UnityEngine;

public class SpinWheelStage3 : UIInteractiveWindow {
	public UnityEngine.UI.Text TitleUp;
	public UnityEngine.UI.Text TitleDown;
	public UnityEngine.UI.Text TitleMiddle;
	public Transform prizes;
	public Transform spritesContainer;

	protected override void Start() {
		close_overlay = false;
		open_overlay = false;
		close_overlay_on_default = false;
		base.Start();

		int filledItems = UserData.Instance.GetTicketsForWheelAsStage();
		SetTextUp(Locale.GetString("WHEEL_THANKS"));
		SetTextMiddle(Locale.GetString("SPIN_YOU_WON"));

		string s = Locale.GetString("SPIN_NEXT_SPIN");
		// Stage 4 offers the bonus instead of a numbered next spin.
		if (filledItems == 4) {
			s = Locale.GetString("SPIN_NEXT_BONUS");
			SetButtonText(Locale.GetString("WHEEL_BUTTON"));
		}
		else {
			s = Locale.GetString("SPIN_NEXT_SPIN");
			// Names the next stage. For example, a stage count of 2 gives "3", and 0 gives "1".
			string n = string.Empty + (filledItems + 1);
			if (filledItems == 0) {
				n = "1";
			}
			s = s.Replace("%1", n);
			SetButtonText(Locale.GetString("CONTINUE"));
		}

		SetTextDown(s);

		FillItems();
	}

	protected virtual void OnDefaultButtonPressed() {
		int filledItems = UserData.Instance.GetTicketsForWheelAsStage();
		if (filledItems == 4) {
			int rest = UserData.Instance.GetTicketsForWheel();
			// Adds 1 minus the current count. If the increment adds, a count of 9 changes by -8 to
			// 1.
			UserData.Instance.IncrementTicketsForWheel(-rest + 1);
			// The callbacks are nested, so screen 3 opens only after screen 2 finishes, and the
			// base handling runs last.
			Singleton<UIManager>.Instance.ShowDailySpin(2, null, () => {
				Singleton<UIManager>.Instance.ShowDailySpin(3, null, () => {
					base.OnDefaultButtonPressed();
				});
			});

		}
		else {
			base.OnDefaultButtonPressed();
		}
	}

	public void SetTextUp(string s) {
		this.TitleUp.text = s;
	}

	public void SetTextDown(string s) {
		this.TitleDown.text = s;
	}

	public void SetTextMiddle(string s) {
		this.TitleMiddle.text = s;
	}

	public void SetButtonText(string s) {
		var textMesh = defaultButton.GetComponentInChildren<TextMesh>();
		if (textMesh != null) {
			textMesh.text = s;
		}
	}

	void FillItems() {
		string[] items = SpinWheelStage2.winningItems;
		for (int i = 0; i < prizes.childCount; i++) {
			Transform child = prizes.GetChild(i);
			// Prize slots beyond the number of won items are hidden.
			if (i >= items.Length) {
				child.gameObject.SetActive(false);
			}
			else {
				if (child.GetComponent<UnityEngine.UI.Image>() != null) {
					// Copies the sprite from the spritesContainer child whose name equals the item
					// string. Children without an Image are left as they are.
					child.GetComponent<UnityEngine.UI.Image>().sprite = spritesContainer.Find(items[i]).GetComponent<SpriteRenderer>().sprite;
				}
			}
		}
	}

}
