using System;
using UnityEngine;
using Xunit;

/// <summary>The daily wheel on the map: a spin pays the slice it stops on, once a day, and the login streak.</summary>
public class WheelTests
{
    private static readonly Commands commands = new Commands(System.IO.TextWriter.Null);

    /// <summary>A player past the wheel's level on the map. Past level 8 the map's first visit is the dust-store tutorial, unless the player has done it.</summary>
    private static void OpenTheMap(bool storeTutorialDone, Action beforeMap = null)
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        UserData.Instance.lastLevelUnlocked = 9;
        UserData.Instance.SetStoreTutorial1(storeTutorialDone);
        if (beforeMap != null) beforeMap();
        Play.Tap("buttonPlay");
        HeadlessPlayer.Seconds(20f);
    }

    /// <summary>A player past the wheel's level, with the store tutorial done, on the map; the wheel opened from the map menu.</summary>
    private static SpinWheelStage2 OpenWheelOnTheMap(Action beforeMap = null)
    {
        OpenTheMap(true, beforeMap);
        Play.Tap("buttonDailySpin");
        HeadlessPlayer.Seconds(3f);
        return Play.Top<SpinWheelStage2>();
    }

    /// <summary>Swipes the wheel; the slice under the pointer once it has stopped, then the payout's time.</summary>
    private static FillPie Spin(SpinWheelStage2 wheel)
    {
        WheelSpin spin = wheel.GetComponentInChildren<WheelSpin>();
        commands.Run("drag wheelSpin/Slice0 wheelSpin/Slice1 wheelSpin/Slice2");
        for (int i = 0; i < 600 && spin.getSpinningSpeed() != 0f; i++) HeadlessPlayer.Frame();
        FillPie won = spin.transform.GetChild(spin.getWinningIndex() - 1).GetComponent<FillPie>();
        HeadlessPlayer.Seconds(15f);
        return won;
    }

    [Fact]
    public void ASpinPaysTheSliceItStopsOnAndOnlyOnceADay()
    {
        SpinWheelStage2 wheel = OpenWheelOnTheMap();
        UserData user = UserData.Instance;
        user.AddLives(-3, false, true);
        int lives = user.GetLives(), dust = user.GetFairyDust();
        int[] powerups = new int[(int)Powerup.Types.Count];
        for (int i = 0; i < powerups.Length; i++) powerups[i] = user.GetPowerupCount((Powerup.Types)i);

        FillPie won = Spin(wheel);

        Assert.Equal(won.powerupName, SpinWheelStage2.winningItems[0]);
        int quantity = int.Parse(won.caption.text);
        Assert.Equal(lives + (won.powerupName == "heart" ? quantity : 0), user.GetLives());
        Assert.Equal(dust + (won.powerupName == "magic" ? quantity : 0), user.GetFairyDust());
        for (int i = 0; i < powerups.Length; i++)
            Assert.Equal(powerups[i] + (((Powerup.Types)i).ToString() == won.powerupName ? quantity : 0), user.GetPowerupCount((Powerup.Types)i));
        Assert.Equal(1, user.GetContionousDaysLoggedIn());

        // The same day the wheel stays locked: a swipe pays nothing.
        if (wheel != null) wheel.Close();
        HeadlessPlayer.Seconds(2f);
        Play.Tap("buttonDailySpin");
        HeadlessPlayer.Seconds(3f);
        wheel = Play.Top<SpinWheelStage2>();
        Assert.False(wheel.GetComponentInChildren<WheelSpin>().canSpin);
        int after = user.GetLives() + user.GetFairyDust();
        Spin(wheel);
        Assert.Equal(after, user.GetLives() + user.GetFairyDust());
        Assert.Equal(1, user.GetContionousDaysLoggedIn());
    }

    [Fact]
    public void TheStreakAdvancesADayAndStartsOverAfterAMissedDay()
    {
        // Day one was yesterday: today's spin is day two, and the wheel can be left by its Continue button unspun.
        SpinWheelStage2 wheel = OpenWheelOnTheMap(() => {
            UserData.Instance.SetLastLoginTimePerDay(DateTime.Now.AddDays(-1).Ticks, true);
            UserData.Instance.SetContinousDaysLoggedIn(1);
        });
        Assert.True(wheel.defaultButton.gameObject.activeSelf);
        Spin(wheel);
        Assert.Equal(2, UserData.Instance.GetContionousDaysLoggedIn());

        // Two days of a streak of two began four days ago: a day was missed, the streak is one.
        Spin(OpenWheelOnTheMap(() => {
            UserData.Instance.SetLastLoginTimePerDay(DateTime.Now.AddDays(-4).Ticks, true);
            UserData.Instance.SetContinousDaysLoggedIn(2);
        }));
        Assert.Equal(1, UserData.Instance.GetContionousDaysLoggedIn());
    }

    [Fact]
    public void DuringTheDustTutorialTheWheelButtonOpensNothingAndTheDustButtonGoesOn()
    {
        OpenTheMap(false);

        Play.Tap("buttonDailySpin");
        HeadlessPlayer.Seconds(3f);
        Assert.Equal(new[] { "SagaMenu" }, Play.Windows());
        Play.Tap("buttonFairyDust");
        HeadlessPlayer.Seconds(3f);
        Assert.Equal("DustTutorialWindow", Play.Windows()[0]);
    }
}
