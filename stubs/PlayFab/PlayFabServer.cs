// Stand-in for the PlayFab server side, facing the host and the tests: it acts as ANY player on
// the service kept in the save folder, at once (no frame delay), so a test or a typed host
// command can play the other player: create an account with a display name, add and tag friends as that player, set
// statistics and user data, and run the title's CloudScript as that player. The title's
// CloudScript functions are registered here, as on the real service they are uploaded to the
// title. Errors throw PlayFabException.
using System.Collections.Generic;

namespace PlayFab
{
    // Inside the namespace, so these win over the Photon FriendInfo in the global namespace.
    using PlayFab.ClientModels;

    public static class PlayFabServer
    {
        /// <summary>
        /// While true every client call fails with ServiceUnavailable.
        /// </summary>
        public static bool Offline
        {
            get { return PlayFabService.Offline; }
            set { PlayFabService.Offline = value; }
        }

        /// <summary>
        /// The player this process's client is logged in as, or null.
        /// </summary>
        public static string ClientPlayFabId
        {
            get { return PlayFabService.SessionPlayFabId; }
        }

        /// <summary>
        /// Forgets the client's login, any reply not yet delivered and the accounts held in memory,
        /// which the next call reads again from the save folder's state file, as a new process
        /// would. CloudScript functions stay registered.
        /// </summary>
        public static void Reset()
        {
            PlayFabService.Reset();
        }

        /// <summary>
        /// Creates another player's account, named when displayName is given; returns its PlayFab ID.
        /// </summary>
        public static string CreatePlayer(string displayName)
        {
            PlayFabAccount account = PlayFabService.CreateAccount("server-" + System.Guid.NewGuid().ToString("N"));
            if (!string.IsNullOrEmpty(displayName))
            {
                PlayFabService.SetDisplayName(account, displayName);
            }
            return account.PlayFabId;
        }

        public static string FindPlayerByDisplayName(string displayName)
        {
            PlayFabAccount account = PlayFabService.FindByDisplayName(displayName);
            return account == null ? null : account.PlayFabId;
        }

        public static string GetDisplayName(string playFabId)
        {
            return PlayFabService.Get(playFabId).DisplayName;
        }

        public static void SetDisplayName(string playFabId, string displayName)
        {
            PlayFabService.SetDisplayName(PlayFabService.Get(playFabId), displayName);
        }

        public static void SetStatistic(string playFabId, string statisticName, int value)
        {
            PlayFabService.SetStatistic(PlayFabService.Get(playFabId), statisticName, value);
        }

        /// <summary>
        /// The statistic's value, or null when the player never had it.
        /// </summary>
        public static int? GetStatistic(string playFabId, string statisticName)
        {
            int value;
            return PlayFabService.Get(playFabId).Statistics.TryGetValue(statisticName, out value) ? value : (int?)null;
        }

        /// <summary>
        /// Writes one user data key; null removes it.
        /// </summary>
        public static void SetUserData(string playFabId, string key, string value)
        {
            PlayFabService.SetData(PlayFabService.Get(playFabId), key, value);
        }

        public static string GetUserData(string playFabId, string key)
        {
            UserDataRecord record;
            return PlayFabService.Get(playFabId).Data.TryGetValue(key, out record) ? record.Value : null;
        }

        /// <summary>
        /// Adds friendPlayFabId to playFabId's friend list with the given tags.
        /// </summary>
        public static void AddFriend(string playFabId, string friendPlayFabId, params string[] tags)
        {
            PlayFabAccount account = PlayFabService.Get(playFabId);
            PlayFabService.AddFriend(account, PlayFabService.Get(friendPlayFabId));
            PlayFabService.SetFriendTags(account, friendPlayFabId, tags);
        }

        public static void SetFriendTags(string playFabId, string friendPlayFabId, params string[] tags)
        {
            PlayFabService.SetFriendTags(PlayFabService.Get(playFabId), friendPlayFabId, tags);
        }

        public static void RemoveFriend(string playFabId, string friendPlayFabId)
        {
            PlayFabService.RemoveFriend(PlayFabService.Get(playFabId), friendPlayFabId);
        }

        /// <summary>
        /// The tags on friendPlayFabId in playFabId's list, or null when it is not in the list.
        /// </summary>
        public static List<string> GetFriendTags(string playFabId, string friendPlayFabId)
        {
            FriendInfo entry = PlayFabService.FindFriend(PlayFabService.Get(playFabId), friendPlayFabId);
            return entry == null ? null : new List<string>(entry.Tags);
        }

        public static List<FriendInfo> GetFriendsList(string playFabId)
        {
            return PlayFabService.Friends(PlayFabService.Get(playFabId));
        }

        public static List<PlayerLeaderboardEntry> GetLeaderboard(string statisticName)
        {
            return PlayFabService.Board(statisticName);
        }

        /// <summary>
        /// Registers a CloudScript function: it gets the calling player's ID and the parameter,
        /// and what it returns becomes FunctionResult.
        /// </summary>
        public static void RegisterCloudScript(string functionName, System.Func<string, object, object> function)
        {
            PlayFabService.CloudScripts[functionName] = function;
        }

        /// <summary>
        /// Runs a registered CloudScript function as playFabId, at once.
        /// </summary>
        public static object ExecuteCloudScript(string playFabId, string functionName, object parameter)
        {
            PlayFabService.Get(playFabId);
            return PlayFabService.RunCloudScript(playFabId, functionName, parameter);
        }
    }
}
