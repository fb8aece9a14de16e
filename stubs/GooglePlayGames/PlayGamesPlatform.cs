// Stand-in for the Google Play Games plugin (GooglePlayGames, GooglePlayGames.BasicApi): a plain
// sign-in service with no Google server behind it. Once initialised and activated (it becomes
// Social.Active), sign-in succeeds on the next frame, reported achievement progress is kept per id,
// and the achievements screen lists it. Test-facing: SignInFails makes sign-in fail; Reset is a new process.
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        private readonly List<string> _scopes;

        private PlayGamesClientConfiguration(List<string> scopes)
        {
            _scopes = scopes;
        }

        public class Builder
        {
            private readonly List<string> _scopes = new List<string>();

            public Builder AddOauthScope(string scope)
            {
                _scopes.Add(scope);
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(new List<string>(_scopes));
            }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform _instance;
        private PlayGamesClientConfiguration _configuration;
        private readonly PlayGamesLocalUser _user = new PlayGamesLocalUser();
        private readonly Dictionary<string, double> _progress = new Dictionary<string, double>();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PlayGamesPlatform();
                }
                return _instance;
            }
        }

        public bool SignInFails { get; set; }

        public ILocalUser localUser { get { return _user; } }

        // Progress (0 to 100) per achievement id, as the achievements screen shows it.
        public IReadOnlyDictionary<string, double> Progress { get { return _progress; } }

        // The lines of the achievements screen last opened; null while it was never opened.
        public string[] ShownAchievements { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Instance._configuration = configuration;
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public static void Reset()
        {
            _instance = null;
            Social.Active = new Local();
            PlayGamesHelperObject.Clear();
        }

        // Answered on a later frame, as the plugin answers on the main thread.
        public void Authenticate(System.Action<bool, string> callback, bool silent)
        {
            bool success = _configuration != null && !SignInFails;
            string message = _configuration == null ? "Play Games is not initialised" : SignInFails ? "Sign-in failed" : "";
            PlayGamesHelperObject.RunOnGameThread(() =>
            {
                _user.authenticated = success;
                if (callback != null)
                {
                    callback(success, message);
                }
            });
        }

        // An achievement's progress never goes back, so the highest report is kept.
        public void ReportProgress(string achievementID, double progress, System.Action<bool> callback)
        {
            bool accepted = _user.authenticated && !string.IsNullOrEmpty(achievementID);
            if (accepted)
            {
                _progress.TryGetValue(achievementID, out double kept);
                _progress[achievementID] = System.Math.Max(kept, progress);
            }
            PlayGamesHelperObject.RunOnGameThread(() => callback?.Invoke(accepted));
        }

        public void ShowAchievementsUI()
        {
            if (!_user.authenticated)
            {
                return;
            }
            ShownAchievements = _progress.Select(p => p.Key + ": " + p.Value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "%").ToArray();
            Debug.Log("Achievements:" + (ShownAchievements.Length == 0 ? " none yet" : "\n  " + string.Join("\n  ", ShownAchievements)));
        }

        private class PlayGamesLocalUser : ILocalUser
        {
            public bool authenticated { get; set; }

            public void Authenticate(System.Action<bool> callback)
            {
                Instance.Authenticate((success, message) => callback?.Invoke(success), false);
            }
        }
    }

    // The plugin's hidden helper that runs callbacks on the game's frame loop.
    internal sealed class PlayGamesHelperObject : MonoBehaviour
    {
        private static PlayGamesHelperObject _runner;
        private static readonly Queue<System.Action> _queue = new Queue<System.Action>();

        public static void RunOnGameThread(System.Action action)
        {
            _queue.Enqueue(action);
            // Recreated if a scene reset destroyed it.
            if (_runner == null)
            {
                GameObject go = new GameObject("_PlayGamesHelper");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                _runner = go.AddComponent<PlayGamesHelperObject>();
            }
        }

        public static void Clear()
        {
            _queue.Clear();
        }

        void Update()
        {
            for (int count = _queue.Count; count > 0 && _queue.Count > 0; count--)
            {
                _queue.Dequeue()();
            }
        }
    }
}
