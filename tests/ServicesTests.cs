/*
 * Tests the game's save, lives, power-up and holiday services directly rather than through taps.
 * Each test uses a fresh folder from Play.NewSaveFolder. The save test goes through a full game
 * start, and the lives and power-up tests through HeadlessPlayer.Init. The holiday test builds
 * only a Holliday value. The lives test changes a global setting and puts it back in a finally
 * block.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The game's own services: the save, lives, power-ups, holidays.</summary>
public class ServicesTests
{
    [Fact]
    public void ProgressSurvivesARestartFromTheBackupWhenTheMainSaveIsBroken()
    {
        string save = Play.NewSaveFolder();
        Play.Start(save);
        Play.PassFirstRun();
        // The expected dust is read before the 40 is added, so it holds the balance after that
        // gain, for example 0 + 40 = 40.
        int dust = UserData.Instance.GetFairyDust() + 40;
        UserData.Instance.AddFairyDust(40);
        UserData.Instance.SetLevelStars(2, 3);
        UserData.Instance.Save();
        // The backup is captured right after Save, so it holds the extra 40 dust and the 3 stars
        // for level 2, not the later changes.
        string backup = File.ReadAllText(Path.Combine(save, "userdatab.dat"));

        // These unsaved changes, the broken main file and the restored backup mean the restart can
        // only reach the 40 dust and 3 stars through the backup.
        UserData.Instance.AddFairyDust(1000);
        UserData.Instance.SetLevelStars(2, 1);
        File.WriteAllText(Path.Combine(save, "userdata.dat"), "{ broken");
        File.WriteAllText(Path.Combine(save, "userdatab.dat"), backup);

        Play.Start(save);
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(dust, UserData.Instance.GetFairyDust());
        Assert.Equal(3, UserData.Instance.GetLevelStars(2));
        // Loading a file that does not exist returns false.
        Assert.False(UserData.Instance.Load("missing.dat"));
    }

    [Fact]
    public void LivesRefillOverTimeUpToTheMaximumWhileBoughtOnesGoAbove()
    {
        HeadlessPlayer.Init(AppContext.BaseDirectory, Play.NewSaveFolder(), 1280, 720);
        int refill = GlobalVars.liveReplenishTimeSeconds;
        // A 1 second refill lets the 1.1 second sleep cover exactly one refill. The finally block
        // restores the old value for other tests.
        GlobalVars.liveReplenishTimeSeconds = 1;
        try
        {
            UserData user = UserData.Instance;
            // Starting from full: max minus 2, then one life refilled after the wait, leaves max
            // minus 1.
            user.AddLives(GlobalVars.maxLives, false, false);
            Assert.Equal(GlobalVars.maxLives, user.GetLives());
            user.AddLives(-2, false, false);
            Thread.Sleep(1100);
            user.UpdateLives();
            Assert.Equal(GlobalVars.maxLives - 1, user.GetLives());

            // With the second argument false, adding 3 to max minus 1 stops at max. With true, the
            // 3 go above it.
            user.AddLives(3, false, false);
            Assert.Equal(GlobalVars.maxLives, user.GetLives());
            user.AddLives(3, true, false);
            Assert.Equal(GlobalVars.maxLives + 3, user.GetLives());
            // Removes max plus 3, bringing the count back to 0.
            user.AddLives(-GlobalVars.maxLives - 3, false, false);
        }
        finally
        {
            GlobalVars.liveReplenishTimeSeconds = refill;
        }
    }

    [Fact]
    public void ExtraMovesPowerupIsTakenFromTheInventoryToContinueTheLevel()
    {
        HeadlessPlayer.Init(AppContext.BaseDirectory, Play.NewSaveFolder(), 1280, 720);
        LevelManager.SetCurrentLevel(1, LevelManager.LevelTypes.Normal);
        ConnectGame game = new GameObject("Board").AddComponent<ConnectGame>();
        game.levelData = LevelManager.GetCurrentLevel();
        int moves = game.levelData.loseConditionMoves.GetAmountRemaining();
        PowerupManager powerups = PowerupManager.Instance;
        // An empty inventory makes the first use spend nothing and leave the moves unchanged.
        UserData.Instance.SetPowerupCount(PowerupManager.POWERUP_ADD_MOVES, 0);

        powerups.UseActivePowerup(false);
        Assert.Equal(moves, game.levelData.loseConditionMoves.GetAmountRemaining());

        powerups.AddPowerup(PowerupManager.POWERUP_ADD_MOVES, 1);
        powerups.UseActivePowerup(false);
        Assert.Equal(0, powerups.GetPowerupCount(PowerupManager.POWERUP_ADD_MOVES));
        // One add-moves power-up is spent, giving 5 more moves.
        Assert.Equal(moves + 5, game.levelData.loseConditionMoves.GetAmountRemaining());
    }

    [Fact]
    public void AHolidayRunsFromItsStartToItsEndDayAcrossTheNewYear()
    {
        // The start month is later than the end month, so the range wraps over the new year. Both
        // end days count: 15 Dec and 6 Jan are active, while 14 Dec and 7 Jan are not.
        HollidaysManager.Holliday winter = new HollidaysManager.Holliday { start_month = 12, start_day = 15, end_month = 1, end_day = 6 };
        Assert.True(winter.IsActive(new DateTime(2026, 12, 15)));
        Assert.True(winter.IsActive(new DateTime(2027, 1, 6)));
        Assert.False(winter.IsActive(new DateTime(2027, 1, 7)));
        Assert.False(winter.IsActive(new DateTime(2026, 12, 14)));
    }
}
