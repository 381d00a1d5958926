/*
 * Tests that a pooled floating text with a 1 second timer, spawned at y = 2, stays active at unit
 * scale halfway through its animation. When its tween completes it is deactivated, having risen to
 * y = 2.5, with its text unchanged.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>Tweens that game scripts run to the end: the completion hands the object on.</summary>
public class TweenTests
{
    [Fact]
    public void FloatingTextRisesThenGoesBackToItsPoolOnceItsTweenCompletes()
    {
        HeadlessPlayer.Init(AppContext.BaseDirectory, Play.NewSaveFolder(), 1280, 720);
        HeadlessPlayer.RegisterScene("empty", Scenes.MainCamera);
        HeadlessPlayer.LoadScene("empty");
        GameObject prefab = new GameObject("FloatingText");
        prefab.AddComponent<TextMesh>();
        prefab.AddComponent<FloatingText>().timer = 1f;
        // The pool holds one object built from this prefab, so the spawn takes that single
        // instance.
        ObjectPoolManager.Instance.CreatePool(PoolId.FloatingText, prefab, 1);

        GameObject text = ObjectPoolManager.Instance.GetPool(PoolId.FloatingText).Spawn(new Vector3(1f, 2f, 0f), Quaternion.identity, false);
        text.GetComponent<FloatingText>().StartAnim("+50", Color.red);
        HeadlessPlayer.Seconds(0.5f);
        Assert.True(text.activeSelf);
        Assert.Equal(Vector3.one, text.transform.localScale);

        // With 0.5 + 0.6 = 1.1 seconds gone, the 1 second timer has run out.
        HeadlessPlayer.Seconds(0.6f);
        Assert.False(text.activeSelf);
        // The text rose 0.5 above its spawn height of 2.
        Assert.Equal(2.5f, text.transform.position.y, 3);
        Assert.Equal("+50", text.GetComponent<TextMesh>().text);
    }
}
