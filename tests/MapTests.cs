/*
 * Drives the game headlessly, by taps on named objects and simulated seconds, to check what the
 * maps show and how their progress changes. Shown picks the screen whose map is enabled, and
 * ChapterLevels and Icon read that screen's current chapter. OpenTheMap saves the given progress,
 * presses Play and asserts the "saga" scene; OpenTheEventMap builds on it and then switches to the
 * anniversary map. Play.Start and PassFirstRun come first in each test, before any UserData write,
 * and each test ends by asserting that no exception was logged.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The maps: the chapter shown, level taps and the prompt, the ball levels' sale, a won level back on the map, the endless map's data.</summary>
public class MapTests
{
    /// <summary>The screen in charge of the map shown.</summary>
    private static SagaScreenBase Shown()
    {
        // First throws when no screen reports its map enabled, so these helpers only work once a
        // map scene has loaded.
        return UnityEngine.Object.FindObjectsOfType<SagaScreenBase>().First(m => m.IsSagaEnabled());
    }

    /// <summary>The map shown, its chapter's level list.</summary>
    private static LevelList ChapterLevels()
    {
        return Shown().levels.GetLevelList();
    }

    private static LevelIcon Icon(int level)
    {
        // First throws for a level outside the chapter shown, so callers may only ask for icons of
        // that chapter.
        return ChapterLevels().icons.First(i => i.levelNum == level);
    }

    /// <summary>A player past the first run, with this progress on the normal map, presses Play on the main menu.</summary>
    private static void OpenTheMap(string save, int lastLevelUnlocked)
    {
        Play.Start(save);
        Play.PassFirstRun();
        OpenTheMap(lastLevelUnlocked);
    }

    private static void OpenTheMap(int lastLevelUnlocked)
    {
        // Unlock flags and zoom are static globals, reset so that an earlier run cannot change how
        // the map opens.
        GlobalVars.unlockNextLevelAnim = GlobalVars.newUnlockedLevel = false;
        GlobalVars.mapZoom = 1f;
        UserData.Instance.lastLevelUnlocked = lastLevelUnlocked;
        UserData.Instance.Save();
        Play.Tap("buttonPlay");
        // Eight simulated seconds cover the scene load before the scene name is checked.
        HeadlessPlayer.Seconds(8f);
        Assert.Equal("saga", HeadlessPlayer.ActiveScene);
    }

    [Fact]
    public void TheMapShowsTheChapterOfTheLastUnlockedLevelWithItsStarsAndLocks()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        // Stars go to level indexes 0-11 as level % 3 + 1: level 11 (index 10) gets 11 % 3 + 1 =
        // 3, and level 12 gets 0 + 1 = 1, the pair checked below.
        for (int level = 1; level < 13; level++) UserData.Instance.SetLevelStars(level - 1, level % 3 + 1);
        OpenTheMap(13);

        // Chapter 0 holds levels 1-10 and chapter 1 holds the next 30, so last unlocked 13 lands
        // in chapter 1, and Range(11, 30) is levels 11-40.
        Assert.Equal(1, UnityEngine.Object.FindObjectOfType<SagaScreen>().levels.ActiveChapterNo);
        Assert.Equal(Enumerable.Range(11, 30), ChapterLevels().icons.Select(i => i.levelNum));
        Assert.Equal(new[] { 3, 1 }, new[] { Icon(11).numStars, Icon(12).numStars });
        Assert.False(Icon(13).isLocked);
        // Level 13 is the last unlocked level and is open; the one after it is locked.
        Assert.True(Icon(14).isLocked);
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void ALockedLevelDoesNotOpenThePromptAnUnlockedOneDoes()
    {
        OpenTheMap(Play.NewSaveFolder(), 1);
        Assert.Equal(new[] { "SagaMenu" }, Play.Windows());

        // With last unlocked at 1, level 2 is locked, and its tap opens no prompt.
        Play.Tap("Level2");
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "SagaMenu" }, Play.Windows());

        Play.Tap("Level1");
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "LevelPlay", "SagaMenu" }, Play.Windows());
        // The current level index matches the tapped level's number, not a zero-based index.
        Assert.Equal(1, LevelManager.CurrentLevelIndex());
        Play.Tap("defaultButton");
        HeadlessPlayer.Seconds(4f);
        Assert.Equal(ConnectGame.GAME_SCENE, HeadlessPlayer.ActiveScene);
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void ABallLevelWithoutThePackOpensItsSaleAndStaysShut()
    {
        // The ball levels released: level files up to the first ball level, whose icon shows only
        // when its file is there.
        Play.Start(Play.NewSaveFolder(), Play.DataWithLevelsUpTo(311));
        Play.PassFirstRun();

        // The normal map done, the ball map's first chapter last played.
        UserData.Instance.SetLevelsStage(UserData.LevelStage.Ball);
        // Progress is set while the stage is Ball, so 311 counts as the ball map's progress; the
        // stage then returns to Normal before OpenTheMap sets the normal map's progress to 310.
        UserData.Instance.lastLevelUnlocked = 311;
        UserData.Instance.SetLevelsStage(UserData.LevelStage.Normal);
        UserData.Instance.SetStoreTutorial1(true);
        // Chapter index 11 is the first ball chapter (levels 311-350), which is why its first icon
        // is 311.
        PlayerPrefs.SetInt(SagaScreen.LAST_CHAPTER, 11);
        PlayerPrefs.SetInt(SagaScreen.LAST_UNLOCKED_CHAPTER, 11);
        OpenTheMap(310);
        Play.CloseMapPopups();
        Assert.Equal(311, ChapterLevels().icons[0].levelNum);

        Play.Tap("Level311");
        HeadlessPlayer.Seconds(1f);
        Assert.Equal("TheBallSale", Play.Windows()[0]);
        // The buy press does not unlock the pack in this run, so no prompt opens and 312 stays
        // locked.
        Play.Tap("buyButton");
        HeadlessPlayer.Seconds(1f);
        Assert.False(UserData.Instance.BallWasUnlocked());
        Assert.DoesNotContain("LevelPlay", Play.Windows());
        Assert.True(Icon(312).isLocked);
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void AWonLevelComesBackToTheMapWithItsStarsAndTheNextLevelUnlocked()
    {
        OpenTheMap(Play.NewSaveFolder(), 2);
        WinLevelTwo();

        Assert.Equal("saga", HeadlessPlayer.ActiveScene);
        int stars = UserData.Instance.GetLevelStars(1);
        Assert.True(stars > 0);
        Assert.Equal(stars, Icon(2).numStars);
        // Winning level 2 with 2 unlocked raises the last unlocked level to 3.
        Assert.Equal(3, UserData.Instance.lastLevelUnlocked);
        Assert.False(Icon(3).isLocked);
        // The unlock walks to level 3, whose prompt then opens.
        Assert.Equal("LevelPlay", Play.Windows()[0]);
        Assert.Equal(3, LevelManager.CurrentLevelIndex());
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void TheEndlessMapLoadsItsLevelsFromItsDataAndItsFirstLevelNeedsThePack()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        // The stage is set before Play is pressed, so Play opens the EndlessSaga scene instead of
        // the normal map.
        UserData.Instance.SetLevelsStage(UserData.LevelStage.EndlessSaga);
        GlobalVars.unlockNextLevelAnim = GlobalVars.newUnlockedLevel = false;
        Play.Tap("buttonPlay");
        HeadlessPlayer.Seconds(8f);
        Assert.Equal("EndlessSaga", HeadlessPlayer.ActiveScene);

        LevelObject[] data = JsonHelper.FromJson<LevelObject>(Resources.Load<TextAsset>("EndlessSagaLevels").text);
        // The icons follow the data file's level order, and the first one's height matches its
        // data to 3 decimal places.
        Assert.Equal(data.Select(d => d.levelNum), ChapterLevels().icons.Select(i => i.levelNum));
        Assert.Equal(data[0].position.y, ChapterLevels().icons[0].transform.localPosition.y, 3);
        Assert.False(ChapterLevels().icons[0].isLocked);
        Assert.True(ChapterLevels().icons[1].isLocked);
        // A jump to the shown chapter, as a saga switch makes, keeps the map: its chapter is Levels itself.
        Shown().levels.JumpToChapter(Shown().levels.ActiveChapterNo);
        HeadlessPlayer.Frame();
        // Unity's overloaded != returns false for a destroyed object, so this fails if the jump
        // destroyed Levels.
        Assert.True(Shown().levels != null);

        // The sales as the normal map loads them when it opens.
        PromoManager.Instance.RefreshPromos();
        // The tap is a pointer down, one frame, then a pointer up, at the screen point of the icon
        // collider's centre.
        Vector3 point = Camera.main.WorldToScreenPoint(ChapterLevels().icons[0].GetComponent<Collider2D>().bounds.center);
        HeadlessPlayer.PointerDown(point);
        HeadlessPlayer.Frame();
        HeadlessPlayer.PointerUp(point);
        HeadlessPlayer.Seconds(1f);
        Assert.Equal("EndlessSagaSale", Play.Windows()[0]);
        Assert.False(UserData.Instance.EndlessSagaMapWasUnlocked());
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    /// <summary>
    /// A player with level 1 won with two stars on the normal map and, when eventLevelsUnlocked is
    /// set, that much of the anniversary event's map unlocked, switches to the event's map.
    /// </summary>
    private static void OpenTheEventMap(int eventLevelsUnlocked)
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        UserData.Instance.SetLevelStars(0, 2);
        // At 0 the event keeps the progress of a new save.
        if (eventLevelsUnlocked > 0)
        {
            UserData.Instance.SetLevelsStage(UserData.LevelStage.Anniversary);
            UserData.Instance.lastLevelUnlocked = eventLevelsUnlocked;
            UserData.Instance.SetLevelsStage(UserData.LevelStage.Normal);
        }
        // The normal map opens with level 2 unlocked and level 1 holding the 2 stars set at index
        // 0.
        OpenTheMap(2);
        PressTheAnniversaryButton<AnniversarySagaScreen>();
    }

    /// <summary>Presses the menu's anniversary button: the screen of type T takes the map.</summary>
    private static void PressTheAnniversaryButton<T>() where T : SagaScreenBase
    {
        Play.Tap("anniversaryButton");
        HeadlessPlayer.Seconds(3f);
        Assert.IsType<T>(Shown());
    }

    private static ConnectGame PlayLevel(int level)
    {
        Play.Tap("Level" + level);
        HeadlessPlayer.Seconds(1f);
        Play.Tap("defaultButton");
        HeadlessPlayer.Seconds(4f);
        return Commands.Game();
    }

    /// <summary>Level 2 played from its icon and won, back on the map.</summary>
    private static void WinLevelTwo()
    {
        ConnectGame game = PlayLevel(2);
        // Level 2's three reds in row 3 meet a goal of three.
        game.levelData.winConditionsTiles[0].amountRequired = 3;
        // Cells are given as row,col, so the drag runs along row 3 across columns 2 to 4.
        new Commands(TextWriter.Null).Run("drag 3,2 3,3 3,4");
        HeadlessPlayer.Seconds(30f);
        // After 30 seconds for the win sequence, continue returns to the map.
        Play.Tap("continueButton");
        HeadlessPlayer.Seconds(8f);
    }

    [Fact]
    public void TheAnniversaryButtonSwitchesToTheEventMapAndBackKeepingEachMapsProgressApart()
    {
        OpenTheEventMap(0);
        // The button switches the stage, so the map reads the event's own stars and locks.
        Assert.Equal(UserData.LevelStage.Anniversary, UserData.Instance.GetLevelsStage());
        Assert.Equal(Enumerable.Range(1, 20), ChapterLevels().icons.Select(i => i.levelNum));
        // Level 1 shows no stars here, though the normal map's level 1 has 2.
        Assert.Equal(0, Icon(1).numStars);
        Assert.False(Icon(1).isLocked);
        Assert.True(Icon(2).isLocked);

        PressTheAnniversaryButton<SagaScreen>();
        Assert.Equal(UserData.LevelStage.Normal, UserData.Instance.GetLevelsStage());
        // Back on the normal map, its earlier progress reappears unchanged.
        Assert.Equal(2, Icon(1).numStars);
        Assert.False(Icon(2).isLocked);
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void AWonEventLevelUnlocksTheNextEventLevelAndNotANormalOne()
    {
        OpenTheEventMap(2);
        WinLevelTwo();

        Assert.IsType<AnniversarySagaScreen>(Shown());
        Assert.True(Icon(2).numStars > 0);
        Assert.False(Icon(3).isLocked);
        Assert.Equal(3, UserData.Instance.lastLevelUnlocked);
        // lastLevelUnlocked reads the event's value (now 3), while getMaxLastLevelUnlocked stays
        // at 2, so the event win did not raise it.
        Assert.Equal(2, UserData.Instance.getMaxLastLevelUnlocked());
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void ALostEventLevelGivenUpResetsTheEventsProgress()
    {
        OpenTheEventMap(3);
        ConnectGame game = PlayLevel(2);
        Play.Escape();
        HeadlessPlayer.Seconds(1f);
        Assert.Equal("InGameMenu", Play.Windows()[0]);
        // An event level's pause menu has no retry button.
        Assert.Null(Commands.Find("buttonRetryLevel"));
        Play.Tap("buttonContinue");
        HeadlessPlayer.Seconds(1f);

        // Zero moves left makes the level lost; noButton declines the dialog that follows, and
        // then the event's own failure window shows.
        game.levelData.loseConditionMoves.Init(0);
        HeadlessPlayer.Seconds(2f);
        Play.Tap("noButton");
        HeadlessPlayer.Seconds(3f);
        Assert.Equal("LevelFailedAnniversary", Play.Windows()[0]);
        Play.Tap("xButton");
        HeadlessPlayer.Seconds(8f);

        Assert.IsType<AnniversarySagaScreen>(Shown());
        // Giving up drops the event's progress back to 1, and the value that
        // getMaxLastLevelUnlocked reads stays at 2.
        Assert.Equal(1, UserData.Instance.lastLevelUnlocked);
        Assert.True(Icon(2).isLocked);
        Assert.Equal(2, UserData.Instance.getMaxLastLevelUnlocked());
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void AStartAfterAnEventLevelWasPlayedOpensTheEventMapWithTheEventsProgress()
    {
        string save = Play.NewSaveFolder();
        Play.Start(save);
        Play.PassFirstRun();
        UserData.Instance.SetLevelsStage(UserData.LevelStage.Anniversary);
        UserData.Instance.lastLevelUnlocked = 3;
        UserData.Instance.SetLevelStars(0, 3);
        UserData.Instance.SetLevelsStage(UserData.LevelStage.Normal);
        // PlayerPrefs.Save writes the saga type to storage, so the restart on the same save folder
        // reads it.
        PlayerPrefs.SetString(SagaScreenBase.LAST_SAGA_TYPE, "AnniversarySagaScreen");
        PlayerPrefs.Save();

        // The restart reuses the save folder, so the event progress set above remains.
        Play.Start(save);
        HeadlessPlayer.Seconds(8f);
        OpenTheMap(2);

        Assert.IsType<AnniversarySagaScreen>(Shown());
        Assert.Equal(UserData.LevelStage.Anniversary, UserData.Instance.GetLevelsStage());
        Assert.Equal(3, Icon(1).numStars);
        // Event progress: level 1 has the 3 stars set at index 0, and levels up to 3 are unlocked.
        Assert.False(Icon(3).isLocked);
        Assert.True(Icon(4).isLocked);

        PressTheAnniversaryButton<SagaScreen>();
        // On the normal map, OpenTheMap(2) is the only progress set: level 1 has no stars and
        // level 3 is locked.
        Assert.Equal(0, Icon(1).numStars);
        Assert.False(Icon(2).isLocked);
        Assert.True(Icon(3).isLocked);
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }
}
