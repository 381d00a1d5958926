/// <summary>
/// Run-wide flags and settings shared by the scenes. The flags live only for the run; progress
/// that must survive a restart is kept by UserData.
/// </summary>
public static class GlobalVars
{
    public static int fpsLimit = 60;

    public static int maxLives = 5;

    /// <summary>Seconds for one life to come back.</summary>
    public static int liveReplenishTimeSeconds = 1800;

    /// <summary>Where the player is, for the analytics events ("map1_post_game", "map1_in_game", "map1_store").</summary>
    public static string context = "";

    public static bool unlockNextLevelAnim = false;
    public static bool newUnlockedLevel = false;
    public static bool finishedLevel = false;

    /// <summary>Set while purchases are being restored rather than bought.</summary>
    public static bool restore = false;

    public static bool leader_boards_loaded = false;
    public static bool force_ball_anim = false;
    public static bool ball_just_purchased = false;
    public static bool showBuyLives = false;

    public static float mapZoom = 1f;

    public static bool should_download = false;

    /// <summary>Ticks of the last content download start; 0 means none yet.</summary>
    public static long last_download_time = 0;
}
