// Multiplayer: the lobby, matchmaking, grid setup, the online battle and its rewards. The other
// player, Bob, is played with the console's own commands through the network stand-ins.
using System;
using System.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test boots the game on its own save folder, and the assembly runs tests one at a time, so
/// the network and PlayFab state that TestGame.Launch resets never leaks from one test into the
/// next.
/// </summary>
public class MultiplayerTests
{
    // A launch with this gold and these points, named Alice, in the signed-in lobby.
    private static string Lobby(int gold = 0, int xp = 0)
    {
        // The returned folder is the one TestGame.Saved reads, so a test can check what the game
        // wrote to disk after a match.
        string save = TestGame.Launch();
        SaveManager.Instance.Data.Gold = gold;
        SaveManager.Instance.Data.MultiplayerXP = xp;
        SaveManager.Instance.Data.DisplayName = "Alice";
        // The values are saved before the multiplayer button is clicked, so the lobby starts from
        // this gold and these points.
        SaveManager.Instance.Save();
        TestGame.Click("MainPanel/MultiplayerButton", 2f);
        return save;
    }

    // Alice starts a match of this kind and Bob (Silver, green) comes into it.
    private static void Meet(string kind)
    {
        // Bob gets 150 points, which the ranked test reads back as Silver, and the colour that
        // test expects as Color.green for the enemy.
        Program.Type("player Bob 150 00FF00");
        if (kind == "invite")
        {
            // Bob invites Alice and she accepts; no search follows, so Bob's join is skipped.
            Program.Type("match Bob invite");
            TestGame.Click("YesButton");
            return;
        }
        if (kind == "bet")
        {
            TestGame.Click("BetButton");
            // The stake is 50: the wager rows pay a win from 100 to 150 gold and a loss from 100
            // to 50.
            SceneKit.Find("BetSlider").GetComponent<Slider>().value = 50;
            TestGame.Click("PlaceBetButton");
        }
        else
        {
            TestGame.Click("RankedButton");
        }
        // Bob joins the room that Alice's bet or ranked search has opened.
        Program.Type("join Bob");
    }

    // One swordsman a side, both grids final, both loaded; Bob's stands still, strikes first, or
    // strikes as it falls (null: a draw).
    private static void Fight(bool? win)
    {
        // The order matters: the grids are final before Bob's stage and spawn, and Bob reports
        // loaded only after Alice's tap to play.
        ReadyWithBob();
        Program.Type("stage Bob");
        Program.Type("spawn Bob");
        EngineLoop.Run(3f);
        TestGame.Click("TapToPlay");
        Program.Type("loaded Bob");
        if (win == false)
        {
            // For a loss Bob's unit strikes Alice's with 1000 before any frame of fighting.
            Program.Type("hit Bob 1000");
        }
        // The condition is false unless win is null, so only a draw steps frames here, until Bob's
        // unit has fallen; a win goes straight to the wait for the result.
        for (float t = 0; t < 120f && win == null && Manager.Instance.Enemies.Count > 0; t += EngineLoop.FrameTime)
        {
            EngineLoop.Step();
        }
        if (win == null)
        {
            // Bob's strike lands after his own unit is down, so both sides fall and the match is a
            // draw.
            Program.Type("hit Bob 1000");
        }
        // The wait is capped at 120 seconds of frames, so a match with no result fails the asserts
        // instead of hanging.
        for (float t = 0; t < 120f && SceneKit.Find("MultiplayerWinner") == null; t += EngineLoop.FrameTime)
        {
            EngineLoop.Step();
        }
    }

    /// <summary>
    /// Alice puts one swordsman in slot 0, then Bob sends the same grid as ready and then as final;
    /// Fight and the wager test both use it.
    /// </summary>
    private static void ReadyWithBob()
    {
        TestGame.Click("UnitButton(Clone)");
        TestGame.Click("Grid/Slot0");
        TestGame.Click("ReadyButton");
        Program.Type("grid Bob ready 0=Swordsman");
        Program.Type("grid Bob final 0=Swordsman");
        EngineLoop.Run(3f);
    }

