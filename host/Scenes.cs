using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        new KeyValuePair<string, Action>(ConnectGame.SAGA_SCENE, Saga),
        new KeyValuePair<string, Action>(ConnectGame.ENDLESS_SAGA_SCENE, EndlessSaga),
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
        // The three goal slots stand in a row above the board, each with its text and check on its icon.
        for (int i = 0; i < 3; i++)
            foreach (Component part in new Component[] { visuals.goalDisplay[i], visuals.goalIcon[i], visuals.goalChek[i] })
                part.transform.localPosition = new Vector3(2f * i - 2f, 6f, 0f);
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

    /// <summary>
    /// The main map (SagaScreen), normal and ball: the screen object "SagaScreenLogic" with its map
    /// (SagaMap: background halves, the wipe's copies of them, tutorial mask, FGM arrow) holding
    /// Levels, which instantiates the chapter shown; the anniversary screen, with its event running;
    /// the chapters Levels instantiates, kept under an inactive root as the scene's prefab
    /// references. SagaScreen shows the menu bar (SagaMenu) itself.
    /// </summary>
    public static void Saga()
    {
        MainCamera();
        StoreObject();
        GameObject root = new GameObject("SagaScreenLogic");
        SagaScreen screen = root.AddComponent<SagaScreen>();
        screen.tutorial_text = Part(root, "TutorialText").AddComponent<TextMesh>();
        screen.tutorial_text.gameObject.SetActive(false);
        screen.sagaMap = Map(root);
        screen.levels = Part(screen.sagaMap.gameObject, "Levels").AddComponent<Levels>();
        screen.levels.ChapterList = Chapters();
        // A top and a bottom background for each chapter.
        screen.levels.ChapterBackground = Enumerable.Range(0, 2 * screen.levels.ChapterList.Length).Select(i => Sprite.Blank("chapter" + i)).ToArray();
        screen.anniversarySagaScreen = Anniversary(true);
        // The map's critters, which play an animation when tapped, at its left edge.
        Critter<Deer>(screen.sagaMap.gameObject, new Vector3(-8f, -3f, 0f));
        Critter<Stag>(screen.sagaMap.gameObject, new Vector3(-8f, 3f, 0f));
        // The level lists make their avatars and particle themselves; the icons are in the chapters.
        Placeholder.LeaveNull("endlessSagaMap", "progressAvatar", "unlockParticle", "courage_container", "itemPrefab");
    }

    private static void Critter<T>(GameObject map, Vector3 position) where T : Pokeable
    {
        GameObject critter = Part(map, typeof(T).Name);
        critter.transform.localPosition = position;
        critter.AddComponent<Animator>();
        critter.AddComponent<T>().collider = critter.AddComponent<BoxCollider2D>();
    }

    /// <summary>
    /// The endless map (EndlessSagaScreen on "EndlessSagaScreenLogic"): its map (EndlessSagaMap) holds
    /// Levels, whose one chapter is itself; the screen builds the backdrop and the level icons from
    /// its data (Resources EndlessSaga, EndlessSagaLevels) into the background root and
    /// ChapterLevels. The menu bar is a scene object here; the anniversary screen as on the main map.
    /// </summary>
    public static void EndlessSaga()
    {
        MainCamera();
        StoreObject();
        GameObject root = new GameObject("EndlessSagaScreenLogic");
        EndlessSagaScreen screen = root.AddComponent<EndlessSagaScreen>();
        GameObject map = Part(root, "EndlessSagaMap");
        screen.endlessSagaMap = map.AddComponent<EndlessSagaMap>();
        screen.levels = Part(map, "Levels").AddComponent<Levels>();
        screen.levels.ChapterList = new[] { screen.levels.gameObject };
        GameObject list = Part(screen.levels.gameObject, "ChapterLevels");
        LevelListParts(list.AddComponent<LevelList>());
        SetField(screen, "_levelsRoot", list.transform);
        SetField(screen, "_backgroundRoot", Part(map, "Background").transform);
        screen.anniversarySagaScreen = Anniversary(false);
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UIPrefabs/Dialogs/SagaMenu"), new Vector3(0f, 0f, -20f), Quaternion.identity);
        Placeholder.LeaveNull("sagaMap", "endlessSagaMap", "progressAvatar", "unlockParticle", "courage_container");
    }

    /// <summary>The store object, as in the start-up scene (a second one, once the first is kept, removes itself).</summary>
    private static void StoreObject()
    {
        new GameObject("InAppPurchase").AddComponent<InAppPurchase>();
    }

    /// <summary>A private serialized field, set as the scene file sets it.</summary>
    private static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    /// <summary>The main map's pannable map, its background halves, their copies the chapter wipe fades, the tutorial mask and the FGM arrow (both hidden).</summary>
    private static SagaMap Map(GameObject screen)
    {
        GameObject go = Part(screen, "SagaMap");
        SagaMap map = go.AddComponent<SagaMap>();
        map.topImage = Part(go, "Top").GetComponent<SpriteRenderer>();
        map.bottomImage = Part(go, "Bottom").GetComponent<SpriteRenderer>();
        GameObject wipe = Part(go, "Transition");
        map.transitionTopImage = Part(wipe, "Top").GetComponent<SpriteRenderer>();
        map.transitionBottomImage = Part(wipe, "Bottom").GetComponent<SpriteRenderer>();
        map.transitionTopImage.enabled = map.transitionBottomImage.enabled = false;
        map.tutorialMask = Part(go, "TutorialMask").AddComponent<TutorialMask>();
        map.tutorialMask.holePrefab = Resources.Load<GameObject>("Prefabs/TutorialMaskHole");
        map.tutorialMask.gameObject.SetActive(false);
        map.FGMArrow = Part(go, "FGMArrow");
        map.FGMArrow.SetActive(false);
        return map;
    }

    /// <summary>
    /// The anniversary event's screen "AnniversarySagaScreenLogic", which the level prompt and the
    /// map switch look up. While the event runs (the main map's scene), it has its own map with one
    /// chapter of the event's levels (the level files 1-20, with the event's own progress) and its
    /// background; otherwise it stays off, and so does its map.
    /// </summary>
    private static AnniversarySagaScreen Anniversary(bool eventActive)
    {
        GameObject root = new GameObject("AnniversarySagaScreenLogic");
        AnniversarySagaScreen screen = root.AddComponent<AnniversarySagaScreen>();
        screen.eventActive = eventActive;
        screen.sagaMap = eventActive ? Map(root) : Part(root, "SagaMap").AddComponent<SagaMap>();
        screen.levels = Part(screen.sagaMap.gameObject, "Levels").AddComponent<Levels>();
        if (!eventActive) return screen;
        GameObject prefabs = new GameObject("AnniversaryChapters");
        prefabs.SetActive(false);
        screen.levels.ChapterList = new[] { Chapter(prefabs, "AnniversaryChapter", 1, 20) };
        screen.levels.ChapterBackground = new[] { Sprite.Blank("anniversaryTop"), Sprite.Blank("anniversaryBottom") };
        return screen;
    }

    /// <summary>
    /// The main map's chapters: the normal map's 11 (levels 1-10, then 30 a chapter up to 310) and
    /// the ball map's from index 11 on (40 a chapter, 311-710).
    /// </summary>
    private static GameObject[] Chapters()
    {
        GameObject prefabs = new GameObject("Chapters");
        prefabs.SetActive(false);
        List<GameObject> chapters = new List<GameObject>();
        for (int first = 1; first <= UserData.MAX_LEVELS; )
        {
            int count = chapters.Count == 0 ? 10 : first < 311 ? 30 : 40;
            chapters.Add(Chapter(prefabs, "Chapter" + (chapters.Count + 1), first, count));
            first += count;
        }
        return chapters.ToArray();
    }

    /// <summary>
    /// A chapter: ChapterLevels holds the level icons, which ItemsOnSpline lays one unit apart up
    /// the chapter's CameraPath (the path the chapter intro pans), in a column right of the menu
    /// bar's buttons.
    /// </summary>
    private static GameObject Chapter(GameObject prefabs, string name, int first, int count)
    {
        GameObject chapter = Part(prefabs, name);
        GameObject list = Part(chapter, "ChapterLevels");
        LevelListParts(list.AddComponent<LevelList>());
        GameObject path = Part(chapter, "CameraPath");
        Transform start = Part(path, "0").transform, end = Part(path, "1").transform;
        start.localPosition = new Vector3(8.5f, -(count - 1) / 2f, 0f);
        end.localPosition = new Vector3(8.5f, (count - 1) / 2f, 0f);
        list.AddComponent<ItemsOnSpline>().path = new[] { start, end };
        for (int level = first; level < first + count; level++) Icon(list, level);
        return chapter;
    }

    /// <summary>A chapter's level list: the avatars and unlock particle it places, and a star sprite for each count 1-3.</summary>
    private static void LevelListParts(LevelList list)
    {
        list.progressAvatarPrefab = list.playerAvatarPrefab = Resources.Load<GameObject>("Prefabs/MapAvatar");
        list.unlockParticlePrefab = Resources.Load<GameObject>("Prefabs/UnlockParticle");
        list.starIcons = Enumerable.Range(0, 4).Select(i => Sprite.Blank("stars" + i)).ToArray();
    }

    /// <summary>A level's icon, named after its level ("Level5") so a tap can name it: its number text, its stars and the collider taps hit.</summary>
    private static void Icon(GameObject list, int level)
    {
        GameObject go = Part(list, "Level" + level);
        go.AddComponent<BoxCollider2D>();
        LevelIcon icon = go.AddComponent<LevelIcon>();
        icon.levelNum = level;
        icon.levelText = Part(go, "levelText").AddComponent<TextMesh>();
        Part(go, "stars");
    }
}
