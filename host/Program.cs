// Host's stand-in for the Unity player: registers the scene builders, loads the menu and reads typed
// commands (one a line) that act as the player's touches, running the frame loop after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    // Frame time run after each command so the game reacts.
    private const float ReactTime = 0.5f;
    private static GameObject _held;

    private static bool _registered;

    // The start: scenes and prefabs registered once, then the menu scene loaded and run a moment.
    public static void Boot()
    {
        if (!_registered)
        {
            _registered = true;
            SceneManager.AddScene("MatchScene", MatchScene.Build);
            SceneManager.AddScene("LoadingScreen", LoadingScreenScene.Build);
            BattleScene.RegisterAll();
            Prefabs.Register();
        }
        SceneManager.LoadScene("MatchScene");
        EngineLoop.Run(ReactTime);
    }

    public static void Main()
    {
        Boot();

        string line;
        while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) { continue; }
            if (w[0] == "quit") { break; }
            try
            {
                if (Run(w)) { EngineLoop.Run(ReactTime); }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
    }

    // A typed line as the console runs it; tests play the other player with the same commands.
    public static void Type(string line)
    {
        if (Run(line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries))) { EngineLoop.Run(ReactTime); }
    }

    // One command; false when no frames need to run after it.
    private static bool Run(string[] w)
    {
        string arg = w.Length > 1 ? w[1] : null;
        string rest = w.Length > 2 ? w[2] : null;
        switch (w[0])
        {
            case "screen": Screen(); return false;
            case "click": Release(); With(arg, PointerInput.Click); return true;
            case "hold": Release(); With(arg, go => { PointerInput.Down(go); _held = go; }); return true;
            case "release": Release(); return true;
            case "set": With(arg, go => SetValue(go, rest ?? "")); return true;
            case "tap":
                var at = new Vector3(F(arg), F(rest), 0);
                Input.SetMouse(at, true);
                EngineLoop.Step();
                Input.SetMouse(at, false);
                return true;
            case "drag":
                string[] d = (rest ?? "0 0").Split(' ');
                With(arg, go => PointerInput.Drag(go, Vector2.zero, new Vector2(F(d[0]), F(d[1])), 5));
                return true;
            case "axis": // the last word is the value, the rest the name (e.g. axis Mouse X 0.25)
                string axis = rest != null ? arg + " " + rest : arg ?? "";
                int cut = axis.LastIndexOf(' ');
                Input.SetAxis(axis.Substring(0, Math.Max(cut, 0)).TrimEnd(), F(axis.Substring(cut + 1)));
                return true;
            case "button": Input.SetButton(arg, rest == "down"); return true;
            case "wait": EngineLoop.Run(F(arg)); return false;
            case "units": Units(); return false;
            case "mixer": Mixer(arg); return false;
            default: return Other(w[0], arg, rest);
        }
    }

    // ---- The other player, played on the network stand-ins (PlayFab accounts, Photon peers) ----
    private static readonly Dictionary<string, PhotonTestPeer> _peers = new Dictionary<string, PhotonTestPeer>();

    private static bool Other(string command, string name, string rest)
    {
        if (command == "player")
        {
            // A PlayFab account named NAME, online on Photon under its PlayFab ID.
            // An account kept from an earlier launch is signed in again.
            var peer = new PhotonTestPeer(PlayFab.PlayFabServer.FindPlayerByDisplayName(name) ?? PlayFab.PlayFabServer.CreatePlayer(name), name);
            peer.Connect();
            _peers[name] = peer;
            // player NAME [XP [RRGGBB]]: what its game publishes for the opponent to read.
            string[] xpColor = (rest ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int rgb = xpColor.Length > 1 ? Convert.ToInt32(xpColor[1], 16) : 0xFF0000;
            Color color = new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f, 1f);
            peer.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
            {
                { PhotonManager.PlayerXP, xpColor.Length > 0 ? int.Parse(xpColor[0]) : 0 },
                { PhotonManager.PlayerColor, new float[] { color.r, color.g, color.b, color.a } }
            });
            return true;
        }
        if (command == "drop") // our own connection to Photon is lost
        {
            PhotonTestPeer.DropLocalConnection();
            return true;
        }
        if (Array.IndexOf(MatchCommands, command) >= 0 && _peers.TryGetValue(name ?? "", out PhotonTestPeer playing))
        {
            return Match(playing, command, rest ?? "");
        }
        if (command == "points")
        {
            // NAME's game sends its points to the leaderboard statistic: points NAME N
            PlayFab.PlayFabServer.SetStatistic(PlayFab.PlayFabServer.FindPlayerByDisplayName(name), "Points", int.Parse(rest));
            return true;
        }
        if (Array.IndexOf(new[] { "befriend", "reply", "room", "join", "leave", "offline" }, command) < 0)
        {
            Console.WriteLine("unknown command: " + command);
            return false;
        }
        if (!_peers.TryGetValue(name ?? "", out PhotonTestPeer p))
        {
            Console.WriteLine("error: no player " + name + " (make one with: player NAME)");
            return false;
        }
        string id = p.Player.UserId;
        switch (command)
        {
            case "befriend": // NAME asks us to be friends
                PlayFab.PlayFabServer.ExecuteCloudScript(id, "SendFriendRequest", new Dictionary<string, string> { { "DisplayName", PlayFab.PlayFabServer.GetDisplayName(PlayFab.PlayFabServer.ClientPlayFabId) } });
                return true;
            case "reply": // NAME answers our friend request: reply NAME yes|no
                PlayFab.PlayFabServer.ExecuteCloudScript(id, "ReplyToFriendRequest", new Dictionary<string, string> { { "FriendPlayFabId", PlayFab.PlayFabServer.ClientPlayFabId }, { "Accept", (rest == "yes").ToString() } });
                return true;
            case "room": p.CreateRoom(rest, new RoomOptions { MaxPlayers = 2 }); return true;
            case "join": p.JoinRoom(rest ?? PhotonNetwork.room.Name); return true;
            case "leave": p.LeaveRoom(); return true;
            default: p.Disconnect(); return true; // offline
        }
    }

    // ---- The other player's side of a match: what its PhotonManager, LoadingScreen and battle send ----
    private static readonly string[] MatchCommands = { "match", "accept", "decline", "grid", "stage", "loaded", "spawn", "hit" };
    private static readonly Dictionary<PhotonTestPeer, string[]> _sentGrids = new Dictionary<PhotonTestPeer, string[]>();

    private static bool Match(PhotonTestPeer p, string command, string rest)
    {
        GameDatabase database = Resources.Load<GameDatabase>("GameDatabase");
        string[] words = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        switch (command)
        {
            case "match": // match NAME ranked|bet|invite [RANK]: the room its PhotonManager opens (an invite names us)
                var type = words[0] == "ranked" ? PhotonManager.GameType.Ranked : words[0] == "bet" ? PhotonManager.GameType.Betting : PhotonManager.GameType.Invited;
                MultiplayerSettings.Rank rank = Resources.Load<MultiplayerSettings>("MultiplayerSettings").ranks[words.Length > 1 ? int.Parse(words[1]) : 0];
                var props = new ExitGames.Client.Photon.Hashtable
                {
                    { PhotonManager.RoomType, (int)type }, { PhotonManager.RoomRank, rank.index },
                    { PhotonManager.RoomCostLimit, UnityEngine.Random.Range(rank.unitLimitMin, rank.unitLimitMax + 1) },
                    { PhotonManager.RoomSeed, UnityEngine.Random.Range(1, int.MaxValue) }
                };
                var listed = new List<string> { PhotonManager.RoomType, PhotonManager.RoomRank };
                if (type == PhotonManager.GameType.Invited) { props[PhotonManager.RoomInvitee] = PhotonNetwork.player.UserId; listed.Add(PhotonManager.RoomInvitee); }
                p.CreateRoom(null, new RoomOptions { MaxPlayers = 2, CustomRoomProperties = props, CustomRoomPropertiesForLobby = listed.ToArray() });
                return true;
            case "accept": // accept NAME / decline NAME: answers our invite
            case "decline":
                p.RaiseEvent(PhotonManager.EventInviteReply, command == "accept");
                return true;
            case "grid": // grid NAME ready|final SLOT=UNIT ...: sends its grid, e.g. grid Bob ready 0=Swordsman 5=Archer
                var slots = new GridSlot[MatchScene.SlotCount];
                var paths = new string[MatchScene.SlotCount];
                for (int i = 1; i < words.Length; i++)
                {
                    string[] pair = words[i].Split('=');
                    int slot = int.Parse(pair[0]);
                    slots[slot] = Array.Find(database.Units, u => u != null && u.Name == pair[1]);
                    if (slots[slot] == null) { Console.WriteLine("error: no unit " + pair[1]); return false; }
                    paths[slot] = slots[slot].UnitPath;
                }
                _sentGrids[p] = paths;
                p.RaiseEvent(PhotonManager.EventGridData, PhotonManager.GridMessage(slots, 0, GameDatabase.MatchSetup.RandomScene(), words.Length > 0 && words[0] == "final"));
                return true;
            case "stage": p.RaiseEvent(PhotonManager.EventGridSetupStage, null); return true; // its battle scene is up
            case "loaded": p.RaiseEvent(PhotonManager.EventLoaded, null); return true; // it tapped to play
            case "spawn": // spawn NAME: its battle grid network-instantiates the units of its last grid, slot by slot
                GameObject grid = GameObject.Find("GridSpawnerEnemy");
                BattleGrid enemy = grid != null ? grid.GetComponent<BattleGrid>() : null;
                if (enemy == null || !_sentGrids.TryGetValue(p, out string[] sent)) { Console.WriteLine("error: no battle or no grid sent"); return false; }
                for (int i = 0; i < sent.Length; i++)
                {
                    if (sent[i] != null) { p.Instantiate(sent[i], enemy.SpawnPoints[i].position, enemy.SpawnPoints[i].rotation); }
                }
                return true;
            case "hit": // hit NAME AMOUNT: its units deal AMOUNT to each of our units (numbered as they reached it)
                int units = p.Received.FindAll(e => e.Code == 202).Count;
                for (int id = 0; id < units; id++)
                {
                    p.RaiseEvent(0, new object[] { id, PhotonNetwork.time, 0f, F(words[0]), Vector3.zero, 0f, 0f, 0f, -1 });
                }
                return true;
        }
        return false;
    }

    private static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    private static void Release()
    {
        if (_held != null) { PointerInput.Release(_held); }
        _held = null;
    }

    // Runs action on the object NAME names: the path suffix, with "[n]" picking the n-th match.
    private static void With(string name, Action<GameObject> action)
    {
        if (string.IsNullOrEmpty(name)) { Console.WriteLine("error: a NAME is needed"); return; }
        int index = 0;
        int open = name.LastIndexOf('[');
        if (name.EndsWith("]") && open > 0 && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out index))
        {
            name = name.Substring(0, open);
        }
        List<GameObject> all = SceneKit.FindAll(name);
        if (all.Count == 0) { Console.WriteLine("error: no active object named " + name); return; }
        if (index >= all.Count) { Console.WriteLine("error: only " + all.Count + " objects named " + name); return; }
        if (all.Count > 1 && index == 0)
        {
            Console.WriteLine(name + " is ambiguous (" + all.Count + " matches, NAME[n] picks one); using " + SceneKit.PathOf(all[0].transform));
        }
        action(all[index]);
    }

    private static void SetValue(GameObject go, string value)
    {
        InputField field = go.GetComponent<InputField>();
        Slider slider = go.GetComponent<Slider>();
        Toggle toggle = go.GetComponent<Toggle>();
        if (field != null) { field.text = value; }
        else if (slider != null) { slider.value = F(value); }
        else if (toggle != null) { toggle.isOn = value == "on" || value == "true" || value == "1"; }
        else { Console.WriteLine("error: " + SceneKit.PathOf(go.transform) + " is not an InputField, Slider or Toggle"); }
    }

    // Active texts and controls with their paths.
    private static void Screen()
    {
        foreach (GameObject go in SceneKit.Active())
        {
            string path = SceneKit.PathOf(go.transform);
            InputField field = go.GetComponent<InputField>();
            Slider slider = go.GetComponent<Slider>();
            Toggle toggle = go.GetComponent<Toggle>();
            Button button = go.GetComponent<Button>();
            Text text = go.GetComponent<Text>();
            if (field != null) { Console.WriteLine("input   " + path + " = \"" + field.text + "\""); }
            else if (slider != null) { Console.WriteLine("slider  " + path + " = " + slider.value.ToString(CultureInfo.InvariantCulture)); }
            else if (toggle != null) { Console.WriteLine("toggle  " + path + " = " + (toggle.isOn ? "on" : "off") + Off(toggle)); }
            else if (button != null) { Console.WriteLine("button  " + path + Off(button) + (button.image != null && button.image.sprite != null ? " [" + button.image.sprite.name + "]" : "")); }
            else if (text != null && text.enabled && !(go.transform.parent != null && go.transform.parent.GetComponent<InputField>() != null))
            {
                Console.WriteLine("text    " + path + " \"" + text.text + "\"" + Tint(text));
            }
            else if (go.GetComponent<Image>() is Image image && image.sprite == null && image.color != Color.white)
            {
                // A swatch: an image shown by its colour alone (team colour, colour blocks).
                Console.WriteLine("image   " + path + Tint(image));
            }
        }
        foreach (string label in GUI.Labels) { Console.WriteLine("label   \"" + label + "\""); }
    }

    // The living units of a battle: team tag, name, position, lives, and whether the player controls it.
    private static void Units()
    {
        foreach (Character c in UnityEngine.Object.FindObjectsOfType<Character>())
        {
            if (!c.Dead && c.gameObject.activeInHierarchy)
            {
                Console.WriteLine("unit    " + c.tag + " " + c.name + " at " + c.Position + " lives " + c.lives.ToString(CultureInfo.InvariantCulture) + (c.Controlled ? " (controlled)" : ""));
            }
        }
    }

    // An exposed parameter of the game's audio mixer, as the mixer window shows it.
    private static void Mixer(string name)
    {
        bool set = Resources.Load<GameSetup>("GameSetup").Mixer.GetFloat(name ?? "", out float value);
        Console.WriteLine("mixer   " + name + (set ? " = " + value.ToString(CultureInfo.InvariantCulture) + " dB" : " not set"));
    }

    private static string Off(Selectable s) { return s.IsInteractable() ? "" : " (not interactable)"; }

    // A text in another colour than the default white shows it (as RRGGBB), e.g. a highlighted row.
    private static string Tint(Graphic g)
    {
        Color c = g.color;
        return c == Color.white ? "" : " (colour " + ((int)(Mathf.Clamp01(c.r) * 255)).ToString("X2") + ((int)(Mathf.Clamp01(c.g) * 255)).ToString("X2") + ((int)(Mathf.Clamp01(c.b) * 255)).ToString("X2") + ")";
    }
}
