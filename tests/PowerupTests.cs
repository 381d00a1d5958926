using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The in-board power-ups, armed by a tap on their button in the bar and aimed by a tap on a cell: what each clears, what a use costs, and the cells a tutorial step allows.</summary>
public class PowerupTests : IDisposable
{
    private static readonly Commands commands = new Commands(System.IO.TextWriter.Null);

    /// <summary>Starts a level with the kind's button in the bar (the companion slot when it is not one of the two fixed ones) and count of it owned; the level's goals are put out of reach so no win breaks further tiles.</summary>
    private static ConnectGame Start(int level, Powerup.Types type, int count = 1)
    {
        PowerupManager.Instance.SetSelectedPowerup(type);
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), level);
        PowerupManager.Instance.AddPowerup(type, count);
        game.boardVisuals.powerupMenuLandscape.UpdatePowerupCount();
        foreach (WinConditionTiles goal in game.levelData.winConditionsTiles) goal.amountRequired = 1000;
        return game;
    }

    /// <summary>A tap on the kind's button, then on the cell (if any), then the time its effect takes.</summary>
    private static void Use(Powerup.Types type, string cell)
    {
        commands.Run("tap " + PowerupManager.Instance.GetPowerupType(type) + "(Clone)");
        if (cell != null) commands.Run("tap " + cell);
        HeadlessPlayer.Seconds(8f);
    }

    private static Dictionary<(int row, int col), BaseTile> Tiles(ConnectGame game)
    {
        var tiles = new Dictionary<(int, int), BaseTile>();
        for (int r = 0; r < game.board.Rows; r++)
            for (int c = 0; c < game.board.Cols; c++)
                if (game.board.TileAt(r, c) != null) tiles[(r, c)] = game.board.TileAt(r, c);
        return tiles;
    }

    /// <summary>The cells whose tiles (of those on the board before) are gone; the others are still in play.</summary>
    private static HashSet<(int row, int col)> Cleared(Dictionary<(int row, int col), BaseTile> before)
    {
        return new HashSet<(int, int)>(before.Where(p => p.Value == null).Select(p => p.Key));
    }

    private static HashSet<(int row, int col)> Cells(Dictionary<(int row, int col), BaseTile> before, Func<int, int, bool> where)
    {
        return new HashSet<(int, int)>(before.Keys.Where(k => where(k.row, k.col)));
    }

    /// <summary>Keeps those tiles from falling.</summary>
    private static void Hold(Dictionary<(int row, int col), BaseTile> tiles)
    {
        foreach (BaseTile t in tiles.Values) t.canBeMoved = false;
    }

    private static UIPowerup Button(ConnectGame game, Powerup.Types type)
    {
        return game.boardVisuals.powerupMenuLandscape.GetUiPowerUp(type);
    }

    public void Dispose()
    {
        // The companion pick is a static of the game: leave the bar as other tests expect it.
        Play.Forget(typeof(PowerupManager));
        UIPowerup.bPowerupInUse = false;
    }

    [Theory]
    [InlineData(Powerup.Types.WishMagicTile)]
    [InlineData(Powerup.Types.Gus)]
    [InlineData(Powerup.Types.Jacqueline)]
    [InlineData(Powerup.Types.Sword)]
    public void APowerupClearsItsShapeAroundTheTappedCell(Powerup.Types type)
    {
        ConnectGame game = Start(1, type);
        var before = Tiles(game);

        Use(type, "2,4");

        Func<int, int, bool> shape =
            type == Powerup.Types.WishMagicTile ? (r, c) => r == 2 && c == 4 :
            type == Powerup.Types.Gus ? (r, c) => Math.Abs(r - 2) <= 1 && Math.Abs(c - 4) <= 1 :
            type == Powerup.Types.Jacqueline ? (r, c) => c == 4 :
            (Func<int, int, bool>)((r, c) => r == 2);
        Assert.Equal(Cells(before, shape), Cleared(before));
    }

    [Fact]
    public void TheButterflyClearsEveryTileOfTheTappedColour()
    {
        ConnectGame game = Start(1, Powerup.Types.ButterflyTile);
        var before = Tiles(game);
        TileColors colour = before[(3, 3)].TileColor;

        Use(Powerup.Types.ButterflyTile, "3,3");

        Assert.Equal(Cells(before, (r, c) => before[(r, c)].TileColor == colour), Cleared(before));
    }

    [Fact]
    public void TeddyGivesTheTappedTileACrossThatClearsItsRowAndColumnWhenItBreaks()
    {
        ConnectGame game = Start(1, Powerup.Types.Teddy);
        var before = Tiles(game);

        Use(Powerup.Types.Teddy, "3,2");

        Assert.Empty(Cleared(before));
        BaseTile tile = before[(3, 2)];
        LineDestroyEffect cross = Assert.IsType<LineDestroyEffect>(tile.attachedEffect);
        Assert.True(cross.horizontal && cross.vertical);

        // Held in place: a sweep up the column can pass a tile falling the other way.
        Hold(before);
        game.BreakTile(tile);
        HeadlessPlayer.Seconds(3f);
        Assert.Equal(Cells(before, (r, c) => r == 3 || c == 2), Cleared(before));
    }

    [Fact]
    public void ThePumpkinBurstsUpToFivePlainTilesEachWithItsFourNeighbours()
    {
        ConnectGame game = Start(1, Powerup.Types.Pumpkin);
        var before = Tiles(game);
        // Held in place, so each burst, which strikes cells over a few seconds, meets the tiles
        // that stood there.
        Hold(before);

        // Each star leaves a crack on the tile it marks until the burst there.
        commands.Run("tap Pumpkin(Clone)");
        commands.Run("tap 3,3");
        var centres = new HashSet<(int row, int col)>();
        for (int frame = 0; frame < 240; frame++)
        {
            foreach (Transform crack in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "crackPrefab(Clone)"))
                centres.Add(before.Keys.OrderBy(k => Vector2.Distance(game.tileRoot.TransformPoint(game.board.GetLocalPos(k.row, k.col, 0f)), crack.position)).First());
            HeadlessPlayer.Frame();
        }

        Assert.InRange(centres.Count, 1, 5);
        Assert.All(centres, k => Assert.True(k != (3, 3) && before[k].GetType() == typeof(NormalTile)));
        Assert.Equal(Cells(before, (r, c) => centres.Any(k => Math.Abs(k.row - r) + Math.Abs(k.col - c) <= 1)), Cleared(before));
    }

    [Fact]
    public void NoTwoPumpkinStarsMarkTheSameTile()
    {
        // Blockers everywhere but the tapped cell and 5,5 leave one tile for the stars to mark.
        ConnectGame game = Start(1, Powerup.Types.Pumpkin);
        foreach ((int row, int col) in Tiles(game).Keys.Where(k => k != (3, 3) && k != (5, 5))) Play.Lay<BlockerTile>(game, row, col);
        HeadlessPlayer.Frame();
        Hold(Tiles(game));

        commands.Run("tap Pumpkin(Clone)");
        commands.Run("tap 3,3");
        var cracks = new HashSet<Transform>();
        for (int frame = 0; frame < 240; frame++)
        {
            cracks.UnionWith(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "crackPrefab(Clone)"));
            HeadlessPlayer.Frame();
        }

        Assert.Single(cracks);
    }

    [Theory]
    [InlineData(Powerup.Types.WishMagicTile, 1)]
    [InlineData(Powerup.Types.AddMoves, 1)]
    public void AUseTakesOneFromTheInventoryAndTheButtonShowsIt(Powerup.Types type, int level)
    {
        ConnectGame game = Start(level, type, 2);
        Assert.Equal("2", Button(game, type).transform.Find("PowerupCount").GetComponent<TextMesh>().text);

        // The extra moves and time act on the tap on the button alone.
        Use(type, type == Powerup.Types.AddMoves || type == Powerup.Types.AddTime ? null : "3,3");

        Assert.Equal(1, PowerupManager.Instance.GetPowerupCount(type));
        Assert.Equal("1", Button(game, type).transform.Find("PowerupCount").GetComponent<TextMesh>().text);
        Assert.Null(game.touchedPowerup);
        Assert.False(UIPowerup.bPowerupInUse);
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void InATutorialStepAPowerupActsOnlyOnTheStepsCells()
    {
        // Level 2's first step allows only cells (3,2), (3,3) and (3,4).
        ConnectGame game = Start(2, Powerup.Types.WishMagicTile);
        var before = Tiles(game);

        Use(Powerup.Types.WishMagicTile, "0,0");
        Assert.Empty(Cleared(before));
        Assert.NotNull(game.touchedPowerup);
        Assert.Equal(1, PowerupManager.Instance.GetPowerupCount(Powerup.Types.WishMagicTile));

        commands.Run("tap 3,3");
        HeadlessPlayer.Seconds(8f);
        Assert.Equal(new HashSet<(int, int)> { (3, 3) }, Cleared(before));
        Assert.Equal(0, PowerupManager.Instance.GetPowerupCount(Powerup.Types.WishMagicTile));
    }
}
