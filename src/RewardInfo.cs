/*
 * A popup that reports a chapter's star-reward progress, choosing between an objective view and an
 * earned view. Start wires the continue button to closing. It then compares the chapter's stars
 * with the next reward's threshold and passes the resulting mode to DisplayText. DisplayText first
 * fills the objective and progress texts, then in mode 1 overwrites them with an earned message.
 * Every star and reward lookup passes whether the level stage is Ball.
 */
using System;
using UnityEngine;

public class RewardInfo : UIInteractiveWindow
{
	protected override void Start()
	{
		base.Start();
		this.continueButton.OnPress += new Action(this.StartClosing);
		this.continueButton.SetText(Locale.GetString("CONTINUE", false));
		int chapterStars = RewardManager.Instance.GetChapterStars(this.chapter, UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball);
		RewardManager.Reward nextChapterReward = RewardManager.Instance.getNextChapterReward(this.chapter, UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball);
		int threshold = (nextChapterReward != null) ? nextChapterReward.Threshold : int.MaxValue;
		// Mode 1 means the goal is met: stars equal to the threshold already count as reached.
		// A missing reward keeps mode 0.
		int mode = (chapterStars < threshold) ? 0 : 1;
		this.DisplayText(mode);
	}

	public void DisplayText(int mode = 0)
	{
		// Visibility is restored first, so a call with mode 0 after a mode 1 call shows the sprite
		// and count again.
		base.transform.FindChild("PowerupSprite").gameObject.SetActive(true);
		this.count_container.gameObject.SetActive(true);
		this.textRewardTitle.text = string.Empty;
		this.textRewardObjective.text = string.Empty;
		this.textRewardObjective2.text = string.Empty;
		string text = Locale.GetWrappedString("STARS_REWARD_OBJECTIVE", 28, false);
		RewardManager.Reward nextChapterReward = RewardManager.Instance.getNextChapterReward(this.chapter, UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball);
		// With no reward, the objective text stays empty, since the default string is only
		// assigned inside this branch.
		if (nextChapterReward != null)
		{
			if (nextChapterReward.Item == RewardManager.RewardItem.Dust)
			{
				text = Locale.GetWrappedString("CHAPTER_PIN_REWARD", 28, false);
			}
			// For a threshold of 15, every "%1" in the chosen string becomes "15".
			this.textRewardObjective.text = text.Replace("%1", nextChapterReward.Threshold.ToString());
		}
		this.textRewardTitle.text = Locale.GetWrappedString("STARS_REWARD_TITLE", 28, false);
		int chapterStars = RewardManager.Instance.GetChapterStars(this.chapter, UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball);
		this.textRewardProgress.text = chapterStars.ToString();
		// The count text is empty when there is no next reward.
		this.count.text = (nextChapterReward != null) ? RewardManager.Instance.GetRewardCount(nextChapterReward).ToString() : string.Empty;
		// Mode 1 replaces the objective with the earned amount and hides the count display.
		if (mode == 1)
		{
			text = Locale.GetWrappedString("FAIRY_DUST_EARNED", 28, false);
			int rewardCount = RewardManager.Instance.GetRewardCount(nextChapterReward);
			this.textRewardObjective.text = text.Replace("%1", rewardCount.ToString());
			this.textRewardObjective2.text = Locale.GetWrappedString("FAIRYDUST_ANYTHING", 28, false);
			base.transform.FindChild("PowerupSprite").gameObject.SetActive(false);
			this.count_container.gameObject.SetActive(false);
		}
	}

	private void onContinueButton()
	{
	}

	public UITextButton continueButton;

	public TextMesh textRewardTitle;

	public TextMesh textRewardObjective;

	public TextMesh textRewardObjective2;

	public TextMesh textRewardProgress;

	public TextMesh count;

	public GameObject count_container;

	/// <summary>
	/// Start reads this value for its lookups, so it must be set before Start runs.
	/// </summary>
	public int chapter;
}