    [Fact]
    public void RankedWinAgainstAJoiningOpponentPaysTheRankAndPushesThePoints()
    {
        // This test launches without Lobby so that it goes through the display name panel itself.
        string save = TestGame.Launch();
        TestGame.Click("MainPanel/MultiplayerButton", 2f);
        Assert.Equal("CONNECTED", TestGame.Text("MultiplayerPanel/Status"));
        SceneKit.Find("DisplayNamePanel/NameInput").GetComponent<InputField>().text = "Alice";
        TestGame.Click("DisplayNamePanel/OkButton");
        Assert.Null(SceneKit.Find("DisplayNamePanel"));
        Assert.Equal("Alice", TestGame.Text("MultiplayerPanel/DisplayName"));

        Meet("ranked");
        Assert.Equal("Bob", TestGame.Text("OpponentName"));
        Assert.Equal("Silver", TestGame.Text("OpponentRank"));
        Fight(true);

        Assert.Equal("WINNER: Alice", TestGame.Text("MultiplayerWinner"));
        Assert.Equal(Color.green, Manager.Instance.EnemyColor);
        // A ranked win from 0 points gives 25 points and 100 gold, the same 25 that takes the
        // RankUp row from 90 to 115.
        Assert.Equal("25", TestGame.Saved(save, "MultiplayerXP"));
        Assert.Equal("1", TestGame.Saved(save, "Wins"));
        Assert.Equal("100", TestGame.Saved(save, "Gold"));
        // The points also reach PlayFabServer as the player's Points statistic.
        Assert.Equal(25, PlayFabServer.GetStatistic(PlayFabServer.ClientPlayFabId, "Points"));
        // The result leaves no PhotonManager instance behind.
        Assert.Null(PhotonManager.Instance);
    }

    /// <summary>
    /// Worked rows: a ranked loss from 10 points drops 25 but stops at 0; from 110 it drops to 85
    /// and shows RankDown; a draw pays 50 gold and 5 points.
    /// </summary>
    [Theory]
    [InlineData("bet", true, 100, 0, 150, 0, 0, 0, null)]          // the stake of 50 is won
    [InlineData("bet", false, 100, 0, 50, 0, 0, 0, null)]          // and lost; no points either way
    [InlineData("invite", true, 0, 0, 100, 0, 0, 0, null)]         // a friend's match pays the rank's gold only
    [InlineData("ranked", false, 0, 10, 25, 0, 0, 1, null)]        // 10 points less 25 stop at 0
    [InlineData("ranked", false, 0, 110, 35, 85, 0, 1, "RankDown")] // Silver's loss pay, back to Bronze
    [InlineData("ranked", true, 0, 90, 100, 115, 1, 0, "RankUp")]
    [InlineData("ranked", null, 0, 0, 50, 5, 1, 0, null)]          // a draw pays its gold and points
    public void ResultPaysByTheMatchKindAndPointsNeverGoBelowZero(string kind, bool? win, int gold, int xp, int goldAfter, int xpAfter, int wins, int losses, string rankPanel)
    {
        string save = Lobby(gold, xp);
        Meet(kind);
        Fight(win);

        Assert.Equal(win == null ? "DRAW!" : win.Value ? "WINNER: Alice" : "WINNER: Bob", TestGame.Text("MultiplayerWinner"));
        Assert.Equal(goldAfter.ToString(), TestGame.Saved(save, "Gold"));
        Assert.Equal(xpAfter.ToString(), TestGame.Saved(save, "MultiplayerXP"));
        Assert.Equal(wins + "/" + losses, TestGame.Saved(save, "Wins") + "/" + TestGame.Saved(save, "Losses"));
        // When rankPanel is null the row checks that no RankUp panel appears.
        Assert.Equal(rankPanel != null, SceneKit.Find("RankUpPanel/" + (rankPanel ?? "RankUp")) != null);
    }

    [Theory]
    [InlineData(0, false, -1, 10, 15)]
    [InlineData(650, false, -1, 40, 60)]
    [InlineData(0, true, -1, 10000, 10000)]
    [InlineData(0, false, 1, 15, 25)] // no Bronze room: after waitForSameRankPlayer, Bob's Silver room and its limit
    public void TheGridsCostLimitComesFromTheRoomsRank(int xp, bool unlimited, int bobsRoomRank, int min, int max)
    {
        Lobby(0, xp);
        MultiplayerSettings settings = PhotonManager.Instance.multiplayerSettings;
        // The settings object is changed for this row, and the finally block turns unlimitedUnits
        // off again even when an assertion fails.
        settings.unlimitedUnits = unlimited;
        try
        {
            if (bobsRoomRank < 0)
            {
                Meet("ranked");
            }
            else
            {
                // Bob's room is opened at rank 1 before Alice searches, so her search finds no
                // room of her own rank at first.
                Program.Type("player Bob 150");
                Program.Type("match Bob ranked " + bobsRoomRank);
                TestGame.Click("RankedButton", 5f);
                // After 5 seconds Alice is still searching; the 6 seconds that follow let the
                // search move on to Bob's room.
                Assert.Null(SceneKit.Find("OpponentName"));
                EngineLoop.Run(6f);
            }

            Assert.Equal("Bob", TestGame.Text("OpponentName"));
            Assert.InRange(GameDatabase.Match.CostLimit, min, max);
            // The cost text starts at 0 spent out of the room's limit.
            Assert.Equal("0/" + GameDatabase.Match.CostLimit, TestGame.Text("CostText"));
        }
        finally
        {
            settings.unlimitedUnits = false;
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)] // the countdown ends, our grid goes as final, and Bob's never comes
    public void AnOpponentWhoLeavesOrNeverFinishesTheGridSendsUsBackToTheLobby(bool leaves)
    {
        Lobby();
        Meet("ranked");
        TestGame.Click("UnitButton(Clone)");
        TestGame.Click("Grid/Slot0");
        if (leaves)
        {
            Program.Type("leave Bob");
        }
        else
        {
            // 96 seconds runs past the grid countdown, so Alice's grid goes as final and Bob's
            // never arrives.
            EngineLoop.Run(96f);
        }

        Assert.Equal("The opponent left the game", TestGame.Text("MessageBox/Message"));
        Assert.Null(SceneKit.Find("MultiplayerRight"));
        Assert.NotNull(SceneKit.Find("MultiplayerPanel/RankedButton"));
        Assert.False(PhotonNetwork.inRoom);
    }

