/*
 * Drives the game headlessly in a fresh save folder, opens windows through the UIManager singleton
 * or taps, and advances simulated time with HeadlessPlayer.Seconds so windows can open and close.
 * It then checks the window stack (Play.Windows, top window first) and the callback counters. The
 * closed and defaulted fields are the state the tests share: the window callbacks increment them.
 * The last test skips the game entirely and reads UIInputManager events frame by frame in an empty
 * scene.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>The window layer and input: windows opened through UIManager, their buttons, the back key, pointer events.</summary>
public class WindowTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so both counters start at zero in each test.
    /// </summary>
    private int closed, defaulted;

    /// <summary>
    /// The save must be started and the first run passed before the window opens, so the window
    /// lands over MainMenu. One second is allowed before the stack is checked.
    /// </summary>
    private void OpenOverTheMainMenu()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        Singleton<UIManager>.Instance.ShowInteractiveWindow<SureExit>(() => closed++, () => defaulted++);
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "SureExit", "MainMenu" }, Play.Windows());
    }

    [Fact]
    public void DefaultButtonRunsTheDefaultActionAndCloseButtonTheCloseAction()
    {
        OpenOverTheMainMenu();
        // Only the top window takes taps.
        Play.Tap("buttonOptions");
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "SureExit", "MainMenu" }, Play.Windows());

        // The default button should run only the default callback. The two-second wait comes
        // before checking that the window has left the stack.
        Play.Tap("defaultButton");
        HeadlessPlayer.Seconds(2f);
        Assert.Equal(1, defaulted);
        Assert.Equal(0, closed);
        Assert.Equal(new[] { "MainMenu" }, Play.Windows());

        // Reopens with the same callbacks while the counters keep their earlier values, so the
        // expected totals become 1 and 1.
        Singleton<UIManager>.Instance.ShowInteractiveWindow<SureExit>(() => closed++, () => defaulted++);
        HeadlessPlayer.Seconds(1f);
        Play.Tap("closeButton");
        HeadlessPlayer.Seconds(2f);
        Assert.Equal(1, defaulted);
        Assert.Equal(1, closed);
        Assert.Equal(new[] { "MainMenu" }, Play.Windows());
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void ClosingStackedWindowsBringsBackTheDimOfTheWindowBelow()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        Play.Tap("buttonOptions");
        HeadlessPlayer.Seconds(1f);
        Play.Tap("buttonAbout");
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "About", "OptionsMenu1", "MainMenu" }, Play.Windows());
        // The dim object is kept so it can be read again after closing. Its alpha is 0 while other
        // windows are stacked above MainMenu.
        GameObject dim = Play.Top<MainMenu>().dimMask;
        Assert.Equal(0f, dim.GetComponent<SpriteRenderer>().color.a);

        Play.Escape();
        HeadlessPlayer.Seconds(2f);
        Play.Escape();
        HeadlessPlayer.Seconds(2f);
        Assert.Equal(new[] { "MainMenu" }, Play.Windows());
        // After two Escapes close About and then OptionsMenu1, the alpha is back to 0.75, compared
        // to three decimal places.
        Assert.Equal(0.75f, dim.GetComponent<SpriteRenderer>().color.a, 3);
    }

    [Fact]
    public void BackKeyClosesTheTopWindowUnlessItHasNoCloseButton()
    {
        OpenOverTheMainMenu();
        Play.Escape();
        HeadlessPlayer.Seconds(2f);
        Assert.Equal(1, closed);
        Assert.Equal(new[] { "MainMenu" }, Play.Windows());

        // This message gets only a continue callback. Escape leaves it open, and its
        // continueButton raises closed from 1 to 2.
        Singleton<UIManager>.Instance.ShowIAPConfirmationMessage("title", "message", () => closed++);
        HeadlessPlayer.Seconds(1f);
        Play.Escape();
        HeadlessPlayer.Seconds(2f);
        Assert.Equal(new[] { "ConfirmMessage", "MainMenu" }, Play.Windows());
        Play.Tap("continueButton");
        HeadlessPlayer.Seconds(2f);
        Assert.Equal(2, closed);
        Assert.Equal(new[] { "MainMenu" }, Play.Windows());
    }

    [Fact]
    public void LevelPromptOpensWithTheDefaultCompanionDownAndPlaysOnItsDefaultButton()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        new GameObject("AnniversarySagaScreenLogic").AddComponent<AnniversarySagaScreen>();
        // Level 1 is made current with character selection enabled before the prompt opens.
        LevelManager.SetCurrentLevel(1, LevelManager.LevelTypes.Normal);
        LevelManager.GetCurrentLevel().canSelectCharacters = true;
        Singleton<UIManager>.Instance.ShowLevelPrompt(() => defaulted++, () => closed++, 1);
        HeadlessPlayer.Seconds(1f);
        // Of the three stage-2 toggles, only the first starts Down.
        MousePowerUpDualStateButton[] toggles = Play.Top<LevelPlay>()._powerupButtonsStage2;
        Assert.Equal(UIDualStateButton.State.Down, toggles[0].state);
        Assert.Equal(UIDualStateButton.State.Up, toggles[1].state);
        Assert.Equal(UIDualStateButton.State.Up, toggles[2].state);

        Play.Tap("defaultButton");
        HeadlessPlayer.Seconds(2f);
        Assert.Equal(1, defaulted);
        Assert.Equal(new[] { "MainMenu" }, Play.Windows());
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void PointerDragGivesDownDragAndUpButNoClickWhileATapGivesAClick()
    {
        // Uses a 1280x720 screen and an empty scene holding only the main camera, with no game
        // started.
        HeadlessPlayer.Init(AppContext.BaseDirectory, Play.NewSaveFolder(), 1280, 720);
        HeadlessPlayer.RegisterScene("empty", Scenes.MainCamera);
        HeadlessPlayer.LoadScene("empty");
        UIInputManager input = Singleton<UIInputManager>.Instance;

        HeadlessPlayer.PointerDown(new Vector2(100f, 100f));
        HeadlessPlayer.Frame();
        Assert.Equal(new Vector3(100f, 100f, 0f), input.GetDownEvent().position);
        Assert.Null(input.GetDragEvent());

        // A 10-pixel move yields a drag delta of (10, 0). Consuming the event removes it within
        // the same frame.
        HeadlessPlayer.PointerMove(new Vector2(110f, 100f));
        HeadlessPlayer.Frame();
        Assert.Null(input.GetDownEvent());
        Assert.Equal(new Vector2(10f, 0f), input.GetDragEvent().touchDelta);
        input.ConsumeEvent(input.GetDragEvent());
        Assert.Null(input.GetDragEvent());

        HeadlessPlayer.PointerMove(new Vector2(200f, 100f));
        HeadlessPlayer.Frame();
        // After a drag to x = 200, releasing gives an up event but no click.
        HeadlessPlayer.PointerUp(new Vector2(200f, 100f));
        HeadlessPlayer.Frame();
        Assert.Equal(UIInputEvent.POINTER_UP_EVENT, input.GetUpEvent().type);
        Assert.Null(input.GetClickEvent());

        HeadlessPlayer.PointerDown(new Vector2(300f, 300f));
        HeadlessPlayer.Frame();
        // A 5-pixel shift between down and up still counts as a tap, and the click takes the
        // release position.
        HeadlessPlayer.PointerUp(new Vector2(305f, 300f));
        HeadlessPlayer.Frame();
        Assert.Equal(new Vector3(305f, 300f, 0f), input.GetClickEvent().position);
    }
}
