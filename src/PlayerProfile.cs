using System;
using System.Globalization;

/// <summary>
/// Timings and player segments worked out from the save (UserData), the trusted server clock
/// (HttpServerTime) and the config: when hidden levels are released, when the next daily and
/// free-moves spins come, and whether the player spends fairy dust.
/// </summary>
public static class PlayerProfile
{
    /// <summary>
    /// Config key holding the release moment of the hidden levels (a date and time). Without it
    /// nothing is held back.
    /// </summary>
    public const string LEVELS_UNLOCK_DATE_KEY = "LevelsUnlockDate";

    /// <summary>
    /// Time between free spins of the free-moves wheel.
    /// </summary>
    private const int FREE_MOVES_SPIN_HOURS = 24;

    /// <summary>
    /// Dust that unlocks the free-moves wheel at once.
    /// </summary>
    private const int DUST_FOR_WHEEL_UNLOCK = 10;

    /// <summary>
    /// Fails of the current level after which the free-moves offers count for dust spenders and for
    /// the other players.
    /// </summary>
    private const int DUST_SPENDER_FAILS = 2;
    private const int NO_DUST_SPENDER_FAILS = 4;

    /// <summary>
    /// Release moment of the hidden levels, from the config; DateTime.MinValue (already past) when
    /// the config names none.
    /// </summary>
    public static DateTime LevelUnlockMoment()
    {
        string value = MainController.Instance.GetConfigValue(LEVELS_UNLOCK_DATE_KEY);
        DateTime moment;
        if (value != null && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out moment))
        {
            return moment;
        }
        return DateTime.MinValue;
    }

    /// <summary>
    /// Time left until the hidden levels are released; negative once they are.
    /// </summary>
    public static TimeSpan TimeTillLevelsUnlock()
    {
        return LevelUnlockMoment() - HttpServerTime.Instance.GetServerTime();
    }

    /// <summary>
    /// Time left until the next day of the login streak can be spun: the streak start plus the
    /// days already counted, minus server time. Zero when no streak is running. realServerTime
    /// measures against the server's own reply rather than the running clock.
    /// </summary>
    public static TimeSpan TimeTillNextDailySpin(bool realServerTime = false)
    {
        long start = UserData.Instance.GetLastLoginTimePerDay();
        if (start <= 0)
        {
            return TimeSpan.Zero;
        }
        DateTime now = realServerTime ? HttpServerTime.Instance.GetRealServerTime() : HttpServerTime.Instance.GetServerTime();
        DateTime next = new DateTime(start).AddDays(UserData.Instance.GetContionousDaysLoggedIn());
        return next - now;
    }

    /// <summary>
    /// Time left until the free-moves wheel spins for free again; zero before its first use.
    /// </summary>
    public static TimeSpan TimeTillNextFreeSpinForMoves()
    {
        long last = UserData.Instance.GetLastFreeMovesSpinMoment();
        if (last <= 0)
        {
            return TimeSpan.Zero;
        }
        DateTime next = new DateTime(last).AddHours(FREE_MOVES_SPIN_HOURS);
        return next - HttpServerTime.Instance.GetServerTime();
    }

    /// <summary>
    /// Starts the free-moves wheel's wait over from now.
    /// </summary>
    public static void ResetFreeSpinForMovesTimer()
    {
        UserData.Instance.SetLastFreeMovesSpinMoment(HttpServerTime.Instance.GetServerTime().Ticks);
    }

    /// <summary>
    /// True once the player has spent any fairy dust.
    /// </summary>
    public static bool IsDustSpender()
    {
        return UserData.Instance.GetFairyDustSpent() > 0;
    }

    /// <summary>
    /// Times the current level was failed on the current map.
    /// </summary>
    public static int GetNumberOfLevelFails()
    {
        return UserData.Instance.GetLevelFails(LevelManager.CurrentLevelIndex() - 1);
    }

    /// <summary>
    /// The current level has been failed often enough to offer free moves to a dust spender.
    /// </summary>
    public static bool LevelValidForDustSpender()
    {
        return GetNumberOfLevelFails() >= DUST_SPENDER_FAILS;
    }

    /// <summary>
    /// The current level has been failed often enough to offer free moves to a player who does not
    /// spend dust.
    /// </summary>
    public static bool LevelValidForNoDustSpender()
    {
        return GetNumberOfLevelFails() >= NO_DUST_SPENDER_FAILS;
    }

    public static int GetDustForWheelUnlock()
    {
        return DUST_FOR_WHEEL_UNLOCK;
    }
}
