using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Starts the program as the start (host/) does, in a save folder of the test's own, and plays it through the start's commands.</summary>
internal static class Play
{
    private static readonly Commands commands = new Commands(TextWriter.Null);

    public static string NewSaveFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>A fresh start of the program on this save folder: every object of an earlier run is gone.</summary>
    public static void Start(string saveFolder, string dataFolder = null)
    {
        NewProcess(saveFolder, dataFolder);
        HeadlessPlayer.LoadScene(Scenes.All[0].Key);
    }

    /// <summary>
    /// The game's data with level files up to last (only levels 1-20 ship; the others are copies of
    /// level 1), for maps and prompts that show only levels whose file is there.
    /// </summary>
    public static string DataWithLevelsUpTo(int last)
    {
        string from = Path.Combine(AppContext.BaseDirectory, "Resources");
        string data = Path.Combine(NewSaveFolder(), "data");
        string to = Path.Combine(data, "Resources");
        foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(dir.Replace(from, to));
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(file, file.Replace(from, to));
        string level1 = File.ReadAllText(Path.Combine(to, "levels", "level1.xml"));
        for (int level = 21; level <= last; level++) File.WriteAllText(Path.Combine(to, "levels", "level" + level + ".xml"), level1);
        return data;
    }

    /// <summary>Drops a plain singleton of the game (its static "instance"), as a new run of the program would.</summary>
    public static void Forget(Type singleton)
    {
        singleton.GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>As a new run of the program: the engine, and the player's progress, which lives in a static of the game.</summary>
    private static void NewProcess(string saveFolder, string dataFolder = null)
    {
        HeadlessPlayer.Init(dataFolder ?? AppContext.BaseDirectory, saveFolder, 1280, 720);
        Forget(typeof(UserData));
        foreach (var scene in Scenes.All) HeadlessPlayer.RegisterScene(scene.Key, scene.Value);
    }

    /// <summary>A fresh start straight into a level, as the start's --level option opens it, run until the board has settled.</summary>
    public static ConnectGame StartLevel(string saveFolder, int level)
    {
        NewProcess(saveFolder);
        Program.OpenLevel(level);
        HeadlessPlayer.Seconds(1f);
        return Commands.Game();
    }

    /// <summary>Lays a new tile of type T and that colour in cell (row, col), in place of the one there.</summary>
    public static T Lay<T>(ConnectGame game, int row, int col, TileColors color = TileColors.None) where T : BaseTile
    {
        UnityEngine.Object.Destroy(game.board.TileAt(row, col).gameObject);
        return game.SpawnTile<T>(row, col, color, true);
    }

    /// <summary>First run: continue past the purchase notice, type age 20 on the age gate and confirm, wait for the menu.</summary>
    public static void PassFirstRun()
    {
        HeadlessPlayer.Seconds(2f);
        Tap("continueButton");
        HeadlessPlayer.Seconds(1f);
        Tap("digitButtons2");
        Tap("digitButtons0");
        Tap("defaultButton");
        HeadlessPlayer.Seconds(6f);
    }

    /// <summary>
    /// Closes the windows the map opens by itself after its start (a promotion, the daily wheel);
    /// the prompt of the last unlocked level, which the chapter's intro opens, stays.
    /// </summary>
    public static void CloseMapPopups()
    {
        for (int i = 0; i < 10; i++)
        {
            HeadlessPlayer.Seconds(2f);
            if (Windows().Length == 0 || Windows()[0] == "SagaMenu" || Windows()[0] == "LevelPlay") continue;
            // The back key goes to the window on top alone.
            Escape();
        }
        HeadlessPlayer.Seconds(1f);
    }

    public static void Tap(string name)
    {
        if (Commands.Find(name) == null) throw new InvalidOperationException("nothing to tap named " + name);
        commands.Tap(name);
    }

    public static void Escape()
    {
        commands.Run("escape");
    }

    public static string[] Windows()
    {
        return Commands.Windows().ToArray();
    }

    public static T Top<T>() where T : Component
    {
        return Commands.Find(typeof(T).Name + "(Clone)").GetComponent<T>();
    }
}
