using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The player's saved state: progress per map stage (unlocked level, stars, scores, fails and
/// attempts), fairy dust, lives that refill over time, unlock and tutorial flags, the daily-login
/// streak, wheel tickets and spins, the dynamic sale, the hidden-level boundary and the power-up
/// counts. It is written as JSON to userdata.dat and its backup userdatab.dat in
/// Application.persistentDataPath. Changes of currency, lives, flags and timers are saved at once;
/// level results and lastLevelUnlocked are saved by the caller's Save().
/// </summary>
public class UserData
{
    /// <summary>
    /// The map a level belongs to. The values are stored in the save and in PlayerPrefs, so they
    /// must not change; Normal must stay 0.
    /// </summary>
    public enum LevelStage
    {
        Normal = 0,
        Ball,
        EndlessSaga,
        Anniversary,
        Saga
    }

    /// <summary>
    /// First-time steps of the daily wheel and the ad wheel, passed to the analytics.
    /// </summary>
    public enum WheelFTUE
    {
        _1_press_wheel_map,
        _1_press_adwheel_on_map,
        _2_swipe_spin,
        _2_press_watch_ad,
        _3_press_continue_prize_redeemed,
        _3_watches_ad_returnsto_adwheel,
        _4_spins_adwheel,
        _4a_exit_daily_login,
        _4b_press_watch_ad,
        _5_watches_ad_returnsto_dailyspin,
        _5_press_continue_adprize_redeemed,
        _6_spins_adwheel,
        _7_press_continue_adprize_redeemed,
        _8_press_exit_adwheel
    }

    /// <summary>
    /// Highest level number of the main map; levels above it show the ending message.
    /// </summary>
    public const int MAX_LEVELS = 710;

    private const string SAVE_FILE = "userdata.dat";
    private const string BACKUP_FILE = "userdatab.dat";

    /// <summary>
    /// The ball map holds levels 311 to MAX_LEVELS of the main map; they are shown as 1, 2, ...
    /// </summary>
    private const int FIRST_BALL_LEVEL = 311;

    /// <summary>
    /// Slots in the wheel ticket bar, and the stage (count of full bars) that gives the bonus spin.
    /// </summary>
    private const int WHEEL_BAR_TICKETS = 7;
    private const int WHEEL_BONUS_STAGE = 4;

    /// <summary>
    /// The dynamic sale first opens at this level, runs for DYNAMIC_SALE_HOURS once shown, and comes
    /// back DYNAMIC_SALE_LEVEL_GAP levels later (the same gap PurchaseConsumer sets after a
    /// purchase). Each purchase moves the offer to the next of the DYNAMIC_SALE_STAGES packs.
    /// </summary>
    private const int DYNAMIC_SALE_FIRST_LEVEL = 15;
    private const float DYNAMIC_SALE_HOURS = 24f;
    private const int DYNAMIC_SALE_LEVEL_GAP = 25;
    private const int DYNAMIC_SALE_STAGES = 3;

    private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

    private static UserData instance;

