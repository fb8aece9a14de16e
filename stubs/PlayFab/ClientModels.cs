// Stand-in for the PlayFab client SDK's request and result classes (PlayFab.ClientModels): only
// the ones the game's scripts send and read.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public bool? CreateAccount;
    }

    public class LoginResult
    {
        public string PlayFabId;
    }

    public class GetAccountInfoRequest
    {
    }

    public class GetAccountInfoResult
    {
        public UserAccountInfo AccountInfo;
    }

    public class UserAccountInfo
    {
        public UserTitleInfo TitleInfo;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        public string DisplayName;
    }

    public class GetLeaderboardRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetLeaderboardAroundPlayerResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public string DisplayName;
        public int StatValue;
    }

    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class UpdatePlayerStatisticsRequest
    {
        public List<StatisticUpdate> Statistics;
    }

    public class UpdatePlayerStatisticsResult
    {
    }

    public class UpdateUserDataRequest
    {
        // A key given a null value is removed, as the real service does.
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
    }

    public class UpdateUserDataResult
    {
    }

    public class GetUserDataRequest
    {
        // Null asks for every key.
        public List<string> Keys;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class UserDataRecord
    {
        public string Value;
    }

    public class AddFriendResult
    {
        public bool Created;
    }

    public class RemoveFriendRequest
    {
        public string FriendPlayFabId;
    }

    public class RemoveFriendResult
    {
    }

    public class GetFriendsListRequest
    {
    }

    public class GetFriendsListResult
    {
        public List<FriendInfo> Friends;
    }

    public class FriendInfo
    {
        public string FriendPlayFabId;
        public string TitleDisplayName;
        public List<string> Tags;
    }

    public class SetFriendTagsRequest
    {
        public string FriendPlayFabId;
        public List<string> Tags;
    }

    public class SetFriendTagsResult
    {
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        // Handed to the registered function as it is (the real SDK sends it as JSON).
        public object FunctionParameter;
    }

    public class ExecuteCloudScriptResult
    {
        public string FunctionName;
        public object FunctionResult;
        // Set when the function threw; the call itself still succeeds, as on the real service.
        public ScriptExecutionError Error;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
    }
}
