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
    public static void Start(string saveFolder)
    {
        NewProcess(saveFolder);
        HeadlessPlayer.LoadScene(Scenes.All[0].Key);
    }

    /// <summary>As a new run of the program: the engine, and the player's progress, which lives in a static of the game.</summary>
    private static void NewProcess(string saveFolder)
    {
        HeadlessPlayer.Init(AppContext.BaseDirectory, saveFolder, 1280, 720);
        typeof(UserData).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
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
