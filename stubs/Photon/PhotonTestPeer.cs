// Stand-in for the other Photon players: the host's typed commands and the tests play them here.
// Host/test-facing API (the only members outside PUN's own):
//   PhotonTestPeer.CloudReachable        false makes the local Connect... fail (OnFailedToConnectToPhoton)
//   PhotonTestPeer.DropLocalConnection() the local client loses its connection (OnConnectionFail)
//   PhotonTestPeer.ResetCloud()          empties the cloud between tests (no callbacks)
//   new PhotonTestPeer(userId, nickName) a player; Connect()/Disconnect() put it on/offline (FindFriends)
//   CreateRoom(name, options)            a room in the local client's region and game version
//   JoinRoom(name) / LeaveRoom()         e.g. JoinRoom(PhotonNetwork.room.Name) joins the local player
//   SetCustomProperties(props)           its player properties (nickname via Player.NickName)
//   RaiseEvent(code, content[, options]) reaches the local player's OnEventCall with this sender ID
//   Received                             events the local client sent to it (202 = instantiation)
//   Instantiate(prefab, pos, rot)        network-instantiates on the local client, owned by this peer
//   SendViewUpdate(viewId, values...)    feeds OnPhotonSerializeView of that view as a received update
//   ViewStates                           the latest state each of the local client's synced views wrote
// It does what a player's client would ask of the server, never what the game should answer.
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonTestPeer
{
    public class Event
    {
        public Event(byte code, object content, int senderId)
        {
            Code = code;
            Content = content;
            SenderId = senderId;
        }

        public byte Code { get; private set; }
        public object Content { get; private set; }
        public int SenderId { get; private set; }
    }

    public static bool CloudReachable = true;

    internal static readonly List<PhotonTestPeer> Online = new List<PhotonTestPeer>();

    public readonly List<Event> Received = new List<Event>();
    public readonly Dictionary<int, object[]> ViewStates = new Dictionary<int, object[]>();

    public PhotonTestPeer(string userId, string nickName)
    {
        Player = new PhotonPlayer(nickName);
        Player.UserId = userId;
        Player.Peer = this;
    }

    public PhotonPlayer Player { get; private set; }
    public bool IsOnline { get { return Online.Contains(this); } }
    public Room Room { get { return Player.CurrentRoom; } }

    public static void DropLocalConnection()
    {
        PhotonNetwork.Later(() => PhotonNetwork.Drop(DisconnectCause.DisconnectByServerTimeout));
    }

    public static void ResetCloud()
    {
        PhotonNetwork.Reset();
    }

    public void Connect()
    {
        if (!IsOnline)
        {
            Online.Add(this);
        }
    }

    public void Disconnect()
    {
        LeaveRoom();
        Online.Remove(this);
    }

    public bool CreateRoom(string roomName, RoomOptions options)
    {
        Connect();
        if (Room != null)
        {
            return false;
        }

        Room created = PhotonNetwork.NewRoom(roomName, options);
        if (created == null)
        {
            return false;
        }

        PhotonNetwork.AddPlayer(created, Player);
        return true;
    }

    public bool JoinRoom(string roomName)
    {
        Connect();
        Room target = PhotonNetwork.FindRoom(roomName);
        if (Room != null || target == null || !target.IsOpen || !PhotonNetwork.HasSpace(target))
        {
            return false;
        }

        PhotonNetwork.AddPlayer(target, Player);
        return true;
    }

    public bool LeaveRoom()
    {
        if (Room == null)
        {
            return false;
        }

        PhotonNetwork.RemovePlayer(Room, Player);
        return true;
    }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        Player.SetCustomProperties(propertiesToSet);
    }

    public bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions options = null)
    {
        if (Room == null)
        {
            return false;
        }

        PhotonNetwork.Deliver(Room, Player, eventCode, eventContent, options);
        return true;
    }

    // Returns the view id, or -1 when not in the local player's room.
    public int Instantiate(string prefabName, Vector3 position, Quaternion rotation)
    {
        if (Room == null || Room != PhotonNetwork.room)
        {
            return -1;
        }

        int viewId = PhotonNetwork.NextViewId(Player);
        Room target = Room;
        PhotonNetwork.Later(() =>
        {
            if (PhotonNetwork.room == target)
            {
                PhotonNetwork.Spawn(prefabName, position, rotation, Player, viewId);
            }
        });
        return viewId;
    }

    public bool SendViewUpdate(int viewId, params object[] values)
    {
        if (Room == null || Room != PhotonNetwork.room)
        {
            return false;
        }

        PhotonNetwork.Later(() =>
        {
            PhotonView view = PhotonNetwork.Views.Find(v => v != null && v.viewID == viewId);
            if (view != null)
            {
                PhotonNetwork.Serialize(view, new PhotonStream(false, values), Player);
            }
        });
        return true;
    }
}
