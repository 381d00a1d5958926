/*
 * Grants two kinds of reward: level rewards from the fixed Rewards table, and chapter star rewards
 * built from the "Rewards" config XML. Level rewards fire when the player reaches the level just
 * past lastLevelUnlocked. Chapter rewards fire when the stars summed over a chapter's level range
 * reach the reward's threshold. Each granted chapter reward is also flagged in PlayerPrefs so it
 * is not given again. AppendRewardsFromConfig must run before the chapter methods; until then
 * chapterRewards is empty and they return null, 0 or false.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

/// <summary>
/// Lazily created singleton holding the fixed level unlock table and the chapter star rewards read
/// from config. A chapter reward once given is also kept in the player preferences.
/// </summary>
public class RewardManager {
	private static RewardManager instance;
	
	public enum RewardType {
		Level,
		Butterfly,
		Chapter,
	}
	
	public enum RewardItem {
		Life,
		MousePowerup,
		TimePowerup,
		MovesPowerup,
		ButterflyPowerup,
		WandPowerup,
		SwordPowerup,
		CoatOfArmsPowerup,
		ArrowsPowerup,
		Dust,
		PumpkinPowerup,
		Count,
	}
	
	/// <summary>
	/// Threshold is a level number for Level rewards and a star count for Chapter rewards. The
	/// chapter, chapter_start_level, chapter_end_level and ball fields are filled only for Chapter
	/// rewards.
	/// </summary>
	public class Reward {
		public RewardType Type;
		public int Threshold;
		public int chapter;
		public int chapter_start_level;
		public int chapter_end_level;
		public bool ball;
		public RewardItem Item;
		public int Count;
		public string TopString;
		public string BotString;
		public bool Unlocked;
	};
	
	/// <summary>
	/// Set by RewardCheck and PowerUpRewardCheck to the reward they last granted, so callers can
	/// read what was given.
	/// </summary>
	public Reward ActiveReward;
	
	/// <summary>
	/// Set before the XML is read, so a later call returns at once even if the first load found
	/// nothing or threw.
	/// </summary>
	private bool rewardsFromConfigWereLoaded = false;
	
	/// <summary>
	/// Entries are in ascending Threshold order. Unlocked lives only in memory, so it starts false
	/// again for each new manager.
	/// </summary>
	public Reward[] Rewards = new Reward[] {
		new Reward() {
			Type = RewardType.Level,
			Threshold = 8,
			Item = RewardItem.MovesPowerup,
			Count = 1,
			TopString = "UNLOCK_PLUS_5_MOVES",
			BotString = "TUTORIAL_ITEM_TOKENS",
			Unlocked = false,
		},
		new Reward() {
			Type = RewardType.Level,
			Threshold = 11,
			Item = RewardItem.WandPowerup,
			Count = 1,
			TopString = "UNLOCK_WAND",
			BotString = "TUTORIAL_ITEM_TOKENS",
			Unlocked = false,
		},
		new Reward() {
			Type = RewardType.Level,
			Threshold = 13,
			Item = RewardItem.ButterflyPowerup,
			Count = 1,
			TopString = "UNLOCK_BUTTERFLY",
			BotString = "TUTORIAL_ITEM_TOKENS",
			Unlocked = false,
		},
		new Reward() {
			Type = RewardType.Level,
			Threshold = 16,
			Item = RewardItem.MousePowerup,
			Count = 1,
			TopString = "UNLOCK_TEDDY",
			BotString = "TUTORIAL_ITEM_MICE",
			Unlocked = false,
		},
		new Reward() {
			Type = RewardType.Level,
			Threshold = 25,
			Item = RewardItem.MousePowerup,
			Count = 1,
			TopString = "UNLOCK_JACQUELINE",
			BotString = "TUTORIAL_ITEM_MICE",
			Unlocked = false,
		},
		new Reward() {
			Type = RewardType.Level,
			Threshold = 27,
			Item = RewardItem.MousePowerup,
			Count = 1,
			TopString = "UNLOCK_MATILDA",
			BotString = "TUTORIAL_ITEM_MICE",
			Unlocked = false,
		},
		new Reward() {
			Type = RewardType.Level,
			Threshold = 29,
			Item = RewardItem.MousePowerup,
			Count = 1,
			TopString = "UNLOCK_GUS",
			BotString = "TUTORIAL_ITEM_MICE",
			Unlocked = false,
		},
		new Reward() {
			Type = RewardType.Level,
			Threshold = 133,
			Item = RewardItem.SwordPowerup,
			Count = 1,
			TopString = "UNLOCK_SWORD",
			BotString = "TUTORIAL_ITEM_TOKENS",
			Unlocked = false,
		},
		new Reward() {
			Type = RewardType.Level,
			Threshold = 163,
			Item = RewardItem.CoatOfArmsPowerup,
			Count = 1,
			TopString = "UNLOCK_COAT_OF_ARMS",
			BotString = "TUTORIAL_ITEM_TOKENS",
			Unlocked = false,
		},
		new Reward() {
			Type = RewardType.Level,
			Threshold = 193,
			Item = RewardItem.ArrowsPowerup,
			Count = 1,
			TopString = "UNLOCK_ARROW",
			BotString = "TUTORIAL_ITEM_TOKENS",
			Unlocked = false,
		},
	};
	
	public List<Reward> chapterRewards = new List<Reward>();
	
	public static RewardManager Instance
	{
		get
		{
			if (instance == null) {
				instance = new RewardManager();
			}
			
			return instance;
		}
	}
	
	/// <summary>
	/// Returns the first entry in list order that matches both chapter and ball flag, or null when
	/// none does.
	/// </summary>
	public Reward getNextChapterReward(int chapter, bool ball = false) {
		for(int i=0; i<chapterRewards.Count; i++) {
			if(chapterRewards[i].chapter == chapter && ball == chapterRewards[i].ball ) {
				return chapterRewards[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Finds the chapter by inclusive level range, checking the ball flag too. With start 1 and end
	/// 20, level 20 maps to that chapter and level 21 does not. The first match wins, and 0 means
	/// no chapter.
	/// </summary>
	public int GetChapter (int level, bool ball = false) {
		for(int i=0; i<chapterRewards.Count; i++) {
			if(level >= chapterRewards[i].chapter_start_level && level <= chapterRewards[i].chapter_end_level && ball == chapterRewards[i].ball) {
				return chapterRewards[i].chapter;
			}
		}
		return 0;
	}
	
	public int GetChapterStars(int chapter, bool ball = false) {
		for(int i=0; i<chapterRewards.Count; i++) {
			if(chapter == chapterRewards[i].chapter && ball == chapterRewards[i].ball) {
				int chapterStars = 0;
				// Chapter levels are counted from 1 but GetLevelStars takes index level_no - 1, so
				// a range of 1..20 sums indexes 0..19.
				for (int level_no = chapterRewards[i].chapter_start_level; level_no <= chapterRewards[i].chapter_end_level; level_no++) {
					chapterStars += UserData.Instance.GetLevelStars(level_no - 1);					
				}
				return chapterStars;
			}
		}
		return 0;
	}
	
	public bool RewardCheck(int chapter = 0, bool ball = false) {		
		for(int i=0; i<chapterRewards.Count; i++) {
			// Key per chapter, ball flag and threshold. For example, chapter 2 on the ball stage
			// with threshold 30 gives "ChapterReward2ball_30".
			string given = "ChapterReward" + chapterRewards[i].chapter + (chapterRewards[i].ball ? "ball" : "") + "_" + chapterRewards[i].Threshold;
			// Both the in-memory flag and the stored flag must be clear. Only the first eligible
			// reward is granted per call, so a caller wanting all of them must call again until
			// false.
			if (!chapterRewards[i].Unlocked && PlayerPrefs.GetInt(given) == 0 && chapterRewards[i].chapter == chapter && ball == chapterRewards[i].ball && chapterRewards[i].Threshold <= GetChapterStars(chapter, ball)) { 
				ActiveReward = chapterRewards[i];
				chapterRewards[i].Unlocked = true;
				// The stored flag is written before the items are handed out. For Dust items
				// ActivateReward adds nothing, so no dust is added here.
				PlayerPrefs.SetInt(given, 1);
				ActivateReward(ActiveReward);							
				return true;			
			}
		}
		return false;			
	}
	
	/// <summary>
	/// Returns a Chapter reward's Count reduced to a quarter when it belongs to a chapter before
	/// the one holding chapterRewardLastLevel and the level stage is the enum's default. Integer
	/// division applies, so a Count of 10 yields 2. Other rewards return Count unchanged.
	/// </summary>
	public int GetRewardCount(Reward r) {		
		if(r.Type == RewardType.Chapter) {
			if (UserData.Instance.chapterRewardLastLevel > 0) {
				// The ball flag for the lookup comes from the current level stage, so the chapter
				// is resolved on that stage's ranges.
				int rewardLastChapter = GetChapter(UserData.Instance.chapterRewardLastLevel, UserData.Instance.GetLevelsStage() == UserData.LevelStage.Ball);
				if (r.chapter < rewardLastChapter && UserData.Instance.GetLevelsStage() == default(UserData.LevelStage)) {
					return r.Count / 4; //give the dust gained consistently, after the tutorial but before this reward change.
				}
				return r.Count;
			}
		}
		return r.Count;
	}
  /// <summary>
  /// Scans from the highest threshold down and grants only the reward whose threshold equals
  /// lastLevelUnlocked + 1. With lastLevelUnlocked at 10, the wand at 11 is granted. Moves and time
  /// rewards are skipped. It marks the reward and sets ActiveReward but does not call
  /// ActivateReward.
  /// </summary>
  public bool PowerUpRewardCheck() {
    for (int i = Rewards.Length - 1; i >= 0; i--) {
			if (!Rewards[i].Unlocked 
				&& Rewards[i].Type == RewardType.Level
				&& Rewards[i].Item != RewardItem.MovesPowerup
				&& Rewards[i].Item != RewardItem.TimePowerup) {
				if(Rewards[i].Threshold == UserData.Instance.lastLevelUnlocked + 1) {
	        ActiveReward = Rewards[i];
	        Rewards[i].Unlocked = true;
	        return true;
				}
      }
    }
    return false;
  }
	
	/// <summary>
	/// Counts every Level entry, including the moves one skipped by PowerUpRewardCheck, against
	/// lastLevelUnlocked. With the table above it returns true once lastLevelUnlocked reaches 193.
	/// </summary>
	public bool GetDidUnlockAllPowerups() {
		int numPower = 0;
		int numPowerUnlocked = 0;
		for (int i = Rewards.Length - 1; i >= 0; i--) {
			if (Rewards[i].Type == RewardType.Level) {
				numPower ++;
				if(Rewards[i].Threshold <= UserData.Instance.lastLevelUnlocked) {
					Debug.Log("[RewardManager.GetUnlockedPowerupsPercent] reward unlocked: " + Rewards[i].TopString);
					numPowerUnlocked ++;
				}
			}
		}
		if(numPowerUnlocked == numPower) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Maps the reward item to a UserData life grant or a PowerupManager powerup of reward.Count.
	/// Dust and Count have no action here.
	/// </summary>
	public void ActivateReward(Reward reward) {
		switch(reward.Item) {
			case RewardItem.Life:
				UserData.Instance.AddLives(reward.Count, true, true);
				break;
			case RewardItem.ButterflyPowerup:
				PowerupManager.Instance.AddPowerup(Powerup.Types.ButterflyTile, reward.Count);
				break;
			case RewardItem.MousePowerup:
				PowerupManager.Instance.AddPowerup(Powerup.Types.Gus, reward.Count);
				break;
			case RewardItem.MovesPowerup:
				PowerupManager.Instance.AddPowerup(Powerup.Types.AddMoves, reward.Count);
				break;
			case RewardItem.TimePowerup:
				PowerupManager.Instance.AddPowerup(Powerup.Types.AddTime, reward.Count);
				break;
			case RewardItem.WandPowerup:
				PowerupManager.Instance.AddPowerup(Powerup.Types.WishMagicTile, reward.Count);
				break;
			case RewardItem.SwordPowerup:
				PowerupManager.Instance.AddPowerup(Powerup.Types.Sword, reward.Count);
				break;
			case RewardItem.CoatOfArmsPowerup:
				PowerupManager.Instance.AddPowerup(Powerup.Types.CoatOfArms, reward.Count);
				break;
			case RewardItem.ArrowsPowerup:
				PowerupManager.Instance.AddPowerup(Powerup.Types.Arrows, reward.Count);
				break;
			case RewardItem.PumpkinPowerup:
				PowerupManager.Instance.AddPowerup(Powerup.Types.Pumpkin, reward.Count);
				break;
			case RewardItem.Dust:
				break;
		}
	}
	/// <summary>
	/// Each child of the root node is expected to carry courage, dust, chapter, start_level,
	/// end_level and ball attributes. Each child becomes one Chapter reward with dust as its item.
	/// </summary>
	public void AppendRewardsFromConfig() {
		if (rewardsFromConfigWereLoaded) {
			return;
		}		
		rewardsFromConfigWereLoaded = true;
		string rewardsXml = MainController.Instance.GetConfigValue("Rewards");
		if (rewardsXml == null || rewardsXml.Length < 1) {
   		 	return;
   		}
		
      	XmlDocument doc = new XmlDocument();
      	// With a null resolver, no external DTDs or entities are fetched while parsing.
      	doc.XmlResolver = null;
      	doc.LoadXml(rewardsXml);
      	// The document's first node is treated as the container of reward entries.
      	XmlNode rootNode = doc.FirstChild;
      	
      	if (rootNode.ChildNodes.Count == 0) {
      		return;
      	}
      	             
    	XmlNodeList RewardNodes = rootNode.ChildNodes;
    	for(int i = 0; i < RewardNodes.Count; i++) {
			XmlNode node = RewardNodes[i];
			XmlNode courage = node.Attributes.GetNamedItem("courage");
			XmlNode dust = node.Attributes.GetNamedItem("dust");
			XmlNode chapter = node.Attributes.GetNamedItem("chapter");
			XmlNode start_level = node.Attributes.GetNamedItem("start_level");
      		XmlNode end_level = node.Attributes.GetNamedItem("end_level");
      		XmlNode ball = node.Attributes.GetNamedItem("ball");			
						
			int courageValue, dustValue, chapterValue, start_levelValue, end_levelValue;
			bool isBall = false;
			// A value that does not parse leaves the field at 0, so such a reward has threshold 0
			// or count 0.
			int.TryParse(courage.InnerText, out courageValue);			
			int.TryParse(dust.InnerText, out dustValue);			
			int.TryParse(chapter.InnerText, out chapterValue);			
			int.TryParse(start_level.InnerText, out start_levelValue);			
			int.TryParse(end_level.InnerText, out end_levelValue);
			// Only the exact lowercase text "true" marks a ball-stage reward; anything else means
			// false.
			if(ball.InnerText == "true") isBall = true;
			Reward r = new Reward();
			{
				r.Type = RewardType.Chapter;
				r.Threshold = courageValue;
				r.Item = RewardItem.Dust;
				r.Count = dustValue;
				r.chapter = chapterValue;
				r.chapter_start_level = start_levelValue;
				r.chapter_end_level = end_levelValue;
				r.ball = isBall;
				r.TopString = "STARS_REWARD_INFO";
				r.BotString = "STORE_FAIRYDUST";
				r.Unlocked = false;
			}
			
			chapterRewards.Add(r);
		}
		
	}
}
