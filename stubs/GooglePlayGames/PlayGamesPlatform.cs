// Stand-in for the Google Play Games plugin (GooglePlayGames, GooglePlayGames.BasicApi): no
// Google sign-in service exists here, so authentication always fails and reports why.
using System.Collections.Generic;
using GooglePlayGames.BasicApi;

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
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform _instance;
        private PlayGamesClientConfiguration _configuration;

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

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Instance._configuration = configuration;
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public void Authenticate(System.Action<bool, string> callback, bool silent)
        {
            if (callback != null)
            {
                callback(false, _configuration == null ? "Play Games is not initialised" : "Google Play Games is not available on this device");
            }
        }
    }
}
