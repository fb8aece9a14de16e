// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad network here, so no ad is ever ready.
// Test-facing switch: Advertisement.NextShowResult. Once a test sets it, IsReady() is true (after
// Initialize) and the next Show reports that result to its callback, then the switch clears.
namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public System.Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static ShowResult? NextShowResult { get; set; }
        public static bool debugMode { get; set; }
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId) { isInitialized = true; }

        public static bool IsReady() { return isInitialized && NextShowResult.HasValue; }

        // Showing an ad that is not ready fails, as Unity Ads reports it.
        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result = IsReady() ? NextShowResult.Value : ShowResult.Failed;
            NextShowResult = null;
            options?.resultCallback?.Invoke(result);
        }
    }
}
