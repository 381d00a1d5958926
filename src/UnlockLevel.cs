/*
 * Keypad dialog that unlocks levels up to a typed number. Each digit button appends to the number
 * shown. The default button marks the levels before the target as cleared, raises
 * lastLevelUnlocked to the target, saves and closes.
 */
using UnityEngine;


public class UnlockLevel : UIInteractiveWindow
{
	public UITextButton[] digitButtons;
	
	public TextMesh levelText;
	private int level;
	
	protected override void Start()
	{
		base.Start();
		
		force_close_overlay = true;
		
		levelText.text = "|";
		level = 0;
		defaultButton.OnPress += UnlockLevels;
		
		digitButtons[0].OnPress += () => EnterNumber(0);
		digitButtons[1].OnPress += () => EnterNumber(1);
		digitButtons[2].OnPress += () => EnterNumber(2);
		digitButtons[3].OnPress += () => EnterNumber(3);
		digitButtons[4].OnPress += () => EnterNumber(4);
		digitButtons[5].OnPress += () => EnterNumber(5);
		digitButtons[6].OnPress += () => EnterNumber(6);
		digitButtons[7].OnPress += () => EnterNumber(7);
		digitButtons[8].OnPress += () => EnterNumber(8);
		digitButtons[9].OnPress += () => EnterNumber(9);
	}
	
	/// <summary>
	/// A number outside 1 to MAX_LEVELS just closes the dialog. For example, with lastLevelUnlocked
	/// at 4 and a target of 7, levels 4 and 5 get 50000 points and 3 stars, and the counter then
	/// goes from 6 to 7 without scoring level 6.
	/// </summary>
	public void UnlockLevels()
	{
		if(level > 0 && level <= UserData.MAX_LEVELS)
		{
			// The hidden-level limit is raised past the entered level, but only when such a limit is
			// set.
			if(level >= UserData.Instance.GetFirstHiddenLevel()
			   && UserData.Instance.GetFirstHiddenLevel() > 0)
			{
				int new_value = level + 1;
				UserData.Instance.SetFirstHiddenLevel(new_value);
				MainController.Instance.SetConfigValue("FirstHiddenLevel", "" + new_value);
			}
			while (UserData.Instance.lastLevelUnlocked < level)
			{
				if (UserData.Instance.lastLevelUnlocked < level - 1)
				{
					UserData.Instance.SetLevelScore(false, UserData.Instance.GetLevelsStage(), UserData.Instance.lastLevelUnlocked, 50000);
					UserData.Instance.SetLevelStars(UserData.Instance.lastLevelUnlocked, 3);
					UserData.Instance.lastLevelUnlocked++;
				}
				else
				{
					UserData.Instance.lastLevelUnlocked++;
				}
				UserData.Instance.chapterRewardLastLevel = UserData.Instance.lastLevelUnlocked;
			}
			UserData.Instance.Save(true);

		}
		StartClosing();
	}
	
	/// <summary>
	/// Appends a digit: level becomes level*10 + number, so pressing 1 then 2 gives 12. While level
	/// is 0, pressing 0 keeps it at 0 and the display shows a bar.
	/// </summary>
	public void EnterNumber(int number)
	{
		if(level < 10)
		{
			if(level == 0)
			{
				level = number;
			}
			else
			{
				level = level * 10 + number;
			}
			if(level != 0)
			{
				levelText.text = level.ToString();
			}
			else
			{
				levelText.text = "|";
			}
		}
		else
		{
			level = level * 10 + number;
			if(level != 0)
			{
				levelText.text = level.ToString();
			}
			else
			{
				levelText.text = "|";
			}
		}
	}
}
