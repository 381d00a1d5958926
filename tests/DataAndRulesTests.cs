/*
 * Unit tests that build the spline, the XML helpers, the JSON wrapper and the level win and lose
 * conditions directly, without starting a game, and check their results on small hand-made inputs.
 */
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>Jobs of the files that need no missing project class: spline paths, XML and JSON data, level rules.</summary>
public class DataAndRulesTests
{
    [Fact]
    public void SplineRunsThroughItsPointsFromStartToEnd()
    {
        NCSpline spline = new NCSpline();
        spline.AddPoint(new Vector3(0f, 0f, 0f));
        spline.AddPoint(new Vector3(2f, 2f, 0f));
        spline.AddPoint(new Vector3(4f, 0f, 0f));
        spline.RegenerateSplines();

        // The polyline through the three points is two segments of length √8 ≈ 2.83, about 5.66 in
        // all, and a curve through the points in order can be no shorter.
        Assert.True(spline.GetArcLength() > 5.6f);
        Assert.Equal(0f, spline.GetPointAt(0f).x, 3);
        Assert.Equal(4f, spline.GetPointAt(spline.GetArcLength()).x, 3);
        Vector3 middle = spline.GetPointAt(spline.GetArcLength() / 2f);
        // The points are symmetric about x = 2, so half the arc length lands near the peak (2,2),
        // checked to one decimal place.
        Assert.Equal(2f, middle.x, 1);
        Assert.Equal(2f, middle.y, 1);
    }

    [Fact]
    public void XmlPropertyValuesSplitOnSemicolonsAndSkipEmptyEntries()
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<root><property name='a' value='x;;y;'/><property name='b' value='z'/></root>");
        XmlNode root = XmlUtil.GetXMLNode(doc, "root");

        // 'x;;y;' gives only x and y, because empty pieces between and after semicolons are
        // dropped. root has no value attribute, so its values come back null.
        Assert.Equal(new[] { "x", "y" }, XmlUtil.GetXMLNodeValues(XmlUtil.GetXMLNodeWithName(root, "a")));
        Assert.Equal(new[] { "z" }, XmlUtil.GetXMLNodeValues(XmlUtil.GetXMLNodeWithName(root, "b")));
        Assert.Null(XmlUtil.GetXMLNodeWithName(root, "c"));
        Assert.Null(XmlUtil.GetXMLNodeValues(root));
    }

    [Fact]
    public void MapJsonArraysRoundTripThroughTheItemsWrapper()
    {
        SpriteObject sprite = new SpriteObject { spriteName = "tree", flipx = true, position = new Vector3(1f, 2f, 3f), orderInLayer = 4 };
        string json = JsonHelper.ToJson(new[] { sprite });
        // Arrays are written inside an object with an Items field, and FromJson reads that same
        // wrapper back.
        Assert.StartsWith("{\"Items\":[", json);

        SpriteObject[] read = JsonHelper.FromJson<SpriteObject>(json);
        Assert.Single(read);
        Assert.Equal("tree", read[0].spriteName);
        Assert.True(read[0].flipx);
        Assert.Equal(new Vector3(1f, 2f, 3f), read[0].position);
        Assert.Equal(4, read[0].orderInLayer);
    }

    [Fact]
    public void MovesWarnAtThreeLeftAndLoseAtZero()
    {
        LoseConditionMoves moves = new LoseConditionMoves();
        // Starting at 4, one move leaves 3 and raises the warning. Adding one brings it back to 4
        // and clears the warning, and four more moves reach 0.
        moves.Init(4);
        moves.RegisterMove();
        Assert.True(moves.few_moves);
        moves.AddAmount(1);
        Assert.False(moves.few_moves);
        for (int i = 0; i < 4; i++) moves.RegisterMove();
        Assert.True(moves.IsComplete());
        moves.Active = false;
        Assert.False(moves.IsComplete());
    }

    [Fact]
    public void TimeRunsOutAndNeverGoesNegative()
    {
        LoseConditionTime time = new LoseConditionTime();
        time.Init(2.7f);
        // 2.7 seconds reads as 2 whole seconds, and ticking 5 seconds clamps the remainder at 0
        // rather than -2.3.
        Assert.Equal(2, time.GetAmountRemaining());
        time.Tick(5f);
        Assert.Equal(0, time.GetAmountRemaining());
        Assert.True(time.IsComplete());
    }

    [Fact]
    public void ScoreGoalIsMetOnceTheTargetIsReached()
    {
        // With a target of 100, a score of 99 falls short, and reaching exactly 100 completes the
        // goal.
        WinConditionScore score = new WinConditionScore(100);
        score.AddScore(99);
        Assert.False(score.IsComplete());
        score.AddScore(1);
        Assert.True(score.IsComplete());
        Assert.Equal(100, score.AmountCompleted());
    }
}
