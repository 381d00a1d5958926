/*
 * Plays single moves on set levels, either by dragging a chain through the text commands or by
 * breaking a tile directly with game.BreakTile. The tests then check what broke, the score, the
 * goals, the move count and each special tile's turn-end behaviour. Drag waits three seconds after
 * each command. Kind collects the tiles of one type and requires at least one.
 * PlayAnyChainAwayFrom ends a turn by finding and playing a three-tile chain that keeps clear of
 * the tiles under test, and checks that the chain took exactly one move.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A move on the board: a chain drawn with the start's drag command, what it breaks and scores, and what the board does after it.</summary>
public class MoveTests
{
    /// <summary>
    /// All tests share this one instance, with its output discarded.
    /// </summary>
    private static readonly Commands commands = new Commands(System.IO.TextWriter.Null);

    /// <summary>
    /// The cells are joined into one "drag r,c r,c ..." line, and three seconds of play follow so
    /// that breaks and refills finish.
    /// </summary>
    private static void Drag(params string[] cells)
    {
        commands.Run("drag " + string.Join(" ", cells));
        HeadlessPlayer.Seconds(3f);
    }

    [Fact]
    public void AChainOfThreeRedTilesBreaksThemScoresAndCountsOneMove()
    {
        // Level 2 lays three red tiles in row 3, columns 2-4.
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 2);
        // The tiles are captured before the move so that the same objects can be checked after it.
        BaseTile[] reds = { game.board.TileAt(3, 2), game.board.TileAt(3, 3), game.board.TileAt(3, 4) };
        Assert.All(reds, t => Assert.Equal(TileColors.Red, t.TileColor));

        Drag("3,2", "3,3", "3,4");

        // The == null comparison uses Unity's equality, under which a destroyed object equals null
        // even though the reference itself is not null.
        Assert.All(reds, t => Assert.True(t == null));
        Assert.Equal(19, game.levelData.loseConditionMoves.GetAmountRemaining());
        Assert.Equal(3, game.levelData.winConditionsTiles[0].currentAmount);
        // Three tiles at 100 points each give 300, and 20 moves drop to 19.
        Assert.Equal(300, game.levelData.totalScore);
        Assert.True(game.moved);
    }

    [Fact]
    public void AChainsButterfliesFlyToTheScoreBarAndBurstNearIt()
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 2);
        Vector3 target = game.boardVisuals.butterflyTargetCurrentPos.position;
        // No wait is added here: the frames are stepped one at a time below so each trail can be
        // watched.
        commands.Run("drag 3,2 3,3 3,4");

        // A trail's butterfly goes when it bursts; each trail's distance to the bar is taken then.
        var flying = new HashSet<ButterflyTrail>();
        var burstAt = new Dictionary<ButterflyTrail, float>();
        for (int frame = 0; frame < 180; frame++)
        {
            // A trail counts as flying once its butterfly is seen. Its distance to the bar is
            // taken on the first frame the butterfly is gone, and only for trails that were seen
            // flying.
            foreach (ButterflyTrail trail in Object.FindObjectsOfType<ButterflyTrail>())
                if (trail.butterfly != null) flying.Add(trail);
                else if (flying.Contains(trail) && !burstAt.ContainsKey(trail)) burstAt[trail] = Vector3.Distance(trail.transform.position, target);
            HeadlessPlayer.Frame();
        }

        // One trail per broken tile: three in all.
        Assert.Equal(3, burstAt.Count);
        Assert.All(burstAt.Values, d => Assert.InRange(d, 0f, 2f));
    }

    [Fact]
    public void AChainAcrossTwoColoursOrOfTwoTilesIsNotPlayed()
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 2);
        BaseTile blue = game.board.TileAt(2, 3);
        Assert.Equal(TileColors.Blue, blue.TileColor);

        // Red, red, then the blue above: the blue can't join, and two tiles are too few.
        Drag("3,2", "3,3", "2,3");

        Assert.NotNull(game.board.TileAt(3, 2));
        Assert.Same(blue, game.board.TileAt(2, 3));
        // The chain is refused: nothing breaks, 20 moves remain, the score stays 0 and moved stays
        // false.
        Assert.Equal(20, game.levelData.loseConditionMoves.GetAmountRemaining());
        Assert.Equal(0, game.levelData.totalScore);
        Assert.False(game.moved);
    }

    [Fact]
    public void AHorizontalLineEffectClearsItsRow()
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 6);
        BaseTile carrier = null;
        // If several tiles carry a horizontal-only line effect, the last one visited is kept.
        game.board.RunOnAllTiles(t => { if (t.attachedEffect is LineDestroyEffect e && e.horizontal && !e.vertical) carrier = t; }, true);
        int row = carrier.GridPos.row;
        List<BaseTile> before = Enumerable.Range(0, game.board.Cols).Select(c => game.board.TileAt(row, c)).ToList();

        // Breaking the tile directly, without a drag, sets off the effect without using a move.
        game.BreakTile(carrier);
        HeadlessPlayer.Seconds(3f);

        Assert.All(before, t => Assert.True(t == null));
        // Every cell in the row scores at least 100; a row of 8 must add at least 800.
        Assert.True(game.levelData.totalScore >= 100 * before.Count);
    }

    [Fact]
    public void AColourBombInAChainBreaksEveryTileOfTheChainsColour()
    {
        // Level 12 lays its colour bomb at 4,3; the chain is laid in the board's least common colour.
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 12);
        Assert.IsType<ColorBombTile>(game.board.TileAt(4, 3));
        List<BaseTile> tiles = new List<BaseTile>();
        game.board.RunOnAllTiles(t => tiles.Add(t), true);
        // OrderBy is stable, so when two colours are equally rare, the one listed first is chosen.
        TileColors colour = new[] { TileColors.Orange, TileColors.Red, TileColors.Purple, TileColors.Green, TileColors.Blue }
            .OrderBy(c => tiles.Count(t => t.TileColor == c)).First();
        foreach (int col in new[] { 1, 2 }) Play.Lay<NormalTile>(game, 3, col, colour);
        List<BaseTile> targets = new List<BaseTile>();
        // The targets are recorded before the drag: every tile of the colour that can be
        // destroyed.
        game.board.RunOnAllTiles(t => { if (t.TileColor == colour && t.canBeDestroyed) targets.Add(t); }, true);

        // The step from 3,2 to 4,3 is diagonal, and the chain ends on the bomb.
        Drag("3,1", "3,2", "4,3");

        Assert.All(targets, t => Assert.True(t == null));
    }

    [Fact]
    public void BreakingATileOnSootCountsTheSlotForItsGoal()
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 4);
        // Single stops the test unless level 4 has exactly one soot goal.
        WinConditionTiles soot = game.levelData.winConditionsTiles.Single(g => g.tileType == typeof(BreakableSlot));
        GridCoord cell = null;
        // The first soot slot in row-major order; the cell == null checks end both loops as soon
        // as one is found.
        for (int r = 0; r < game.board.Rows && cell == null; r++)
            for (int c = 0; c < game.board.Cols && cell == null; c++)
                if (game.board.SlotAt(r, c) is BreakableSlot) cell = new GridCoord(r, c);

        game.BreakTile(game.board.TileAt(cell));
        HeadlessPlayer.Seconds(1f);

        Assert.Equal(1, soot.currentAmount);
        Assert.IsNotType<BreakableSlot>(game.board.SlotAt(cell));
    }

    [Fact]
    public void SpidersCountUpAndPumpkinsShrinkAtTheTurnEnd()
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 19);
        List<SpiderTile> spiders = Kind<SpiderTile>(game);
        int[] levels = spiders.Select(s => s.level).ToArray();
        PlayAnyChainAwayFrom(game, spiders.Cast<BaseTile>().ToList());
        // Every spider goes up by one level after one turn.
        Assert.Equal(levels.Select(l => l + 1), spiders.Select(s => s.level));

        game = Play.StartLevel(Play.NewSaveFolder(), 20);
        List<PumpkinTile> pumpkins = Kind<PumpkinTile>(game);
        levels = pumpkins.Select(p => p.level).ToArray();
        PlayAnyChainAwayFrom(game, pumpkins.Cast<BaseTile>().ToList());
        // Pumpkins go down by one but never below 1: level 3 becomes 2, and level 1 stays 1.
        Assert.Equal(levels.Select(l => System.Math.Max(l - 1, 1)), pumpkins.Select(p => p.level));
    }

    [Fact]
    public void ARevealedCoachsSlipperFliesToTheCoachGoalsIcon()
    {
        // Level 19's goals are its spiders, then its coaches: the coaches' icon is the second.
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 19);
        Coach coach = Kind<Coach>(game)[0];
        GameObject slipper = coach.slipper;
        // Taking away all of the coach's connections reveals the slipper.
        coach.SubstractConnections(coach.connection_numbers);

        Vector3 landing = slipper.transform.position;
        for (int frame = 0; frame < 300; frame++)
        {
            // The last position is updated only while the slipper is active, so the value kept is
            // where it was last seen during its flight.
            if (slipper != null && slipper.activeSelf) landing = slipper.transform.position;
            HeadlessPlayer.Frame();
        }

        // Seen last a frame before the flight ends; the icons stand 2 apart.
        Assert.InRange(Vector2.Distance(landing, game.boardVisuals.goalIcon[1].transform.position), 0f, 0.5f);
    }

    [Fact]
    public void APumpkinAtItsLargestBurstsAtTheTurnEndAndTheNextMoveIsPlayed()
    {
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 20);
        List<PumpkinTile> pumpkins = Kind<PumpkinTile>(game);
        PumpkinTile pumpkin = pumpkins[0];
        // Hit until it is at its largest; a pumpkin hit this turn does not shrink at its end.
        while (pumpkin.level < pumpkin.max_level) pumpkin.TriggerDestroy();
        PlayAnyChainAwayFrom(game, pumpkins.Cast<BaseTile>().ToList());
        // The five extra seconds give the burst time to finish.
        HeadlessPlayer.Seconds(5f);

        Assert.True(pumpkin == null);
        // Avoiding no tiles, the helper checks that another chain still plays and takes one move.
        PlayAnyChainAwayFrom(game, new List<BaseTile>());
    }

    [Fact]
    public void TheStagWalksOverBlockersOnItsPathAndLeavesThemInPlace()
    {
        // Level 14: the first two cells of the stag's path are laid with blockers, after a turn the third,
        // which the stag walks on to.
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 14);
        DeerTile deer = Kind<DeerTile>(game)[0];
        List<BaseTile> blockers = new List<BaseTile>();
        // Lays a blocker on the deer's i-th path slot and adds it to blockers, so that blockers[i]
        // matches pathSlots[i].
        void Lay(int i)
        {
            GridCoord cell = deer.pathSlots[i].GridPos;
            blockers.Add(Play.Lay<BlockerTile>(game, cell.row, cell.col));
        }
        Lay(0);
        Lay(1);

        // The chain avoids the deer and each blocker, so the turn's own breaks leave them alone.
        PlayAnyChainAwayFrom(game, blockers.Append(deer).ToList());
        HeadlessPlayer.Seconds(2f);
        // After one turn the deer stands on slot 1, past the blocker on slot 0, which is still in
        // place.
        Assert.Same(deer, game.board.TileAt(deer.pathSlots[1].GridPos));
        Assert.Same(blockers[0], game.board.TileAt(deer.pathSlots[0].GridPos));

        Lay(2);
        PlayAnyChainAwayFrom(game, blockers.Append(deer).ToList());
        HeadlessPlayer.Seconds(2f);
        // When the deer moves on, the blocker it stood on is back in its cell.
        Assert.Same(blockers[1], game.board.TileAt(deer.pathSlots[1].GridPos));
    }

    [Fact]
    public void AMysteryTileHitTwiceDuringItsRevealLeavesOnePieceInItsCell()
    {
        // Level 16 lays mystery tiles; a second hit within the reveal's delay starts no second spawn.
        ConnectGame game = Play.StartLevel(Play.NewSaveFolder(), 16);
        MysteryTile mystery = Kind<MysteryTile>(game)[0];
        mystery.TriggerDestroy();
        mystery.TriggerDestroy();
        HeadlessPlayer.Seconds(2f);

        List<BaseTile> onBoard = new List<BaseTile>();
        game.board.RunOnAllTiles(onBoard.Add, false);
        // The tiles on the board must equal every BaseTile in the scene, so a second spawn would
        // leave one piece too many.
        Assert.Equal(onBoard.Count, Object.FindObjectsOfType<BaseTile>().Length);
    }

    private static List<T> Kind<T>(ConnectGame game) where T : BaseTile
    {
        List<T> found = new List<T>();
        game.board.RunOnAllTiles(t => { if (t is T) found.Add((T)t); }, true);
        // The test fails early if the level has none of this kind.
        Assert.NotEmpty(found);
        return found;
    }

    /// <summary>Plays a chain of three plain tiles of one colour, none of them beside the given tiles.</summary>
    private static void PlayAnyChainAwayFrom(ConnectGame game, List<BaseTile> avoid)
    {
        Board b = game.board;
        // A free cell holds a tile of exactly NormalTile with no effect, at a Manhattan distance
        // over 1 from each tile to avoid. That rules out the avoided tile and its four orthogonal
        // neighbours, but not its diagonal ones.
        bool Free(int r, int c) => b.TileAt(r, c) != null && b.TileAt(r, c).GetType() == typeof(NormalTile) && b.TileAt(r, c).attachedEffect == null &&
            avoid.All(a => System.Math.Abs(a.GridPos.row - r) + System.Math.Abs(a.GridPos.col - c) > 1);
        // Only the active rows are searched, from StartActiveRows for ActiveRows rows, across all
        // columns.
        var cells = Enumerable.Range(b.StartActiveRows, b.ActiveRows).SelectMany(r => Enumerable.Range(0, b.Cols).Select(c => new GridCoord(r, c)))
            .Where(x => Free(x.row, x.col)).ToList();
        // Two cells link when they are different, within one row and one column of each other
        // (diagonals included) and of the same colour.
        bool Next(GridCoord x, GridCoord y) => x != y && System.Math.Abs(x.row - y.row) <= 1 && System.Math.Abs(x.col - y.col) <= 1 && b.TileAt(x).TileColor == b.TileAt(y).TileColor;
        foreach (GridCoord x in cells)
            foreach (GridCoord y in cells.Where(y => Next(x, y)))
                foreach (GridCoord z in cells.Where(z => z != x && Next(y, z)))
                {
                    int movesLeft = game.levelData.loseConditionMoves.GetAmountRemaining();
                    Drag(new[] { x, y, z }.Select(g => g.row + "," + g.col).ToArray());
                    // One move fewer shows that the chain was accepted.
                    Assert.Equal(movesLeft - 1, game.levelData.loseConditionMoves.GetAmountRemaining());
                    return;
                }
        // Reached only when no valid triple of free cells exists.
        Assert.Fail("no chain of three on the board");
    }
}
