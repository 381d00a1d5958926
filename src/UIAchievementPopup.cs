using UnityEngine;

/// <summary>
/// Achievement toast of the game-services layer. Its Achievement ids are what the game passes to
/// GPGManager.UpdateLocalAchievement to advance a local achievement.
/// </summary>
public class UIAchievementPopup : MonoBehaviour
{
	public enum Achievement
	{
		/// <summary>
		/// Advanced by one each time the map unlocks levels (LevelList.PopulateLevelList).
		/// </summary>
		UNLOCK_LEVELS = 0,

		/// <summary>
		/// Advanced together with UNLOCK_LEVELS when the map is rebuilt after progress.
		/// </summary>
		STAR_COLLECTOR = 1,

		/// <summary>
		/// Advanced when an egg hatches into a colour bomb.
		/// </summary>
		COLOR_BOMB_MAKER = 5,
	}
}
