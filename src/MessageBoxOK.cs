/*
 * Shows a title, a message and one default button; pressing that button forces the overlay to
 * close and starts closing, while the back button does nothing.
 */
using UnityEngine;

public class MessageBoxOK : UIInteractiveWindow
{
	public TextMesh titleText;

	public TextMesh messageText;

	public void SetTitle(string s)
	{
		this.titleText.text = s;
	}

	public void SetMessage(string s)
	{
		this.messageText.text = s;
	}

	public void SetButtonText(string s)
	{
		this.defaultButton.GetComponentInChildren<TextMesh>().text = s;
	}

	private void Update()
	{
		base.Update();
		// With an empty title, the message is moved to (0, 0.8, -1) every frame so it takes the
		// title's place.
		if (this.titleText.text == string.Empty)
		{
			this.messageText.transform.localPosition = new Vector3(0f, 0.8f, -1f);
		}
	}

	private void EnableCloseButton(bool enable)
	{
		this.closeButton.gameObject.SetActive(enable);
	}

	protected override void OnDefaultButtonPressed()
	{
		this.force_close_overlay = true;
		this.StartClosing();
	}

	protected override void OnBackButton()
	{
	}
}
