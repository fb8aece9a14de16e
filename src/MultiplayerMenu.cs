/*
 * Drives the multiplayer lobby screen. It takes the player from PlayFab login to a Photon
 * connection, shows connection status and rank stats, and starts ranked, betting or friend-invite
 * matches. OnEnable hooks the PhotonManager and PlayFabManager events and begins login when Photon
 * is idle. PhotonLogIn creates the manager from the prefab on first use, wires the same handlers,
 * starts connecting and begins friend-list polling. Ranked and betting searches wait in
 * WaitUntilConnectedCr, then fill rewardSetup before ConnectToGame, so rewards are always set
 * before a match is requested.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System;

public class MultiplayerMenu : MonoBehaviour
{
    public PhotonManager photonPrefab;
    public MultiplayerSettings multiplayerSettings;

    public GameObject loadingPanel;
    public Image spinner;
    public Text infoText;
    public UIPanel gridPanel;

    public GameObject multiplayerRightPanel;
    public GameObject singlePlayerRightPanel;

    public GameObject displayNamePanel;
    public Text displayNameText;
    public Text displayNameErrorText;
    public InputField displayNameInputField;
    public Button displayNameOKButton;

    public YesNoBox yesNoBox;

    public FriendListViewer friendListViewer;

    public GameObject loadingCloseButton;

    public Text rankDescription;
    public Text pointsText;
    public Image rankImage;

    public Slider bettingSlider;
    public GameObject bettingWindow;
    public Text bettingText;

    public Image statusImage;
    public Text statusText;

    public GameObject leaderboard;

    public GameObject logInGoogle;
    public GameObject logInIOS;

    public GameObject reconnect;

    public Text winLossText;

    public Toggle regionBest;
    public Toggle regionEU;
    public Toggle regionUS;

    /// <summary>
    /// Spinner rotation shared by every waiting state; each path that hides loadingPanel kills it.
    /// </summary>
    private Tweener tween;
    /// <summary>
    /// Cached from PhotonManager.Instance in OnEnable, or created from photonPrefab by PhotonLogIn
    /// when no manager exists yet.
    /// </summary>
    private PhotonManager photonInstance;

    /// <summary>
    /// Rank for the saved XP, set by DisplayStats and PhotonLogIn; its win, lose and draw rewards
    /// become the gold rewards for ranked and invited matches.
    /// </summary>
    private MultiplayerSettings.Rank rankData;

    public void OnEnable()
    {
        photonInstance = PhotonManager.Instance;

        // Handlers are attached here only when a manager already exists; otherwise PhotonLogIn
        // attaches the same set right after instantiating one.
        if(photonInstance != null)
        {
            photonInstance.onProgressConnected += PhotonInstance_onProgressConnected;
            photonInstance.onProgressFailedToConnect += PhotonInstance_onProgressFailedToConnect;
            photonInstance.onGameReadyToStart += OnGameReadyToStart;
            photonInstance.onPlayerDisconnected += Photon_OnPlayerDisconnected;
            photonInstance.onReceivedInvite += PhotonInstance_onReceivedInvite;
            photonInstance.onInviteRejected += PhotonInstance_onInviteRejected;
            photonInstance.onOtherDisconnected += PhotonInstance_onOtherDisconnected;
        }


        // A new login starts only when Photon is neither connected nor connecting; a connection
        // still in progress is already shown as connected.
        if(!PhotonNetwork.connected && !PhotonNetwork.connecting)
        {
            ShowConnecting();

            if(PlayFabManager.Instance.IsLoggedIn)
            {
                UnityEngine.Debug.Log("LOGGED IN");
                PhotonLogIn();
            }
            else
            {
                // OnPlayfabLogin continues to PhotonLogIn, and a failed login shows the
                // disconnected state.
                PlayFabManager.Instance.onPlayfabLogin += OnPlayfabLogin;
                PlayFabManager.Instance.onPlayfabLoginFailed += OnPlayfabLoginFailed;

                // A login already in progress is not restarted; the handlers just subscribed still
                // receive its result.
                if(!PlayFabManager.Instance.IsLoggingIn)
                {
                    UnityEngine.Debug.Log("NOT LOGGING IN");
                    PlayFabManager.Instance.LogIn();
                }
                else
                {
                    UnityEngine.Debug.Log("LOGGING IN");
                }
            }
        }
        else
        {
            ShowConnected();
        }

        // Rank, points, win/loss and region toggles are redrawn on each save-data change.
        SaveManager.Instance.OnDataChange += SaveManager_OnDataChange;

        DisplayStats();

        // Every overlay starts hidden whenever the menu opens.
        friendListViewer.gameObject.SetActive(false);
        loadingCloseButton.SetActive(false);

        loadingPanel.SetActive(false);
        bettingWindow.SetActive(false);
        yesNoBox.gameObject.SetActive(false);
        leaderboard.gameObject.SetActive(false);
    }

    public void OnDisable()
    {
        // The connection is kept while in a room, such as a match started from this menu;
        // otherwise leaving the menu drops Photon.
        if(!PhotonNetwork.inRoom && PhotonManager.Instance != null)
        {
            PhotonManager.Instance.Disconnect();
        }

        PlayFabManager.Instance.onPlayfabLogin -= OnPlayfabLogin;
        PlayFabManager.Instance.onPlayfabLoginFailed -= OnPlayfabLoginFailed;

        if(SaveManager.Instance != null)
        {
            SaveManager.Instance.OnDataChange -= SaveManager_OnDataChange;
        }

        if(PhotonManager.Instance != null)
        {
            photonInstance.onProgressConnected -= PhotonInstance_onProgressConnected;
            photonInstance.onProgressFailedToConnect -= PhotonInstance_onProgressFailedToConnect;
            photonInstance.onGameReadyToStart -= OnGameReadyToStart;
            photonInstance.onPlayerDisconnected -= Photon_OnPlayerDisconnected;
            photonInstance.onReceivedInvite -= PhotonInstance_onReceivedInvite;
            photonInstance.onInviteRejected -= PhotonInstance_onInviteRejected;
            photonInstance.onOtherDisconnected -= PhotonInstance_onOtherDisconnected;
        }

        // Cancels the pending RefreshFriendsList call, which ends the friend-list polling loop.
        CancelInvoke();

        leaderboard.gameObject.SetActive(false);
        friendListViewer.gameObject.SetActive(false);
        loadingCloseButton.SetActive(false);

        loadingPanel.SetActive(false);
        bettingWindow.SetActive(false);
        yesNoBox.gameObject.SetActive(false);
    }

    /// <summary>
    /// Retry entry point: logs into PlayFab first if needed, otherwise connects Photon directly.
    /// </summary>
    public void TryConnect()
    {
        ShowConnecting();

        if(!PlayFabManager.Instance.IsLoggedIn)
        {
            PlayFabManager.Instance.LogIn();
        }
        else
        {
            PhotonLogIn();
        }
    }

    /// <summary>
    /// The OK button stays hidden until the callback, so a second request cannot be sent while one
    /// is pending.
    /// </summary>
    public void OnNicknameEntered()
    {
        displayNameOKButton.gameObject.SetActive(false);
        displayNameErrorText.gameObject.SetActive(false);

        PlayFabManager.Instance.SetDisplayName(displayNameInputField.text, (error) =>
        {
            displayNameOKButton.gameObject.SetActive(true);

            // A null or empty error means success. "Unknown" closes the panel with a generic
            // message. Any other error is shown inline so the player can pick another name.
            if (string.IsNullOrEmpty(error))
            {
                displayNamePanel.SetActive(false);
            }
            else
            {
                if (error.Equals("Unknown"))
                {
                    displayNamePanel.SetActive(false);
                    MainMenu.Instance.ShowMessage("Could not change nickname. Please try again later");
                }
                else
                {
                    displayNameErrorText.gameObject.SetActive(true);
                    displayNameErrorText.text = error;
                }
            }
        });
    }

    /// <summary>
    /// First waits out a disconnect in progress, then starts login or connect if nothing is
    /// running. It ends once neither is busy, which includes after a failure, so callers must check
    /// connected and insideLobby themselves.
    /// </summary>
    IEnumerator WaitUntilConnectedCr()
    {
        if(PhotonManager.Instance != null)
        {
            while(PhotonManager.Instance.IsDisconnecting)
            {
                yield return null;
            }
        }

        if(!PhotonNetwork.connected && !PhotonNetwork.connecting)
        {
            // A manager that is already connecting is left alone so a second attempt is not
            // started.
            if(photonInstance == null || !photonInstance.IsConnecting)
            {
                ShowConnecting();

                if(PlayFabManager.Instance.IsLoggedIn)
                {
                    PhotonLogIn();
                }
                else
                {
                    if(!PlayFabManager.Instance.IsLoggingIn)
                    {
                        PlayFabManager.Instance.LogIn();
                    }
                    else
                    {
                        UnityEngine.Debug.Log("LOGGING IN");
                    }
                }
            }
        }

        // && binds tighter than ||, so the loop runs while PlayFab is logging in, or the manager
        // is connecting, or Photon is connected but not yet in the lobby.
        while(PlayFabManager.Instance.IsLoggingIn || (photonInstance != null && photonInstance.IsConnecting || (PhotonNetwork.connected && !PhotonNetwork.insideLobby)))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Invited matches set only gold rewards from the player's rank, with no XP fields. The answer
    /// arrives through onInviteRejected or onGameReadyToStart.
    /// </summary>
    public void InvitePlayer(string id)
    {
        loadingCloseButton.SetActive(true);

        friendListViewer.gameObject.SetActive(false);
        photonInstance.rewardSetup = new PhotonManager.RewardSetup() { winGold = rankData.winReward, loseGold = rankData.loseReward, drawGold = rankData.drawReward };
        photonInstance.InvitePlayer(id);
        loadingPanel.SetActive(true);

        // Rotates the spinner 360 degrees about z each second; SetLoops(-1) repeats it until Kill
        // is called.
        tween = spinner.rectTransform.DORotate(Vector3.forward * 360, 1, RotateMode.LocalAxisAdd).SetLoops(-1);
        infoText.text = "Waiting for reply...";
    }

    public void OnRankedPressed()
    {
        loadingCloseButton.SetActive(true);

        loadingPanel.SetActive(true);

        tween = spinner.rectTransform.DORotate(Vector3.forward * 360, 1, RotateMode.LocalAxisAdd).SetLoops(-1);
        infoText.text = "Finding opponent...";

        // The spinner shows immediately, while the coroutine may still be waiting for login or
        // connection.
        StartCoroutine(StartRankedCr());
    }

    IEnumerator StartRankedCr()
    {
        // Runs the wait as a nested coroutine and resumes here when it finishes.
        yield return StartCoroutine(WaitUntilConnectedCr());

        if(PhotonNetwork.connected && PhotonNetwork.insideLobby)
        {
            // Ranked matches take gold from the rank and XP from settings. The disconnect penalty
            // equals the loss XP, which defaults to -25.
            photonInstance.rewardSetup = new PhotonManager.RewardSetup()
            {
                winGold = rankData.winReward,
                loseGold = rankData.loseReward,
                drawGold = rankData.drawReward,
                winXP = multiplayerSettings.xpPointsOnWin,
                loseXP = multiplayerSettings.xpPointsOnLoss,
                drawXP = multiplayerSettings.xpPointsOnDraw,
                xpLossOnDisconnect = multiplayerSettings.xpPointsOnLoss
            };

            photonInstance.ConnectToGame(PhotonManager.GameType.Ranked);
        }
        else
        {
            // The wait ended without reaching the lobby, so the search is abandoned and the
            // spinner removed.
            MainMenu.Instance.ShowMessage("Could not find opponent. Please try again later");
            loadingPanel.SetActive(false);
            tween.Kill();
        }
    }

    public void RegionBest(bool value)
    {
        // Toggles report turning off as well as on; ignoring false handles only the toggle that
        // became selected.
        if(!value)
        {
            return;
        }

        // "Best" is stored as CloudRegionCode.none, the same value DisplayStats compares to turn
        // regionBest on.
        SetRegion(CloudRegionCode.none);
    }

    public void RegionEU(bool value)
    {
        if(!value)
        {
            return;
        }

        SetRegion(CloudRegionCode.eu);
    }

    public void RegionUS(bool value)
    {
        if(!value)
        {
            return;
        }

        SetRegion(CloudRegionCode.us);
    }

    private void SetRegion(CloudRegionCode code)
    {
        // Persisted as an int and read back by DisplayStats to set the toggles.
        SaveManager.Instance.Data.Region = (int)code;
        SaveManager.Instance.Save();

        if (PhotonManager.Instance != null)
        {
            PhotonManager.Instance.SetRegion(code);
        }
        else
        {
            // With no manager yet, the region override is applied straight to PhotonNetwork.
            PhotonNetwork.OverrideBestCloudServer(code);
        }
    }

    public void ChangeNickname()
    {
        // SetDisplayName goes through PlayFabManager, so a login is required before the panel
        // opens.
        if(!PlayFabManager.Instance.IsLoggedIn)
        {
            MainMenu.Instance.ShowMessage("Cannot change nickname without being logged in");
            return;
        }

        displayNamePanel.SetActive(true);
    }

    public void ShowBetting()
    {
        // Requiring at least 1 gold keeps maxValue at 1 or more, so the starting value of 1 always
        // fits.
        if(SaveManager.Instance.Data.Gold < 1)
        {
            MainMenu.Instance.ShowMessage("You need at least 1 gold to bet!");
            return;
        }

        // The maximum stake is the lesser of owned gold and maxBettingGold. With 250 gold and a
        // 1000 cap, the range ends at 250; with 5000 gold it ends at 1000.
        bettingSlider.maxValue = Mathf.Min(SaveManager.Instance.Data.Gold, multiplayerSettings.maxBettingGold);
        bettingSlider.value = 1;
        OnSliderChanged();

        bettingWindow.SetActive(true);
    }

    public void OnSliderChanged()
    {
        // Shows the raw slider value; the stake is later rounded with RoundToInt, so a value of
        // 12.6 would bet 13.
        bettingText.text = bettingSlider.value.ToString();
    }

    public void OnBettingPressed()
    {
        bettingWindow.SetActive(false);

        loadingCloseButton.SetActive(true);
        loadingPanel.SetActive(true);

        tween = spinner.rectTransform.DORotate(Vector3.forward * 360, 1, RotateMode.LocalAxisAdd).SetLoops(-1);
        infoText.text = "Finding opponent...";

        StartCoroutine(StartBettingCr());
    }

    IEnumerator StartBettingCr()
    {
        yield return StartCoroutine(WaitUntilConnectedCr());

        if(PhotonNetwork.connected && PhotonNetwork.insideLobby)
        {
            // The stake is symmetric. With a slider value of 40, a win gives +40 gold, and a loss
            // or a disconnect gives -40. A draw gives 0, and no XP is set.
            photonInstance.rewardSetup = new PhotonManager.RewardSetup()
            {
                winGold = Mathf.RoundToInt(bettingSlider.value),
                loseGold = -Mathf.RoundToInt(bettingSlider.value),
                drawGold = 0,
                goldLossOnDisconnect = -Mathf.RoundToInt(bettingSlider.value)
            };

            photonInstance.ConnectToGame(PhotonManager.GameType.Betting);
        }
        else
        {
            MainMenu.Instance.ShowMessage("Could not find opponent. Please try again later");
            loadingPanel.SetActive(false);
            tween.Kill();
        }
    }

    public void Disconnect()
    {
        PhotonManager.Instance.Disconnect();
    }

    public void OnCancel()
    {
        // Stops any pending search coroutine so it cannot call ConnectToGame after the player
        // cancels.
        StopAllCoroutines();
        PhotonManager.Instance.BackToLobby();
        loadingPanel.SetActive(false);
        tween.Kill();
    }

    private void SaveManager_OnDataChange()
    {
        DisplayStats();
    }

    private void DisplayStats()
    {
        // The input field is filled only when a name is saved, so an empty saved name does not
        // erase what the player typed.
        displayNameText.text = SaveManager.Instance.Data.DisplayName;

        if(!string.IsNullOrEmpty(SaveManager.Instance.Data.DisplayName))
        {
            displayNameInputField.text = SaveManager.Instance.Data.DisplayName;
        }

        int xp = SaveManager.Instance.Data.MultiplayerXP;

        pointsText.text = "POINTS: " + xp;

        // The new rank is also handed to the manager when one exists.
        rankData = multiplayerSettings.GetRankData(xp);

        if(photonInstance != null)
        {
            photonInstance.SetRankData(rankData);
        }

        rankDescription.text = rankData.description;
        rankImage.sprite = rankData.icon;

        winLossText.text = "W:" + SaveManager.Instance.Data.Wins + " / L:" + SaveManager.Instance.Data.Losses;

        // Exactly one toggle is on when Region matches one of the three codes.
        regionBest.isOn = SaveManager.Instance.Data.Region == (int)CloudRegionCode.none;
        regionEU.isOn = SaveManager.Instance.Data.Region == (int)CloudRegionCode.eu;
        regionUS.isOn = SaveManager.Instance.Data.Region == (int)CloudRegionCode.us;
    }

    /// <summary>
    /// The first call creates the manager and gives it the rank before connecting; later calls
    /// reuse it. Each call also starts a friend-list refresh.
    /// </summary>
    void PhotonLogIn()
    {
        UnityEngine.Debug.Log("MultiplayrMenu.PhotonLogIn");

        if(photonInstance == null)
        {
            photonInstance = Instantiate(photonPrefab);

            int xp = SaveManager.Instance.Data.MultiplayerXP;
            rankData = multiplayerSettings.GetRankData(xp);
            photonInstance.SetRankData(rankData);

            photonInstance.onProgressConnected += PhotonInstance_onProgressConnected;
            photonInstance.onProgressFailedToConnect += PhotonInstance_onProgressFailedToConnect;
            photonInstance.onGameReadyToStart += OnGameReadyToStart;
            photonInstance.onPlayerDisconnected += Photon_OnPlayerDisconnected;
            photonInstance.onReceivedInvite += PhotonInstance_onReceivedInvite;
            photonInstance.onInviteRejected += PhotonInstance_onInviteRejected;
            photonInstance.onOtherDisconnected += PhotonInstance_onOtherDisconnected;
            photonInstance.TryConnect();
        }
        else
        {
            photonInstance.TryConnect();
        }

        RefreshFriendsList();
    }

    private void PhotonInstance_onOtherDisconnected()
    {
        // Hides the yes/no box showing the challenge when the challenger leaves before the player
        // answers.
        if(photonInstance.gameType == PhotonManager.GameType.Invited)
        {
            yesNoBox.gameObject.SetActive(false);
        }
    }

    private void PhotonInstance_onInviteRejected()
    {
        loadingPanel.SetActive(false);
        tween.Kill();
        MainMenu.Instance.ShowMessage("Your invite was rejected!");
    }

    private void PhotonInstance_onReceivedInvite()
    {
        // The first other player in the room is taken as the challenger.
        PhotonPlayer other = PhotonNetwork.otherPlayers[0];

        // The receiving side sets the same gold-only rewards as InvitePlayer, from its own rank.
        photonInstance.rewardSetup = new PhotonManager.RewardSetup() { winGold = rankData.winReward, loseGold = rankData.loseReward, drawGold = rankData.drawReward };

        yesNoBox.ShowTextBox(other.NickName + " challenged you to a match!", (reply) =>
        {
            photonInstance.ReplyToInvite(reply);
        });
    }

    /// <summary>
    /// Resets every waiting overlay, the spinner and the dialogs after the connection is lost.
    /// </summary>
    void Photon_OnPlayerDisconnected()
    {
        MainMenu.Instance.ShowMessage("You were disconnected from the server. Please try again later");
        ShowDisconnected();

        friendListViewer.gameObject.SetActive(false);
        loadingCloseButton.SetActive(false);

        loadingPanel.SetActive(false);
        tween.Kill();
        bettingWindow.SetActive(false);
        yesNoBox.gameObject.SetActive(false);
    }

    void OnPlayfabLoginFailed()
    {
        MainMenu.Instance.ShowMessage("Could not connect to server. Please try again later");
        ShowDisconnected();
    }

    void OnPlayfabLogin()
    {
        PhotonLogIn();
    }

    void PhotonInstance_onProgressFailedToConnect()
    {
        MainMenu.Instance.ShowMessage("Could not connect to server. Please try again later");
        ShowDisconnected();
        // The manager is also told to disconnect after the failure is shown.
        PhotonManager.Instance.Disconnect();
    }

    void PhotonInstance_onProgressConnected()
    {
        // Prompts for a nickname when none is saved yet.
        if(string.IsNullOrEmpty(SaveManager.Instance.Data.DisplayName))
        {
            displayNamePanel.SetActive(true);
        }

        ShowConnected();
    }

    void OnGameReadyToStart()
    {
        loadingPanel.SetActive(false);
        tween.Kill();
        // Switches the main menu to the grid panel and swaps in the multiplayer right panel before
        // setting up the grid for multiplayer.
        MainMenu.Instance.NextPanel = gridPanel;
        MainMenu.Instance.OpenNextPanel();

        multiplayerRightPanel.SetActive(true);
        singlePlayerRightPanel.SetActive(false);

        GridUI.Instance.SetupMultiplayer(true);
    }

    void OnOpponentFindFail()
    {
        MainMenu.Instance.ShowMessage("Could not find opponent. Please try again later");
    }

    void ShowConnecting()
    {
        // While connecting or connected, the login and reconnect buttons are hidden.
        statusImage.color = Color.yellow;
        statusText.text = "CONNECTING";

        reconnect.SetActive(false);
        logInGoogle.SetActive(false);
        logInIOS.SetActive(false);
    }

    void ShowConnected()
    {
        statusImage.color = Color.green;
        statusText.text = "CONNECTED";

        reconnect.SetActive(false);
        logInGoogle.SetActive(false);
        logInIOS.SetActive(false);
    }

    void ShowDisconnected()
    {
        statusImage.color = Color.red;
        statusText.text = "DISCONNECTED";

        // Without a PlayFab login, the Google login button is shown. If logged in but Photon is
        // down, reconnect is shown. If Photon is still connected, the buttons are left unchanged.
        if(!PlayFabManager.Instance.IsLoggedIn)
        {
            reconnect.SetActive(false);
            logInGoogle.SetActive(true);
        }
        else
        {
            if(!PhotonNetwork.connected)
            {
                reconnect.SetActive(true);
                logInGoogle.SetActive(false);
                logInIOS.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Polls the friend list every 2 seconds through Invoke, which finds the method by this exact
    /// name. Each pass acts on the first friend tagged Requested, Rejected or NewAccepted, then
    /// returns. The next poll is scheduled only from that action's callback, so a notice is not
    /// repeated while it is pending.
    /// </summary>
    private void RefreshFriendsList()
    {
        PlayFabManager.Instance.RefreshFriendsList((friends) =>
        {
            // Unity's == reports a destroyed object as null, so a callback arriving after the
            // viewer is gone stops the loop.
            if (friendListViewer != null)
            {
                friendListViewer.ShowFriends();

                foreach (PlayFab.ClientModels.FriendInfo info in friends)
                {
                    if (info.Tags.Contains("Requested"))
                    {
                        yesNoBox.ShowTextBox(info.TitleDisplayName + " wants to add you as a friend", (reply) =>
                        {
                            PlayFabManager.Instance.ReplyToFriendRequest(info.FriendPlayFabId, reply);
                            Invoke("RefreshFriendsList", 2);
                        });

                        return;
                    }
                    else if (info.Tags.Contains("Rejected"))
                    {
                        MainMenu.Instance.ShowMessage(info.TitleDisplayName + " rejected your friend request");

                        PlayFabManager.Instance.RemoveFriendByID(info.FriendPlayFabId, (success) =>
                        {
                            Invoke("RefreshFriendsList", 2);
                        });

                        return;
                    }
                    else if (info.Tags.Contains("NewAccepted"))
                    {
                        MainMenu.Instance.ShowMessage(info.TitleDisplayName + " accepted your friend request");

                        // Retagging as Accepted makes the acceptance notice appear only once.
                        PlayFabManager.Instance.SetTagsToFriend(info.FriendPlayFabId, new List<string>() { "Accepted" }, (success) =>
                        {
                            Invoke("RefreshFriendsList", 2);
                        });

                        return;
                    }
                }

                Invoke("RefreshFriendsList", 2);
            }
        });
    }
}
