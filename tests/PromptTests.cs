using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The prompt before a level: its companions, and the power-up chosen there on the level's board.</summary>
public class PromptTests
{
    /// <summary>The map open on the chapter of level, all levels up to it unlocked, and level's prompt, which the chapter's intro opens.</summary>
    private static LevelPlay OpenPrompt(string data, int level)
    {
        Play.Start(Play.NewSaveFolder(), data);
        Play.PassFirstRun();
        GlobalVars.unlockNextLevelAnim = GlobalVars.newUnlockedLevel = false;
        UserData.Instance.lastLevelUnlocked = level;
        // Past level 8 the map's first visit is the store tutorial; this player has done it.
        UserData.Instance.SetStoreTutorial1(true);
        Play.Tap("buttonPlay");
        HeadlessPlayer.Seconds(8f);
        Play.CloseMapPopups();
        if (!Play.Windows().Contains("LevelPlay"))
        {
            // A promotion shown in its place: the prompt as the map opens it for a level.
            LevelManager.SetCurrentLevel(level, LevelManager.LevelTypes.Normal);
            Singleton<UIManager>.Instance.ShowLevelPrompt(null, null, level);
            HeadlessPlayer.Seconds(3f);
        }
        Assert.Equal(level, LevelManager.CurrentLevelIndex());
        return Play.Top<LevelPlay>();
    }

    [Fact]
    public void ThePrinceIsOfferedOnlyPastLevel130()
    {
        string data = Play.DataWithLevelsUpTo(131);
        Assert.False(OpenPrompt(data, 130)._powerupButtonsStage2[1].gameObject.activeSelf);
        Assert.True(OpenPrompt(data, 131)._powerupButtonsStage2[1].gameObject.activeSelf);
        Assert.True(Play.Top<LevelPlay>()._powerupButtonsStage2[0].gameObject.activeSelf);
    }

    [Fact]
    public void TheCompanionChosenInThePromptBringsItsPowerupToTheBoard()
    {
        PowerupManager.Instance.SetSelectedPowerup(Powerup.Types.WishMagicTile);
        OpenPrompt(null, 11);
        PowerupManager.Instance.AddPowerup(Powerup.Types.Jacqueline, 1);
        Play.Tap("_powerupButtonsStage20");
        // The companion's description shows for a while over the prompt.
        HeadlessPlayer.Seconds(4f);
        Play.Tap("defaultButton");
        HeadlessPlayer.Seconds(4f);

        ConnectGame game = Commands.Game();
        Assert.Equal(11, LevelManager.CurrentLevelIndex());
        UIPowerupManager bar = game.boardVisuals.powerupMenuLandscape;
        Assert.NotNull(bar.GetUiPowerUp(Powerup.Types.Jacqueline));
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }
}
