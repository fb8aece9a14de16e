// Stand-in for the AppAdvisory ads plug-in (AppAdvisory.Ads.AdsManager): a plain ad service with no
// network behind it. Once created (the plug-in's initialisation) every kind of ad is ready, a shown
// ad is followed by the next one, and a rewarded video is watched to its end. Test-facing switches:
// the Ready properties (false: that kind is not ready) and RewardedVideoWatched (false: skipped).
using UnityEngine;

namespace AppAdvisory.Ads
{
    public class AdsManager : MonoBehaviour
    {
        private static AdsManager _instance;

        /// <summary>
        /// Created on first use, hidden and kept across scenes, as the plug-in's singleton is.
        /// </summary>
        public static AdsManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<AdsManager>();
                }
                if (_instance == null)
                {
                    GameObject go = new GameObject("_AdsManager");
                    go.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<AdsManager>();
                }
                return _instance;
            }
        }

        public bool InterstitialReady { get; set; } = true;
        public bool VideoAdsReady { get; set; } = true;
        public bool RewardedVideoReady { get; set; } = true;
        public bool RewardedVideoWatched { get; set; } = true;

        public bool IsReadyInterstitial()
        {
            return InterstitialReady;
        }

        public bool IsReadyVideoAds()
        {
            return VideoAdsReady;
        }

        public bool IsReadyRewardedVideo()
        {
            return RewardedVideoReady;
        }

        public void ShowInterstitial()
        {
            Debug.Log("AdsManager: " + (InterstitialReady ? "showed an interstitial" : "no interstitial ready"));
        }

        public void ShowVideoAds()
        {
            Debug.Log("AdsManager: " + (VideoAdsReady ? "showed a video ad" : "no video ad ready"));
        }

        public void ShowRewardedVideo(System.Action<bool> callback)
        {
            bool watched = RewardedVideoReady && RewardedVideoWatched;
            Debug.Log("AdsManager: rewarded video " + (watched ? "watched" : "not watched"));
            if (callback != null)
            {
                callback(watched);
            }
        }
    }
}
