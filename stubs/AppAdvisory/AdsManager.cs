// Stand-in for the AppAdvisory ads plug-in (AppAdvisory.Ads.AdsManager): no ad network exists
// here, so no ad is ready until a test or the host sets one of the Ready switches; showing an
// ad uses it up, and a rewarded video rewards only when one was ready.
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

        public bool InterstitialReady { get; set; }
        public bool VideoAdsReady { get; set; }
        public bool RewardedVideoReady { get; set; }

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
            InterstitialReady = false;
        }

        public void ShowVideoAds()
        {
            VideoAdsReady = false;
        }

        public void ShowRewardedVideo(System.Action<bool> callback)
        {
            bool watched = RewardedVideoReady;
            RewardedVideoReady = false;
            if (callback != null)
            {
                callback(watched);
            }
        }
    }
}