    public static UserData Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new UserData();
            }
            return instance;
        }
    }

    /// <summary>
    /// Progress on one map stage. Level results are keyed by zero-based level index.
    /// </summary>
    private class StageProgress
    {
        public int lastLevelUnlocked;
        public Dictionary<int, int> stars = new Dictionary<int, int>();
        public Dictionary<int, int> scores = new Dictionary<int, int>();
        public Dictionary<int, int> fgmScores = new Dictionary<int, int>();
        public Dictionary<int, int> fails = new Dictionary<int, int>();
        public Dictionary<int, int> attempts = new Dictionary<int, int>();

        public void Repair()
        {
            if (stars == null) stars = new Dictionary<int, int>();
            if (scores == null) scores = new Dictionary<int, int>();
            if (fgmScores == null) fgmScores = new Dictionary<int, int>();
            if (fails == null) fails = new Dictionary<int, int>();
            if (attempts == null) attempts = new Dictionary<int, int>();
            if (lastLevelUnlocked < 0) lastLevelUnlocked = 0;
        }
    }

    /// <summary>
    /// Everything that goes into the save file.
    /// </summary>
    private class SaveState
    {
        public LevelStage levelsStage = LevelStage.Normal;
        public Dictionary<string, StageProgress> stages = new Dictionary<string, StageProgress>();

        public int fairyDust;
        public int fairyDustSpent;

        public int lives = GlobalVars.maxLives;
        /// <summary>UTC ticks when the life now refilling started; 0 while lives are full.</summary>
        public long lifeTimerStart;

        public int chapterRewardLastLevel;
        public int firstHiddenLevel;

        public bool fgmAvailable;
        public bool fgmTutorial;
        public bool storeTutorial1;
        public bool storeTutorial2;
        public bool ballUnlocked;
        public bool endlessSagaMapUnlocked;
        public bool progressGiftGiven;

        /// <summary>Ticks of the streak start (server time); 0 means no streak.</summary>
        public long lastLoginTimePerDay;
        public int continousDaysLoggedIn;
        public int totalWheelSpins;
        public long lastFreeMovesSpinMoment;
        public int ticketsForWheel;
        public int previousTicketsForWheel;

        public int dynamicSaleStage = 1;
        public int dynamicSaleNextLevel = DYNAMIC_SALE_FIRST_LEVEL;
        public bool dynamicSaleActivated;
        /// <summary>Local ticks when the running sale was first shown; 0 while not shown yet.</summary>
        public long dynamicSaleShownTicks;

        public Dictionary<string, int> powerups = new Dictionary<string, int>();

        public void Repair()
        {
            if (stages == null) stages = new Dictionary<string, StageProgress>();
            foreach (StageProgress stage in stages.Values)
            {
                if (stage != null) stage.Repair();
            }
            if (powerups == null) powerups = new Dictionary<string, int>();
            if (!Enum.IsDefined(typeof(LevelStage), levelsStage)) levelsStage = LevelStage.Normal;
            if (fairyDust < 0) fairyDust = 0;
            if (lives < 0) lives = 0;
            dynamicSaleStage = Mathf.Clamp(dynamicSaleStage, 1, DYNAMIC_SALE_STAGES);
        }
    }

    private SaveState data = new SaveState();

    /// <summary>
    /// GetAvailableLevels' answer and the frame it was worked out in; -1 until then.
    /// </summary>
    private int availableLevels = -1;
    private int availableLevelsFrame = -1;

    #region Persistence

    /// <summary>
    /// Reads a save file from Application.persistentDataPath. Returns false, keeping the current
    /// state, when the file is missing or cannot be read.
    /// </summary>
    public bool Load(string fileName)
    {
        string path = Path.Combine(Application.persistentDataPath, fileName);
        if (!File.Exists(path))
        {
            return false;
        }
        try
        {
            SaveState loaded = JsonSerializer.Deserialize<SaveState>(File.ReadAllText(path), jsonOptions);
            if (loaded == null)
            {
                return false;
            }
            loaded.Repair();
            data = loaded;
            return true;
        }
        catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException || e is NotSupportedException)
        {
            Debug.LogWarning("UserData: cannot read " + fileName + ": " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Writes the save file and its backup. syncCloud (used at progress milestones) also asks the
    /// cloud save to take the new progress.
    /// </summary>
    public void Save(bool syncCloud = false)
    {
        string json = JsonSerializer.Serialize(data, jsonOptions);
        try
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            // The main file first, then the backup, each replaced whole, so one of them is always
            // complete.
            WriteFile(Path.Combine(Application.persistentDataPath, SAVE_FILE), json);
            WriteFile(Path.Combine(Application.persistentDataPath, BACKUP_FILE), json);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Debug.LogError("UserData: cannot save: " + e.Message);
            return;
        }
        if (syncCloud)
        {
            Singleton<CloudManager>.Instance.SyncCloudData();
        }
    }

    private static void WriteFile(string path, string text)
    {
        string temp = path + ".tmp";
        File.WriteAllText(temp, text);
        File.Move(temp, path, true);
    }

    #endregion

    #region Progress

    /// <summary>
    /// Shown level number: ball levels (311 and up on the main map) count from 1 again.
    /// </summary>
    public static int NormalizeLevelNumber(int level)
    {
        LevelStage stage = Instance.GetLevelsStage();
        bool mainMap = stage != LevelStage.EndlessSaga && stage != LevelStage.Anniversary;
        if (mainMap && level >= FIRST_BALL_LEVEL && level <= MAX_LEVELS)
        {
            return level - (FIRST_BALL_LEVEL - 1);
        }
        return level;
    }

    private StageProgress Stage(LevelStage stage)
    {
        string key = stage.ToString();
        StageProgress progress;
        if (!data.stages.TryGetValue(key, out progress) || progress == null)
        {
            progress = new StageProgress();
            data.stages[key] = progress;
        }
        return progress;
    }

    /// <summary>
    /// Where a stage's level results are kept. The normal and ball maps are one map (levels 1-310
    /// and 311-710), so their stars and scores are kept together and chapter totals work from
    /// either stage; only the unlocked level is kept per stage.
    /// </summary>
    private StageProgress Results(LevelStage stage)
    {
        return Stage(stage == LevelStage.Ball ? LevelStage.Normal : stage);
    }

    /// <summary>
    /// The current stage's highest unlocked level; 0 for a fresh profile.
    /// </summary>
    public int lastLevelUnlocked
    {
        get { return Stage(data.levelsStage).lastLevelUnlocked; }
        set
        {
            Stage(data.levelsStage).lastLevelUnlocked = value;
        }
    }

    public int chapterRewardLastLevel
    {
        get { return data.chapterRewardLastLevel; }
        set
        {
            data.chapterRewardLastLevel = value;
        }
    }

    public LevelStage GetLevelsStage()
    {
        return data.levelsStage;
    }

    /// <summary>
    /// Selects the stage the progress calls work on; saved when it changes, so the game resumes on
    /// the same map.
    /// </summary>
    public void SetLevelsStage(LevelStage stage)
    {
        if (data.levelsStage == stage)
        {
            return;
        }
        data.levelsStage = stage;
        Save();
    }

    public bool GetLevelTypeEndlessSaga()
    {
        return data.levelsStage == LevelStage.EndlessSaga;
    }

    /// <summary>
    /// Highest level unlocked on the main map's stages (normal, ball and saga).
    /// </summary>
    public int getMaxLastLevelUnlocked()
    {
        int max = Stage(LevelStage.Normal).lastLevelUnlocked;
        max = Math.Max(max, Stage(LevelStage.Ball).lastLevelUnlocked);
        max = Math.Max(max, Stage(LevelStage.Saga).lastLevelUnlocked);
        return max;
    }

    /// <summary>
    /// The normal map's unlocked level, at most the last level before the ball map.
    /// </summary>
    public int GetLastBaseLevelUnlocked()
    {
        return Math.Min(Stage(LevelStage.Normal).lastLevelUnlocked, FIRST_BALL_LEVEL - 1);
    }

    /// <summary>
    /// Number of levels playable from level 1 on: the levels whose data exists, in an unbroken run
    /// from level 1, up to MAX_LEVELS. Levels above it cannot be played yet. Worked out once per
    /// frame, since level data may arrive during the run.
    /// </summary>
    public int GetAvailableLevels()
    {
        if (availableLevelsFrame != Time.frameCount || availableLevels < 0)
        {
            int level = 0;
            while (level < MAX_LEVELS && LevelManager.LevelExists(level + 1))
            {
                level++;
            }
            availableLevels = level;
            availableLevelsFrame = Time.frameCount;
        }
        return availableLevels;
    }

    public int GetLevelStars(int levelIndex)
    {
        int stars;
        return Results(data.levelsStage).stars.TryGetValue(levelIndex, out stars) ? stars : 0;
    }

    public void SetLevelStars(int levelIndex, int stars)
    {
        Results(data.levelsStage).stars[levelIndex] = stars;
    }

    /// <summary>
    /// Stored score of a level; levels played with the fairy godmother keep a separate table.
    /// </summary>
    public int GetLevelScore(bool isFGM, LevelStage stage, int levelIndex)
    {
        StageProgress results = Results(stage);
        int score;
        return (isFGM ? results.fgmScores : results.scores).TryGetValue(levelIndex, out score) ? score : 0;
    }

    public void SetLevelScore(bool isFGM, LevelStage stage, int levelIndex, int score)
    {
        StageProgress results = Results(stage);
        (isFGM ? results.fgmScores : results.scores)[levelIndex] = score;
    }

    public int GetLevelFails(int levelIndex)
    {
        int fails;
        return Results(data.levelsStage).fails.TryGetValue(levelIndex, out fails) ? fails : 0;
    }

    public void IncreaseLevelFails(int levelIndex)
    {
        Dictionary<int, int> fails = Results(data.levelsStage).fails;
        int count;
        fails.TryGetValue(levelIndex, out count);
        fails[levelIndex] = count + 1;
        Save();
    }

    public void IncreaseLevelAttempts(int levelIndex)
    {
        Dictionary<int, int> attempts = Results(data.levelsStage).attempts;
        int count;
        attempts.TryGetValue(levelIndex, out count);
        attempts[levelIndex] = count + 1;
        Save();
    }

    /// <summary>
    /// Starts the anniversary map over: its level results are cleared and only its first level is
    /// unlocked.
    /// </summary>
    public void ResetAnniversaryProgress()
    {
        StageProgress progress = new StageProgress();
        progress.lastLevelUnlocked = 1;
        data.stages[LevelStage.Anniversary.ToString()] = progress;
        Save();
    }

    #endregion

    #region Hidden levels

    /// <summary>
    /// First level not released yet; 0 when nothing is hidden.
    /// </summary>
    public int GetFirstHiddenLevel()
    {
        return data.firstHiddenLevel;
    }

    public void SetFirstHiddenLevel(int level)
    {
        if (data.firstHiddenLevel == level)
        {
            return;
        }
        data.firstHiddenLevel = level;
        Save();
    }

    public bool IsLevelHidden(int levelNum)
    {
        return data.firstHiddenLevel > 0 && levelNum >= data.firstHiddenLevel;
    }

    public bool IsFirstLevelHidden(int levelNum)
    {
        return data.firstHiddenLevel > 0 && levelNum == data.firstHiddenLevel;
    }

    #endregion

    #region Fairy dust and lives

    public int GetFairyDust()
    {
        return data.fairyDust;
    }

    /// <summary>
    /// Adds dust, or spends it when amount is negative (never below 0); spending is also counted
    /// for PlayerProfile.IsDustSpender.
    /// </summary>
    public void AddFairyDust(int amount)
    {
        int before = data.fairyDust;
        data.fairyDust = Math.Max(0, before + amount);
        if (data.fairyDust < before)
        {
            data.fairyDustSpent += before - data.fairyDust;
        }
        Save();
    }

    /// <summary>
    /// Total dust spent so far.
    /// </summary>
    public int GetFairyDustSpent()
    {
        return data.fairyDustSpent;
    }

    public int GetLives()
    {
        return data.lives;
    }

    /// <summary>
    /// Adds lives, or takes them when count is negative (never below 0). Free lives
    /// (aboveMax false) only fill up to GlobalVars.maxLives; bought ones may go above it. A drop
    /// below the maximum starts the refill timer. save writes the change at once.
    /// </summary>
    public void AddLives(int count, bool aboveMax, bool save)
    {
        int before = data.lives;
        int after = before + count;
        if (count > 0 && !aboveMax)
        {
            after = Math.Max(before, Math.Min(after, GlobalVars.maxLives));
        }
        after = Math.Max(0, after);
        data.lives = after;
        if (after >= GlobalVars.maxLives)
        {
            data.lifeTimerStart = 0;
        }
        else if (before >= GlobalVars.maxLives || data.lifeTimerStart <= 0)
        {
            data.lifeTimerStart = DateTime.UtcNow.Ticks;
        }
        if (save)
        {
            Save();
        }
    }

    /// <summary>
    /// Gives back one life per GlobalVars.liveReplenishTimeSeconds elapsed, up to
    /// GlobalVars.maxLives; the time left over counts toward the next one.
    /// </summary>
    public void UpdateLives()
    {
        if (data.lives >= GlobalVars.maxLives)
        {
            return;
        }
        long now = DateTime.UtcNow.Ticks;
        // A missing start, or one in the future after a clock change, restarts the timer now.
        if (data.lifeTimerStart <= 0 || data.lifeTimerStart > now)
        {
            data.lifeTimerStart = now;
            Save();
            return;
        }
        long period = TimeSpan.TicksPerSecond * Math.Max(1, GlobalVars.liveReplenishTimeSeconds);
        long gained = (now - data.lifeTimerStart) / period;
        if (gained <= 0)
        {
            return;
        }
        data.lives = (int)Math.Min(GlobalVars.maxLives, data.lives + gained);
        data.lifeTimerStart = data.lives >= GlobalVars.maxLives ? 0 : data.lifeTimerStart + gained * period;
        Save();
    }

    /// <summary>
    /// Seconds the life now refilling has been counting; 0 while lives are full.
    /// </summary>
    public int GetElapsedLifesSeconds()
    {
        if (data.lives >= GlobalVars.maxLives || data.lifeTimerStart <= 0)
        {
            return 0;
        }
        long seconds = (DateTime.UtcNow.Ticks - data.lifeTimerStart) / TimeSpan.TicksPerSecond;
        return (int)Math.Max(0, Math.Min(seconds, GlobalVars.liveReplenishTimeSeconds));
    }

    #endregion

    #region Unlocks and tutorials

    public bool GetFGMAvailable()
    {
        return data.fgmAvailable;
    }

    public void SetFGMAvailable(bool value)
    {
        data.fgmAvailable = value;
        Save();
    }

    public bool GetFGMTutorial()
    {
        return data.fgmTutorial;
    }

    public void SetFGMTutorial(bool value)
    {
        data.fgmTutorial = value;
        Save();
    }

    public bool GetStoreTutorial1()
    {
        return data.storeTutorial1;
    }

    public void SetStoreTutorial1(bool value)
    {
        data.storeTutorial1 = value;
        Save();
    }

    public bool GetStoreTutorial2()
    {
        return data.storeTutorial2;
    }

    public void SetStoreTutorial2(bool value)
    {
        data.storeTutorial2 = value;
        Save();
    }

    public bool BallWasUnlocked()
    {
        return data.ballUnlocked;
    }

    public void SetBallUnlocked(bool value)
    {
        data.ballUnlocked = value;
        Save();
    }

    public bool EndlessSagaMapWasUnlocked()
    {
        return data.endlessSagaMapUnlocked;
    }

    public void SetEndlessSagaMapUnlocked(bool value)
    {
        data.endlessSagaMapUnlocked = value;
        Save();
    }

    /// <summary>
    /// Records that the progress-restore gift was handed out.
    /// </summary>
    public void SetProgressGiftGiven(bool value)
    {
        data.progressGiftGiven = value;
        Save();
    }

    #endregion

    #region Daily login and wheel

    /// <summary>
    /// Ticks (server time) when the login streak started; 0 when there is none.
    /// </summary>
    public long GetLastLoginTimePerDay()
    {
        return data.lastLoginTimePerDay;
    }

    public void SetLastLoginTimePerDay(long ticks, bool save)
    {
        data.lastLoginTimePerDay = ticks;
        if (save)
        {
            Save();
        }
    }

    /// <summary>
    /// Days counted in the login streak.
    /// </summary>
    public int GetContionousDaysLoggedIn()
    {
        return data.continousDaysLoggedIn;
    }

    public void SetContinousDaysLoggedIn(int days)
    {
        data.continousDaysLoggedIn = days;
        Save();
    }

    public void IncrementContinousDaysLoggedIn()
    {
        data.continousDaysLoggedIn++;
        Save();
    }

    /// <summary>
    /// Days (with fraction) from the streak start to nowTicks.
    /// </summary>
    public float TimeSinceLastLoginInDays(long nowTicks)
    {
        return (float)((double)(nowTicks - data.lastLoginTimePerDay) / TimeSpan.TicksPerDay);
    }

    public int GetTotalWheelSpins()
    {
        return data.totalWheelSpins;
    }

    public void IncrementWheelSpinsCount()
    {
        data.totalWheelSpins++;
        Save();
    }

    /// <summary>
    /// Ticks (server time) of the last free-moves wheel unlock; 0 before the first visit.
    /// </summary>
    public long GetLastFreeMovesSpinMoment()
    {
        return data.lastFreeMovesSpinMoment;
    }

    public void SetLastFreeMovesSpinMoment(long ticks)
    {
        data.lastFreeMovesSpinMoment = ticks;
        Save();
    }

    public int GetTicketsForWheel()
    {
        return data.ticketsForWheel;
    }

    /// <summary>
    /// Tickets in the current bar of 7: 1 to 7, where 7 is a full bar; 0 with no tickets.
    /// </summary>
    public int GetTicketsForWheelNormalized()
    {
        return NormalizeTickets(data.ticketsForWheel);
    }

    /// <summary>
    /// Tickets held before the last change, in the current bar; 0 when they were in an earlier bar.
    /// </summary>
    public int GetPreviousTicketsForWheel()
    {
        int previous = data.previousTicketsForWheel;
        int current = data.ticketsForWheel;
        if (previous <= 0 || current <= 0 || (previous - 1) / WHEEL_BAR_TICKETS != (current - 1) / WHEEL_BAR_TICKETS)
        {
            return 0;
        }
        return NormalizeTickets(previous);
    }

    /// <summary>
    /// Full bars collected, 0 to 4; 4 earns the bonus spin.
    /// </summary>
    public int GetTicketsForWheelAsStage()
    {
        return Math.Min(data.ticketsForWheel / WHEEL_BAR_TICKETS, WHEEL_BONUS_STAGE);
    }

    public void IncrementTicketsForWheel(int count)
    {
        data.previousTicketsForWheel = data.ticketsForWheel;
        data.ticketsForWheel = Math.Max(0, data.ticketsForWheel + count);
        Save();
    }

    private static int NormalizeTickets(int tickets)
    {
        return tickets <= 0 ? 0 : (tickets - 1) % WHEEL_BAR_TICKETS + 1;
    }

    #endregion

    #region Dynamic sale

    /// <summary>
    /// Opens the sale once the current map reaches its level, and closes an unbought sale whose
    /// time ran out, setting the next one DYNAMIC_SALE_LEVEL_GAP levels on.
    /// </summary>
    private void RefreshDynamicSale()
    {
        if (!data.dynamicSaleActivated)
        {
            if (lastLevelUnlocked >= data.dynamicSaleNextLevel)
            {
                data.dynamicSaleActivated = true;
                data.dynamicSaleShownTicks = 0;
                Save();
            }
        }
        else if (data.dynamicSaleShownTicks > 0 && GetHoursRemainingOfDynamicSale(DateTime.Now.Ticks) < 0)
        {
            data.dynamicSaleActivated = false;
            data.dynamicSaleShownTicks = 0;
            data.dynamicSaleNextLevel = lastLevelUnlocked - 1 + DYNAMIC_SALE_LEVEL_GAP;
            Save();
        }
    }

    /// <summary>
    /// Which of the dynamic packs is offered, from 1.
    /// </summary>
    public int GetDynamicSaleStage()
    {
        return Mathf.Clamp(data.dynamicSaleStage, 1, DYNAMIC_SALE_STAGES);
    }

    /// <summary>
    /// True when a sale is open and has not been shown yet, so the map shows it by itself.
    /// </summary>
    public bool IsDynamicSaleActive()
    {
        RefreshDynamicSale();
        return data.dynamicSaleActivated && data.dynamicSaleShownTicks == 0;
    }

    /// <summary>
    /// True while a sale is open and its time has not run out, so the sale button can show it.
    /// </summary>
    public bool IsDynamicSaleActive2()
    {
        RefreshDynamicSale();
        return data.dynamicSaleActivated
            && (data.dynamicSaleShownTicks == 0 || GetHoursRemainingOfDynamicSale(DateTime.Now.Ticks) >= 0);
    }

    /// <summary>
    /// The first showing of an open sale starts its countdown.
    /// </summary>
    public void SetDynamicSaleShown()
    {
        if (!data.dynamicSaleActivated || data.dynamicSaleShownTicks != 0)
        {
            return;
        }
        data.dynamicSaleShownTicks = DateTime.Now.Ticks;
        Save();
    }

    /// <summary>
    /// Hours left of the sale at nowTicks (local clock); the full run before it is shown, and
    /// negative once it has run out.
    /// </summary>
    public float GetHoursRemainingOfDynamicSale(long nowTicks)
    {
        if (data.dynamicSaleShownTicks == 0)
        {
            return DYNAMIC_SALE_HOURS;
        }
        double elapsed = (double)(nowTicks - data.dynamicSaleShownTicks) / TimeSpan.TicksPerHour;
        return (float)(DYNAMIC_SALE_HOURS - elapsed);
    }

    /// <summary>
    /// Opens or closes the sale. Closing an open sale (its pack was bought) moves the next offer
    /// to the next pack.
    /// </summary>
    public void SetDynamicSaleActivated(bool active)
    {
        if (!active && data.dynamicSaleActivated)
        {
            data.dynamicSaleStage = Math.Min(data.dynamicSaleStage + 1, DYNAMIC_SALE_STAGES);
        }
        data.dynamicSaleActivated = active;
        data.dynamicSaleShownTicks = 0;
        Save();
    }

    public void SetDynamicSaleNextLevel(int level)
    {
        data.dynamicSaleNextLevel = level;
        Save();
    }

    #endregion

    #region Power-ups

    /// <summary>
    /// Owned count of a power-up (kept here for PowerupManager).
    /// </summary>
    public int GetPowerupCount(Powerup.Types type)
    {
        int count;
        return data.powerups.TryGetValue(type.ToString(), out count) ? count : 0;
    }

    public void SetPowerupCount(Powerup.Types type, int count)
    {
        data.powerups[type.ToString()] = Math.Max(0, count);
        Save();
    }

    #endregion
}
