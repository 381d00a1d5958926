using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The start's typed commands, one a line:
///   frames N | seconds S          run N frames, or S seconds of frames
///   tap NAME | tap R,C            pointer down and up at that object's screen point (NAME may be a path a/b),
///                                 or at board cell R,C
///   drag P P ...                  pointer down on the first point, through the others (a frame
///                                 each), then up; a point is a board cell R,C or an object NAME
///   escape                        press the Escape key
///   state                         print the scene, the open windows (top first), lives and dust;
///                                 in a level, the score, moves or time, goals and board;
///                                 on a map, the chapter shown and its levels' stars and locks
///   quit                          end the run
/// Lines starting with # are comments.
/// </summary>
public class Commands
{
    private readonly TextWriter output;

    public Commands(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>Carries out one line; false when the run should end.</summary>
    public bool Run(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        output.WriteLine("> " + line.Trim());
        switch (words[0])
        {
            case "frames":
                HeadlessPlayer.Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
                return true;
            case "seconds":
                HeadlessPlayer.Seconds(float.Parse(words[1], CultureInfo.InvariantCulture));
                return true;
            case "tap":
                Tap(string.Join(" ", words.Skip(1)));
                return true;
            case "drag":
                Drag(words.Skip(1).Select(Point).ToList());
                return true;
            case "escape":
                HeadlessPlayer.Key(KeyCode.Escape);
                HeadlessPlayer.Frames(2);
                return true;
            case "state":
                foreach (string s in State()) output.WriteLine(s);
                return true;
            case "quit":
                return false;
            default:
                output.WriteLine("unknown command: " + words[0]);
                return true;
        }
    }

    public void Tap(string name)
    {
        Vector3 point = Point(name);
        if (!float.IsNaN(point.x)) Press(ScreenPoint(point));
    }

    private static void Press(Vector3 point)
    {
        HeadlessPlayer.PointerDown(point);
        HeadlessPlayer.Frame();
        HeadlessPlayer.PointerUp(point);
        HeadlessPlayer.Frames(2);
    }

    public void Drag(List<Vector3> worldPoints)
    {
        if (worldPoints.Count == 0 || worldPoints.Any(p => float.IsNaN(p.x))) return;
        HeadlessPlayer.PointerDown(ScreenPoint(worldPoints[0]));
        HeadlessPlayer.Frame();
        foreach (Vector3 p in worldPoints.Skip(1))
        {
            HeadlessPlayer.PointerMove(ScreenPoint(p));
            HeadlessPlayer.Frame();
        }
        HeadlessPlayer.PointerUp(ScreenPoint(worldPoints[worldPoints.Count - 1]));
        HeadlessPlayer.Frames(2);
    }

    /// <summary>An active object by name or path; of several, the one nearest the camera (the top window's).</summary>
    public static GameObject Find(string name)
    {
        string[] path = name.Split('/');
        return UnityEngine.Object.FindObjectsOfType<Transform>()
            .Where(t => Matches(t, path))
            .OrderBy(t => t.position.z)
            .Select(t => t.gameObject)
            .FirstOrDefault();
    }

    private static bool Matches(Transform t, string[] path)
    {
        for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
            if (t == null || t.name != path[i]) return false;
        return true;
    }

    private static Vector3 Center(GameObject go)
    {
        Collider2D collider = go.GetComponent<Collider2D>();
        if (collider != null) return collider.bounds.center;
        return go.transform.position;
    }

    private static Vector3 ScreenPoint(Vector3 world)
    {
        Vector3 s = Camera.main.WorldToScreenPoint(world);
        return new Vector3(s.x, s.y, 0f);
    }

    /// <summary>A board cell "row,col", or else the centre of the object of that name.</summary>
    private Vector3 Point(string word)
    {
        if (System.Text.RegularExpressions.Regex.IsMatch(word, @"^\d+,\d+$")) return Cell(word);
        GameObject target = Find(word);
        if (target != null) return Center(target);
        output.WriteLine("no active object named " + word);
        return new Vector3(float.NaN, 0f, 0f);
    }

    /// <summary>The world point of board cell "row,col", through the board the game has in play.</summary>
    private Vector3 Cell(string rowCol)
    {
        string[] rc = rowCol.Split(',');
        int row = int.Parse(rc[0], CultureInfo.InvariantCulture), col = int.Parse(rc[1], CultureInfo.InvariantCulture);
        ConnectGame game = Game();
        if (game == null)
        {
            output.WriteLine("no board in play");
            return new Vector3(float.NaN, 0f, 0f);
        }
        return game.tileRoot.TransformPoint(game.board.GetLocalPos(row, col, 0f));
    }

    public IEnumerable<string> State()
    {
        yield return "scene: " + HeadlessPlayer.ActiveScene;
        string requested = HeadlessPlayer.RequestedScene;
        if (requested != null && requested != HeadlessPlayer.ActiveScene)
            yield return "requested scene: " + requested + (Scenes.All.Any(s => s.Key == requested) ? "" : " (not in this build)");
        yield return "windows: " + string.Join(", ", Windows());
        ConnectGame game = Game();
        if (game != null) foreach (string s in BoardState(game)) yield return s;
        SagaScreenBase map = UnityEngine.Object.FindObjectsOfType<SagaScreenBase>().FirstOrDefault(m => m.IsSagaEnabled());
        if (map != null) foreach (string s in MapState(map)) yield return s;
        yield return "lives: " + UserData.Instance.GetLives() + ", dust: " + UserData.Instance.GetFairyDust() + ", power-ups: " +
            string.Join(" ", Enum.GetValues(typeof(Powerup.Types)).Cast<Powerup.Types>().Where(t => t != Powerup.Types.Count && UserData.Instance.GetPowerupCount(t) > 0)
                .Select(t => t + " " + UserData.Instance.GetPowerupCount(t)).DefaultIfEmpty("none"));
        yield return "time: " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + "s, frame " + Time.frameCount;
    }

    /// <summary>The game of the level scene, once its board is built.</summary>
    public static ConnectGame Game()
    {
        GameObject boardObject = GameObject.Find("Board");
        ConnectGame game = boardObject != null ? boardObject.GetComponent<ConnectGame>() : null;
        return game != null && game.board != null ? game : null;
    }

    /// <summary>
    /// The level: score, stars, moves or time, what is saved for it, goals, then the active rows of the board, each after its row number, a letter a cell:
    /// the colour's initial for a plain tile (lower case for a special tile of that colour, or one carrying an effect),
    /// TileLetters for the other tiles, '.' for an empty cell and ' ' where there is no cell.
    /// </summary>
    public static IEnumerable<string> BoardState(ConnectGame game)
    {
        LevelData level = game.levelData;
        string left = level.loseConditionMoves.Active ? "moves: " + level.loseConditionMoves.GetAmountRemaining()
            : level.loseConditionTime.Active ? "time: " + level.loseConditionTime.GetAmountRemaining() + "s" : "no limit";
        int index = LevelManager.CurrentLevelIndex() - 1;
        UserData user = UserData.Instance;
        yield return "level " + (index + 1) + ": score " + level.totalScore + ", stars " + level.NumStars() + ", " + left +
            "; saved: score " + user.GetLevelScore(LevelManager.CurrentLevelIsFGM(), user.GetLevelsStage(), index) + ", stars " + user.GetLevelStars(index) + ", last level unlocked " + user.lastLevelUnlocked;
        List<WinConditionTiles> goals = new List<WinConditionTiles>(level.winConditionsTiles);
        for (int i = 0; i < level.NumDeeds(); i++) goals.Add(level.GetDeed(i).winConditionsTile);
        List<string> shown = goals.Select(g => g.tileType.Name + (g.tileColor != TileColors.None ? " " + g.tileColor : "") + " " + g.AmountCompleted() + "/" + g.AmountRequired()).ToList();
        foreach (WinCondition w in new WinCondition[] { level.winConditionLasso, level.winConditionWishMagic, level.winConditionSpreadableSlot })
            if (w != null) shown.Add(w.GetType().Name.Replace("WinCondition", "") + " " + w.AmountCompleted() + "/" + w.AmountRequired());
        if (shown.Count == 0) shown.Add("score " + level.winConditionScore.AmountCompleted() + "/" + level.winConditionScore.AmountRequired());
        yield return "goals: " + string.Join(", ", shown);
        Board board = game.board;
        for (int row = board.StartActiveRows; row < board.StartActiveRows + board.ActiveRows; row++)
        {
            char[] cells = new char[board.Cols];
            for (int col = 0; col < board.Cols; col++) cells[col] = Letter(board.TileAt(row, col), board.SlotAt(row, col) != null);
            yield return row.ToString(CultureInfo.InvariantCulture).PadLeft(3) + "| " + string.Join(" ", cells);
        }
    }

    /// <summary>
    /// The map shown: its screen, chapter, stage and last level unlocked, then each level of the
    /// chapter with its stars, or "locked", or "hidden" (not released, or past the level files).
    /// </summary>
    public static IEnumerable<string> MapState(SagaScreenBase map)
    {
        LevelList list = map.levels.GetComponentInChildren<LevelList>();
        if (list == null) yield break;
        yield return "map: " + map.GetType().Name + ", chapter " + (map.levels.ActiveChapterNo + 1) + ", stage " + UserData.Instance.GetLevelsStage() + ", last level unlocked " + UserData.Instance.lastLevelUnlocked;
        yield return "levels: " + string.Join(", ", list.icons.Select(i => i.levelNum + " " + (!i.gameObject.activeSelf || !i.IsVisible() ? "hidden" : i.isLocked ? "locked" : i.numStars + " stars")));
    }

    private static readonly Dictionary<string, char> TileLetters = new Dictionary<string, char>
    {
        { "BlockerTile", '#' }, { "BlockerBreakTile", 'X' }, { "GoalTile", '$' }, { "AmberTile", 'A' }, { "CindyTile", 'C' },
        { "PrinceTile", 'H' }, { "DeerTile", 'D' }, { "SpiderTile", 'S' }, { "SpreaderTile", 'W' }, { "WheelTile", 'L' },
        { "ColorBombTile", '*' }, { "ReflectiveTileHorizontal", '-' }, { "ReflectiveTileVertical", '|' }, { "PortalTileIn", 'v' },
        { "PortalTileOut", '^' }, { "LinkTile", 'K' }, { "ButterflyTile", 'F' }, { "EggTile", 'E' }, { "PumpkinTile", 'U' },
    };

    private static char Letter(BaseTile t, bool hasSlot)
    {
        if (t == null) return hasSlot ? '.' : ' ';
        char letter;
        if (TileLetters.TryGetValue(t.GetType().Name, out letter)) return letter;
        char colour = t.TileColor == TileColors.None ? '?' : t.TileColor.ToString()[0];
        return t.GetType() == typeof(NormalTile) && t.attachedEffect == null ? colour : char.ToLowerInvariant(colour);
    }

    /// <summary>The open windows, top first (each new window sits nearer the camera).</summary>
    public static IEnumerable<string> Windows()
    {
        return UnityEngine.Object.FindObjectsOfType<UIWindowBase>()
            .OrderBy(w => w.transform.position.z)
            .Select(w => w.GetType().Name);
    }
}
