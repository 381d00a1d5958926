/*
 * Shows the reward window for the reward RewardManager holds as active. Start clears the overlay
 * flags before base.Start, wires the continue button to close the window, and fills the localized
 * title and greeting. It then picks the reward sprite and fills the two description lines. A fairy
 * dust reward is also granted and logged here, so the dust is credited once for each time this
 * window starts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UnlockPowerup : UIInteractiveWindow
{
	public UITextButton continueButton;
	public TextMesh textTitle;
	public TextMesh textReward;
	public TextMesh textRewardTop;
	public TextMesh textRewardBot;
	public Sprite addMovesSprite;
	public Sprite addTimeSprite;
	public Sprite addButterflySprite;
	public Sprite addMouseSprite;
	public Sprite addWandsSprite;
	public Sprite addSwordSprite;
	public Sprite addArrowsSprite;
	public Sprite addDustSprite;
	public Sprite addCoatOfArmsSprite;
	public TextMesh count;
	public GameObject count_container;

	Powerup usablePowerup;

	// Use this for initialization
	protected override void Start()
	{
		close_overlay = false;
		open_overlay = false;
		close_overlay_on_default = false;

		base.Start();

		// Continue closes the window through StartClosing directly.
		continueButton.OnPress += StartClosing;

		textTitle.text = Locale.GetString("CHALLENGE_REWARD");
		textReward.text = Locale.GetString("CONGRATULATIONS");

		continueButton.SetText(Locale.GetString("CONTINUE"));

		DisplayPowerup();
		DisplayText();
	}

	private void DisplayText()
	{
		textRewardTop.text = string.Empty;
		textRewardBot.text = string.Empty;

		Debug.Log("RewardManager Manager Text: " + RewardManager.Instance.ActiveReward.TopString);
		Debug.Log("RewardManager Manager Text: " + RewardManager.Instance.ActiveReward.BotString);
		string top;
		// The default wrap limit is 30; Russian and Italian rewrap at 24 with tighter line
		// spacing.
		top = Locale.GetWrappedString(RewardManager.Instance.ActiveReward.TopString, 30);
		if (Locale.currentLocale == "ru_RU") {
			top = Locale.GetWrappedString(RewardManager.Instance.ActiveReward.TopString, 24);
			textRewardTop.lineSpacing = 0.8f;
		}
		if (Locale.currentLocale == "it_IT") {
			top = Locale.GetWrappedString(RewardManager.Instance.ActiveReward.TopString, 24);
			textRewardTop.lineSpacing = 0.8f;
		}
		// Placeholders are filled after wrapping, so wrap widths are measured with the placeholder
		// text. With Threshold 10 and Count 3, a "%1" becomes "10" and a "%2" becomes "3".
		top = top.Replace("%2", RewardManager.Instance.ActiveReward.Count.ToString());
		top = top.Replace("%1", RewardManager.Instance.ActiveReward.Threshold.ToString());
		textRewardTop.text = top;
		textRewardBot.text = Locale.GetWrappedString(RewardManager.Instance.ActiveReward.BotString, 30);
	}

	private void DisplayPowerup() {

		// The count badge stays hidden unless the reward turns out to be dust.
		count_container.SetActive(false);
		switch (RewardManager.Instance.ActiveReward.Item) {
		case RewardManager.RewardItem.MovesPowerup:
			transform.FindChild("PowerupSprite").GetComponent<SpriteRenderer>().sprite = addMovesSprite;
			break;
		case RewardManager.RewardItem.TimePowerup:
			transform.FindChild("PowerupSprite").GetComponent<SpriteRenderer>().sprite = addTimeSprite;
			break;
		case RewardManager.RewardItem.ButterflyPowerup:
			transform.FindChild("PowerupSprite").GetComponent<SpriteRenderer>().sprite = addButterflySprite;
			break;
		case RewardManager.RewardItem.MousePowerup:
			transform.FindChild("PowerupSprite").GetComponent<SpriteRenderer>().sprite = addMouseSprite;
			break;
		case RewardManager.RewardItem.WandPowerup:
			transform.FindChild("PowerupSprite").GetComponent<SpriteRenderer>().sprite = addWandsSprite;
			break;
		case RewardManager.RewardItem.SwordPowerup:
			transform.FindChild("PowerupSprite").GetComponent<SpriteRenderer>().sprite = addSwordSprite;
			break;
		case RewardManager.RewardItem.CoatOfArmsPowerup:
			transform.FindChild("PowerupSprite").GetComponent<SpriteRenderer>().sprite = addCoatOfArmsSprite;
			break;
		case RewardManager.RewardItem.ArrowsPowerup:
			transform.FindChild("PowerupSprite").GetComponent<SpriteRenderer>().sprite = addArrowsSprite;
			break;
		// Dust is the only case that changes player data here: it shows the amount, adds it to the
		// player's dust and logs a currency event.
		case RewardManager.RewardItem.Dust:
			count_container.SetActive(true);
			count.text = RewardManager.Instance.ActiveReward.Count.ToString();
			transform.FindChild("PowerupSprite").GetComponent<SpriteRenderer>().sprite = addDustSprite;
			UserData.Instance.AddFairyDust(RewardManager.Instance.ActiveReward.Count);
			Analytics.LogEventInAppCurrencyAction(InAppPurchase.Product.invalid, RewardManager.Instance.ActiveReward.Count, "couragepin_fairymagic", "fairy_magic", "courage_pins");
			break;
		// An unknown item leaves the sprite as it was and only logs an error.
		default:
			Debug.LogError("Incorrect Powerup Type!");
			break;
		}
	}

	private void onContinueButton()
	{
	}
}
