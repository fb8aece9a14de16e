// Stand-in for the PlayFab client SDK's PlayFabClientAPI: each call works on the service stand-in
// (PlayFabService) as the player this process logged in as, and its result or error
// callback runs on a later frame. PlayFabServer.Offline makes every call fail as if unreachable.
using System.Collections.Generic;
using System.Linq;

namespace PlayFab
{
    // Inside the namespace, so these win over the Photon FriendInfo in the global namespace.
    using PlayFab.ClientModels;

    public static class PlayFabClientAPI
    {
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, System.Action<LoginResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(false, () =>
            {
                if (string.IsNullOrEmpty(request.CustomId))
                {
                    throw new PlayFabException(PlayFabErrorCode.InvalidParams, "CustomId missing");
                }
                PlayFabAccount account = PlayFabService.FindByCustomId(request.CustomId);
                if (account == null)
                {
                    if (request.CreateAccount != true)
                    {
                        throw new PlayFabException(PlayFabErrorCode.AccountNotFound, "User not found");
                    }
                    account = PlayFabService.CreateAccount(request.CustomId);
                }
                // The result carries only PlayFabId, while the SDK's LoginResult also fills fields
                // such as SessionTicket and NewlyCreated.
                PlayFabService.SessionPlayFabId = account.PlayFabId;
                return new LoginResult { PlayFabId = account.PlayFabId };
            }, resultCallback, errorCallback);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, System.Action<GetAccountInfoResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                return new GetAccountInfoResult
                {
                    AccountInfo = new UserAccountInfo { TitleInfo = new UserTitleInfo { DisplayName = Me().DisplayName } }
                };
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, System.Action<UpdateUserTitleDisplayNameResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                PlayFabService.SetDisplayName(Me(), request.DisplayName);
                return new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName };
            }, resultCallback, errorCallback);
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, System.Action<GetLeaderboardResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                int count = PlayFabService.ClampCount(request.MaxResultsCount);
                List<PlayerLeaderboardEntry> board = PlayFabService.Board(request.StatisticName);
                // The list always begins at the top of the board: the start position that the
                // service honours is not read here.
                return new GetLeaderboardResult { Leaderboard = board.Take(count).ToList() };
            }, resultCallback, errorCallback);
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, System.Action<GetLeaderboardAroundPlayerResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                int count = PlayFabService.ClampCount(request.MaxResultsCount);
                string id = Me().PlayFabId;
                List<PlayerLeaderboardEntry> board = PlayFabService.Board(request.StatisticName);
                int index = board.FindIndex(e => e.PlayFabId == id);
                // The window is centred on the player, slid back inside the board at either end; a
                // player without the statistic gets the top of the board.
                int start = index < 0 ? 0 : index - count / 2;
                start = System.Math.Max(0, System.Math.Min(start, board.Count - count));
                return new GetLeaderboardAroundPlayerResult { Leaderboard = board.Skip(start).Take(count).ToList() };
            }, resultCallback, errorCallback);
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, System.Action<UpdatePlayerStatisticsResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                PlayFabAccount me = Me();
                if (request.Statistics == null || request.Statistics.Count == 0)
                {
                    throw new PlayFabException(PlayFabErrorCode.InvalidParams, "No statistics given");
                }
                foreach (StatisticUpdate update in request.Statistics)
                {
                    PlayFabService.SetStatistic(me, update.StatisticName, update.Value);
                }
                return new UpdatePlayerStatisticsResult();
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, System.Action<UpdateUserDataResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                PlayFabAccount me = Me();
                if (request.Data != null)
                {
                    foreach (KeyValuePair<string, string> pair in request.Data)
                    {
                        PlayFabService.SetData(me, pair.Key, pair.Value);
                    }
                }
                if (request.KeysToRemove != null)
                {
                    foreach (string key in request.KeysToRemove)
                    {
                        PlayFabService.SetData(me, key, null);
                    }
                }
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);
        }

        public static void GetUserData(GetUserDataRequest request, System.Action<GetUserDataResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                // Only the caller's own data is read, and each record carries only its Value; the
                // service can also read another player's data and fills fields such as
                // LastUpdated.
                PlayFabAccount account = Me();
                Dictionary<string, UserDataRecord> data = new Dictionary<string, UserDataRecord>();
                foreach (KeyValuePair<string, UserDataRecord> pair in account.Data)
                {
                    if (request.Keys == null || request.Keys.Contains(pair.Key))
                    {
                        data[pair.Key] = new UserDataRecord { Value = pair.Value.Value };
                    }
                }
                return new GetUserDataResult { Data = data };
            }, resultCallback, errorCallback);
        }

        public static void RemoveFriend(RemoveFriendRequest request, System.Action<RemoveFriendResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                PlayFabService.RemoveFriend(Me(), request.FriendPlayFabId);
                return new RemoveFriendResult();
            }, resultCallback, errorCallback);
        }

        public static void GetFriendsList(GetFriendsListRequest request, System.Action<GetFriendsListResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () => new GetFriendsListResult { Friends = PlayFabService.Friends(Me()) }, resultCallback, errorCallback);
        }

        public static void SetFriendTags(SetFriendTagsRequest request, System.Action<SetFriendTagsResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                PlayFabService.SetFriendTags(Me(), request.FriendPlayFabId, request.Tags);
                return new SetFriendTagsResult();
            }, resultCallback, errorCallback);
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, System.Action<ExecuteCloudScriptResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                string caller = Me().PlayFabId;
                ExecuteCloudScriptResult result = new ExecuteCloudScriptResult { FunctionName = request.FunctionName };
                try
                {
                    result.FunctionResult = PlayFabService.RunCloudScript(caller, request.FunctionName, request.FunctionParameter);
                }
                catch (PlayFabException e) when (e.Error.Error == PlayFabErrorCode.CloudScriptNotFound)
                {
                    throw;
                }
                catch (System.Exception e)
                {
                    // A function that throws is reported inside the result, not as a failed call.
                    result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message };
                }
                return result;
            }, resultCallback, errorCallback);
        }

        private static PlayFabAccount Me()
        {
            return PlayFabService.Get(PlayFabService.SessionPlayFabId);
        }

        /// <summary>
        /// Runs the request now (so later changes do not leak into this answer) and queues the
        /// answer for a later frame.
        /// </summary>
        private static void Call<TResult>(bool needsLogin, System.Func<TResult> work, System.Action<TResult> resultCallback, System.Action<PlayFabError> errorCallback)
        {
            TResult result = default(TResult);
            PlayFabError error = null;
            try
            {
                if (PlayFabService.Offline)
                {
                    throw new PlayFabException(PlayFabErrorCode.ServiceUnavailable, "Could not reach the PlayFab service");
                }
                // Being logged out reaches the caller through the error callback on a later frame
                // here, while the SDK throws this from the call itself.
                if (needsLogin && PlayFabService.SessionPlayFabId == null)
                {
                    throw new PlayFabException(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                }
                result = work();
            }
            catch (PlayFabException e)
            {
                error = e.Error;
            }

            PlayFabService.Deliver(() =>
            {
                if (error == null)
                {
                    if (resultCallback != null)
                    {
                        resultCallback(result);
                    }
                }
                else if (errorCallback != null)
                {
                    errorCallback(error);
                }
            });
        }
    }
}
