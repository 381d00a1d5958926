using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// One step of a level's ordered goals: its tile goal must be met before the next deed counts.
/// </summary>
public class Deed
{
	public WinConditionTiles winConditionsTile;

	public Deed(WinConditionTiles condition)
	{
		winConditionsTile = condition;
	}
}

/// <summary>
/// The level being played: its rules as read from the level file (goals, lose condition, star
/// scores, characters, tutorial steps) and its live state (score, stars, deed and tutorial
/// progress). The map reads it before the game scene opens, and the board keeps playing the same
/// instance.
///
/// Level file: a tile-map style XML document, read with XmlUtil.
///   &lt;map&gt;&lt;properties&gt; with &lt;property name=".." value=".."/&gt; entries:
///     title, moves or time (seconds), stars ("1000;2000;3000"), targetScore (default: first
///     star), character, cindyCharacter, princeCharacter, forceCharacter (-1 none),
///     selectCharacters, goals and deeds ("Type,Colour,Amount;..." with a board object type name
///     and a TileColors name), lasso, wishMagic, spreadSlots, powerupRewards (one power-up name
///     per star count 0-3), mysteryChances (percent per MysteryTile.SpawnList entry), rateLevel.
///   then one &lt;layer name="tutorial" width=".." height=".."&gt; per tutorial step, in order, with
///     its own properties (text, mask, needsMagicShape, forcePowerup with a Powerup.Types name,
///     skipByTap, rainbow, forceChangePowerUp, forceChangePowerUp1, forceChangePowerUp2) and a
///     &lt;data encoding="csv"&gt; grid of the cell values TutorialStepData reads, row by row.
/// The board: the map's width and height are its columns and rows; the properties
///   startActiveRows (default 0) and activeRows (default the rows below it) give the rows in play,
///   and spawn is TileSpawner's rule string, one rule per column. The layers "tiles", "slots",
///   "effects" and "fragments" are csv grids of tile-map cell values: 0 for an empty cell, else
///   the tileset id plus one, with the flip bits on top (ConnectGame reads the ids). Without a
///   slots layer every cell has a plain slot; without a tiles layer every slot starts with a
///   tile drawn from its column's spawn rule.
/// </summary>
public class LevelData
{
	public const string DEFAULT_CHARACTER = "Poor2";

	public string levelTitle = string.Empty;
	public int targetScore;
	public int[] starMilestones = new int[3];
	public int totalScore;
	public int numStars;
	public string[] powerupRewards = new string[0];

	public string characterIndex = DEFAULT_CHARACTER;
	public string cindyCharacterIndex = string.Empty;
	public string princeCharacterIndex = string.Empty;
	public int forceCharacterIndex = -1;
	public bool canSelectCharacters;

	public List<WinConditionTiles> winConditionsTiles = new List<WinConditionTiles>();
	public WinConditionScore winConditionScore;
	public WinConditionLasso winConditionLasso;
	public WinConditionWishMagic winConditionWishMagic;
	public WinConditionSpreadableSlot winConditionSpreadableSlot;
	public LoseConditionMoves loseConditionMoves = new LoseConditionMoves();
	public LoseConditionTime loseConditionTime = new LoseConditionTime();

	public int currentDeed;
	protected List<Deed> deeds = new List<Deed>();

	/// <summary>
	/// Progress of a walking goal (prince rows, stag path cells), set by the board and the HUD.
	/// </summary>
	public int target;
	public int completed;

	public int generatedLinePowerup;
	public int generatedCrossPowerup;
	public int generatedColorBombPowerup;

	/// <summary>
	/// Percent chance of each MysteryTile.SpawnList entry, in that order.
	/// </summary>
	public int[] mysteryTileChances = new int[(int)MysteryTile.SpawnList.Last];

	/// <summary>
	/// The rate-the-app prompt may follow this level.
	/// </summary>
	public bool isRateLevel;

	public string fileName;
	public int rows;
	public int cols;
	public int startActiveRows;
	public int activeRows;
	public string spawnRule = string.Empty;
	/// <summary>
	/// Cell values of the board layers, [row, col]; null for a layer the file does not have.
	/// </summary>
	public uint[,] tileLayer;
	public uint[,] slotLayer;
	public uint[,] effectLayer;
	public uint[,] fragmentLayer;

	protected List<TutorialStepData> tutorialSteps = new List<TutorialStepData>();
	protected int currentTutorialStep;

	/// <summary>
	/// Stars earned so far, as last set by the HUD (0 to 3).
	/// </summary>
	public int NumStars()
	{
		return numStars;
	}

	/// <summary>
	/// True when every goal the level has is met: all tile goals, all deeds, and the loop,
	/// wish-magic and spread-slot goals when present. The score goal decides only for a level
	/// that has no other goal.
	/// </summary>
	public bool CheckWinCondition()
	{
		bool hasGoal = false;
		foreach (WinConditionTiles condition in winConditionsTiles)
		{
			hasGoal = true;
			if (!condition.IsComplete())
			{
				return false;
			}
		}
		foreach (Deed deed in deeds)
		{
			hasGoal = true;
			if (!deed.winConditionsTile.IsComplete())
			{
				return false;
			}
		}
		WinCondition[] others = { winConditionLasso, winConditionWishMagic, winConditionSpreadableSlot };
		foreach (WinCondition condition in others)
		{
			if (condition != null)
			{
				hasGoal = true;
				if (!condition.IsComplete())
				{
					return false;
				}
			}
		}
		return hasGoal || winConditionScore.IsComplete();
	}

