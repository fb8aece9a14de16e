// Stand-in for Photon PUN classic: the plain data types (players, rooms, options, view, stream,
// callbacks base class). Global namespace as PUN classic has it; Hashtable as ExitGames has it.
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    // Photon's Hashtable answers null for a missing key instead of throwing.
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }

        // Photon merges property updates; a null value deletes the key.
        internal void Merge(Hashtable changes)
        {
            if (changes == null)
            {
                return;
            }

            foreach (KeyValuePair<object, object> pair in changes)
            {
                if (pair.Value == null)
                {
                    Remove(pair.Key);
                }
                else
                {
                    base[pair.Key] = pair.Value;
                }
            }
        }
    }
}

public delegate void EventCallback(byte eventCode, object content, int senderId);

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, ru = 11, rue = 12 }

public enum DisconnectCause { ExceptionOnConnect, DisconnectByServerTimeout }

public enum ReceiverGroup { Others, All, MasterClient }

public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }

public class AuthenticationValues
{
    public string UserId;

    public AuthenticationValues()
    {
    }

    public AuthenticationValues(string userId)
    {
        UserId = userId;
    }
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible = true;
    public bool IsOpen = true;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

/// <summary>
/// DisconnectCause defines only ExceptionOnConnect and DisconnectByServerTimeout here, while PUN
/// defines many more causes, so no other cause can reach the connection callbacks.
/// </summary>
public class RaiseEventOptions
{
    // Shared like PUN's: callers that change it change it for everyone.
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();

    public ReceiverGroup Receivers;
    public int[] TargetActors;
    public byte SequenceChannel;
}

public class FriendInfo
{
    public string Name { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }
    public bool IsInRoom { get { return IsOnline && !string.IsNullOrEmpty(Room); } }
}

public class PhotonPlayer
{
    private readonly Hashtable _customProperties = new Hashtable();

    internal PhotonPlayer(string nickName)
    {
        NickName = nickName;
        ID = -1;
    }

    public int ID { get; internal set; }
    public string NickName { get; set; }
    public string UserId { get; internal set; }
    public Hashtable CustomProperties { get { return _customProperties; } }
    public bool IsMasterClient { get { return CurrentRoom != null && CurrentRoom.MasterClientId == ID; } }

    internal Room CurrentRoom;
    internal PhotonTestPeer Peer;
    internal int LastViewId;

    /// <summary>
    /// The merge goes into the local table at once and raises no properties-changed callback, while
    /// PUN sends the change through the room and then calls OnPhotonPlayerPropertiesChanged on its
    /// listeners.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        _customProperties.Merge(propertiesToSet);
    }

    public override string ToString()
    {
        return "#" + ID + " '" + NickName + "'";
    }
}

// What the lobby lists; Room adds the setters a client in the room has.
public class RoomInfo
{
    protected bool _open = true;
    protected bool _visible = true;
    private readonly Hashtable _customProperties = new Hashtable();

    internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    internal string Partition;
    internal string[] LobbyProperties = new string[0];
    internal int MasterClientId = -1;
    internal int LastActorId;

    public string Name { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    public int PlayerCount { get { return Players.Count; } }
    public bool IsOpen { get { return _open; } }
    public bool IsVisible { get { return _visible; } }
    public Hashtable CustomProperties { get { return _customProperties; } }
}

public class Room : RoomInfo
{
    public new bool IsOpen
    {
        get { return _open; }
        set { _open = value; PhotonNetwork.RoomListChanged(); }
    }

    public new bool IsVisible
    {
        get { return _visible; }
        set { _visible = value; PhotonNetwork.RoomListChanged(); }
    }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        CustomProperties.Merge(propertiesToSet);
        PhotonNetwork.RoomListChanged();
    }
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public class PhotonStream
{
    private readonly List<object> _data;
    private int _readIndex;

    internal PhotonStream(bool write, object[] incoming)
    {
        isWriting = write;
        _data = incoming != null ? new List<object>(incoming) : new List<object>();
    }

    public bool isWriting { get; private set; }

    public void SendNext(object obj)
    {
        _data.Add(obj);
    }

    /// <summary>
    /// Reading past the end gives null here, while PUN's indexed read would throw; writing into a
    /// stream that is reading is also allowed here, while PUN logs an error and ignores it.
    /// </summary>
    public object ReceiveNext()
    {
        return _readIndex < _data.Count ? _data[_readIndex++] : null;
    }

    internal object[] ToArray()
    {
        return _data.ToArray();
    }
}

public struct PhotonMessageInfo
{
    public PhotonMessageInfo(PhotonPlayer player, double time, PhotonView view)
    {
        sender = player;
        timestamp = time;
        photonView = view;
    }

    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;
}

public class PhotonView : UnityEngine.MonoBehaviour
{
    public int viewID;
    public int ownerId;
    public ViewSynchronization synchronization = ViewSynchronization.UnreliableOnChange;

    // Views without an owner belong to the scene and so to the master client.
    public bool isMine
    {
        get { return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID; }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    // PhotonNetwork calls these on every live PunBehaviour, the way PUN messages its listeners.
    public class PunBehaviour : Photon.MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnUpdatedFriendList() { }
    }
}
