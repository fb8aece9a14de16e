using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Multiplayer session: connects to Photon, finds or creates a two-player room (ranked, wager or
/// friend invite), exchanges the grids and keeps both clients in step through grid setup, loading
/// and battle start. MultiplayerMenu creates it from a prefab and it lives across scenes until
/// Disconnect finishes; code that finds no Instance plays single-player.
/// </summary>
public class PhotonManager : Photon.PunBehaviour
{
    public enum GameType { Ranked, Betting, Invited }

    [System.Serializable]
    public class RewardSetup
    {
        public int winGold;
        public int loseGold;
        public int drawGold;
        public int winXP;
        public int loseXP;
        public int drawXP;
        public int goldLossOnDisconnect;
        public int xpLossOnDisconnect;
    }

    // Event codes 0-5 belong to Character; the session's own messages start at 100.
    public const byte EventInviteReply = 100;   // bool: the invited friend accepts
    public const byte EventGridData = 101;      // GridMessage(...)
    public const byte EventGridSetupStage = 102; // battle scene ready to place grids
    public const byte EventLoaded = 103;        // loading screen finished

    // Room properties. Type and rank are listed in the lobby, so random matching filters on them.
    public const string RoomType = "t";
    public const string RoomRank = "r";
    public const string RoomInvitee = "inv";
    public const string RoomCostLimit = "c";
    public const string RoomSeed = "s";

    // Player properties the opponent reads.
    public const string PlayerXP = "xp";
    public const string PlayerColor = "col";

    private static PhotonManager _instance;
    public static PhotonManager Instance { get { return _instance; } }

    public MultiplayerSettings multiplayerSettings;
    public RewardSetup rewardSetup = new RewardSetup();
    public GameType gameType;

    public event System.Action onProgressConnected;
    public event System.Action onProgressFailedToConnect;
    public event System.Action onGameReadyToStart;
    public event System.Action onPlayerDisconnected;
    public event System.Action onOtherDisconnected;
    public event System.Action onReceivedInvite;
    public event System.Action onInviteRejected;
    public event System.Action onOtherReady;
    public event System.Action onReadyPressedByBoth;
    public event System.Action onReadyFinalized;
    public event System.Action onGridSetupStage;
    public event System.Action onLoadedByBoth;
    public event System.Action onUpdatedFriendsList;

    public bool IsConnecting { get; private set; }
    public bool IsDisconnecting { get; private set; }

    private MultiplayerSettings.Rank _rankData;
    private CloudRegionCode _connectedRegion = CloudRegionCode.none;
    private bool _reconnect;

    // Matchmaking
    private bool _wantRoom;
    private bool _searching;
    private bool _anyRank;
    private bool _searchAgain;
    private float _searchStart;
    private string _declinedRoom;

    // The opponent is kept after it leaves, so the result screen can still name it.
    private PhotonPlayer _opponent;
    private bool _inMatch;

    // Both-sides progress
    private bool _localReady;
    private bool _otherReady;
    private bool _localFinal;
    private bool _otherFinal;
    private bool _bothReadyRaised;
    private bool _finalizedRaised;
    private bool _localStage;
    private bool _otherStage;
    private bool _gridStageRaised;
    private bool _localLoaded;
    private bool _otherLoaded;
    private bool _loadedRaised;

    private void Awake()
    {
        // One session at a time.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);
        PhotonNetwork.OnEventCall += OnEvent;
    }

    private void OnDestroy()
    {
        PhotonNetwork.OnEventCall -= OnEvent;
        if (_instance == this)
        {
            _instance = null;
        }
    }

    private void Update()
    {
        // A ranked search left alone in its room for long enough looks for any rank instead.
        if (_searching && !_anyRank && PhotonNetwork.inRoom && PhotonNetwork.room.PlayerCount == 1
            && Time.realtimeSinceStartup - _searchStart > multiplayerSettings.waitForSameRankPlayer)
        {
            _anyRank = true;
            _searchAgain = true;
            PhotonNetwork.LeaveRoom();
        }
    }

    //---------------------------------------------- CONNECTION -------------------------------------------------------------

    public void TryConnect()
    {
        if (IsConnecting || IsDisconnecting)
        {
            return;
        }

        if (PhotonNetwork.connected)
        {
            // Already connected: report it again so a reopened lobby shows it.
            if (PhotonNetwork.insideLobby && onProgressConnected != null)
            {
                onProgressConnected();
            }
            return;
        }

        IsConnecting = true;

        // The PlayFab ID is the Photon user id, so PlayFab friends can be found and invited.
        PhotonNetwork.AuthValues = new AuthenticationValues(PlayFabManager.Instance.PlayFabID);
        PhotonNetwork.playerName = SaveManager.Instance.Data.DisplayName;
        PhotonNetwork.autoJoinLobby = true;

        // The settings version is the game version, so builds that cannot play together never meet.
        string version = multiplayerSettings.version.ToString();
        _connectedRegion = (CloudRegionCode)SaveManager.Instance.Data.Region;
        bool started = _connectedRegion == CloudRegionCode.none
            ? PhotonNetwork.ConnectToBestCloudServer(version)
            : PhotonNetwork.ConnectToRegion(_connectedRegion, version);

        if (!started)
        {
            IsConnecting = false;
            if (onProgressFailedToConnect != null)
            {
                onProgressFailedToConnect();
            }
        }
    }

    /// <summary>
    /// Leaves Photon for good: once the disconnect is through, this object is destroyed and
    /// Instance is null.
    /// </summary>
    public void Disconnect()
    {
        if (IsDisconnecting)
        {
            return;
        }

        IsDisconnecting = true;
        IsConnecting = false;
        _reconnect = false;
        StopSearching();

        if (PhotonNetwork.connected || PhotonNetwork.connecting)
        {
            PhotonNetwork.Disconnect();
        }
        else
        {
            Finish();
        }
    }

    public void BackToLobby()
    {
        StopSearching();
        ResetMatch();

        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
    }

    public void SetRegion(CloudRegionCode code)
    {
        PhotonNetwork.OverrideBestCloudServer(code);

        // A new region needs a new connection; inside a room it waits for the next connect.
        if (PhotonNetwork.connected && !PhotonNetwork.inRoom && !IsDisconnecting && code != _connectedRegion)
        {
            _reconnect = true;
            PhotonNetwork.Disconnect();
        }
    }

    public void SetRankData(MultiplayerSettings.Rank rank)
    {
        _rankData = rank;
    }

    public bool IsMaster()
    {
        return PhotonNetwork.isMasterClient;
    }

    //---------------------------------------------- MATCHMAKING -------------------------------------------------------------

    public void ConnectToGame(GameType type)
    {
        gameType = type;
        ResetMatch();
        PublishPlayer();

        _wantRoom = true;
        _searching = true;
        // Ranked first waits for the same rank; a wager takes anyone.
        _anyRank = type != GameType.Ranked;
        Search();
    }

    public void InvitePlayer(string id)
    {
        gameType = GameType.Invited;
        ResetMatch();
        PublishPlayer();

        // The invite is a lobby-listed room naming the friend's user id; the friend joins and answers.
        _wantRoom = true;
        if (!PhotonNetwork.CreateRoom(null, MatchRoomOptions(GameType.Invited, id), TypedLobby.Default))
        {
            _wantRoom = false;
            if (onInviteRejected != null)
            {
                onInviteRejected();
            }
        }
    }

    public void ReplyToInvite(bool accept)
    {
        PhotonNetwork.RaiseEvent(EventInviteReply, accept, true, null);

        if (accept)
        {
            StartMatch();
        }
        else
        {
            // Remembered so the still-listed room is not joined again from the lobby.
            _declinedRoom = PhotonNetwork.room != null ? PhotonNetwork.room.Name : null;
            BackToLobby();
        }
    }

    /// <summary>
    /// The room a match is played in. The creator rolls the cost limit inside its rank's range and
    /// the SyncedRandom seed, so both players read the same values from the room.
    /// </summary>
    public RoomOptions MatchRoomOptions(GameType type, string invitedUserId)
    {
        Hashtable props = new Hashtable();
        props[RoomType] = (int)type;
        props[RoomRank] = RankIndex;
        props[RoomCostLimit] = _rankData != null ? Random.Range(_rankData.unitLimitMin, _rankData.unitLimitMax + 1) : 10000;
        props[RoomSeed] = Random.Range(1, int.MaxValue);

        List<string> listed = new List<string>() { RoomType, RoomRank };
        if (invitedUserId != null)
        {
            props[RoomInvitee] = invitedUserId;
            listed.Add(RoomInvitee);
        }

        return new RoomOptions()
        {
            MaxPlayers = 2,
            IsVisible = true,
            IsOpen = true,
            CustomRoomProperties = props,
            CustomRoomPropertiesForLobby = listed.ToArray()
        };
    }

    public int GetCostLimit()
    {
        if (multiplayerSettings.unlimitedUnits)
        {
            return 10000;
        }

        object limit = PhotonNetwork.room != null ? PhotonNetwork.room.CustomProperties[RoomCostLimit] : null;
        if (limit is int)
        {
            return (int)limit;
        }

        return _rankData != null ? _rankData.unitLimitMax : 10000;
    }

    public string GetOpponentNickname()
    {
        return _opponent != null ? _opponent.NickName : string.Empty;
    }

    public int GetOpponentXP()
    {
        object xp = _opponent != null ? _opponent.CustomProperties[PlayerXP] : null;
        return xp is int ? (int)xp : 0;
    }

    public Color? GetOpponentColor()
    {
        object value = _opponent != null ? _opponent.CustomProperties[PlayerColor] : null;
        if (value is Color)
        {
            return (Color)value;
        }

        float[] rgba = value as float[];
        if (rgba == null || rgba.Length < 3)
        {
            return null;
        }

        return new Color(rgba[0], rgba[1], rgba[2], rgba.Length > 3 ? rgba[3] : 1f);
    }

    //---------------------------------------------- MATCH STAGES -------------------------------------------------------------

    /// <summary>
    /// Sends the player's grid; not final means "ready pressed". The opponent's final grid is the
    /// one its battle spawns.
    /// </summary>
    public void SendGridData(bool final)
    {
        object[] message = GridMessage(GridUI.Instance.PlayerFormation.Slots, SaveManager.Instance.Data.Flag, GameDatabase.Match.Scene, final);
        PhotonNetwork.RaiseEvent(EventGridData, message, true, null);

        _localReady = true;
        _localFinal |= final;
        CheckGridProgress();
    }

    /// <summary>
    /// { final, flag index, scene, unit ids (-1 when empty), GridSlot.SerializeChangingProperties
    /// per slot }. Public so a test can play the opponent's grid.
    /// </summary>
    public static object[] GridMessage(GridSlot[] slots, int flag, string scene, bool final)
    {
        int[] ids = new int[slots.Length];
        byte[][] stats = new byte[slots.Length][];
        for (int i = 0; i < slots.Length; i++)
        {
            ids[i] = slots[i] != null ? slots[i].Id : -1;
            stats[i] = slots[i] != null ? GridSlot.SerializeChangingProperties(slots[i]) : null;
        }

        return new object[] { final, flag, scene, ids, stats };
    }

    public void SendGridSetupStage()
    {
        _localStage = true;
        PhotonNetwork.RaiseEvent(EventGridSetupStage, null, true, null);

        // Alone in the room nobody answers, so the grids start at once.
        if (_otherStage || !OpponentPresent)
        {
            RaiseGridStage();
        }
    }

    public void LoadComplete()
    {
        _localLoaded = true;
        PhotonNetwork.RaiseEvent(EventLoaded, null, true, null);

        if (_otherLoaded || !OpponentPresent)
        {
            RaiseLoaded();
        }
    }

    //---------------------------------------------- PHOTON CALLBACKS -------------------------------------------------------------

    public override void OnJoinedLobby()
    {
        if (IsConnecting)
        {
            IsConnecting = false;
            if (onProgressConnected != null)
            {
                onProgressConnected();
            }
        }
        else if (_searchAgain)
        {
            _searchAgain = false;
            Search();
        }
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        IsConnecting = false;
        if (onProgressFailedToConnect != null)
        {
            onProgressFailedToConnect();
        }
    }

    public override void OnDisconnectedFromPhoton()
    {
        IsConnecting = false;
        StopSearching();

        if (IsDisconnecting)
        {
            Finish();
            return;
        }

        if (_reconnect)
        {
            _reconnect = false;
            TryConnect();
            return;
        }

        if (onPlayerDisconnected != null)
        {
            onPlayerDisconnected();
        }
    }

    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        if (_searching)
        {
            PhotonNetwork.CreateRoom(null, MatchRoomOptions(gameType, null), TypedLobby.Default);
        }
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        _wantRoom = false;
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        Debug.LogWarning("PhotonManager: could not create a room: " + codeAndMsg[1]);
        _wantRoom = false;
        StopSearching();
    }

    public override void OnJoinedRoom()
    {
        // A cancel may arrive while the join is on its way.
        if (!_wantRoom)
        {
            PhotonNetwork.LeaveRoom();
            return;
        }

        // Alone in a new room: OnPhotonPlayerConnected starts the match.
        PhotonPlayer[] others = PhotonNetwork.otherPlayers;
        if (others.Length == 0)
        {
            return;
        }

        _opponent = others[0];
        if (IsInviteRoom())
        {
            gameType = GameType.Invited;
            if (onReceivedInvite != null)
            {
                onReceivedInvite();
            }
        }
        else
        {
            StartMatch();
        }
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (_opponent != null)
        {
            return;
        }

        _opponent = newPlayer;
        if (IsInviteRoom())
        {
            // The friend is in; the room leaves the lobby list while the answer comes.
            PhotonNetwork.room.IsOpen = false;
            PhotonNetwork.room.IsVisible = false;
        }
        else
        {
            StartMatch();
        }
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if (otherPlayer != _opponent || !PhotonNetwork.inRoom)
        {
            return;
        }

        bool inviteOpen = !_inMatch;
        if (onOtherDisconnected != null)
        {
            onOtherDisconnected();
        }

        // A battle waiting for the opponent's setup stage goes on alone.
        if (_localStage)
        {
            RaiseGridStage();
        }

        if (inviteOpen)
        {
            BackToLobby();
        }
    }

    public override void OnReceivedRoomListUpdate()
    {
        // Invites only land while someone shows them and no other room is wanted.
        if (_wantRoom || onReceivedInvite == null || !PhotonNetwork.insideLobby)
        {
            return;
        }

        string userId = PhotonNetwork.player.UserId;
        foreach (RoomInfo info in PhotonNetwork.GetRoomList())
        {
            if (info.IsOpen && info.PlayerCount < info.MaxPlayers && info.Name != _declinedRoom
                && !string.IsNullOrEmpty(userId) && (info.CustomProperties[RoomInvitee] as string) == userId)
            {
                ResetMatch();
                PublishPlayer();
                _wantRoom = true;
                PhotonNetwork.JoinRoom(info.Name);
                return;
            }
        }
    }

    public override void OnUpdatedFriendList()
    {
        if (onUpdatedFriendsList != null)
        {
            onUpdatedFriendsList();
        }
    }

    private void OnEvent(byte eventCode, object content, int senderId)
    {
        if (_opponent == null || senderId != _opponent.ID)
        {
            return;
        }

        switch (eventCode)
        {
            case EventInviteReply:
                OnInviteReply(content is bool && (bool)content);
                break;
            case EventGridData:
                ReceiveGrid(content as object[]);
                break;
            case EventGridSetupStage:
                _otherStage = true;
                if (_localStage)
                {
                    RaiseGridStage();
                }
                break;
            case EventLoaded:
                _otherLoaded = true;
                if (_localLoaded)
                {
                    RaiseLoaded();
                }
                break;
        }
    }

    //---------------------------------------------- INTERNALS -------------------------------------------------------------

    private int RankIndex
    {
        get { return _rankData != null ? _rankData.index : 0; }
    }

    private bool OpponentPresent
    {
        get { return PhotonNetwork.room != null && PhotonNetwork.room.PlayerCount > 1; }
    }

    private bool IsInviteRoom()
    {
        object type = PhotonNetwork.room != null ? PhotonNetwork.room.CustomProperties[RoomType] : null;
        return type is int && (int)type == (int)GameType.Invited;
    }

    private void Search()
    {
        _searchStart = Time.realtimeSinceStartup;

        Hashtable filter = new Hashtable();
        filter[RoomType] = (int)gameType;
        if (!_anyRank)
        {
            filter[RoomRank] = RankIndex;
        }

        if (!PhotonNetwork.JoinRandomRoom(filter, 2))
        {
            Debug.LogWarning("PhotonManager: not in the lobby, cannot look for a match");
            StopSearching();
        }
    }

    private void StopSearching()
    {
        _wantRoom = false;
        _searching = false;
        _searchAgain = false;
    }

    // The opponent reads name, XP and colour from these.
    private void PublishPlayer()
    {
        Color color = SaveManager.Instance.Data.TeamColor;
        PhotonNetwork.playerName = SaveManager.Instance.Data.DisplayName;
        Hashtable props = new Hashtable();
        props[PlayerXP] = SaveManager.Instance.Data.MultiplayerXP;
        props[PlayerColor] = new float[] { color.r, color.g, color.b, color.a };
        PhotonNetwork.SetPlayerCustomProperties(props);
    }

    private void StartMatch()
    {
        _searching = false;
        _inMatch = true;
        ResetProgress();

        // Nobody else may join a running match.
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.room.IsOpen = false;
            PhotonNetwork.room.IsVisible = false;
        }

        if (onGameReadyToStart != null)
        {
            onGameReadyToStart();
        }
    }

    private void OnInviteReply(bool accepted)
    {
        if (gameType != GameType.Invited || _inMatch)
        {
            return;
        }

        if (accepted)
        {
            StartMatch();
        }
        else
        {
            if (onInviteRejected != null)
            {
                onInviteRejected();
            }
            BackToLobby();
        }
    }

    /// <summary>
    /// Rebuilds the opponent's formation from its units as sent, so BattleGrid can spawn it.
    /// </summary>
    private void ReceiveGrid(object[] message)
    {
        if (message == null || message.Length < 5 || GridUI.Instance == null)
        {
            return;
        }

        bool final = message[0] is bool && (bool)message[0];
        int flag = message[1] is int ? (int)message[1] : -1;
        string scene = message[2] as string;
        int[] ids = message[3] as int[];
        byte[][] stats = message[4] as byte[][];

        GameDatabase database = MainMenu.Instance.Database;
        GridFormation enemy = GridUI.Instance.EnemyFormation;
        for (int i = 0; i < enemy.Slots.Length; i++)
        {
            enemy.Slots[i] = null;

            GridSlot unit = ids != null && i < ids.Length ? FindUnit(database, ids[i]) : null;
            if (unit == null)
            {
                continue;
            }

            // A copy carries the opponent's values without touching the shared unit asset.
            unit = Instantiate(unit);
            if (stats != null && i < stats.Length && stats[i] != null)
            {
                GridSlot.DeserializeChangedProperties(unit, stats[i]);
            }
            enemy.Slots[i] = unit;
        }

        if (flag >= 0 && flag < database.Flags.Length)
        {
            enemy.Flag = database.Flags[flag];
        }

        // Each side rolled its own random map; the master's is the one both play.
        if (!IsMaster() && !string.IsNullOrEmpty(scene))
        {
            GameDatabase.Match.Scene = scene;
        }

        bool wasReady = _otherReady;
        _otherReady = true;
        _otherFinal |= final;
        if (!wasReady && onOtherReady != null)
        {
            onOtherReady();
        }
        CheckGridProgress();
    }

    private static GridSlot FindUnit(GameDatabase database, int id)
    {
        if (id < 0)
        {
            return null;
        }

        foreach (GridSlot unit in database.Units)
        {
            if (unit != null && unit.Id == id)
            {
                return unit;
            }
        }
        return null;
    }

    // Flags are set before raising, because handlers send again and re-enter here.
    private void CheckGridProgress()
    {
        if (_localReady && _otherReady && !_bothReadyRaised)
        {
            _bothReadyRaised = true;
            if (onReadyPressedByBoth != null)
            {
                onReadyPressedByBoth();
            }
        }

        if (_localFinal && _otherFinal && !_finalizedRaised)
        {
            _finalizedRaised = true;
            if (onReadyFinalized != null)
            {
                onReadyFinalized();
            }
        }
    }

    private void RaiseGridStage()
    {
        if (_gridStageRaised)
        {
            return;
        }

        _gridStageRaised = true;

        // Both clients seed from the room, so SyncedRandom draws the same values on both sides.
        object seed = PhotonNetwork.room != null ? PhotonNetwork.room.CustomProperties[RoomSeed] : null;
        if (seed is int)
        {
            SyncedRandom.SetSeed((int)seed);
        }

        if (onGridSetupStage != null)
        {
            onGridSetupStage();
        }
    }

    private void RaiseLoaded()
    {
        if (_loadedRaised)
        {
            return;
        }

        _loadedRaised = true;
        if (onLoadedByBoth != null)
        {
            onLoadedByBoth();
        }
    }

    private void ResetMatch()
    {
        _opponent = null;
        _inMatch = false;
        ResetProgress();
    }

    private void ResetProgress()
    {
        _localReady = _otherReady = _localFinal = _otherFinal = false;
        _bothReadyRaised = _finalizedRaised = false;
        _localStage = _otherStage = _gridStageRaised = false;
        _localLoaded = _otherLoaded = _loadedRaised = false;
    }

    private void Finish()
    {
        IsDisconnecting = false;
        _instance = null;
        Destroy(gameObject);
    }
}
