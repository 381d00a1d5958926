using System;
using UnityEngine;
using Xunit;

/// <summary>The screen-size listener: on a new size the helpers and windows pick the layout for its aspect.</summary>
public class ScreenTests
{
    [Fact]
    public void ScaleAndVisibilityFollowTheAspectOnTheListenersEvent()
    {
        HeadlessPlayer.Init(AppContext.BaseDirectory, Play.NewSaveFolder(), 1280, 720);
        HeadlessPlayer.RegisterScene("empty", Scenes.MainCamera);
        HeadlessPlayer.LoadScene("empty");
        GameObject fitted = new GameObject("Fitted");
        fitted.AddComponent<ScaleToScreenOnEvent>();
        GameObject wide = new GameObject("WideOnly");
        wide.AddComponent<HideByAspect>().minimumAspect = 1f;
        HeadlessPlayer.Frame();
        // Landscape fits the 20.48 x 15.36 area into the 17.78 x 10 view: the height decides.
        Assert.Equal(10f / 15.36f, fitted.transform.localScale.x, 3);
        Assert.True(wide.activeSelf);

        Screen.width = 720;
        Screen.height = 1280;
        HeadlessPlayer.Frame();
        // Portrait turns the area to 15.36 x 20.48 in a 5.625 x 10 view: the width decides.
        Assert.Equal(5.625f / 15.36f, fitted.transform.localScale.x, 3);
        Assert.False(wide.activeSelf);

        Screen.width = 1280;
        Screen.height = 720;
        HeadlessPlayer.Frame();
        Assert.Equal(10f / 15.36f, fitted.transform.localScale.x, 3);
        Assert.True(wide.activeSelf);
    }

    [Fact]
    public void TheMainMenuStacksItsButtonsAndShrinksOnATallScreen()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        MainMenu menu = Play.Top<MainMenu>();
        Assert.Equal(10f / 13.824f, menu.transform.localScale.x, 3);
        Assert.Equal(-3f, menu.buttonPlay.transform.localPosition.x);
        Assert.Equal(3f, menu.buttonFacebook.transform.localPosition.x);

        Screen.width = 720;
        Screen.height = 1280;
        HeadlessPlayer.Frames(2);
        Assert.Equal(5.625f / 13.824f, menu.transform.localScale.x, 3);
        Assert.Equal(menu.buttonPlay.transform.localPosition.x, menu.buttonFacebook.transform.localPosition.x);
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }
}
