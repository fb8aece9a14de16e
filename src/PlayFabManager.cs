using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// The account and social singleton: logs into PlayFab, mirrors the save's gold, progress and
/// multiplayer points to it, keeps the friend list and charges the penalty of an abandoned match.
/// Every reply arrives on a later frame, so callers wait for the events or callbacks.
/// </summary>
public class PlayFabManager : MonoBehaviour
{
    public delegate void PlayFabEvent();

    public event PlayFabEvent onPlayfabLogin;
    public event PlayFabEvent onPlayfabLoginFailed;
    public event PlayFabEvent onFriendRequestSuccessful;
    public event PlayFabEvent onFriendRequestFail;

    public static PlayFabManager Instance { get; private set; }

    public bool IsLoggedIn { get; private set; }
    public bool IsLoggingIn { get; private set; }
    public string PlayFabID { get; private set; }

    /// <summary>
    /// The friend list as of the last refresh; the tags carry each friendship's state. Named in
    /// full because Photon's FriendInfo sits in the global namespace.
    /// </summary>
    [NonSerialized]
    public List<PlayFab.ClientModels.FriendInfo> friends = new List<PlayFab.ClientModels.FriendInfo>();

    // The leaderboard statistic; LeaderboardUI reads the same name.
    private const string PointsStatistic = "Points";
    // Kept on the service rather than in the save, so quitting mid-match cannot wipe it.
    private const string AbandonPenaltyKey = "AbandonPenalty";

    // Friendship states as tags on each side's list. The requester sees the friend as Sent until
    // the reply turns it into NewAccepted or Rejected.
    private const string SentTag = "Sent";
    private const string RequestedTag = "Requested";
    private const string RejectedTag = "Rejected";
    private const string NewAcceptedTag = "NewAccepted";
    private const string AcceptedTag = "Accepted";

