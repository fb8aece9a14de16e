/*
 * Checks how the shop's rewarded ad, the shop's own ad button and battle interstitials pay gold
 * and keep to their limits. The Unity Ads and AdsManager doubles choose whether an ad is ready and
 * how it ends. Most results are read twice: from the save file through the path TestGame.Launch
 * returns, and from the on-screen text.
 */
using System;
using System.Linq;
using AppAdvisory.Ads;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class AdsTests
{
    private static string OpenShop()
    {
        string save = TestGame.Launch();
        TestGame.Click("FlagsPanel/CloseButton");
        TestGame.Click("MainPanel/ShopButton");
        return save;
    }

    /// <summary>
    /// True only while the shop's ad button accepts clicks, which is how the cooldown shows on
    /// screen.
    /// </summary>
    private static bool AdButtonWorks()
    {
        return SceneKit.Find("ShopPanel/AdsButton").GetComponent<Button>().IsInteractable();
    }

    [Fact]
    public void RewardedAdPaysItsRewardThenCountsDown()
    {
        string save = OpenShop();
        Assert.True(AdButtonWorks());
        Assert.Equal("+100", TestGame.Text("AdsButton/Reward"));

        // One watched ad pays 100 into both the save and the top bar, disables the button and
        // switches its label from the reward to a countdown.
        TestGame.Click("ShopPanel/AdsButton");
        Assert.Equal("100", TestGame.Saved(save, "Gold"));
        Assert.Equal("100", TestGame.Text("TopBar/GoldText"));
        Assert.False(AdButtonWorks());
        Assert.Equal("4:59", TestGame.Text("AdsButton/Reward"));

        // A click during the cooldown pays nothing.
        TestGame.Click("ShopPanel/AdsButton");
        Assert.Equal("100", TestGame.Saved(save, "Gold"));

        // The shop's other ad button is not held back by that cooldown and pays another 100.
        TestGame.Click("ShopPanel/ShopAdButton");
        Assert.Equal("200", TestGame.Saved(save, "Gold"));
    }

    // After a tap, the shop is left and reopened once this much real time has passed since the ad.
    [Theory]
    [InlineData(299, false)]
    [InlineData(301, true)]
    public void CooldownRunsFromTheSavedLastAd(int secondsAgo, bool works)
    {
        string save = OpenShop();
        TestGame.Click("ShopPanel/AdsButton");
        TestGame.Click("ShopPanel/BackButton");
        // Written after the first ad, so this value and not the time of that click decides the
        // cooldown when the shop reopens; 299 and 301 sit on either side of five minutes.
        SaveManager.Instance.Data.LastAd = DateTime.Now.AddSeconds(-secondsAgo);
        TestGame.Click("MainPanel/ShopButton");

        Assert.Equal(works, AdButtonWorks());
        Assert.Equal(works, TestGame.Text("AdsButton/Reward") == "+100");
        // Called directly, past the disabled button, so a total of 100 rather than 200 shows that
        // ShowAd itself checks the cooldown.
        SceneKit.Find("ShopPanel/AdsButton").GetComponent<AdsButton>().ShowAd();
        EngineLoop.Run(0.5f);
        Assert.Equal(works ? "200" : "100", TestGame.Saved(save, "Gold"));
    }

    // Unity Ads first, the AdsManager when Unity Ads has none ready; the shop's ad uses Unity Ads.
    [Theory]
    [InlineData("ShopPanel/AdsButton", ShowResult.Skipped, true)]
    [InlineData("ShopPanel/AdsButton", ShowResult.Failed, true)]
    [InlineData("ShopPanel/AdsButton", ShowResult.Skipped, false)]
    [InlineData("ShopPanel/ShopAdButton", ShowResult.Skipped, true)]
    [InlineData("ShopPanel/ShopAdButton", ShowResult.Failed, true)]
    public void AdNotWatchedToItsEndPaysNothing(string button, ShowResult result, bool unityAdsReady)
    {
        TestGame.Launch();
        // Set after launch but before any click, so every ad in this test sees them. When Unity
        // Ads is not ready, the AdsManager double decides, and it reports the video as unwatched.
        Advertisement.Ready = unityAdsReady;
        Advertisement.Result = result;
        AdsManager.instance.RewardedVideoWatched = false;
        TestGame.Click("FlagsPanel/CloseButton");
        TestGame.Click("MainPanel/ShopButton");

        TestGame.Click(button);
        // Gold starts at 0 here, so any payment would show.
        Assert.Equal(0, SaveManager.Instance.Data.Gold);
        Assert.Equal("0", TestGame.Text("TopBar/GoldText"));
    }

    // From the levels panel: level 1 with one archer, fought to the game-over panel.
    private static void LoseLevelOne()
    {
        PointerInput.Click(SceneKit.FindAll("LevelButton(Clone)")[0]);
        EngineLoop.Run(0.5f);
        PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)")[1]);
        TestGame.Click("Grid/Slot7", 0.1f);
        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);
        // Steps frames for up to 180 seconds until the game-over panel exists, then runs 3 more
        // seconds.
        for (float t = 0; t < 180f && SceneKit.Find("Game over panel") == null; t += EngineLoop.FrameTime)
        {
            EngineLoop.Step();
        }
        EngineLoop.Run(3f);
    }

    [Theory]
    [InlineData(false, "1", "0")]
    [InlineData(true, "0", "0")]
    public void BattlesShowAnInterstitialThenAVideoUnlessNoAdsIsOwned(bool noAds, string afterFirst, string afterSecond)
    {
        string save = TestGame.Launch();
        // NoAds is saved before the menus open.
        SaveManager.Instance.Data.NoAds = noAds;
        SaveManager.Instance.Save();
        TestGame.Click("FlagsPanel/CloseButton");
        TestGame.Click("MainPanel/PlayButton");

        LoseLevelOne();
        // Without NoAds, the saved counter is expected to read 1 after the first loss and 0 after
        // the second; with NoAds it stays at 0.
        Assert.Equal(afterFirst, TestGame.Saved(save, "InterstitialAdCounter"));
        TestGame.Click("Game over panel/Levels", 3f);
        LoseLevelOne();
        Assert.Equal(afterSecond, TestGame.Saved(save, "InterstitialAdCounter"));
    }
}
