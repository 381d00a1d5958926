using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's power-ups: owned counts (kept in the save through UserData), the companion
/// power-ups offered before a level and the one picked, the in-board menu, the continue power-up
/// (moves or time) used after a lost level, and the board buttons and icons of each kind.
/// </summary>
public class PowerupManager
{
    public const Powerup.Types POWERUP_ADD_MOVES = Powerup.Types.AddMoves;
    public const Powerup.Types POWERUP_ADD_TIME = Powerup.Types.AddTime;

    /// <summary>
    /// What one continue power-up gives, as the ExtraMoves and ExtraTime buttons do.
    /// </summary>
    private const int EXTRA_MOVES = 5;
    private const float EXTRA_TIME_SECONDS = 16f;

    /// <summary>
    /// Resources folders of the board button prefabs (named after their UIPowerup class) and of the
    /// icons (named after the power-up kind).
    /// </summary>
    private const string PREFAB_FOLDER = "Powerups/";
    private const string ICON_FOLDER = "Powerups/Icons/";

    /// <summary>
    /// The companions' power-ups: Cinderella's friends and the Prince's. The fairy godmother plays
    /// with Cinderella's.
    /// </summary>
    private static readonly Powerup.Types[] cinderellaTypes =
    {
        Powerup.Types.Gus, Powerup.Types.Jacqueline, Powerup.Types.Matilda, Powerup.Types.Teddy
    };

    private static readonly Powerup.Types[] princeTypes =
    {
        Powerup.Types.Sword, Powerup.Types.CoatOfArms, Powerup.Types.Arrows, Powerup.Types.Pumpkin
    };

    /// <summary>
    /// Entries per companion in the selectable list.
    /// </summary>
    private const int GROUP_SIZE = 4;

    /// <summary>
    /// Power-ups the in-board menu always holds, before the picked companion power-up, which takes
    /// the last slot.
    /// </summary>
    private static readonly Powerup.Types[] boardTypes =
    {
        Powerup.Types.WishMagicTile, Powerup.Types.ButterflyTile
    };

    private const int MAX_VISIBLE = 3;

    /// <summary>
    /// The Prince's character name when the level names none of its own.
    /// </summary>
    private const string PRINCE_CHARACTER = "Prince";

    private static PowerupManager instance;

    public static PowerupManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new PowerupManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// The companion power-up picked for the level, if any.
    /// </summary>
    private bool hasSelection;
    private Powerup.Types selectedPowerup;

    #region Counts

    public int GetPowerupCount(Powerup.Types type)
    {
        return UserData.Instance.GetPowerupCount(type);
    }

    public void AddPowerup(Powerup.Types type, int count)
    {
        UserData.Instance.SetPowerupCount(type, UserData.Instance.GetPowerupCount(type) + count);
    }

    /// <summary>
    /// Takes one away, never below zero.
    /// </summary>
    public void RemovePowerup(Powerup.Types type)
    {
        int count = UserData.Instance.GetPowerupCount(type);
        if (count > 0)
        {
            UserData.Instance.SetPowerupCount(type, count - 1);
        }
    }

    private Powerup Make(Powerup.Types type)
    {
        Powerup powerup = new Powerup();
        powerup.Type = type;
        powerup.Count = GetPowerupCount(type);
        return powerup;
    }

    #endregion

    #region Selection

    /// <summary>
    /// The companion power-ups, each with its owned count. Entries 0 to 3 belong to the companion
    /// playing the current level (LevelManager.OverrideCharacter), entries 4 to 7 to the other one;
    /// with Cinderella or the fairy godmother, Cinderella's friends come first, so the first group
    /// stands for companion button 0 and the second for the Prince's button 1. An entry is null
    /// when that kind has no board button, so it cannot be offered.
    /// </summary>
    public List<Powerup> GetSelectablePowerups()
    {
        List<Powerup> list = new List<Powerup>();
        foreach (Powerup.Types type in SelectableOrder())
        {
            list.Add(GetPowerupType(type) != null ? Make(type) : null);
        }
        return list;
    }

