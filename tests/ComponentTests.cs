/*
 * Tests single scene components, either on their own or through a launched game: the help pager's
 * buttons on each page, the flag list's scroll position on opening, TransformCopier following a
 * target, and ReorderableArray used through IList.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The scene building blocks with a rule of their own.
public class ComponentTests
{
    [Fact]
    public void HelpPagerHidesPreviousOnTheFirstPageAndShowsCloseOnTheLast()
    {
        TestGame.Launch();
        TestGame.Click("CloseButton");
        TestGame.Click("HelpButton");
        Assert.Null(SceneKit.Find("HelpPanel/Previous"));
        Assert.NotNull(SceneKit.Find("HelpPanel/Next"));
        Assert.NotNull(SceneKit.Find("HelpPanel/Page1"));
        TestGame.Click("HelpPanel/Next");
        Assert.NotNull(SceneKit.Find("HelpPanel/Previous"));
        Assert.NotNull(SceneKit.Find("Page2/CoinLoader/Coin(Clone)"));
        TestGame.Click("HelpPanel/Next");
        // On the last page, Next gives way to Close and page 2 is gone; Close then removes the
        // whole panel.
        Assert.Null(SceneKit.Find("HelpPanel/Next"));
        Assert.NotNull(SceneKit.Find("HelpPanel/Close"));
        Assert.Null(SceneKit.Find("HelpPanel/Page2"));
        TestGame.Click("HelpPanel/Close");
        Assert.Null(SceneKit.Find("HelpPanel"));
    }

    [Fact]
    public void FlagListOpensCentred()
    {
        TestGame.Launch();
        ScrollRect list = SceneKit.Find("FlagsPanel/Flags").GetComponent<ScrollRect>();
        // The list is moved to a corner first, so the check proves that opening it recentres it.
        list.normalizedPosition = Vector2.zero;
        TestGame.Click("CloseButton");
        TestGame.Click("CurrentFlag");
        Assert.Equal(new Vector2(0.5f, 0.5f), list.normalizedPosition);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CopierFollowsTheTargetAsItMovesAndTurns(bool offset)
    {
        EngineLoop.Reset();
        var target = new GameObject("Target").transform;
        // Built inactive so the copier's _target and _offset are set before it first runs;
        // activation and one step then fix the starting position.
        var follower = SceneKit.Node("Follower", null, false).transform;
        follower.position = new Vector3(0, 0, -2);
        TransformCopier copier = follower.gameObject.AddComponent<TransformCopier>();
        SceneKit.Set(copier, "_target", target);
        SceneKit.Set(copier, "_offset", offset);
        follower.gameObject.SetActive(true);
        EngineLoop.Step();
        Vector3 start = follower.position;

        target.position = new Vector3(5, 0, 0);
        EngineLoop.Step();
        // The follower moves by the target's move: with an offset, a start of (0,0,-2) becomes
        // (5,0,-2); without one, the follower sits on the target.
        Assert.Equal(start + target.position, follower.position);

        target.rotation = Quaternion.Euler(0, 90, 0);
        EngineLoop.Step();
        Assert.Equal(target.rotation, follower.rotation);
        // With an offset, (0,0,-2) turned 90° about y becomes (-2,0,0), so x is 5 − 2 = 3; without
        // one, the follower stays on the target at (5,0,0).
        Vector3 expected = offset ? new Vector3(3, 0, 0) : new Vector3(5, 0, 0);
        Assert.True((expected - follower.position).magnitude < 1e-4f, follower.position.ToString());
    }

    private class Numbers : Malee.ReorderableArray<int> { }

    [Fact]
    public void ReorderableArrayWorksAsAList()
    {
        // {1,2,3}; the insert gives {0,1,2,3}, RemoveAt(3) gives {0,1,2}, and Remove(1) gives
        // {0,2}. The array cast reads the contents back.
        IList<int> list = new Numbers { 1, 2, 3 };
        list.Insert(0, 0);
        list.RemoveAt(3);
        Assert.True(list.Remove(1));
        Assert.False(list.Remove(7));
        Assert.Equal(new[] { 0, 2 }, (int[])(Numbers)list);
        Assert.Equal(1, list.IndexOf(2));
        list.Clear();
        Assert.Empty(list);
    }
}
