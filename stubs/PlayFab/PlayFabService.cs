// Stand-in for the PlayFab back end: accounts, display names, statistics, user data and friend
// lists, kept as plain JSON in playfab.json in the save folder (Application.persistentDataPath), so
// a relaunch finds them again as it would find the service's. PlayFabClientAPI calls it as the
// logged-in player, PlayFabServer as any player. Answers are delivered on a later frame, as the
// real SDK's web replies are.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace PlayFab
{
    // Inside the namespace, so these win over the Photon FriendInfo in the global namespace.
    using PlayFab.ClientModels;

    public class PlayFabException : System.Exception
    {
        public PlayFabError Error { get; private set; }

        public PlayFabException(PlayFabErrorCode code, string message) : base(code + ": " + message)
        {
            Error = new PlayFabError(code, message);
        }
    }

    internal sealed class PlayFabAccount
    {
        public string PlayFabId;
        public string CustomId;
        public string DisplayName;
        // Not readonly, so the state file can fill them.
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        // When each statistic last changed; ties on the board go to whoever got there first.
        public Dictionary<string, long> StatisticOrder = new Dictionary<string, long>();
        public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
        // Kept in the order friends were added, which is the order the list is returned in.
        public List<FriendInfo> Friends = new List<FriendInfo>();
    }

    // What the state file holds.
    internal sealed class PlayFabState
    {
        public long Sequence;
        public List<PlayFabAccount> Accounts = new List<PlayFabAccount>();
    }

    internal static class PlayFabService
    {
        // Real display names are 3 to 25 characters.
        private const int MinNameLength = 3;
        private const int MaxNameLength = 25;
        private const int MaxResults = 100;
        private const string StateFile = "playfab.json";
        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private static readonly Dictionary<string, PlayFabAccount> _accounts = new Dictionary<string, PlayFabAccount>();
        // The state file _accounts was read from; another save folder is read afresh.
        private static string _loadedFrom;
        private static readonly Dictionary<string, System.Func<string, object, object>> _cloudScripts = new Dictionary<string, System.Func<string, object, object>>();
        private static readonly Queue<System.Action> _replies = new Queue<System.Action>();
        private static PlayFabReplyRunner _runner;
        private static long _sequence;

        public static bool Offline;
        public static string SessionPlayFabId;

        public static IDictionary<string, System.Func<string, object, object>> CloudScripts
        {
            get { return _cloudScripts; }
        }

        // The accounts as the state file in the current save folder holds them.
        private static Dictionary<string, PlayFabAccount> Accounts
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, StateFile);
                if (file != _loadedFrom)
                {
                    _accounts.Clear();
                    _sequence = 0;
                    _loadedFrom = file;
                    if (File.Exists(file))
                    {
                        PlayFabState state = JsonSerializer.Deserialize<PlayFabState>(File.ReadAllText(file), _json);
                        _sequence = state.Sequence;
                        foreach (PlayFabAccount account in state.Accounts)
                        {
                            _accounts.Add(account.PlayFabId, account);
                        }
                    }
                }
                return _accounts;
            }
        }

        // Written after every change, as the service keeps each change.
        private static void Store()
        {
            PlayFabState state = new PlayFabState { Sequence = _sequence, Accounts = Accounts.Values.ToList() };
            File.WriteAllText(_loadedFrom, JsonSerializer.Serialize(state, _json));
        }

        public static void Reset()
        {
            // The file stays: the next call reads it again, as a new process would.
            _accounts.Clear();
            _loadedFrom = null;
            _replies.Clear();
            SessionPlayFabId = null;
            Offline = false;
        }

        public static PlayFabAccount Get(string playFabId)
        {
            PlayFabAccount account;
            if (playFabId == null || !Accounts.TryGetValue(playFabId, out account))
            {
                throw new PlayFabException(PlayFabErrorCode.AccountNotFound, "User not found: " + playFabId);
            }
            return account;
        }

        public static PlayFabAccount FindByCustomId(string customId)
        {
            return Accounts.Values.FirstOrDefault(a => a.CustomId == customId);
        }

        public static PlayFabAccount FindByDisplayName(string name)
        {
            // Display names are unique regardless of case.
            return Accounts.Values.FirstOrDefault(a => a.DisplayName != null && string.Equals(a.DisplayName, name, System.StringComparison.OrdinalIgnoreCase));
        }

        public static PlayFabAccount CreateAccount(string customId)
        {
            PlayFabAccount account = new PlayFabAccount();
            // PlayFab IDs are 16 hex digits.
            account.PlayFabId = System.Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
            account.CustomId = customId;
            Accounts.Add(account.PlayFabId, account);
            Store();
            return account;
        }

        public static void SetDisplayName(PlayFabAccount account, string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length < MinNameLength || name.Length > MaxNameLength)
            {
                throw new PlayFabException(PlayFabErrorCode.InvalidParams, "Display name must be between " + MinNameLength + " and " + MaxNameLength + " characters");
            }
            PlayFabAccount owner = FindByDisplayName(name);
            if (owner != null && owner != account)
            {
                throw new PlayFabException(PlayFabErrorCode.NameNotAvailable, "Name not available");
            }
            account.DisplayName = name;
            Store();
        }

        public static void SetStatistic(PlayFabAccount account, string name, int value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new PlayFabException(PlayFabErrorCode.InvalidParams, "Statistic name missing");
            }
            int old;
            if (!account.Statistics.TryGetValue(name, out old) || old != value)
            {
                account.StatisticOrder[name] = ++_sequence;
            }
            account.Statistics[name] = value;
            Store();
        }

        public static List<PlayerLeaderboardEntry> Board(string statistic)
        {
            if (string.IsNullOrEmpty(statistic))
            {
                throw new PlayFabException(PlayFabErrorCode.InvalidParams, "Statistic name missing");
            }
            return Accounts.Values
                .Where(a => a.Statistics.ContainsKey(statistic))
                .OrderByDescending(a => a.Statistics[statistic])
                .ThenBy(a => a.StatisticOrder[statistic])
                .Select(a => new PlayerLeaderboardEntry { PlayFabId = a.PlayFabId, DisplayName = a.DisplayName, StatValue = a.Statistics[statistic] })
                .ToList();
        }

        public static int ClampCount(int? count)
        {
            if (count.HasValue && count.Value > MaxResults)
            {
                throw new PlayFabException(PlayFabErrorCode.InvalidParams, "MaxResultsCount must be at most " + MaxResults);
            }
            return count.HasValue ? Mathf.Max(count.Value, 0) : 10;
        }

        public static void SetData(PlayFabAccount account, string key, string value)
        {
            if (value == null)
            {
                account.Data.Remove(key);
            }
            else
            {
                account.Data[key] = new UserDataRecord { Value = value };
            }
            Store();
        }

        public static FriendInfo FindFriend(PlayFabAccount account, string friendId)
        {
            return account.Friends.FirstOrDefault(f => f.FriendPlayFabId == friendId);
        }

        public static void AddFriend(PlayFabAccount account, PlayFabAccount friend)
        {
            if (friend == account)
            {
                throw new PlayFabException(PlayFabErrorCode.InvalidParams, "Cannot add yourself as a friend");
            }
            if (FindFriend(account, friend.PlayFabId) != null)
            {
                throw new PlayFabException(PlayFabErrorCode.UsersAlreadyFriends, "Users are already friends");
            }
            account.Friends.Add(new FriendInfo { FriendPlayFabId = friend.PlayFabId, Tags = new List<string>() });
            Store();
        }

        public static void SetFriendTags(PlayFabAccount account, string friendId, IEnumerable<string> tags)
        {
            FriendInfo entry = FindFriend(account, friendId);
            if (entry == null)
            {
                throw new PlayFabException(PlayFabErrorCode.AccountNotFound, "Not in friend list: " + friendId);
            }
            entry.Tags = tags == null ? new List<string>() : tags.ToList();
            Store();
        }

        public static void RemoveFriend(PlayFabAccount account, string friendId)
        {
            if (account.Friends.RemoveAll(f => f.FriendPlayFabId == friendId) == 0)
            {
                throw new PlayFabException(PlayFabErrorCode.AccountNotFound, "Not in friend list: " + friendId);
            }
            Store();
        }

        public static List<FriendInfo> Friends(PlayFabAccount account)
        {
            // Copies, so a caller holding an old list does not see later changes; names are read
            // now, as the service fills them in per request.
            return account.Friends.Select(f => new FriendInfo
            {
                FriendPlayFabId = f.FriendPlayFabId,
                TitleDisplayName = Accounts.ContainsKey(f.FriendPlayFabId) ? Accounts[f.FriendPlayFabId].DisplayName : null,
                Tags = new List<string>(f.Tags)
            }).ToList();
        }

        public static object RunCloudScript(string callerId, string functionName, object parameter)
        {
            System.Func<string, object, object> function;
            if (functionName == null || !_cloudScripts.TryGetValue(functionName, out function))
            {
                throw new PlayFabException(PlayFabErrorCode.CloudScriptNotFound, "No CloudScript function " + functionName);
            }
            return function(callerId, parameter);
        }

        public static void Deliver(System.Action reply)
        {
            _replies.Enqueue(reply);
            // The runner is recreated if a scene reset destroyed it.
            if (_runner == null)
            {
                GameObject go = new GameObject("_PlayFabReplies");
                go.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<PlayFabReplyRunner>();
            }
        }

        public static void FlushReplies()
        {
            // Only replies already waiting run this frame; calls made from a reply answer next frame.
            int count = _replies.Count;
            for (int i = 0; i < count && _replies.Count > 0; i++)
            {
                System.Action reply = _replies.Dequeue();
                try
                {
                    reply();
                }
                catch (System.Exception e)
                {
                    // One failing callback must not swallow the replies behind it.
                    Debug.LogError(e.ToString());
                }
            }
        }
    }

    internal sealed class PlayFabReplyRunner : MonoBehaviour
    {
        void Update()
        {
            PlayFabService.FlushReplies();
        }
    }
}
