/*
 * Runs the add-friend form. A typed nickname is checked for length and then sent as a friend
 * request through the shared PlayFab manager. The answer comes back through that manager's success
 * and fail events, which this form subscribes to only for the request in flight. Success swaps
 * this form for the friend list viewer; failure shows an error and lets the user try again.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class FriendFinder : MonoBehaviour
{
    public InputField inputField;
    public Text errorMessage;
    public Button okButton;
    public FriendListViewer viewer;

    public void OnEnable()
    {
        // Each enable starts with an empty field and no error showing.
        inputField.text = string.Empty;
        errorMessage.gameObject.SetActive(false);
    }

    public void OnNicknameEntered()
    {
        // Nicknames under three characters are rejected here without sending anything. For
        // example, "ab" shows the error, while "abc" is sent.
        if (inputField.text.Length < 3)
        {
            errorMessage.gameObject.SetActive(true);
            errorMessage.text = "Nickname too short";
            return;
        }

        // Hiding the OK button prevents a second request while one is pending. Both result
        // handlers show it again.
        okButton.gameObject.SetActive(false);
        errorMessage.gameObject.SetActive(false);
        // Both handlers are removed when either runs, so each attempt is answered once.
        PlayFabManager.Instance.onFriendRequestSuccessful += Instance_onFriendRequestSuccessful;
        PlayFabManager.Instance.onFriendRequestFail += Instance_onFriendRequestFail;
        PlayFabManager.Instance.SendFriendRequest(inputField.text);
    }

    private void Instance_onFriendRequestFail()
    {
        PlayFabManager.Instance.onFriendRequestSuccessful -= Instance_onFriendRequestSuccessful;
        PlayFabManager.Instance.onFriendRequestFail -= Instance_onFriendRequestFail;
        // The field keeps its text, so the user can correct it and press OK again, which
        // subscribes afresh.
        errorMessage.gameObject.SetActive(true);
        okButton.gameObject.SetActive(true);
        errorMessage.text = "Could not find user";
    }

    private void Instance_onFriendRequestSuccessful()
    {
        PlayFabManager.Instance.onFriendRequestSuccessful -= Instance_onFriendRequestSuccessful;
        PlayFabManager.Instance.onFriendRequestFail -= Instance_onFriendRequestFail;
        viewer.gameObject.SetActive(true);
        // The OK button is restored after this object is hidden, so it is ready the next time the
        // form opens.
        gameObject.SetActive(false);
        okButton.gameObject.SetActive(true);
    }

    private void OnAddFriend(AddFriendResult result)
    {
        viewer.gameObject.SetActive(true);
        gameObject.SetActive(false);
        okButton.gameObject.SetActive(true);
    }
}
