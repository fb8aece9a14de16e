// Stand-in for Unity Ads (UnityEngine.Advertisements): a plain ad service with no network behind it.
// Once initialised an ad is ready, and a shown ad ends Finished. Test-facing switches: Ready (false:
// no ad is ready) and Result (Skipped or Failed: how the shown ads end); the engine's Reset restores them.
namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public System.Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool Ready { get; set; } = true;
        public static ShowResult Result { get; set; } = ShowResult.Finished;
        public static bool debugMode { get; set; }
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId) { isInitialized = true; }

        public static bool IsReady() { return isInitialized && Ready; }

        // Showing an ad that is not ready fails, as Unity Ads reports it.
        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result = IsReady() ? Result : ShowResult.Failed;
            Debug.Log("Unity Ads: showed an ad (placement \"" + placementId + "\"): " + result);
            options?.resultCallback?.Invoke(result);
        }

        internal static void Reset()
        {
            Ready = true;
            Result = ShowResult.Finished;
            isInitialized = false;
        }
    }
}