    private const string SendFriendRequestScript = "SendFriendRequest";
    private const string ReplyToFriendRequestScript = "ReplyToFriendRequest";


    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Friend requests change both players' lists, which a client cannot do, so they run as
        // the title's CloudScript; the real service has it uploaded, the stand-in has it
        // registered.
        PlayFabServer.RegisterCloudScript(SendFriendRequestScript, CloudSendFriendRequest);
        PlayFabServer.RegisterCloudScript(ReplyToFriendRequestScript, CloudReplyToFriendRequest);
    }

    #region Login

    public void LogIn()
    {
        if (IsLoggedIn || IsLoggingIn)
        {
            return;
        }

        IsLoggingIn = true;
        // The device's id is the login, so each launch on this device finds the same account.
        LoginWithCustomIDRequest request = new LoginWithCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier, CreateAccount = true };
        PlayFabClientAPI.LoginWithCustomID(request, (result) =>
        {
            PlayFabID = result.PlayFabId;
            PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), OnAccountInfo, OnLoginError);
        }, OnLoginError);
    }

    private void OnAccountInfo(GetAccountInfoResult result)
    {
        string serviceName = result.AccountInfo.TitleInfo.DisplayName;
        string savedName = SaveManager.Instance.Data.DisplayName;

        // The account's name wins; a name only in the save is claimed for the account, and
        // dropped if someone else has it, so the lobby asks for a new one.
        if (!string.IsNullOrEmpty(serviceName))
        {
            if (serviceName != savedName)
            {
                SaveManager.Instance.Data.DisplayName = serviceName;
                SaveManager.Instance.Save();
            }
        }
        else if (!string.IsNullOrEmpty(savedName))
        {
            SetDisplayName(savedName, (error) =>
            {
                if (!string.IsNullOrEmpty(error))
                {
                    SaveManager.Instance.Data.DisplayName = string.Empty;
                    SaveManager.Instance.Save();
                }
            });
        }

        GetUserDataRequest request = new GetUserDataRequest { Keys = new List<string>() { AbandonPenaltyKey } };
        PlayFabClientAPI.GetUserData(request, OnPenaltyRead, OnLoginError);
    }

    private void OnPenaltyRead(GetUserDataResult result)
    {
        IsLoggingIn = false;
        IsLoggedIn = true;

        UserDataRecord record;
        if (result.Data.TryGetValue(AbandonPenaltyKey, out record))
        {
            ChargeAbandonPenalty(record.Value);
        }

        // The service may have nothing of this player yet, so the save is pushed on every login.
        PushMultiplayerXP();
        PushData();

        if (onPlayfabLogin != null)
        {
            onPlayfabLogin();
        }
    }

    private void OnLoginError(PlayFabError error)
    {
        Debug.LogError("PLAYFAB Login error: " + error.GenerateErrorReport());
        IsLoggingIn = false;
        IsLoggedIn = false;

        if (onPlayfabLoginFailed != null)
        {
            onPlayfabLoginFailed();
        }
    }

    #endregion

    #region Player data

    /// <summary>
    /// Called after the save's gold has already changed by amount; with push the new total is
    /// sent at once, otherwise it goes with the next PushData.
    /// </summary>
    public void OnGoldChanged(int amount, bool push)
    {
        print("Gold changed by " + amount + ", now " + SaveManager.Instance.Data.Gold);

        if (push)
        {
            UpdateData(new Dictionary<string, string>() { { "Gold", SaveManager.Instance.Data.Gold.ToString() } });
        }
    }

    public void PushData()
    {
        SaveManager.SaveData data = SaveManager.Instance.Data;
        UpdateData(new Dictionary<string, string>()
        {
            { "Gold", data.Gold.ToString() },
            { "Level", data.Level.ToString() },
            { "PlayerExp", data.PlayerExp.ToString() },
            { "MultiplayerXP", data.MultiplayerXP.ToString() },
            { "Wins", data.Wins.ToString() },
            { "Losses", data.Losses.ToString() }
        });
    }

    public void PushMultiplayerXP()
    {
        // Offline play keeps its points in the save; the next login pushes them.
        if (!IsLoggedIn)
        {
            return;
        }

        UpdatePlayerStatisticsRequest request = new UpdatePlayerStatisticsRequest
        {
            Statistics = new List<StatisticUpdate>() { new StatisticUpdate { StatisticName = PointsStatistic, Value = SaveManager.Instance.Data.MultiplayerXP } }
        };
        PlayFabClientAPI.UpdatePlayerStatistics(request, null, LogError);
    }

    /// <summary>
    /// Registers the gold and XP change (negative for a loss) that abandoning the match costs.
    /// It stays on the service until cleared with (0, 0), and a login that finds it charges it.
    /// </summary>
    public void SetAbandonGamePenalty(int gold, int xp)
    {
        if (!IsLoggedIn)
        {
            return;
        }

        UpdateUserDataRequest request = new UpdateUserDataRequest();
        if (gold == 0 && xp == 0)
        {
            request.KeysToRemove = new List<string>() { AbandonPenaltyKey };
        }
        else
        {
            request.Data = new Dictionary<string, string>() { { AbandonPenaltyKey, gold + "," + xp } };
        }
        PlayFabClientAPI.UpdateUserData(request, null, LogError);
    }

    private void ChargeAbandonPenalty(string penalty)
    {
        string[] parts = penalty.Split(',');
        int gold;
        int xp;
        if (parts.Length != 2 || !int.TryParse(parts[0], out gold) || !int.TryParse(parts[1], out xp))
        {
            Debug.LogError("PLAYFAB Bad abandon penalty: " + penalty);
            SetAbandonGamePenalty(0, 0);
            return;
        }

        print("Charging abandoned match: " + gold + " gold, " + xp + " XP");
        SaveManager.SaveData data = SaveManager.Instance.Data;
        // Gold spent since the match began may leave less than the stake; neither goes below zero,
        // as a lost match never takes XP below zero either.
        data.Gold = Mathf.Max(0, data.Gold + gold);
        data.MultiplayerXP = Mathf.Max(0, data.MultiplayerXP + xp);
        SaveManager.Instance.Save();

        SetAbandonGamePenalty(0, 0);
    }

    private void UpdateData(Dictionary<string, string> data)
    {
        if (!IsLoggedIn)
        {
            return;
        }

        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = data }, null, LogError);
    }

    /// <summary>
    /// The callback gets null on success, "Unknown" when the service failed, or a message for
    /// the player when the name itself was refused.
    /// </summary>
    public void SetDisplayName(string name, Action<string> callback)
    {
        UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest { DisplayName = name };
        PlayFabClientAPI.UpdateUserTitleDisplayName(request, (result) =>
        {
            SaveManager.Instance.Data.DisplayName = result.DisplayName;
            SaveManager.Instance.Save();
            callback(null);
        }, (error) =>
        {
            Debug.LogError("PLAYFAB Display name error: " + error.GenerateErrorReport());
            switch (error.Error)
            {
                case PlayFabErrorCode.NameNotAvailable:
                    callback("Nickname already taken");
                    break;
                case PlayFabErrorCode.InvalidParams:
                    callback(error.ErrorMessage);
                    break;
                default:
                    callback("Unknown");
                    break;
            }
        });
    }

    #endregion

    #region Friends

    public void RefreshFriendsList(Action<List<PlayFab.ClientModels.FriendInfo>> callback)
    {
        PlayFabClientAPI.GetFriendsList(new GetFriendsListRequest(), (result) =>
        {
            friends = result.Friends;
            callback(friends);
        }, (error) =>
        {
            LogError(error);
            // An empty answer keeps the caller's polling going without replaying old requests.
            callback(new List<PlayFab.ClientModels.FriendInfo>());
        });
    }

    public void SendFriendRequest(string displayName)
    {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
        {
            FunctionName = SendFriendRequestScript,
            FunctionParameter = new Dictionary<string, string>() { { "DisplayName", displayName } }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {
            if (result.Error != null)
            {
                Debug.LogError("PLAYFAB Friend request: " + result.Error.Message);
                FriendRequestFailed();
                return;
            }

            // The list is refreshed first, so the viewer opened by the event shows the new friend.
            RefreshFriendsList((list) =>
            {
                if (onFriendRequestSuccessful != null)
                {
                    onFriendRequestSuccessful();
                }
            });
        }, (error) =>
        {
            LogError(error);
            FriendRequestFailed();
        });
    }

    public void ReplyToFriendRequest(string friendId, bool accept)
    {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
        {
            FunctionName = ReplyToFriendRequestScript,
            FunctionParameter = new Dictionary<string, string>() { { "FriendPlayFabId", friendId }, { "Accept", accept.ToString() } }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {
            if (result.Error != null)
            {
                Debug.LogError("PLAYFAB Friend reply: " + result.Error.Message);
            }
        }, LogError);
    }

    public void RemoveFriendByID(string friendId, Action<bool> callback)
    {
        PlayFabClientAPI.RemoveFriend(new RemoveFriendRequest { FriendPlayFabId = friendId }, (result) =>
        {
            friends.RemoveAll(f => f.FriendPlayFabId == friendId);
            callback(true);
        }, (error) =>
        {
            LogError(error);
            callback(false);
        });
    }

    public void SetTagsToFriend(string friendId, List<string> tags, Action<bool> callback)
    {
        PlayFabClientAPI.SetFriendTags(new SetFriendTagsRequest { FriendPlayFabId = friendId, Tags = tags }, (result) =>
        {
            PlayFab.ClientModels.FriendInfo friend = friends.Find(f => f.FriendPlayFabId == friendId);
            if (friend != null)
            {
                friend.Tags = new List<string>(tags);
            }
            callback(true);
        }, (error) =>
        {
            LogError(error);
            callback(false);
        });
    }

    private void FriendRequestFailed()
    {
        if (onFriendRequestFail != null)
        {
            onFriendRequestFail();
        }
    }

    private static void LogError(PlayFabError error)
    {
        Debug.LogError("PLAYFAB Error: " + error.GenerateErrorReport());
    }

    #endregion

    #region Title CloudScript

    // These run on the service as the calling player, with the server's right to change any
    // player's friend list. A thrown exception reaches the client as the result's Error.

    private static object CloudSendFriendRequest(string callerId, object parameter)
    {
        string name = ((Dictionary<string, string>)parameter)["DisplayName"];
        string friendId = PlayFabServer.FindPlayerByDisplayName(name);
        if (friendId == null || friendId == callerId)
        {
            throw new InvalidOperationException("No other player is named " + name);
        }
        if (PlayFabServer.GetFriendTags(callerId, friendId) != null)
        {
            throw new InvalidOperationException(name + " is already in the friend list");
        }

        PlayFabServer.AddFriend(callerId, friendId, SentTag);
        // A friend who had removed the caller is asked again.
        if (PlayFabServer.GetFriendTags(friendId, callerId) == null)
        {
            PlayFabServer.AddFriend(friendId, callerId, RequestedTag);
        }
        else
        {
            PlayFabServer.SetFriendTags(friendId, callerId, RequestedTag);
        }
        return friendId;
    }

    private static object CloudReplyToFriendRequest(string callerId, object parameter)
    {
        Dictionary<string, string> args = (Dictionary<string, string>)parameter;
        string friendId = args["FriendPlayFabId"];
        bool accept = bool.Parse(args["Accept"]);
        // The requester's side is left alone if the requester has since removed the caller.
        bool requesterHasCaller = PlayFabServer.GetFriendTags(friendId, callerId) != null;

        if (accept)
        {
            PlayFabServer.SetFriendTags(callerId, friendId, AcceptedTag);
            if (requesterHasCaller)
            {
                PlayFabServer.SetFriendTags(friendId, callerId, NewAcceptedTag);
            }
        }
        else
        {
            PlayFabServer.RemoveFriend(callerId, friendId);
            if (requesterHasCaller)
            {
                PlayFabServer.SetFriendTags(friendId, callerId, RejectedTag);
            }
        }
        return accept;
    }

    #endregion
}
