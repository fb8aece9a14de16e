// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): no sign-in
// service here, so the local user is never signed in (Authenticate calls back false) and reports fail.
// Social.Active can be replaced by another platform (as a Play Games stand-in's Activate would).
namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(System.Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, System.Action<bool> callback);
        void ShowAchievementsUI();
    }

    internal class LocalUser : ILocalUser
    {
        public bool authenticated { get { return false; } }
        public void Authenticate(System.Action<bool> callback) { callback?.Invoke(false); }
    }

    internal class Local : ISocialPlatform
    {
        private readonly LocalUser _user = new LocalUser();
        public ILocalUser localUser { get { return _user; } }
        public void ReportProgress(string achievementID, double progress, System.Action<bool> callback) { callback?.Invoke(false); }
        public void ShowAchievementsUI() { }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.ISocialPlatform Active { get; set; } = new SocialPlatforms.Local();
        public static SocialPlatforms.ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, System.Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
    }
}
