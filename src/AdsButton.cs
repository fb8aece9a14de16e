/*
 * Shows a rewarded-ad button that stays disabled while no ad is ready, or while the cooldown since
 * the last ad (saved in the player data) has not run out. Refresh works out readiness and the
 * remaining cooldown when the object is enabled or the app resumes. Update then counts that
 * cooldown down on the reward text and calls Refresh again at zero. ShowAd tries the built-in
 * Advertisement service first and the other ads manager second, saving the current time before
 * showing. HandleShowResult grants gold only on a finished view.
 */
using UnityEngine;
using AppAdvisory.Ads;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using System;

public class AdsButton : MonoBehaviour
{
    [SerializeField]
    private int _reward;

    private Button _button;

    [SerializeField]
    private Text _rewardText;

    private CanvasGroup _canvas;

    private bool _setup;
    private float _timeLeft;

    /// <summary>
    /// Caches the child Button and CanvasGroup once; the flag makes later calls do nothing, so
    /// Refresh can call it on every enable.
    /// </summary>
    private void Setup()
    {
        if (_setup)
        {
            return;
        }

        _setup = true;
        _button = GetComponentInChildren<Button>(true);
        _canvas = GetComponentInChildren<CanvasGroup>(true);
    }


    private void OnEnable()
    {
        Refresh();
    }

    private void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        Setup();

        if (!Advertisement.isInitialized)
        {
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
        }

        // True if either ad source has a video ready; the cooldown check below can still turn this
        // off.
        bool adResult = Advertisement.IsReady() || AdsManager.instance.IsReadyRewardedVideo();

        System.DateTime now = System.DateTime.Now;
        System.DateTime lastAd = SaveManager.Instance.Data.LastAd;

        // Example: a last ad 100 s ago with a 300 s limit leaves _timeLeft at 200 and the button
        // disabled.
        double secondsPassed = (now - lastAd).TotalSeconds;
        print("Ad time passed: " + secondsPassed);

        // Stays 0 when neither Manager nor MainMenu exists, so no cooldown applies.
        float adTimeLimit = 0f;
        if (Manager.Instance)
        {
            adTimeLimit = Manager.Instance.GameSetup.AdsTimeLimit;

        }
        else if (MainMenu.Instance)
        {
            adTimeLimit = MainMenu.Instance.Setup.AdsTimeLimit;
        }

        // A countdown left over from before the button was hidden must not outlast the real cooldown.
        _timeLeft = 0f;
        if (secondsPassed < adTimeLimit)
        {
            print("Ad time limit not reached");
            adResult = false;

            _timeLeft = adTimeLimit - (float)secondsPassed;
        }

        if (adResult)
        {
            if (_canvas)
            {
                _canvas.interactable = true;
                _canvas.blocksRaycasts = true;
            }

            _rewardText.text = "+" + _reward.ToString();
        }
        else
        {
            if (_canvas)
            {
                _canvas.interactable = false;
                _canvas.blocksRaycasts = false;
            }
        }
    }

    public void ShowAd()
    {
        // The cooldown is checked again here because input is only blocked when a CanvasGroup
        // exists.
        if (_timeLeft > 0f)
        {
            print("Ad time limit not reached: " + _timeLeft);
            return;
        }

        if (Advertisement.IsReady())
        {
            print("Saving last ad date: " + System.DateTime.Now);
            // The time is saved before the ad plays, so the cooldown starts even if the ad is
            // skipped or fails, and the Refresh that follows disables the button.
            SaveManager.Instance.Data.LastAd = System.DateTime.Now;
            SaveManager.Instance.Save();

            Refresh();

            ShowOptions options = new ShowOptions();
            options.resultCallback = HandleShowResult;

            Advertisement.Show("rewardedVideo", options);
        }
        else if (AdsManager.instance.IsReadyRewardedVideo())
        {
            SaveManager.Instance.Data.LastAd = System.DateTime.Now;
            SaveManager.Instance.Save();

            Refresh();

            // The manager reports a bool, which is mapped onto ShowResult so both sources share
            // HandleShowResult.
            AdsManager.instance.ShowRewardedVideo((bool success) =>
            {
                if (success)
                    HandleShowResult(ShowResult.Finished);
                else
                    HandleShowResult(ShowResult.Failed);
            });
        }
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                SaveManager.Instance.Data.Gold += _reward;
                PlayFabManager.Instance.OnGoldChanged(_reward, true);
                SaveManager.Instance.Save();
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    private void Update()
    {
        if (_timeLeft > 0f)
        {
            _timeLeft -= Time.deltaTime;

            // Example: 125.4 s left gives 2 minutes and 5 seconds, shown as 2:05.
            int minutes = Mathf.FloorToInt(_timeLeft / 60);
            int seconds = Mathf.FloorToInt(_timeLeft - minutes * 60);

            string timeText = string.Format("{0:0}:{1:00}", minutes, seconds);
            _rewardText.text = timeText;

            if (_timeLeft <= 0f)
            {
                Refresh();
            }
        }
    }
}