    /// <summary>
    /// Index in the selectable list of the power-up the level's current tutorial step forces, or
    /// -1.
    /// </summary>
    public int GetEnforcedPowerupSelection()
    {
        LevelData level = LevelManager.GetCurrentLevel();
        if (level == null)
        {
            return -1;
        }
        TutorialStepData step = level.CurrentTutorialData();
        if (step == null || !step.forcePowerup)
        {
            return -1;
        }
        return IndexOf(step.forcePowerupType);
    }

    /// <summary>
    /// Index in the selectable list of the current companion's power-up to pick first: the one
    /// picked last, while some are still owned, otherwise the first owned one; -1 when the
    /// companion owns none.
    /// </summary>
    public int GetPreferedPowerupSelection()
    {
        List<Powerup> list = GetSelectablePowerups();
        if (hasSelection)
        {
            int last = IndexOf(selectedPowerup);
            if (last != -1 && last < GROUP_SIZE && list[last].Count > 0)
            {
                return last;
            }
        }
        for (int i = 0; i < GROUP_SIZE && i < list.Count; i++)
        {
            if (list[i] != null && list[i].Count > 0)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Picks the companion power-up that the in-board menu offers in its last slot.
    /// </summary>
    public void SetSelectedPowerup(Powerup.Types type)
    {
        selectedPowerup = type;
        hasSelection = true;
    }

    /// <summary>
    /// The in-board menu, at most three: the wish-magic wand, the butterfly and the picked companion
    /// power-up, each with its owned count.
    /// </summary>
    public List<Powerup> GetVisiblePowerups()
    {
        List<Powerup> list = new List<Powerup>();
        foreach (Powerup.Types type in boardTypes)
        {
            list.Add(Make(type));
        }
        if (hasSelection && Array.IndexOf(boardTypes, selectedPowerup) == -1 && GetPowerupType(selectedPowerup) != null && list.Count < MAX_VISIBLE)
        {
            list.Add(Make(selectedPowerup));
        }
        return list;
    }

    /// <summary>
    /// Index of a kind in the selectable list, or -1 when it is not offered there.
    /// </summary>
    private int IndexOf(Powerup.Types type)
    {
        int index = Array.IndexOf(SelectableOrder(), type);
        if (index == -1 || GetPowerupType(type) == null)
        {
            return -1;
        }
        return index;
    }

    /// <summary>
    /// The selectable kinds in list order: the current companion's group first.
    /// </summary>
    private static Powerup.Types[] SelectableOrder()
    {
        Powerup.Types[] first = IsPrincePlaying() ? princeTypes : cinderellaTypes;
        Powerup.Types[] second = IsPrincePlaying() ? cinderellaTypes : princeTypes;
        Powerup.Types[] order = new Powerup.Types[first.Length + second.Length];
        first.CopyTo(order, 0);
        second.CopyTo(order, first.Length);
        return order;
    }

    /// <summary>
    /// True when the Prince (the level's own Prince character, or "Prince" by default) plays the
    /// current level.
    /// </summary>
    private static bool IsPrincePlaying()
    {
        LevelData level = LevelManager.GetCurrentLevel();
        if (level == null || string.IsNullOrEmpty(level.characterIndex))
        {
            return false;
        }
        string prince = string.IsNullOrEmpty(level.princeCharacterIndex) ? PRINCE_CHARACTER : level.princeCharacterIndex;
        return level.characterIndex == prince;
    }

    #endregion

    #region Continue after a lost level

    /// <summary>
    /// The power-up that continues the current level: extra time on a timed level, extra moves
    /// otherwise, with the owned count.
    /// </summary>
    public Powerup GetLoseConditionPowerup()
    {
        LevelData level = LevelManager.GetCurrentLevel();
        bool timed = level != null && level.loseConditionTime != null && level.loseConditionTime.Active;
        return Make(timed ? POWERUP_ADD_TIME : POWERUP_ADD_MOVES);
    }

    /// <summary>
    /// Spends one continue power-up (none when free) and gives the level on the board 5 more moves
    /// or 16 more seconds, then takes back its failure so play goes on. Does nothing when no level
    /// is on the board, or when one is owed but none is owned.
    /// </summary>
    public void UseActivePowerup(bool free)
    {
        GameObject board = GameObject.Find("Board");
        ConnectGame game = board != null ? board.GetComponent<ConnectGame>() : null;
        if (game == null || game.levelData == null)
        {
            return;
        }
        Powerup powerup = GetLoseConditionPowerup();
        if (!free)
        {
            if (powerup.Count <= 0)
            {
                return;
            }
            RemovePowerup(powerup.Type);
        }
        if (powerup.Type == POWERUP_ADD_TIME)
        {
            game.levelData.loseConditionTime.AddAmount(EXTRA_TIME_SECONDS);
        }
        else
        {
            game.levelData.loseConditionMoves.AddAmount(EXTRA_MOVES);
        }
        game.UndoLevelFailed();
    }

    /// <summary>
    /// True while the player holds extra-time power-ups, which are no longer sold as such and get
    /// turned into extra moves.
    /// </summary>
    public bool HasClocks()
    {
        return GetPowerupCount(POWERUP_ADD_TIME) > 0;
    }

    /// <summary>
    /// Turns every extra-time power-up into an extra-moves one.
    /// </summary>
    public void ConvertClocksToMoves()
    {
        int clocks = GetPowerupCount(POWERUP_ADD_TIME);
        if (clocks <= 0)
        {
            return;
        }
        UserData.Instance.SetPowerupCount(POWERUP_ADD_TIME, 0);
        AddPowerup(POWERUP_ADD_MOVES, clocks);
    }

    #endregion

    #region Kinds, prefabs and icons

    /// <summary>
    /// The kind named by level data or store text: a Powerup.Types name (any case), a board button
    /// name (Mathilda, WishMagic, Butterfly, ExtraMoves, ExtraTime) or a store item name (Mouse,
    /// Wand, Butterfly, Moves, Time). Powerup.Types.Count when the name is unknown.
    /// </summary>
    public Powerup.Types GetTypeByString(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return Powerup.Types.Count;
        }
        name = name.Trim();
        switch (name.ToLowerInvariant())
        {
            case "mouse":
                return Powerup.Types.Gus;
            case "mathilda":
                return Powerup.Types.Matilda;
            case "wand":
            case "wishmagic":
                return Powerup.Types.WishMagicTile;
            case "butterfly":
                return Powerup.Types.ButterflyTile;
            case "moves":
            case "extramoves":
                return Powerup.Types.AddMoves;
            case "time":
            case "extratime":
                return Powerup.Types.AddTime;
        }
        Powerup.Types type;
        if (!char.IsDigit(name[0]) && Enum.TryParse(name, true, out type) && type != Powerup.Types.Count)
        {
            return type;
        }
        return Powerup.Types.Count;
    }

    /// <summary>
    /// Name of the UIPowerup subclass that runs a kind on the board (also its prefab's name), or
    /// null when the kind has no board button.
    /// </summary>
    public string GetPowerupType(Powerup.Types type)
    {
        switch (type)
        {
            case Powerup.Types.AddMoves:
                return "ExtraMoves";
            case Powerup.Types.AddTime:
                return "ExtraTime";
            case Powerup.Types.Gus:
                return "Gus";
            case Powerup.Types.Jacqueline:
                return "Jacqueline";
            case Powerup.Types.Matilda:
                return "Mathilda";
            case Powerup.Types.Teddy:
                return "Teddy";
            case Powerup.Types.WishMagicTile:
                return "WishMagic";
            case Powerup.Types.ButterflyTile:
                return "Butterfly";
            case Powerup.Types.Sword:
                return "Sword";
            case Powerup.Types.Pumpkin:
                return "Pumpkin";
        }
        return null;
    }

    /// <summary>
    /// The board button prefab carrying the named UIPowerup subclass, or null.
    /// </summary>
    public GameObject GetPowerupPrefab(string powerupType)
    {
        if (string.IsNullOrEmpty(powerupType))
        {
            return null;
        }
        return Resources.Load<GameObject>(PREFAB_FOLDER + powerupType);
    }

    /// <summary>
    /// The icon of a kind, or null for an unknown one.
    /// </summary>
    public Sprite GetPowerupSprite(Powerup.Types type)
    {
        if (type == Powerup.Types.Count)
        {
            return null;
        }
        return Resources.Load<Sprite>(ICON_FOLDER + type);
    }

    #endregion
}