    // The search's endless spinner stops when the search ends: Bob found, our connection lost, or
    // our invite turned down.
    [Theory]
    [InlineData("join Bob")]
    [InlineData("drop")]
    [InlineData("decline Bob")]
    public void TheSpinnerStopsWhenTheSearchEnds(string end)
    {
        Lobby();
        Program.Type("player Bob 150 00FF00");
        if (end == "decline Bob")
        {
            // For the decline case Alice invites Bob directly, so her search ends when he turns
            // the invite down.
            UnityEngine.Object.FindObjectOfType<MultiplayerMenu>().InvitePlayer(PlayFabServer.FindPlayerByDisplayName("Bob"));
            EngineLoop.Run(0.5f);
            Program.Type("join Bob");
        }
        else
        {
            TestGame.Click("RankedButton");
        }
        // The spinner's transform is kept before the end command, as the panel is gone afterwards.
        Transform spinner = SceneKit.Find("LoadingPanel/Spinner").transform;
        Program.Type(end);
        Assert.Null(SceneKit.Find("LoadingPanel"));
        Quaternion stopped = spinner.localRotation;
        EngineLoop.Run(0.3f);
        // A rotation unchanged after 0.3 seconds shows the spinner stopped and did not just hide.
        Assert.Equal(stopped, spinner.localRotation);
    }

    // Our Swordsman has no ground enemy to target and follows the nearest helicopter; when another
    // comes nearer, Bob's game is told which one.
    [Fact]
    public void AUnitsNewNearestEnemyIsSentToTheOpponent()
    {
        Lobby();
        Meet("ranked");
        TestGame.Click("UnitButton(Clone)");
        TestGame.Click("Grid/Slot0");
        TestGame.Click("ReadyButton");
        // Bob's grid has only two helicopters, in slots 0 and 4, so our swordsman has no ground
        // target.
        Program.Type("grid Bob final 0=Helicopter 4=Helicopter");
        EngineLoop.Run(3f);
        Program.Type("stage Bob");
        Program.Type("spawn Bob");
        EngineLoop.Run(3f);
        TestGame.Click("TapToPlay");
        Program.Type("loaded Bob");
        EngineLoop.Run(2f);
        Character ours = Manager.Instance.Allies[0];
        // The farther helicopter, by squared distance, is moved 2 units in front of our unit so
        // that it becomes the nearest.
        Character farther = Manager.Instance.Enemies.OrderBy(e => (e.Position - ours.Position).sqrMagnitude).Last();
        farther.transform.position = ours.transform.position + ours.transform.forward * 2f;
        EngineLoop.Run(2f);

        // Bob's peer is read through Program's private static _peers dictionary to see the events
        // Bob's game received.
        var peers = (System.Collections.Generic.Dictionary<string, PhotonTestPeer>)typeof(Program).GetField("_peers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        // The test expects an event with code 1 whose fifth content element is the moved
        // helicopter's photonID.
        Assert.Contains(peers["Bob"].Received, e => e.Code == 1 && ((object[])e.Content)[4] is int id && id == farther.photonID);
    }

    [Fact]
    public void QuittingAWagerOnceTheGridsAreFinalChargesTheStakeAtTheNextSignIn()
    {
        string save = Lobby(100);
        Meet("bet");
        ReadyWithBob();
        // Gold is still 100 once the grids are final, so the stake has not been taken yet.
        Assert.Equal("100", TestGame.Saved(save, "Gold"));

        // The relaunch uses the same save folder, and the stake of 50 is charged when the lobby is
        // opened again.
        TestGame.Launch(save);
        TestGame.Click("MainPanel/MultiplayerButton", 2f);

        Assert.Equal("50", TestGame.Saved(save, "Gold"));
    }
}
