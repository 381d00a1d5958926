using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: plays the engine's part. It sets the data folder and screen size, keeps the table of
/// scene builders, loads the first scene, then reads typed commands (one a line, from a file given
/// as argument or from standard input) and runs frames at a fixed step. Debug.Log lines go to
/// standard output.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string save = Path.Combine(Directory.GetCurrentDirectory(), "save");
        int width = 1280, height = 720, level = 0;
        TextReader commands = Console.In;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data": save = args[++i]; break;
                case "--level": level = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--size":
                    string[] wh = args[++i].Split('x');
                    width = int.Parse(wh[0]);
                    height = int.Parse(wh[1]);
                    break;
                default: commands = File.OpenText(args[i]); break;
            }
        }

        HeadlessPlayer.Init(AppContext.BaseDirectory, save, width, height);
        foreach (KeyValuePair<string, Action> scene in Scenes.All) HeadlessPlayer.RegisterScene(scene.Key, scene.Value);
        if (level > 0) OpenLevel(level);
        else if (Scenes.All.Count > 0) HeadlessPlayer.LoadScene(Scenes.All[0].Key);

        Commands runner = new Commands(Console.Out);
        string line;
        while (!Application.QuitRequested && (line = commands.ReadLine()) != null)
        {
            if (!runner.Run(line)) break;
        }
        return 0;
    }

    /// <summary>Straight into a level, with the player's progress read as the intro reads it, the store object the intro leaves, and the level set as the map sets it.</summary>
    public static void OpenLevel(int level)
    {
        if (!UserData.Instance.Load("userdata.dat")) UserData.Instance.Load("userdatab.dat");
        new GameObject("InAppPurchase").AddComponent<InAppPurchase>();
        LevelManager.SetCurrentLevel(level, LevelManager.LevelTypes.Normal);
        HeadlessPlayer.LoadScene(ConnectGame.GAME_SCENE);
    }
}
