/*
 * Spawns and configures one team's units from a grid formation: one per slot at each spawn point,
 * or several when a clone amount is set. It then reports setup to the Manager. Offline or alone in
 * the room, units are instantiated locally. Online, the Player side spawns through the network,
 * while the Enemy side queues its slots and waits for RemoteUnitSetUp once per remote unit; if the
 * other player disconnects, it spawns the rest of the queue itself. SetupUnitGeneric assigns ids,
 * stats, tags, layers and Player upgrades, and OnSetupComplete picks the team color before calling
 * Manager.SetupComplete.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class BattleGrid : MonoBehaviour
{
    [SerializeField]
    private teamside _team;
    public teamside Team
    {
        get { return _team; }
        set { _team = value; }
    }

    public enum teamside { Player, Enemy }

    private GridFormation _gridData;

    [SerializeField]
    private Transform[] _spawnPoints;
    public Transform[] SpawnPoints { get { return _spawnPoints; } }

    [SerializeField]
    private LevelBananaData _debugLevel;

    /// <summary>
    /// Caches one tinted material per source texture, so characters sharing a texture reuse a
    /// single material in ColorIt.
    /// </summary>
    private Dictionary<Texture, Material> _colorPair = new Dictionary<Texture, Material>();

    /// <summary>
    /// Number of units spawned per slot when positive; ManagedStart reads it from the debug menu or
    /// from the game setup.
    /// </summary>
    private int _cloneAmount;
    /// <summary>
    /// Incremented by every SetupUnitGeneric call. It becomes each unit's photonID and, on an
    /// online Enemy grid, the index of the next queued slot that RemoteUnitSetUp fills.
    /// </summary>
    private int photonCounter = 0;
    /// <summary>
    /// Makes sure only the first configured unit gets the formation flag.
    /// </summary>
    private bool flagSpawned = false;
    /// <summary>
    /// Parallel lists: entry i of each holds the slot and the spawn position of the i-th queued
    /// remote unit.
    /// </summary>
    List<GridSlot> gridSlotsToSetUp = new List<GridSlot>();
    List<Vector3> spawnPositionsToSetUp = new List<Vector3>();

    /// <summary>
    /// Set once OnSetupComplete has run; after that, each new unit is announced through
    /// SpawnCharacterSetup instead.
    /// </summary>
    bool hasSentSetupComplete = false;

    /// <summary>
    /// Removes the disconnect handler, which ManagedStart subscribes only on an online Enemy grid.
    /// </summary>
    private void OnDestroy()
    {
        if (PhotonManager.Instance != null)
        {
            PhotonManager.Instance.onOtherDisconnected -= OnRemotePlayerDisconnected;
        }
    }

    /// <summary>
    /// Needs Manager.Instance and the team's GridFormation in the scene; it takes the first
    /// formation found whose Team matches _team.
    /// </summary>
    public void ManagedStart()
    {

        if (Manager.Instance.GameSetup.EnableIngameDebugMenu)
        {
            _cloneAmount = DebugMenu.Options.CloneAmount;
        }
        else
        {
            _cloneAmount = Manager.Instance.GameSetup.CloneAmount;
        }

        foreach (GridFormation grid in FindObjectsOfType<GridFormation>())
        {
            if (grid.Team == _team)
            {
                _gridData = grid;
                break;
            }
        }

        // A debug level replaces the scene formation and ignores the clone amount. Its formation's
        // team is set to Enemy, so OnSetupComplete takes the Enemy color path.
        if (_debugLevel)
        {
            _gridData = new GridFormation();
            _gridData.Team = teamside.Enemy;
            _gridData.Slots = _debugLevel.GridFormation.Slots;

            // Slots is indexed by spawn point, so it needs at least as many entries as
            // SpawnPoints; an empty slot leaves that point unused.
            for (int i = 0; i < SpawnPoints.Length; i++)
            {
                Transform spawnPoint = SpawnPoints[i];
                GridSlot slot = _gridData.Slots[i];
                if (slot)
                {
                    // Offline or alone, every unit spawns locally. Online, only the Player side
                    // spawns, and the Enemy side queues the slot for the unit the remote player
                    // will send.
                    if (PhotonManager.Instance == null || PhotonNetwork.room.PlayerCount == 1)
                    {
                        SetupUnit(slot.UnitPath, slot, spawnPoint.position, Quaternion.identity);
                    }
                    else
                    {
                        if (Team == teamside.Player)
                        {
                            SetupUnit(slot.UnitPath, slot, spawnPoint.position, Quaternion.identity);
                        }
                        else
                        {
                            gridSlotsToSetUp.Add(slot);
                            spawnPositionsToSetUp.Add(spawnPoint.position);
                        }

                    }
                }
            }
        }
        else
        {
            if (!_gridData)
            {
                Debug.LogError("No grid data!");
                return;
            }

            for (int i = 0; i < SpawnPoints.Length; i++)
            {
                Transform spawnPoint = SpawnPoints[i];
                GridSlot slot = _gridData.Slots[i];
                if (slot)
                {
                    // A positive clone amount spawns that many units per slot; online, the Enemy
                    // side waits for as many remote ones.
                    if (_cloneAmount > 0)
                    {
                        // Example: a clone amount of 3 on an online Enemy grid queues three
                        // entries with the same slot and position, so RemoteUnitSetUp expects
                        // three units for it.
                        for (int j = 0; j < _cloneAmount; j++)
                        {
                            if (Team == teamside.Enemy && PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1)
                            {
                                RegisterUnit(slot, spawnPoint.position);
                                continue;
                            }
                            SetupUnit(slot.UnitPath, slot, spawnPoint.position, Quaternion.identity);
                        }
                        // Skips the single-unit path below, so the slot is not spawned again.
                        continue;
                    }

                    // Same routing as the debug branch: local spawn when offline, Player spawns
                    // online, Enemy queues.
                    if (PhotonManager.Instance == null || PhotonNetwork.room.PlayerCount == 1)
                    {
                        SetupUnit(slot.UnitPath, slot, spawnPoint.position, Quaternion.identity);
                    }
                    else
                    {
                        if (Team == teamside.Player)
                        {
                            SetupUnit(slot.UnitPath, slot, spawnPoint.position, Quaternion.identity);
                        }
                        else
                        {
                            gridSlotsToSetUp.Add(slot);
                            spawnPositionsToSetUp.Add(spawnPoint.position);
                        }
                    }
                }
            }
        }
        print(Team + "Setup!");
        // Player grids and offline games finish at once. An online Enemy grid finishes in
        // RemoteUnitSetUp after the last queued unit arrives, or in OnRemotePlayerDisconnected.
        if (Team == teamside.Player || PhotonManager.Instance == null || PhotonNetwork.room.PlayerCount == 1)
        {
            hasSentSetupComplete = true;
            OnSetupComplete();
        }
        else
        {
            PhotonManager.Instance.onOtherDisconnected += OnRemotePlayerDisconnected;
        }
    }
    /// <summary>
    /// Called at most once per grid, guarded by hasSentSetupComplete, because it ends with
    /// Manager.SetupComplete.
    /// </summary>
    void OnSetupComplete()
    {
        //If player , then get player prefs else try color, then try flag 
        if (_gridData.Team == teamside.Player)
        {
            Manager.Instance.SetTeamColor(_gridData.Team, SaveManager.Instance.Data.TeamColor);
        }
        else
        {
            bool wasSetUpCorrectly = false;
            if (PhotonManager.Instance != null)
            {
                Color? color = PhotonManager.Instance.GetOpponentColor();
                if (color.HasValue)
                {
                    Manager.Instance.SetTeamColor(_gridData.Team, color.Value);
                    wasSetUpCorrectly = true;
                }
            }

            // With neither a network color nor a flag, no team color is set for this side.
            if (!wasSetUpCorrectly)
            {
                if (_gridData.Flag)
                {
                    // The flag sprite may be only part of its texture, so its pixel region is
                    // copied into a temporary texture of the sprite's size, averaged, and the
                    // texture is destroyed.
                    Texture2D tex = new Texture2D((int)_gridData.Flag.rect.width, (int)_gridData.Flag.rect.height);
                    Color[] pix = _gridData.Flag.texture.GetPixels(
                                 (int)_gridData.Flag.textureRect.x,
                                 (int)_gridData.Flag.textureRect.y,
                                 (int)_gridData.Flag.textureRect.width,
                                 (int)_gridData.Flag.textureRect.height);

                    tex.SetPixels(pix);
                    tex.Apply();

                    Color32 teamColor = AverageColorFromTexture(tex);
                    Destroy(tex);
                    Manager.Instance.SetTeamColor(_gridData.Team, teamColor);
                }
            }
        }

        Manager.Instance.SetupComplete();
    }

    /// <summary>
    /// Queues a slot for a unit the remote player will spawn; RemoteUnitSetUp uses the entries in
    /// this order.
    /// </summary>
    public void RegisterUnit(GridSlot slot, Vector3 position)
    {
        gridSlotsToSetUp.Add(slot);
        spawnPositionsToSetUp.Add(position);

    }

    /// <summary>
    /// Spawns locally every queued unit not yet received, starting at photonCounter, and completes
    /// setup if it was still pending. Example: with five queued and two received, entries 2 to 4
    /// are spawned.
    /// </summary>
    void OnRemotePlayerDisconnected()
    {
        for (int i = photonCounter; i < gridSlotsToSetUp.Count; i++)
        {
            GridSlot slot = gridSlotsToSetUp[i];
            Character newCharacter = SetupUnit(slot.UnitPath, slot, spawnPositionsToSetUp[i], Quaternion.identity);

            // Units spawned after setup has completed must be announced one by one.
            if (hasSentSetupComplete)
            {
                Manager.Instance.SpawnCharacterSetup(newCharacter, this);
            }
        }

        if (!hasSentSetupComplete)
        {
            hasSentSetupComplete = true;
            OnSetupComplete();
        }

    }
    public void RemoteUnitSetUp(Character character)
    {
        // Applies the slot at photonCounter; SetupUnitGeneric then advances the counter, so the
        // count check below already sees the new value. Example: with three queued, the third call
        // raises it to 3 and completes setup.
        SetupUnitGeneric(character, gridSlotsToSetUp[photonCounter]);
        Debug.Log("UNIT SET UP " + photonCounter + "/" + gridSlotsToSetUp.Count);

        if (hasSentSetupComplete)
        {
            Manager.Instance.SpawnCharacterSetup(character, this);
        }
        else if (photonCounter == gridSlotsToSetUp.Count)
        {
            hasSentSetupComplete = true;
            OnSetupComplete();
            // All queued units have arrived, so the disconnect fallback is no longer needed.
            PhotonManager.Instance.onOtherDisconnected -= OnRemotePlayerDisconnected;

        }
    }

    /// <summary>
    /// Averages each channel over all pixels using float sums, then truncates to a byte; alpha is
    /// set to 0. Example: red values 255 and 0 average to 127.
    /// </summary>
    private Color32 AverageColorFromTexture(Texture2D tex)
    {
        Color32[] texColors = tex.GetPixels32();

        int total = texColors.Length;

        float r = 0;
        float g = 0;
        float b = 0;

        for (int i = 0; i < total; i++)
        {

            r += texColors[i].r;

            g += texColors[i].g;

            b += texColors[i].b;

        }

        return new Color32((byte)(r / total), (byte)(g / total), (byte)(b / total), 0);

    }


    /// <summary>
    /// Offline or alone, loads the prefab from Resources and removes its PhotonView, keeping the
    /// unit local. Otherwise it spawns through PhotonNetwork, which also takes a Resources path.
    /// </summary>
    public Character SetupUnit(string characterPath, GridSlot gridslot, Vector3 position, Quaternion rotation)
    {
        GameObject character;
        if (PhotonManager.Instance == null || PhotonNetwork.room.PlayerCount == 1)
        {
            character = Instantiate(Resources.Load(characterPath), position, rotation) as GameObject;
            PhotonView view = character.GetComponent<PhotonView>();
            Destroy(view);
        }
        else
        {
            character = PhotonNetwork.Instantiate(characterPath, position, rotation, 0);
        }


        Character ch = character.GetComponent<Character>();
        SetupUnitGeneric(ch, gridslot);

        return ch;
    }

    /// <summary>
    /// Shared by local and remote spawns. It assigns the next id, copies the slot's stats and agent
    /// speed and stopping distance, then sets tags and layers and registers the unit with the
    /// Manager under this grid's team.
    /// </summary>
    public void SetupUnitGeneric(Character character, GridSlot gridslot)
    {
        character.photonID = photonCounter;
        photonCounter++;

        //Setup stats
        character.damage = gridslot.damage;
        character.lives = gridslot.lives;

        NavMeshAgent agent = character.GetComponent<NavMeshAgent>();
        if (agent)
        {
            agent.speed = gridslot.speed;
            agent.stoppingDistance = gridslot.range;
        }

        GameSetup setup = Manager.Instance.GameSetup;
        character.Grid = this;

        if (Team == teamside.Player)
        {
            character.tag = setup.AllyTag;
            character.attackTag = setup.EnemyTag;
            character.gameObject.layer = setup.AllyUnitLayer.LayerIndex;

            DamageArea area = character.GetComponentInChildren<DamageArea>(true);
            if (area)
            {
                area.gameObject.layer = setup.AllyDamageLayer.LayerIndex;
            }

            //Setup projectiles
            archer arch = character.GetComponent<archer>();
            if (arch)
            {
                arch.TargetsLayer = setup.AllyTargetLayer;
            }

            //Set upgrades
            int unitLevel = SaveManager.Instance.Data.Upgrades[gridslot.Id];

            float upgradeAmount = 0f;
            if (gridslot.Upgrade == GridSlot.upgrade.Attack)
            {
                for (int i = 0; i < unitLevel + 1; i++)
                {
                    upgradeAmount += Mathf.CeilToInt(MainMenu.Instance.Database.AttackLevels.Level(i) * character.damage / 100f);
                }
            }
            else if (gridslot.Upgrade == GridSlot.upgrade.Health)
            {
                for (int i = 0; i < unitLevel + 1; i++)
                {
                    upgradeAmount += Mathf.CeilToInt(MainMenu.Instance.Database.HealthLevels.Level(i) * character.lives / 100f);

                }
            }
            else if (gridslot.Upgrade == GridSlot.upgrade.Speed)
            {
                for (int i = 0; i < unitLevel + 1; i++)
                {
                    upgradeAmount += Mathf.CeilToInt(MainMenu.Instance.Database.SpeedLevels.Level(i) * agent.speed / 100f);
                }
            }


            character.Upgrade(gridslot.Upgrade, upgradeAmount);

            Manager.Instance.AddCharacter(character, teamside.Player);



        }
        else if (Team == teamside.Enemy)
        {
            character.tag = setup.EnemyTag;
            character.attackTag = setup.AllyTag;
            character.gameObject.layer = setup.EnemyUnitLayer.LayerIndex;

            //Setup stats
            character.damage = gridslot.damage;
            character.lives = gridslot.lives;

            //Setup projectiles
            archer arch = character.GetComponent<archer>();
            if (arch)
            {
                arch.TargetsLayer = setup.EnemyTargetLayer;
            }

            // Enemy units set the damage layer only on the area held by their archer component;
            // units without one keep their area's layer.
            DamageArea area = arch ? arch.DamageArea : null;
            if (area)
            {
                area.gameObject.layer = setup.EnemyDamageLayer.LayerIndex;
            }

            Manager.Instance.AddCharacter(character, teamside.Enemy);
        }

        // Only the first unit configured on a grid whose formation has a flag gets the flag prefab
        // attached to it.
        if (!flagSpawned && _gridData.Flag)
        {
            flagSpawned = true;
            Flag flag = Instantiate(Manager.Instance.GameSetup.Database.FlagPrefab);
            flag.Setup(_gridData.Flag, character);
        }
    }



    /// <summary>
    /// Tints characters once per distinct texture: the first character with a texture builds its
    /// material through Character.ColorIt and caches it, and later ones are assigned the cached
    /// material. Characters with no renderer or a non-positive threshold are left as they are.
    /// </summary>
    public void ColorIt(Character character, GridSlot slot)
    {
        if (!character.Renderer)
        {
            return;
        }

        if (character.SkinColors.Threshold <= 0f)
        {
            return;
        }

        Material mat = null;

        if (_colorPair.TryGetValue(character.Renderer.material.mainTexture, out mat))
        {
            character.Renderer.material = mat;
        }
        else
        {
            Texture texture = character.Renderer.material.mainTexture;
            _colorPair.Add(texture, null);
            Material coloredMaterial = character.ColorIt();

            _colorPair[texture] = coloredMaterial;
        }
    }

    /// <summary>
    /// Editor gizmos: blue spheres at the spawn points, a red sphere midway between the first and
    /// last, and yellow lines for the x and z offsets from that midpoint to each end. Needs at
    /// least one spawn point.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        for (int i = 0; i < SpawnPoints.Length; i++)
        {
            if (SpawnPoints[i])
            {
                Gizmos.DrawSphere(SpawnPoints[i].position, 0.5f);
            }
        }

        Vector3 middleFirst = SpawnPoints[0].position;
        Vector3 middleLast = SpawnPoints[SpawnPoints.Length - 1].position;
        Vector3 middle = Vector3.Lerp(middleFirst, middleLast, 0.5f);

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(middle, 0.5f);

        Gizmos.color = Color.yellow;

        Vector3 deltaZ = middleFirst;
        deltaZ.z = middle.z;
        Gizmos.DrawLine(deltaZ, middle);

        deltaZ = middleLast;
        deltaZ.z = middle.z;
        Gizmos.DrawLine(deltaZ, middle);

        Vector3 deltaX = middleFirst;
        deltaX.x = middle.x;
        Gizmos.DrawLine(deltaX, middle);

        deltaX = middleLast;
        deltaX.x = middle.x;
        Gizmos.DrawLine(deltaX, middle);

    }

}
