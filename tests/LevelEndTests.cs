/*
 * Each test plays a level's ending through the shared text commands and runs headless time before
 * it checks windows, saved progress and lives. Play.StartLevel opens the level on a new save
 * folder and drops the UserData singleton, so progress does not carry from one test to the next.
 * The pause-menu test is the exception: it reuses one folder so the lives from its first exit are
 * read back on the second start. Run pairs each command with a wait, because a drag or tap only
 * starts the animations and window changes that the assertions look at.
 */
using UnityEngine;
using Xunit;

/// <summary>The end of a level: a win saved, a loss and its continue offer, the pause menu and the life a level takes.</summary>
public class LevelEndTests
{
    /// <summary>
    /// Output goes to TextWriter.Null; the one instance serves every test in the class.
    /// </summary>
    private static readonly Commands commands = new Commands(System.IO.TextWriter.Null);

    /// <summary>
    /// The wait has to cover the whole reaction: with too short a wait, the windows and saved
    /// values are checked before they change.
    /// </summary>
    private static void Run(string line, float seconds)
    {
        commands.Run(line);
        HeadlessPlayer.Seconds(seconds);
    }

    [Fact]
    public void AWonLevelSavesItsScoreAndStarsAndUnlocksTheNext()
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 2);
        // With level 2 as the last unlocked level, the win has to move the unlock on to 3, which
        // is checked below.
        UserData.Instance.lastLevelUnlocked = 2;
        // Level 2's three reds in row 3 meet a goal of three.
        game.levelData.winConditionsTiles[0].amountRequired = 3;

        Run("drag 3,2 3,3 3,4", 30f);

        Assert.Equal(new[] { "LevelComplete" }, Play.Windows());
        Assert.Equal(0, game.levelData.loseConditionMoves.GetAmountRemaining());
        UserData user = UserData.Instance;
        // Score, stars and fails are looked up by level number minus one: level 2 is 1 here, and
        // level 15 is 14 further down.
        Assert.Equal(game.levelData.totalScore, user.GetLevelScore(false, user.GetLevelsStage(), 1));
        // Stars are the count of milestones that the total score reaches: with milestones 100, 200
        // and 300 and a score of 250, the player is expected to get 2.
        Assert.Equal(System.Linq.Enumerable.Count(game.levelData.starMilestones, m => game.levelData.totalScore >= m), user.GetLevelStars(1));
        Assert.Equal(3, user.lastLevelUnlocked);
        Assert.True(GlobalVars.unlockNextLevelAnim);

        Run("tap continueButton", 3f);
        Assert.Equal("saga", HeadlessPlayer.RequestedScene);
        // A won level costs no life, so lives stay at the maximum after going back to the map.
        Assert.Equal(GlobalVars.maxLives, user.GetLives());
    }

    [Fact]
    public void AFairyGodmotherWinDuringTheStoreTutorialStillOffersContinue()
    {
        // Level 17 is played by the fairy godmother; the store tutorial's first part is done.
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 17);
        UserData.Instance.lastLevelUnlocked = 17;
        UserData.Instance.SetStoreTutorial1(true);
        // Both goals are set to zero, so any accepted chain is enough to win.
        game.levelData.winConditionsTiles[0].amountRequired = 0;
        game.levelData.winConditionWishMagic.targetScore = 0;
        // Three reds laid in row 7, columns 3 to 5, give the drag a valid chain whatever the level
        // lays there.
        for (int col = 3; col <= 5; col++) Play.Lay<NormalTile>(game, 7, col, TileColors.Red);

        Run("drag 7,3 7,4 7,5", 30f);

        Assert.Equal(new[] { "LevelComplete" }, Play.Windows());
        Assert.True(Play.Top<LevelComplete>().continueButton.gameObject.activeSelf);
    }

    /// <summary>Level 15 with the prince at 11,3 and Cindy at 4,3; the cells given are laid red.</summary>
    private static ConnectGame LevelFifteenWithRedsAt(params (int row, int col)[] cells)
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 15);
        UserData.Instance.lastLevelUnlocked = 15;
        // These checks stop the tests if level 15's layout moves the prince or Cindy, because
        // every drag below relies on those cells.
        Assert.IsType<PrinceTile>(game.board.TileAt(11, 3));
        Assert.IsType<CindyTile>(game.board.TileAt(4, 3));
        foreach ((int row, int col) in cells) Play.Lay<NormalTile>(game, row, col, TileColors.Red);
        return game;
    }

    [Fact]
    public void ThePrincesChainEndingOnCindyWinsTheLevel()
    {
        // Cindy is brought to 8,3, the two cells between laid red.
        ConnectGame game = LevelFifteenWithRedsAt((9, 3), (10, 3));
        // Play.Lay destroys the tile at 8,3 and spawns Cindy there, which makes the chain from
        // 11,3 four cells long. The Cindy at 4,3 stays where it is.
        Play.Lay<CindyTile>(game, 8, 3);

        Run("drag 11,3 10,3 9,3 8,3", 30f);

        Assert.Equal(1, game.levelData.winConditionsTiles[0].AmountCompleted());
        Assert.Equal(new[] { "LevelComplete" }, Play.Windows());
        UserData user = UserData.Instance;
        Assert.Equal(game.levelData.totalScore, user.GetLevelScore(false, user.GetLevelsStage(), 14));
        Assert.True(user.GetLevelStars(14) > 0);
        Assert.Equal(16, user.lastLevelUnlocked);
    }

    [Fact]
    public void NoTileOffThePrincesPathMovesUntilHeHasWalkedIt()
    {
        (int, int)[] path = { (10, 4), (9, 5), (8, 6), (7, 6) };
        // The path steps diagonally; a chain accepts any of the eight neighbours.
        ConnectGame game = LevelFifteenWithRedsAt(path);
        var others = new System.Collections.Generic.Dictionary<BaseTile, (int, int)>();
        // Every tile except the prince and the tiles on the path is recorded with its cell, so the
        // test can later check that it is still the same object in the same place.
        game.board.RunOnAllTiles(t => { if (!System.Array.Exists(path, c => c == (t.GridPos.row, t.GridPos.col)) && !(t is PrinceTile)) others[t] = (t.GridPos.row, t.GridPos.col); }, true);

        // Four steps of 0.2 s: the cells he has left are empty while he walks.
        Run("drag 11,3 10,4 9,5 8,6 7,6", 0.6f);
        // At 0.6 s the prince is still walking, and his starting cell stays empty.
        Assert.Null(game.board.TileAt(11, 3));
        Assert.All(others, o => Assert.Same(o.Key, game.board.TileAt(o.Value.Item1, o.Value.Item2)));

        // After the walk, the board refills: his starting cell holds a tile again.
        HeadlessPlayer.Seconds(3f);
        Assert.NotNull(game.board.TileAt(11, 3));
    }

    [Fact]
    public void ThePrincesLineSweepAwayFromCindyBreaksNeitherOfThem()
    {
        // Six in column 3 earn him a vertical sweep, fired from 6,3 along his and Cindy's column.
        ConnectGame game = LevelFifteenWithRedsAt((10, 3), (9, 3), (8, 3), (7, 3), (6, 3));

        Run("drag 11,3 10,3 9,3 8,3 7,3 6,3", 6f);

        // The chain does not end on Cindy, so the goal stays at zero and no window opens.
        Assert.Equal(0, game.levelData.winConditionsTiles[0].AmountCompleted());
        Assert.Empty(Play.Windows());
        int prince = 0, cindy = 0;
        // The prince and Cindy are counted across the whole board: exactly one of each must
        // survive the sweep.
        game.board.RunOnAllTiles(t => { prince += t is PrinceTile ? 1 : 0; cindy += t is CindyTile ? 1 : 0; }, true);
        Assert.Equal((1, 1), (prince, cindy));
    }

    [Fact]
    public void OutOfMovesOffersAContinueThatAddsMovesAndGivingUpCostsALife()
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 2);
        PowerupManager.Instance.AddPowerup(Powerup.Types.AddMoves, 1);
        // With one move left, the drag uses it up, and the one AddMoves owned makes the UsePowerup
        // offer appear.
        game.levelData.loseConditionMoves.Init(1);

        Run("drag 3,2 3,3 3,4", 4f);
        Assert.Equal(new[] { "UsePowerup" }, Play.Windows());

        Run("tap yesButton", 3f);
        Assert.Empty(Play.Windows());
        // The accepted continue turns 0 moves into 5 and uses up the owned AddMoves.
        Assert.Equal(5, game.levelData.loseConditionMoves.GetAmountRemaining());
        Assert.Equal(0, PowerupManager.Instance.GetPowerupCount(Powerup.Types.AddMoves));

        // Moves are forced back to zero to run out a second time; this time the offer is refused.
        game.levelData.loseConditionMoves.Init(0);
        HeadlessPlayer.Seconds(1f);
        Run("tap noButton", 3f);
        Assert.Equal(new[] { "LevelFailed" }, Play.Windows());
        Assert.Equal(1, UserData.Instance.GetLevelFails(1));
        Run("tap closeButton", 3f);
        Assert.Equal("saga", HeadlessPlayer.RequestedScene);
        // Giving up and going back to the map costs one life.
        Assert.Equal(GlobalVars.maxLives - 1, UserData.Instance.GetLives());
    }

    [Fact]
    public void LeavingFromThePauseMenuCostsALifeOnlyAfterAMove()
    {
        // One folder for both starts, so the second start reads the lives saved by the first exit.
        string folder = Play.NewSaveFolder();
        Play.StartLevel(folder, 2);
        Play.Escape();
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "InGameMenu" }, Play.Windows());
        Run("tap buttonExitGame", 3f);
        // Leaving before any move keeps every life.
        Assert.Equal(GlobalVars.maxLives, UserData.Instance.GetLives());

        Play.StartLevel(folder, 2);
        Run("drag 3,2 3,3 3,4", 3f);
        Run("tap PauseButton", 1f);
        // The longer wait covers the exit and the scene change to the map.
        Run("tap buttonExitGame", 8f);
        Assert.Equal("saga", HeadlessPlayer.RequestedScene);
        Assert.Equal(GlobalVars.maxLives - 1, UserData.Instance.GetLives());
    }
}
