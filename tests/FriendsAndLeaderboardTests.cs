/*
 * Exercises friends, invitations and the leaderboard through PlayFabServer and PhotonTestPeer.
 * Lobby launches, or relaunches on a kept save, into the signed-in multiplayer lobby. Other
 * creates and connects further players. The tests then use the friend finder, cloud-script calls
 * and the leaderboard, running EngineLoop so the game's polling can catch up. Friend state is
 * checked from both sides with GetFriendTags, so the lobby must be signed in before other accounts
 * act on it.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FriendsAndLeaderboardTests
{
    // The lobby, signed in and named Alice; returns the save folder.
    private static string Lobby(string saveDir = null)
    {
        string save = TestGame.Launch(saveDir);
        // A fresh save needs the flag picker closed and, once in the lobby, a display name; a
        // relaunch on a kept save skips both.
        if (saveDir == null)
        {
            TestGame.Click("CloseButton");
        }
        // Two seconds lets the lobby sign in before a name is entered.
        TestGame.Click("MultiplayerButton", 2);
        if (saveDir == null)
        {
            SceneKit.Find("DisplayNamePanel/NameInput").GetComponent<InputField>().text = "Alice";
            TestGame.Click("DisplayNamePanel/OkButton");
        }
        return save;
    }

    // Another player: a PlayFab account online on Photon under its PlayFab ID, as the host's "player".
    private static PhotonTestPeer Other(string name, int? points = null)
    {
        // The new account's PlayFab ID becomes the peer's user id, so later calls address the
        // player through Player.UserId.
        PhotonTestPeer peer = new PhotonTestPeer(PlayFabServer.CreatePlayer(name), name);
        peer.Connect();
        if (points.HasValue)
        {
            // Points stays unset unless given.
            PlayFabServer.SetStatistic(peer.Player.UserId, "Points", points.Value);
        }
        return peer;
    }

    private static void Search(string name)
    {
        SceneKit.Find("FriendFinder/NameInput").GetComponent<InputField>().text = name;
        TestGame.Click("FriendFinder/OkButton");
    }

    private static Dictionary<string, string> Args(string key, string value, string key2 = null, string value2 = null)
    {
        // Builds the argument map for a cloud-script call; the second pair is added only when its
        // key is given.
        Dictionary<string, string> args = new Dictionary<string, string> { { key, value } };
        if (key2 != null)
        {
            args[key2] = value2;
        }
        return args;
    }

    [Fact]
    public void FinderRefusesShortAndUnknownNamesThenAddsAWaitingFriendKeptOnRelaunch()
    {
        string save = Lobby();
        string me = PlayFabManager.Instance.PlayFabID;
        string bob = Other("Bob").Player.UserId;
        TestGame.Click("FriendsButton");
        TestGame.Click("AddFriendButton");

        // Two letters are refused before any search, and no entry appears on Bob's side.
        Search("ab");
        Assert.Equal("Nickname too short", TestGame.Text("FriendFinder/Error"));
        // GetFriendTags(owner, friend) reads owner's entry for friend; null means there is none.
        Assert.Null(PlayFabServer.GetFriendTags(bob, me));
        Search("Nobody");
        Assert.Equal("Could not find user", TestGame.Text("FriendFinder/Error"));
        Search("Bob");

        // A found name closes the finder and lists Bob as waiting, with no invite button until he
        // answers.
        Assert.Null(SceneKit.Find("FriendFinder"));
        Assert.Equal("Bob", TestGame.Text("FriendTemplate(Clone)/Name"));
        Assert.NotNull(SceneKit.Find("FriendTemplate(Clone)/Waiting"));
        Assert.Null(SceneKit.Find("FriendTemplate(Clone)/InviteButton"));
        Assert.Equal(new[] { "Requested" }, PlayFabServer.GetFriendTags(bob, me));

        // Relaunching on the same save must bring back the same PlayFab ID and name and the
        // still-pending friend.
        Lobby(save);
        TestGame.Click("FriendsButton");
        Assert.Equal(me, PlayFabManager.Instance.PlayFabID);
        Assert.Equal("Alice", TestGame.Text("MultiplayerPanel/DisplayName"));
        Assert.Equal("Bob", TestGame.Text("FriendTemplate(Clone)/Name"));
        Assert.NotNull(SceneKit.Find("FriendTemplate(Clone)/Waiting"));
    }

    // Bob asks us (we answer), or answers our request; the polling shows it and settles both lists.
    [Theory]
    [InlineData("asks", true, "Bob wants to add you as a friend", "Accepted", "NewAccepted")]
    [InlineData("asks", false, "Bob wants to add you as a friend", null, "Rejected")]
    [InlineData("accepts", null, "Bob accepted your friend request", "Accepted", "Accepted")]
    [InlineData("rejects", null, "Bob rejected your friend request", null, null)]
    public void FriendPollingHandlesEachTag(string bobDoes, bool? answer, string shown, string ourTag, string bobTag)
    {
        Lobby();
        string me = PlayFabManager.Instance.PlayFabID;
        string bob = Other("Bob").Player.UserId;
        TestGame.Click("FriendsButton");
        // Either Bob sends the request to Alice, or Alice sends one and Bob replies; Accept is
        // passed as the string form of a bool.
        if (bobDoes == "asks")
        {
            PlayFabServer.ExecuteCloudScript(bob, "SendFriendRequest", Args("DisplayName", "Alice"));
        }
        else
        {
            PlayFabServer.ExecuteCloudScript(me, "SendFriendRequest", Args("DisplayName", "Bob"));
            // Three seconds lets polling show our own request as waiting before Bob replies.
            EngineLoop.Run(3);
            Assert.NotNull(SceneKit.Find("FriendTemplate(Clone)/Waiting"));
            PlayFabServer.ExecuteCloudScript(bob, "ReplyToFriendRequest", Args("FriendPlayFabId", me, "Accept", (bobDoes == "accepts").ToString()));
        }
        EngineLoop.Run(3);

        // A request from Bob needs an answer and comes in the yes/no box; a reply to ours is only
        // reported in the message box.
        Assert.Equal(shown, SceneKit.Find("YesNoBox") != null ? TestGame.Text("YesNoBox/Question") : TestGame.Text("MessageBox/Message"));
        if (answer.HasValue)
        {
            TestGame.Click(answer.Value ? "YesButton" : "NoButton");
        }
        EngineLoop.Run(5);

        // End states: accepting gives us Accepted and Bob NewAccepted, declining gives us nothing
        // and Bob Rejected, Bob accepting gives Accepted on both sides, and Bob rejecting leaves
        // no entry on either.
        Assert.Equal(ourTag == null ? null : new List<string> { ourTag }, PlayFabServer.GetFriendTags(me, bob));
        Assert.Equal(bobTag == null ? null : new List<string> { bobTag }, PlayFabServer.GetFriendTags(bob, me));
        // The friend row and its invite button exist only when we end up friends.
        Assert.Equal(ourTag != null, SceneKit.Find("FriendTemplate(Clone)/InviteButton") != null);
        Assert.Equal(ourTag != null, SceneKit.Find("FriendTemplate(Clone)") != null);
    }

    [Theory]
    [InlineData("online", true)]
    [InlineData("offline", false)]
    [InlineData("in a room", false)]
    public void InviteIsEnabledOnlyForAFriendOnlineAndNotInARoom(string bobIs, bool enabled)
    {
        Lobby();
        PhotonTestPeer bob = Other("Bob");
        // Makes Bob an accepted friend on the server directly, then waits for the game to load its
        // list.
        PlayFabServer.AddFriend(PlayFabManager.Instance.PlayFabID, bob.Player.UserId, "Accepted");
        EngineLoop.Run(3);
        TestGame.Click("FriendsButton");
        if (bobIs == "offline")
        {
            bob.Disconnect();
        }
        if (bobIs == "in a room")
        {
            bob.CreateRoom("BobsRoom", new RoomOptions { MaxPlayers = 2 });
        }
        EngineLoop.Run(2);

        // Only Bob connected and in no room leaves the invite button usable.
        Assert.Equal(enabled, SceneKit.Find("FriendTemplate(Clone)/InviteButton").GetComponent<Button>().interactable);
    }

    [Fact]
    public void LeaderboardListsEveryoneByPointsWithOurRowHighlighted()
    {
        Lobby();
        Other("Bob", 30);
        Other("Carol", 5);
        Other("Dave", 12);
        LeaderboardUI board = SceneKit.Find("MultiplayerPanel").GetComponent<MultiplayerMenu>().leaderboard.GetComponent<LeaderboardUI>();

        // No wait, so the loading marker can be seen before results arrive.
        TestGame.Click("LeaderboardButton", 0);
        Assert.NotNull(SceneKit.Find("Leaderboard/Loading"));
        EngineLoop.Run(1);

        Assert.Null(SceneKit.Find("Leaderboard/Loading"));
        // Only four players exist, yet the content panel must hold 101 children.
        Assert.Equal(101, board.contentPanel.childCount);
        List<Text> names = SceneKit.FindAll("EntryTemplate(Clone)/Name").Select(go => go.GetComponent<Text>()).ToList();
        // Ranked by points, highest first, with a numbered prefix; Alice, who was given no points,
        // comes last and reads 0.
        Assert.Equal(new[] { "1. Bob", "2. Dave", "3. Carol", "4. Alice" }, names.Select(t => t.text));
        Assert.Equal(new[] { "30", "12", "5", "0" }, SceneKit.FindAll("EntryTemplate(Clone)/Score").Select(go => go.GetComponent<Text>().text));
        // Only our own row uses playerColor.
        Assert.Equal(new[] { board.otherPlayersColor, board.otherPlayersColor, board.otherPlayersColor, board.playerColor }, names.Select(t => t.color));
    }

    // Rows 40 high; the view shows viewport / 40 of them. The player's row is centred when the
    // list scrolls, the top shown when everything fits.
    [Theory]
    [InlineData(400, 2, 1, 1f)]
    [InlineData(400, 0, 29, 1f)]
    [InlineData(400, 20, 9, 0.225f)]
    [InlineData(420, 4, 6, 1f)]
    [InlineData(420, 5, 5, 0.5f)]
    [InlineData(420, 6, 4, 0f)]
    public void AroundPlayerViewScrollsToThePlayersRow(float viewport, int above, int below, float position)
    {
        Lobby();
        // Players above get 100 or more points and those below negative points, so Alice, at 0,
        // sits at index above.
        for (int i = 0; i < above; i++)
        {
            Other("Above" + i, 100 + i);
        }
        for (int i = 0; i < below; i++)
        {
            Other("Below" + i, -1 - i);
        }
        LeaderboardUI board = SceneKit.Find("MultiplayerPanel").GetComponent<MultiplayerMenu>().leaderboard.GetComponent<LeaderboardUI>();
        board.viewoport.sizeDelta = new Vector2(600, viewport);

        // One second lets the board load before switching to the around-player view.
        TestGame.Click("LeaderboardButton", 1);
        TestGame.Click("AroundMeToggle");

        // Worked case: 400 high shows 10 rows, and 20 above plus 9 below make 30 rows and 800 of
        // scroll; row 20's centre is 820 from the top, so the view's top goes to 620, 620 / 800 =
        // 0.775 from the top, giving 0.225; with 420 and 4 above the target is negative and clamps
        // to 1, with 6 above it passes the end and clamps to 0.
        Assert.Equal(position, board.scrollRect.verticalNormalizedPosition, 3);
    }
}
