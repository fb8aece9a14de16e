/*
 * Represents one row of the friend list. It shows a name, keeps the friend's ID, and sends an
 * invite for that ID through the multiplayer menu when pressed. The invite button appears only for
 * accepted friends and is clickable only while SetOnline reports the friend online, which starts
 * as false.
 */
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class FriendPanel : MonoBehaviour {

    public MultiplayerMenu multiplayerMenu;

    public Text friendName;
    public string PhotonID { get; private set; }
    public Button inviteButton;
    public Image waitingImage;

    void Start()
    {
        SetOnline(false);
    }

    public void Setup(string name, string photonID, bool accepted)
    {
        friendName.text = name;
        PhotonID = photonID;
        inviteButton.gameObject.SetActive(accepted);
        waitingImage.gameObject.SetActive(!accepted);
    }

    public void SetOnline(bool online)
    {
        inviteButton.interactable = online;
    }

    public void Invite()
    {
        multiplayerMenu.InvitePlayer(PhotonID);
    }
}
