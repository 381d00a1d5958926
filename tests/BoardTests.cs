/*
 * Plays levels through the headless engine and checks three things: the parsed LevelData of a
 * level file, the tile and slot objects the board builds from its layers, and how tiles move after
 * some are destroyed. Each test takes a new save folder from Play.NewSaveFolder. Movement is
 * checked by destroying tiles with TriggerDestroy, advancing the engine clock with
 * HeadlessPlayer.Seconds, and then reading the board again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The level scene: a level file read into LevelData, the board built from its layers, and tiles falling, sliding and refilling.</summary>
public class BoardTests
{
    [Fact]
    public void LevelFilesGiveTheirLoseConditionGoalsAndStars()
    {
        // The engine is set up before LevelManager is used, because this test reads levels without
        // going through Play.StartLevel.
        HeadlessPlayer.Init(System.AppContext.BaseDirectory, Play.NewSaveFolder(), 1280, 720);

        LevelManager.SetCurrentLevel(1, LevelManager.LevelTypes.Normal);
        LevelData moves = LevelManager.GetCurrentLevel();
        Assert.True(moves.loseConditionMoves.Active);
        Assert.False(moves.loseConditionTime.Active);
        Assert.Equal(20, moves.loseConditionMoves.GetAmountRemaining());
        WinConditionTiles goal = Assert.Single(moves.winConditionsTiles);
        Assert.Equal(typeof(NormalTile), goal.tileType);
        Assert.Equal(TileColors.Red, goal.tileColor);
        Assert.Equal(15, goal.amountRequired);
        Assert.Equal(new[] { 3000, 6000, 9000 }, moves.starMilestones);
        // Nothing has been collected toward the 15 red tiles yet, so the win check is false right
        // after loading.
        Assert.False(moves.CheckWinCondition());

        LevelManager.SetCurrentLevel(16, LevelManager.LevelTypes.Normal);
        LevelData time = LevelManager.GetCurrentLevel();
        Assert.True(time.loseConditionTime.Active);
        Assert.False(time.loseConditionMoves.Active);
        Assert.Equal(120, time.loseConditionTime.GetAmountRemaining());
        Assert.Equal(2, time.NumDeeds());
        Assert.NotNull(time.winConditionLasso);
    }

    [Fact]
    public void TheBoardHoldsTheLayersTilesAndSlotsWithPortalsAndTheStagPathLinked()
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 18);
        LevelData level = game.levelData;
        // Level 18's cell values: tile-map values, the tileset id plus one.
        var tiles = new Dictionary<uint, System.Type> { { 2, typeof(NormalTile) }, { 7, typeof(BlockerTile) }, { 9, typeof(GoalTile) }, { 22, typeof(PortalTileIn) }, { 23, typeof(PortalTileOut) }, { 24, typeof(LinkTile) } };
        var slots = new Dictionary<uint, System.Type> { { 51, typeof(NormalSlot) }, { 53, typeof(LinkSlot) }, { 56, typeof(SpawnerSlot) } };
        // Indexing the tables with [] makes any unexpected cell value fail the test with
        // KeyNotFoundException. A slot value of 0 means the cell has no slot object.
        for (int row = 0; row < level.rows; row++)
            for (int col = 0; col < level.cols; col++)
            {
                Assert.Equal(tiles[level.tileLayer[row, col]], game.board.TileAt(row, col).GetType());
                NormalSlot slot = game.board.SlotAt(row, col);
                if (level.slotLayer[row, col] == 0) Assert.Null(slot);
                else Assert.Equal(slots[level.slotLayer[row, col]], slot.GetType());
            }
        List<BaseTile> all = new List<BaseTile>();
        game.board.RunOnAllTiles(all.Add, false);
        // Entrances and exits are paired by the order in which RunOnAllTiles visits them: the i-th
        // entrance must link to the i-th exit and back.
        PortalTileIn[] ins = all.OfType<PortalTileIn>().ToArray();
        PortalTileOut[] outs = all.OfType<PortalTileOut>().ToArray();
        Assert.Equal(4, ins.Length);
        for (int i = 0; i < ins.Length; i++)
        {
            Assert.Same(outs[i], ins[i].GetPortalTileOutLink());
            Assert.Same(ins[i], outs[i].GetPortalTileInLink());
        }

        game = Play.StartLevel(Play.NewSaveFolder(), 14);
        DeerTile deer = null;
        game.board.RunOnAllTiles(t => deer = t as DeerTile ?? deer, false);
        // Path cells are counted from the raw slot values with the top four bits masked off,
        // keeping values 48 to 50. For example, 0x10000031 masks to 49 and counts. The deer's path
        // must have one slot for each such cell.
        int pathCells = game.levelData.slotLayer.Cast<uint>().Count(v => (v & 0x0FFFFFFF) >= 48 && (v & 0x0FFFFFFF) <= 50);
        Assert.Equal(pathCells, deer.pathSlots.Count);
        GridCoord previous = deer.GridPos;
        for (int i = 0; i < deer.pathSlots.Count; i++)
        {
            GridCoord cell = deer.pathSlots[i].GridPos;
            Assert.Equal(i, deer.pathSlots[i].index);
            // Each step is one cell up, down, left or right from the one before, starting at the
            // deer's own cell, so the path is unbroken and its order matches the index values.
            Assert.Equal(1, System.Math.Abs(cell.row - previous.row) + System.Math.Abs(cell.col - previous.col));
            previous = cell;
        }
    }

    [Fact]
    public void AnEmptiedColumnFallsAndRefillsFromItsSpawnRule()
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 1);
        Board board = game.board;
        BaseTile second = board.TileAt(board.Rows - 2, 0);
        // Row Rows-1 is the bottom row: once the bottom tile of column 0 is destroyed, the tile
        // one row above must fall into its place within two seconds.
        board.TileAt(board.Rows - 1, 0).TriggerDestroy(true);
        HeadlessPlayer.Seconds(2f);
        Assert.Same(second, board.TileAt(board.Rows - 1, 0));

        // Level 1's rule for every column is O.R.G.B: refilled tiles are never purple.
        List<BaseTile> old = Enumerable.Range(0, board.Rows).Select(r => board.TileAt(r, 0)).ToList();
        // Clearing the whole column checks the refill: each cell must end with a new, active tile,
        // not an old one and not null.
        foreach (BaseTile t in old) t.TriggerDestroy(true);
        HeadlessPlayer.Seconds(3f);
        for (int row = 0; row < board.Rows; row++)
        {
            BaseTile t = board.TileAt(row, 0);
            Assert.NotNull(t);
            Assert.DoesNotContain(t, old);
            Assert.Contains(t.TileColor, new[] { TileColors.Orange, TileColors.Red, TileColors.Green, TileColors.Blue });
            Assert.Equal(BaseTile.STATE_ACTIVE, t.State);
        }
    }

    [Fact]
    public void TilesSlideUnderABlockerAndFallThroughAPortal()
    {
        // Level 5: blockers fill rows 3-4 of columns 3-4, so nothing falls into (5,3) from above:
        // the tile up and to the left slides in.
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 5);
        // (4,2) is the cell up and to the left of the destroyed cell (5,3).
        BaseTile left = game.board.TileAt(4, 2);
        game.board.TileAt(5, 3).TriggerDestroy(true);
        HeadlessPlayer.Seconds(2f);
        Assert.Same(left, game.board.TileAt(5, 3));
        Assert.IsType<BlockerTile>(game.board.TileAt(4, 3));

        // Level 18: the tile above the first entrance (5,0) leaves under the first exit (2,4).
        game = Play.StartLevel(Play.NewSaveFolder(), 18);
        BaseTile aboveEntrance = game.board.TileAt(4, 0);
        // (3,4) is the cell under the exit. The moved tile's own GridPos must match its new board
        // cell, and the entrance column must refill so that (4,0) is not left empty.
        game.board.TileAt(3, 4).TriggerDestroy(true);
        HeadlessPlayer.Seconds(3f);
        Assert.Same(aboveEntrance, game.board.TileAt(3, 4));
        Assert.Equal(new GridCoord(3, 4), aboveEntrance.GridPos);
        Assert.NotNull(game.board.TileAt(4, 0));
    }
}
