using UnityEngine;

/// <summary>
/// First-run age gate: the player types an age on a keypad and confirms. The age is stored in
/// PlayerPrefs "AgeGateShown" (0 means the gate was not passed); 13 or more enables the social
/// features and 16 or more the game-services sign-in. The back key does not dismiss it.
/// </summary>
public class AgeGateCustom : UIInteractiveWindow
{
	public UITextButton[] digitButtons;
	public UITextButton clearButton;
	public TextMesh titleText;
	public TextMesh ageText;

	private int age = 0;

	protected override void Start()
	{
		base.Start();

		this.titleText.text = Locale.GetWrappedString("AGE_GATE_TITLE", 24);
		this.ageText.text = string.Empty;
		this.defaultButton.SetText(Locale.GetString("CONTINUE"));

		for (int i = 0; i < this.digitButtons.Length; i++)
		{
			int digit = i;
			this.digitButtons[i].SetText(digit.ToString());
			this.digitButtons[i].OnPress += () => EnterNumber(digit);
		}
		this.clearButton.OnPress += ClearAge;
	}

	public void EnterNumber(int number)
	{
		// Ages have at most three digits; further digits are ignored.
		if (this.age < 100)
		{
			this.age = this.age * 10 + number;
			this.ageText.text = this.age.ToString();
		}
	}

	public void ClearAge()
	{
		this.age = 0;
		this.ageText.text = string.Empty;
	}

	/// <summary>
	/// Confirms only once an age above 0 was entered; the window then closes and runs its close
	/// action.
	/// </summary>
	protected override void OnDefaultButtonPressed()
	{
		if (this.age <= 0)
		{
			return;
		}
		PlayerPrefs.SetInt(Intro.AGE_GATE_SHOWN, this.age);
		this.StartClosing();
	}

	protected override void OnBackButton()
	{
	}
}
