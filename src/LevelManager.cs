using UnityEngine;
using System.IO;

/// <summary>
/// Holds the level chosen on the map. SetCurrentLevel reads and parses its file at once, so the
/// pre-level window can show the goals before the game scene opens. Level n is the file
/// "levels/level&lt;n&gt;.xml": the downloaded levels package is tried first, then the copy built
/// into Resources.
/// </summary>
public static class LevelManager
{
	/// <summary>
	/// Which map the level was chosen from.
	/// </summary>
	public enum LevelTypes
	{
		Normal,
		EndlessSaga
	}

	/// <summary>
	/// The character that turns a level into a fairy godmother (FGM) level.
	/// </summary>
	public const string FGM_CHARACTER = "FairyGodMother";

	private const string LEVEL_PATH = "levels/level";

	private static LevelData currentLevel;
	private static int currentLevelIndex;
	private static LevelTypes currentLevelType;

	/// <summary>
	/// Null until a level has been set, or when its file could not be read.
	/// </summary>
	public static LevelData GetCurrentLevel()
	{
		return currentLevel;
	}

	public static void SetCurrentLevel(int level, LevelTypes type)
	{
		currentLevelIndex = level;
		currentLevelType = type;
		currentLevel = LoadLevel(level);
	}

	/// <summary>
	/// Reads the current level again from its file, for a fresh start of the same level, and
	/// keeps the character chosen for it.
	/// </summary>
	public static void ReloadCurrentLevel()
	{
		string character = currentLevel != null ? currentLevel.characterIndex : null;
		SetCurrentLevel(currentLevelIndex, currentLevelType);
		if (character != null)
		{
			OverrideCharacter(character);
		}
	}

	/// <summary>
	/// The 1-based number of the current level.
	/// </summary>
	public static int CurrentLevelIndex()
	{
		return currentLevelIndex;
	}

	/// <summary>
	/// True when the fairy godmother was chosen to play the current level: it then has its own
	/// score table and rewards a power-up instead of stars.
	/// </summary>
	public static bool CurrentLevelIsFGM()
	{
		return currentLevel != null && currentLevel.characterIndex == FGM_CHARACTER;
	}

	/// <summary>
	/// Sets the character that plays the current level.
	/// </summary>
	public static void OverrideCharacter(string character)
	{
		if (currentLevel != null)
		{
			currentLevel.characterIndex = character;
		}
	}

	public static bool LevelExists(int level)
	{
		return ReadLevelText(level) != null;
	}

	/// <summary>
	/// Whether the level's file marks it as one after which the rate-the-app prompt may show.
	/// </summary>
	public static bool IsRateLevel(int level)
	{
		string text = ReadLevelText(level);
		LevelData data = text != null ? LevelData.Parse(text, LEVEL_PATH + level) : null;
		return data != null && data.isRateLevel;
	}

	private static LevelData LoadLevel(int level)
	{
		string text = ReadLevelText(level);
		if (text == null)
		{
			Debug.LogError("LevelManager: no file for level " + level);
			return null;
		}
		return LevelData.Parse(text, LEVEL_PATH + level);
	}

	/// <summary>
	/// An empty path from the levels package means no downloaded copy, so the built-in resource
	/// is used. Null when neither exists.
	/// </summary>
	private static string ReadLevelText(int level)
	{
		string name = LEVEL_PATH + level;
		string path = OnlineContentServerManager.Instance.levelsServerManager.GetFilePath(name + ".xml");
		if (!string.IsNullOrEmpty(path) && File.Exists(path))
		{
			return File.ReadAllText(path);
		}
		TextAsset asset = Resources.Load(name) as TextAsset;
		return asset != null ? asset.text : null;
	}
}
