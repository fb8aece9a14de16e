/*
 * Shows the PlayFab friend list as panels and keeps their online state current through Photon. On
 * enable it builds or updates one panel per friend. Once Photon is connected, it asks Photon every
 * second about the friends' IDs and applies the manager's friends-list updates to the panels'
 * invite buttons. Disabling destroys all panels, stops polling and removes the event handlers, so
 * each enable starts over.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendListViewer : MonoBehaviour
{
    public FriendPanel friendPrefab;
    public RectTransform contentPanel;
    public GameObject loadingText;
    private List<FriendPanel> friendInstances = new List<FriendPanel>();
    /// <summary>
    /// These IDs are kept in step with friendInstances: each is added and removed together with its
    /// panel. This is the array sent to Photon.
    /// </summary>
    private List<string> photonIDs = new List<string>();

    private void OnEnable()
    {
        ShowFriends();

        if (PhotonManager.Instance != null)
        {
            if (PhotonNetwork.connected)
            {
                StartCoroutine(RefreshOnlineStatusCr());
                PhotonManager.Instance.onUpdatedFriendsList += Photon_onUpdatedFriendsList;
            }
            else
            {
                // When Photon is not yet connected, polling and update handling wait for the
                // manager's connected event.
                PhotonManager.Instance.onProgressConnected += Photon_OnConnected;
            }
        }
    }

    private void Photon_OnConnected()
    {
        StartCoroutine(RefreshOnlineStatusCr());
        PhotonManager.Instance.onUpdatedFriendsList += Photon_onUpdatedFriendsList;
    }

    private void OnDisable()
    {
        foreach(FriendPanel instance in friendInstances)
        {
            Destroy(instance.gameObject);
        }
        friendInstances.Clear();
        photonIDs.Clear();

        // This stops the one-second poll. The unsubscriptions below mean the next enable adds its
        // handlers to a clean state.
        StopAllCoroutines();
        if (PhotonManager.Instance != null)
        {
            PhotonManager.Instance.onUpdatedFriendsList -= Photon_onUpdatedFriendsList;
            PhotonManager.Instance.onProgressConnected -= Photon_OnConnected;
        }
    }

    public void ShowFriends()
    {

        loadingText.SetActive(false);
        // The prefab is switched on only while cloning, so new panels start active.
        friendPrefab.gameObject.SetActive(true);

        foreach (var f in PlayFabManager.Instance.friends)
        {
            // Existing panels are reused by ID, so calling this again only refreshes names and
            // accepted state.
            var panel = GetPanelFromID(f.FriendPlayFabId);

            if (panel == null)
            {
                panel = Instantiate<FriendPanel>(friendPrefab);
                panel.transform.SetParent(contentPanel);
                panel.transform.localScale = Vector3.one;

                photonIDs.Add(f.FriendPlayFabId);
                friendInstances.Add(panel);
            }

            // A friend counts as accepted if tagged Accepted or NewAccepted. Otherwise the panel
            // shows the waiting image instead of the invite button.
            panel.Setup(f.TitleDisplayName, f.FriendPlayFabId, f.Tags.Contains("Accepted") || f.Tags.Contains("NewAccepted"));
        }

        friendPrefab.gameObject.SetActive(false);

        // A friend gone from the list (a rejected request) loses its panel.
        for (int i = friendInstances.Count - 1; i >= 0; i--)
        {
            // The loop walks backwards so that RemoveAt never shifts an unvisited panel into an
            // index already checked.
            if (!PlayFabManager.Instance.friends.Exists(f => f.FriendPlayFabId == friendInstances[i].PhotonID))
            {
                photonIDs.Remove(friendInstances[i].PhotonID);
                Destroy(friendInstances[i].gameObject);
                friendInstances.RemoveAt(i);
            }
        }
    }

    private FriendPanel GetPanelFromID(string id)
    {
        foreach(FriendPanel panel in friendInstances)
        {
            if (panel.PhotonID == id)
            {
                return panel;
            }
        }
        return null;
    }

    IEnumerator RefreshOnlineStatusCr()
    {
        while (true)
        {
            // With no friends nothing is sent, but the loop keeps waiting and checks again each
            // second.
            if (photonIDs.Count > 0)
            {
                PhotonNetwork.FindFriends(photonIDs.ToArray());
            }
            yield return new WaitForSeconds(1);
        }
    }

    private void Photon_onUpdatedFriendsList()
    {
        // Updates are applied only when Photon reports exactly as many friends as there are
        // panels. On any mismatch every panel keeps its previous state.
        if (PhotonNetwork.Friends == null || PhotonNetwork.Friends.Count != friendInstances.Count)
        {
            Debug.LogError("Something went wrong. Photon Friends count is different than PlayFab friend count!");
            return;
        }

        foreach (FriendInfo player in PhotonNetwork.Friends)
        {
            foreach(FriendPanel panel in friendInstances)
            {
                if(panel.PhotonID == player.Name)
                {
                    // A friend can be invited only while online and not already in a room.
                    panel.SetOnline(player.IsOnline && !player.IsInRoom);
                }
            }
        }
    }
}