	public int NumDeeds()
	{
		return deeds.Count;
	}

	public Deed GetDeed(int index)
	{
		return deeds[index];
	}

	/// <summary>
	/// The deed whose goal counts now, or null once all are done.
	/// </summary>
	public Deed CurrentDeed()
	{
		return currentDeed < deeds.Count ? deeds[currentDeed] : null;
	}

	public int NumTutorialSteps()
	{
		return tutorialSteps.Count;
	}

	/// <summary>
	/// The tutorial step being shown, or null when there is none left.
	/// </summary>
	public TutorialStepData CurrentTutorialData()
	{
		return currentTutorialStep < tutorialSteps.Count ? tutorialSteps[currentTutorialStep] : null;
	}

	/// <summary>
	/// Moves to the next tutorial step; false when the tutorial is over.
	/// </summary>
	public bool NextTutorialStep()
	{
		if (currentTutorialStep < tutorialSteps.Count)
		{
			currentTutorialStep++;
		}
		return currentTutorialStep < tutorialSteps.Count;
	}

	/// <summary>
	/// Builds a level from the text of a level file (format in the class summary). fileName is
	/// only used in error messages.
	/// </summary>
	public static LevelData Parse(string xml, string fileName)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);
		XmlNode map = XmlUtil.GetXMLNode(doc, "map");
		if (map == null)
		{
			Debug.LogError("[" + fileName + "] level file has no map node");
			return null;
		}

		LevelData level = new LevelData();
		level.fileName = fileName;
		level.cols = int.Parse(GetAttribute(map, "width"));
		level.rows = int.Parse(GetAttribute(map, "height"));
		XmlNode properties = XmlUtil.GetXMLNode(map, "properties");
		if (properties != null)
		{
			level.ReadProperties(properties, fileName);
		}
		if (level.winConditionScore == null)
		{
			level.winConditionScore = new WinConditionScore(level.targetScore);
		}
		foreach (XmlNode node in map.ChildNodes)
		{
			if (node.Name != "layer")
			{
				continue;
			}
			switch (GetAttribute(node, "name"))
			{
			case "tutorial":
				level.tutorialSteps.Add(ReadTutorialStep(node, fileName));
				break;
			case "tiles":
				level.tileLayer = ReadLayerData(node, fileName);
				break;
			case "slots":
				level.slotLayer = ReadLayerData(node, fileName);
				break;
			case "effects":
				level.effectLayer = ReadLayerData(node, fileName);
				break;
			case "fragments":
				level.fragmentLayer = ReadLayerData(node, fileName);
				break;
			}
		}
		return level;
	}

	protected void ReadProperties(XmlNode properties, string fileName)
	{
		levelTitle = GetString(properties, "title", levelTitle);
		startActiveRows = GetInt(properties, "startActiveRows", 0);
		activeRows = GetInt(properties, "activeRows", rows - startActiveRows);
		spawnRule = GetString(properties, "spawn", spawnRule);

		int moves = GetInt(properties, "moves", -1);
		if (moves >= 0)
		{
			loseConditionMoves.Init(moves);
		}
		int time = GetInt(properties, "time", -1);
		if (time >= 0)
		{
			loseConditionTime.Init(time);
		}

		int[] stars = GetInts(properties, "stars");
		if (stars != null)
		{
			starMilestones = stars;
		}
		targetScore = GetInt(properties, "targetScore", starMilestones.Length > 0 ? starMilestones[0] : 0);
		winConditionScore = new WinConditionScore(targetScore);

		characterIndex = GetString(properties, "character", characterIndex);
		cindyCharacterIndex = GetString(properties, "cindyCharacter", cindyCharacterIndex);
		princeCharacterIndex = GetString(properties, "princeCharacter", princeCharacterIndex);
		forceCharacterIndex = GetInt(properties, "forceCharacter", forceCharacterIndex);
		canSelectCharacters = GetBool(properties, "selectCharacters", false);

		winConditionsTiles = ReadTileGoals(properties, "goals", fileName);
		foreach (WinConditionTiles condition in ReadTileGoals(properties, "deeds", fileName))
		{
			deeds.Add(new Deed(condition));
		}
		int lasso = GetInt(properties, "lasso", -1);
		if (lasso >= 0)
		{
			winConditionLasso = new WinConditionLasso(lasso);
		}
		int wishMagic = GetInt(properties, "wishMagic", -1);
		if (wishMagic >= 0)
		{
			winConditionWishMagic = new WinConditionWishMagic(wishMagic);
		}
		int spreadSlots = GetInt(properties, "spreadSlots", -1);
		if (spreadSlots >= 0)
		{
			winConditionSpreadableSlot = new WinConditionSpreadableSlot(spreadSlots);
		}

		XmlNode rewards = XmlUtil.GetXMLNodeWithName(properties, "powerupRewards");
		if (rewards != null)
		{
			powerupRewards = XmlUtil.GetXMLNodeValues(rewards);
		}
		int[] chances = GetInts(properties, "mysteryChances");
		if (chances != null)
		{
			for (int i = 0; i < chances.Length && i < mysteryTileChances.Length; i++)
			{
				mysteryTileChances[i] = chances[i];
			}
		}
		isRateLevel = GetBool(properties, "rateLevel", false);
	}

	/// <summary>
	/// Entries that name no board object type are reported and skipped.
	/// </summary>
	protected static List<WinConditionTiles> ReadTileGoals(XmlNode properties, string name, string fileName)
	{
		List<WinConditionTiles> goals = new List<WinConditionTiles>();
		XmlNode node = XmlUtil.GetXMLNodeWithName(properties, name);
		string[] entries = node != null ? XmlUtil.GetXMLNodeValues(node) : null;
		if (entries == null)
		{
			return goals;
		}
		foreach (string entry in entries)
		{
			string[] parts = entry.Split(',');
			Type type = parts.Length == 3 ? typeof(BoardObject).Assembly.GetType(parts[0].Trim()) : null;
			if (type == null || !typeof(BoardObject).IsAssignableFrom(type))
			{
				Debug.LogError("[" + fileName + "] bad " + name + " entry: " + entry);
				continue;
			}
			TileColors color = (TileColors)Enum.Parse(typeof(TileColors), parts[1].Trim(), true);
			goals.Add(new WinConditionTiles(type, color, int.Parse(parts[2].Trim())));
		}
		return goals;
	}

	protected static TutorialStepData ReadTutorialStep(XmlNode layer, string fileName)
	{
		TutorialStepData step = new TutorialStepData();
		XmlNode properties = XmlUtil.GetXMLNode(layer, "properties");
		if (properties != null)
		{
			step.text = GetString(properties, "text", string.Empty);
			step.mask = GetInt(properties, "mask", -1);
			step.needsMagicShape = GetBool(properties, "needsMagicShape", false);
			string forced = GetString(properties, "forcePowerup", null);
			if (!string.IsNullOrEmpty(forced))
			{
				step.forcePowerup = true;
				step.forcePowerupType = (Powerup.Types)Enum.Parse(typeof(Powerup.Types), forced, true);
			}
			step.skipByTap = GetBool(properties, "skipByTap", false);
			step.rainbow = GetBool(properties, "rainbow", false);
			step.forceChangePowerUp = GetBool(properties, "forceChangePowerUp", false);
			step.forceChangePowerUp1 = GetBool(properties, "forceChangePowerUp1", false);
			step.forceChangePowerUp2 = GetBool(properties, "forceChangePowerUp2", false);
		}

		step.layerData = ReadLayerData(layer, fileName);
		return step;
	}

	/// <summary>
	/// The layer's csv cells as [row, col], row by row.
	/// </summary>
	protected static uint[,] ReadLayerData(XmlNode layer, string fileName)
	{
		int width = int.Parse(GetAttribute(layer, "width"));
		int height = int.Parse(GetAttribute(layer, "height"));
		uint[,] cells = new uint[height, width];
		XmlNode data = XmlUtil.GetXMLNode(layer, "data");
		string[] values = data != null ? data.InnerText.Split(new char[] { ',', ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
		if (values.Length != width * height)
		{
			Debug.LogError("[" + fileName + "] layer " + GetAttribute(layer, "name") + " has " + values.Length + " cells, expected " + width * height);
		}
		for (int i = 0; i < values.Length && i < width * height; i++)
		{
			cells[i / width, i % width] = uint.Parse(values[i]);
		}
		return cells;
	}

	protected static string GetAttribute(XmlNode node, string name)
	{
		XmlNode attribute = node.Attributes != null ? node.Attributes.GetNamedItem(name) : null;
		return attribute != null ? attribute.InnerText : null;
	}

	protected static string GetString(XmlNode properties, string name, string fallback)
	{
		XmlNode property = XmlUtil.GetXMLNodeWithName(properties, name);
		string value = property != null ? GetAttribute(property, "value") : null;
		return value != null ? value : fallback;
	}

	protected static int GetInt(XmlNode properties, string name, int fallback)
	{
		string value = GetString(properties, name, null);
		return value != null ? int.Parse(value) : fallback;
	}

	protected static bool GetBool(XmlNode properties, string name, bool fallback)
	{
		string value = GetString(properties, name, null);
		return value != null ? bool.Parse(value) : fallback;
	}

	protected static int[] GetInts(XmlNode properties, string name)
	{
		XmlNode property = XmlUtil.GetXMLNodeWithName(properties, name);
		string[] values = property != null ? XmlUtil.GetXMLNodeValues(property) : null;
		return values != null ? Array.ConvertAll(values, v => int.Parse(v.Trim())) : null;
	}
}
