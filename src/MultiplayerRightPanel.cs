/*
 * Runs the grid-setup phase of a multiplayer match. It shows the opponent's name and rank, counts
 * down gridSetupTime seconds, and sends the player's grid through the manager. Pressing ready
 * sends a non-final grid. The first of the timer running out or both players being ready sends the
 * final grid once, guarded by sentFinal. After finalization the game starts only if both
 * formations hold units. Either side disconnecting closes the panel and returns to the lobby.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerRightPanel : MonoBehaviour
{
    public MultiplayerSettings multiplayerSettings;

    public GameObject matchPanel;
    public Text opponentName;
    public Text opponentRankDescription;
    public Image opponentRankImage;

    public Text countdownText;
    public Animator _gridWarning;

    public PanelButton closeButton;

    public Image opponentReadyCheckmark;

    public MatchMenuPanel matchMenuPanel;

    public Image readyButton;

    public Sprite readyPressed;
    public Sprite readyDefault;

    public GameObject overlay;
    
    public GameObject singlePlayerText;
    
    public Text side;
    
    public GameObject gridObject;

    /// <summary>
    /// realtimeSinceStartup keeps the countdown independent of Time.timeScale.
    /// </summary>
    private float countdownStart;
    private bool countdownFinished;
    /// <summary>
    /// Ensures the final grid is sent only once, whether the timer or both-ready comes first.
    /// </summary>
    private bool sentFinal;

    private void OnEnable()
    {
        overlay.gameObject.SetActive(false);

        // Without a manager there is no match, so the panel hides itself at once.
        if(PhotonManager.Instance == null)
        {
            side.gameObject.SetActive(false);
            gameObject.SetActive(false);
            return;
        }

        singlePlayerText.SetActive(false);
        side.gameObject.SetActive(true);

        // The master client plays the left side. The other client mirrors the grid with an x scale
        // of -1, which OnDisable resets.
        if(PhotonNetwork.isMasterClient)
        {
            side.text = "LEFT SIDE";
            gridObject.transform.localScale = Vector3.one;
        }
        else
        {
            side.text = "RIGHT SIDE";
            gridObject.transform.localScale = new Vector3(-1,1,1);
        }

        countdownFinished = false;

        PhotonManager.Instance.onReadyPressedByBoth += Instance_onReadyPressedByBoth;
        PhotonManager.Instance.onPlayerDisconnected += Instance_onPlayerDisconnected;
        PhotonManager.Instance.onOtherDisconnected += Instance_onOtherDisconnected;
        PhotonManager.Instance.onOtherReady += Instance_onOtherReady;
        PhotonManager.Instance.onReadyFinalized += Instance_onReadyFinalized;

        opponentName.text = PhotonManager.Instance.GetOpponentNickname();

        MultiplayerSettings.Rank oppRank = multiplayerSettings.GetRankData(PhotonManager.Instance.GetOpponentXP());
        opponentRankDescription.text = oppRank.description;
        opponentRankImage.sprite = oppRank.icon;

        countdownStart = Time.realtimeSinceStartup;

        opponentReadyCheckmark.gameObject.SetActive(false);

        sentFinal = false;

        readyButton.sprite = readyDefault;
    }

    private void OnDisable()
    {
        matchMenuPanel.gameObject.SetActive(true);
        overlay.gameObject.SetActive(false);

        singlePlayerText.SetActive(true);
        side.gameObject.SetActive(false);
        gridObject.transform.localScale = Vector3.one;
        
        if(PhotonManager.Instance == null)
        {
            return;
        }
        
        PhotonManager.Instance.onReadyPressedByBoth -= Instance_onReadyPressedByBoth;
        PhotonManager.Instance.onPlayerDisconnected -= Instance_onPlayerDisconnected;
        PhotonManager.Instance.onOtherDisconnected -= Instance_onOtherDisconnected;
        PhotonManager.Instance.onOtherReady -= Instance_onOtherReady;
        PhotonManager.Instance.onReadyFinalized -= Instance_onReadyFinalized;
    }

    private void Update()
    {
        if(!countdownFinished)
        {
            // With a 90-second setup and 30.2 s elapsed, 59.8 s remain and the label shows 60.
            float timeLeft = multiplayerSettings.gridSetupTime - (Time.realtimeSinceStartup - countdownStart);

            countdownText.text = Mathf.CeilToInt(timeLeft).ToString();

            // countdownFinished makes expiry run only once.
            if(timeLeft < 0)
            {
                countdownFinished = true;

                if (!sentFinal)
                {
                    overlay.gameObject.SetActive(true);

                    //if we havent finished grid yet - finish now
                    sentFinal = true;
                    PhotonManager.Instance.SendGridData(true);

                    // Five seconds after the forced final send, the opponent-left path runs unless
                    // this coroutine has been stopped first.
                    StartCoroutine(DisconnectIfOtherNotReadyCr());
                }
            }
        }
    }

    IEnumerator DisconnectIfOtherNotReadyCr()
    {
        yield return new WaitForSeconds(5);

        Instance_onOtherDisconnected();
    }

    public void OnReadyPressed()
    {
        // A TotalCost below 1 means an empty formation; the warning plays only if an animator is
        // assigned.
        if (GridUI.Instance.PlayerFormation.TotalCost < 1)
        {
            if(_gridWarning)
            {
                _gridWarning.SetTrigger("Show");
            }
            return;
        }

        // false sends a non-final grid; the player can still be overtaken by the final send.
        PhotonManager.Instance.SendGridData(false);
        readyButton.sprite = readyPressed;
    }

    public void OnBackPressed()
    {
        PhotonManager.Instance.BackToLobby();
    }

    void Instance_onReadyPressedByBoth()
    {
        if(!sentFinal)
        {
            overlay.gameObject.SetActive(true);

            sentFinal = true;

            // Stops the timeout coroutine, since both players are ready.
            StopAllCoroutines();
            PhotonManager.Instance.SendGridData(true);
        }
    }

    void Instance_onOtherDisconnected()
    {
        MainMenu.Instance.ShowMessage("The opponent left the game");
        closeButton.Press();
        PhotonManager.Instance.BackToLobby();
    }

    void Instance_onPlayerDisconnected()
    {
        MainMenu.Instance.ShowMessage("You have been disconnected");
        closeButton.Press();
        PhotonManager.Instance.BackToLobby();
    }

    void Instance_onOtherReady()
    {
        opponentReadyCheckmark.gameObject.SetActive(true);
    }

    void Instance_onReadyFinalized()
    {
        // Either empty formation cancels the match instead of starting it.
        if(GridUI.Instance.PlayerFormation.TotalCost < 1)
        {
            MainMenu.Instance.ShowMessage("You did not set up any units");
            closeButton.Press();
            return;
        }

        if (GridUI.Instance.EnemyFormation.TotalCost < 1)
        {
            MainMenu.Instance.ShowMessage("Your opponent did not set up his grid");
            closeButton.Press();
            return;
        }

        // The abandon penalty is set from rewardSetup's disconnect values just before play begins.
        PlayFabManager.Instance.SetAbandonGamePenalty(PhotonManager.Instance.rewardSetup.goldLossOnDisconnect, PhotonManager.Instance.rewardSetup.xpLossOnDisconnect);

        GridUI.Instance.StartMultiplayer();
    }
}
