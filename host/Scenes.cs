using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Scene name to the builder that creates that scene's root objects and wires their references,
/// as the scene files would. Parts left empty are filled with blank placeholders after the
/// builder returns, and only then do the scripts wake. The first entry is the scene the program
/// starts in.
/// </summary>
public static class Scenes
{
    public static readonly List<KeyValuePair<string, Action>> All = new List<KeyValuePair<string, Action>>
    {
        new KeyValuePair<string, Action>("intro", Intro),
        new KeyValuePair<string, Action>(ConnectGame.GAME_SCENE, MixedScene),
    };

    public static void MainCamera()
    {
        GameObject go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0f, 0f, -200f);
        go.AddComponent<Camera>().orthographicSize = 5f;
        // The debug capture (S key) each scene carries on its camera.
        go.AddComponent<Screenshot>();
    }

    private static GameObject Part(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<SpriteRenderer>();
        return go;
    }

    private static GameObject[] Parts(GameObject parent, string name, int count)
    {
        GameObject[] parts = new GameObject[count];
        for (int i = 0; i < count; i++) parts[i] = Part(parent, name + i);
        return parts;
    }

    /// <summary>
    /// The start-up scene: the logo sequence (Intro), fitted to the screen on the size listener's
    /// events, the store object, the SDK objects and the debug readouts (frame rate, on-screen log),
    /// which keep themselves across scene loads.
    /// </summary>
    public static void Intro()
    {
        MainCamera();

        GameObject fps = new GameObject("FPSDisplay");
        fps.AddComponent<TextMesh>();
        fps.AddComponent<FPSDisplay>();
        GameObject screenDebug = new GameObject("ScreenDebug");
        screenDebug.AddComponent<TextMesh>();
        screenDebug.AddComponent<ScreenDebug>();

        new GameObject("InAppPurchase").AddComponent<InAppPurchase>();

        GameObject swrve = new GameObject("SwrveComponent");
        swrve.AddComponent<SwrveComponent>();
        swrve.AddComponent<SwrveGameObject>();

        GameObject kochava = new GameObject("Kochava");
        kochava.SetActive(false);

        GameObject root = new GameObject("Intro");
        Intro intro = root.AddComponent<Intro>();
        root.AddComponent<ScaleToScreenOnEvent>();
        intro.kochava = kochava.AddComponent<Kochava>();
        // The gems and butterflies appear in pairs from the outside in, so five of each.
        intro.gems = Parts(root, "gem", 5);
        intro.butterflies = Parts(root, "butterfly", 5);
        intro.wand = Part(root, "wand");
        GameObject sparks = Part(intro.wand, "SparksTime");
        sparks.AddComponent<ParticleSystem>();
        sparks.AddComponent<ParticleScaler>();
        Part(intro.wand, "Stick");
    }

    /// <summary>
    /// The level scene: the object "Board" with ConnectGame, which plays the current level, its HUD
    /// (BoardVisuals) with the parts that script finds by path, and the power-up cameras.
    /// </summary>
    public static void MixedScene()
    {
        MainCamera();
        new GameObject("PowersCamera").AddComponent<Camera>();
        new GameObject("DimingMaskCamera").AddComponent<Camera>();

        GameObject hud = new GameObject("BoardVisuals");
        BoardVisuals visuals = hud.AddComponent<BoardVisuals>();
        visuals.floatingTextPrefab = Resources.Load<GameObject>(ConnectGame.POOL_PREFABS + PoolId.FloatingText);
        visuals.PowerupMenuLandscape = visuals.PowerupMenuPortrait = Resources.Load<GameObject>("Prefabs/PowerupMenu");
        Part(Part(hud, "UI_PauseLandscape"), "PauseButton").AddComponent<UIButton>();
        Part(Part(hud, "UI_PausePortrait"), "PauseButton").AddComponent<UIButton>();
        GameObject rama = Part(hud, "rama");
        GameObject center = Part(rama, "BoardCenter");
        GameObject glitter = Part(Part(rama, "BoardFrame"), "ShinyBoardGlitter");
        glitter.AddComponent<ParticleSystem>();
        // The HUD is scaled to the screen; the particles follow that scale.
        glitter.AddComponent<ParticleScaler>();
        foreach (string layout in new[] { "Landscape", "Portrait" })
        {
            GameObject ui = Part(rama, layout);
            foreach (string text in new[] { "TextMoves", "TextScore", "TextScoreTitle" }) Part(ui, text).AddComponent<TextMesh>();
            Part(Part(ui, "MovesContainer"), "TextMovesTitle").AddComponent<TextMesh>();
            Part(ui, "PowerupMenuPosition");
            Part(ui, "DustContainer");
            // The board fits between these corners: 8 cells and a margin each way.
            Part(ui, "BoardTopLeft").transform.localPosition = new Vector3(-5f, 5f, 0f);
            Part(ui, "BoardBottomRight").transform.localPosition = new Vector3(5f, -5f, 0f);
        }
        GameObject goals = Part(hud, "Goals");
        visuals.goalDisplay = Parts(goals, "goalText", 3).Select(g => g.AddComponent<TextMesh>()).ToArray();
        visuals.goalIcon = Parts(goals, "goalIcon", 3).Select(g => g.GetComponent<SpriteRenderer>()).ToArray();
        visuals.goalChek = Parts(goals, "goalCheck", 3).Select(g => g.GetComponent<SpriteRenderer>()).ToArray();
        visuals.goalIconColors = new[] { "Orange", "Red", "Purple", "Green", "Blue" }.Select(Sprite.Blank).ToArray();
        GameObject bar = Part(hud, "ScoreBar");
        visuals.progressBar = Part(bar, "progress").AddComponent<ProgressBar>();
        Parts(bar, "star", 4);

        GameObject boardObject = new GameObject("Board");
        ConnectGame game = boardObject.AddComponent<ConnectGame>();
        game.boardVisuals = visuals;
        game.tileRoot = center.transform;
        game.selectionTextures = Enum.GetNames(typeof(TileColors)).Select(n => (Texture)new Texture2D(1, 1) { name = n }).ToArray();
        GameObject hint = Part(boardObject, "SelectionHint");
        game.selectionHint = hint.AddComponent<SelectionHint>();
        game.selectionHint.arrowMarkers = Parts(hint, "arrow", 4);
        // The tutorial parts show only in a tutorial.
        game.tutorialPointer = Part(boardObject, "TutorialPointer").AddComponent<TutorialPointer>();
        game.tutorialText = Part(boardObject, "TutorialText");
        game.tutorialText.AddComponent<TextMesh>();
        game.tutorialMask = Part(boardObject, "TutorialMask").AddComponent<TutorialMask>();
        game.tutorialMask.holePrefab = Resources.Load<GameObject>("Prefabs/TutorialMaskHole");
        game.tutorialPointer.gameObject.SetActive(false);
        game.tutorialText.SetActive(false);
    }
}
