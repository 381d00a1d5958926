/*
 * Tests the start flow by booting the game with Play.Start, advancing simulated time with
 * HeadlessPlayer.Seconds, tapping buttons by name and checking the window stack from Play.Windows,
 * listed topmost first. Tests that call Play.Start twice on the same save folder check what the
 * first run left behind: the age gate, the audio switches. Most flows end by checking that
 * HeadlessPlayer counted no exceptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The start: intro scene to main menu, options, how to play, about, exit.</summary>
public class StartTests
{
    [Fact]
    public void FirstRunShowsTheNoticeThenTheAgeGateThenTheMainMenu()
    {
        Play.Start(Play.NewSaveFolder());
        HeadlessPlayer.Seconds(2f);
        Assert.Equal(new[] { "ConfirmMessage" }, Play.Windows());

        Play.Tap("continueButton");
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "AgeGateCustom" }, Play.Windows());

        // Back does not dismiss the gate, and it takes no confirmation without an age.
        Play.Escape();
        // With no digits entered, the confirm button leaves the gate open.
        Play.Tap("defaultButton");
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "AgeGateCustom" }, Play.Windows());

        // The digits 1 and 4 make the age 14, which ends up stored under AgeGateShown.
        Play.Tap("digitButtons1");
        Play.Tap("digitButtons4");
        Play.Tap("defaultButton");
        // Six seconds covers the gate closing and the main menu opening.
        HeadlessPlayer.Seconds(6f);
        Assert.Equal(new[] { "MainMenu" }, Play.Windows());
        Assert.Equal(14, PlayerPrefs.GetInt("AgeGateShown"));
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void SecondRunOnTheSameSaveGoesStraightToTheMainMenu()
    {
        string save = Play.NewSaveFolder();
        Play.Start(save);
        Play.PassFirstRun();

        // On a save that already passed the first run, nothing is open after 1 second and the main
        // menu shows by 5 seconds, with no notice or gate.
        Play.Start(save);
        HeadlessPlayer.Seconds(1f);
        Assert.Empty(Play.Windows());
        HeadlessPlayer.Seconds(4f);
        Assert.Equal(new[] { "MainMenu" }, Play.Windows());
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void SoundAndMusicSwitchesPersistAcrossARestart()
    {
        string save = Play.NewSaveFolder();
        Play.Start(save);
        Play.PassFirstRun();
        Play.Tap("buttonOptions");
        HeadlessPlayer.Seconds(1f);
        // Each tap flips one switch from its default on to off. Only the sound state is checked
        // before the restart.
        Play.Tap("buttonSFX");
        Play.Tap("buttonMusic");
        Assert.False(AudioManager.Instance.SfxEnabled);

        Play.Start(save);
        HeadlessPlayer.Seconds(5f);
        Play.Tap("buttonOptions");
        HeadlessPlayer.Seconds(1f);
        Assert.False(AudioManager.Instance.SfxEnabled);
        Assert.False(AudioManager.Instance.MusicEnabled);
        // The button label follows the saved state, and it changes with a tap.
        Assert.Equal("Sound OFF", Play.Top<OptionsMenu1>().buttonSFX.GetComponentInChildren<TextMesh>().text);

        Play.Tap("buttonSFX");
        Assert.True(AudioManager.Instance.SfxEnabled);
        Assert.Equal("Sound ON", Play.Top<OptionsMenu1>().buttonSFX.GetComponentInChildren<TextMesh>().text);
    }

    [Fact]
    public void PlayAsksForTheMapSceneThroughTheLoadingOverlay()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        Play.Tap("buttonPlay");
        HeadlessPlayer.Seconds(3f);
        // The test checks only the scene name requested after the loading overlay, "saga".
        Assert.Equal("saga", HeadlessPlayer.RequestedScene);
    }

    [Fact]
    public void OptionsOpenHowToPlayAndAboutWhoseLinkIsConfirmedBeforeItOpens()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        Play.Tap("buttonOptions");
        HeadlessPlayer.Seconds(1f);
        Play.Tap("buttonHowToPlay");
        HeadlessPlayer.Seconds(1f);
        // The list is topmost first: HowToPlay sits over the options, which sit over the main
        // menu.
        Assert.Equal(new[] { "HowToPlay", "OptionsMenu1", "MainMenu" }, Play.Windows());
        Play.Tap("closeButton");
        HeadlessPlayer.Seconds(2f);

        Play.Tap("buttonAbout");
        HeadlessPlayer.Seconds(1f);
        // The link in About opens a SureExit confirmation on top instead of opening the address
        // straight away.
        Play.Tap("links1");
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "SureExit", "About", "OptionsMenu1", "MainMenu" }, Play.Windows());

        List<string> log = new List<string>();
        // The listener collects every log line, but only while attached around the confirming tap.
        // Opening the address logs "OpenURL: " followed by the address.
        Action<LogType, string> listen = (type, text) => log.Add(text);
        Debug.logged += listen;
        Play.Tap("defaultButton");
        HeadlessPlayer.Seconds(2f);
        Debug.logged -= listen;
        Assert.Contains(log, line => line.StartsWith("OpenURL: https://"));
        // Confirming also closes SureExit, leaving About on top.
        Assert.Equal(new[] { "About", "OptionsMenu1", "MainMenu" }, Play.Windows());
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void RestorePurchasesFindsNoneAtTheStore()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        Play.Tap("buttonOptions");
        HeadlessPlayer.Seconds(1f);
        Play.Tap("buttonRestorePurchases");
        HeadlessPlayer.Seconds(6f);
        // The restore reply shows as a UITimedMessage on top of the stack.
        Assert.Equal("UITimedMessage", Play.Windows()[0]);
        Assert.Contains("no purchases", Play.Top<UITimedMessage>().messageText.text);
    }

    [Fact]
    public void BackOnTheMainMenuAsksAndYesQuits()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        // Back on the main menu opens ExitAppConfirm above it. No closes it, and a second Back
        // followed by yes sets QuitRequested.
        Play.Escape();
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "ExitAppConfirm", "MainMenu" }, Play.Windows());
        Play.Tap("noButton");
        HeadlessPlayer.Seconds(2f);
        Assert.Equal(new[] { "MainMenu" }, Play.Windows());

        Play.Escape();
        HeadlessPlayer.Seconds(1f);
        Play.Tap("yesButton");
        Assert.True(Application.QuitRequested);
    }
}
