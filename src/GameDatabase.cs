/*
 * Holds the game's static content as one Unity asset: levels, units, three upgrade price tables,
 * special items, flag sprites, in-app products and loading-screen text, each exposed through a
 * read-only property. The nested types describe the entries those arrays hold. MatchSetup carries
 * the settings of the next match through the static Match property, which belongs to the class
 * rather than any asset instance and so stays set across scene loads. OnValidate keeps every
 * unit's Id equal to its position in the units array.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameDatabase : ScriptableObject
{
    [SerializeField]
    private Flag _flagPrefab;
    [SerializeField]
    private LevelBananaData[] _levels;

    [Header("Units")]
    [SerializeField]
    private int _unlockedAtStart;
    [SerializeField]
    private GridSlot[] _units;

    [SerializeField]
    [Header("Upgrades")]
    private UpgradeGroup _healthLevels;
    [SerializeField]
    private UpgradeGroup _attackLevels;
    [SerializeField]
    private UpgradeGroup _speedLevels;

    [SerializeField]
    [Header("Specials")]
    private SpecialItem[] _specials;

    [SerializeField]
    [Header("Flags")]
    private int _defaultFlag;
    [SerializeField]
    private Sprite[] _flags;

    [Header("IAP")]
    [SerializeField]
    private IAPProduct[] _products;
    [SerializeField]
    private IAPProduct _noAdsIAP;

    [Header("Loading Screen")]
    [SerializeField]
    private string[] _loadingImages;
    [SerializeField]
    private string[] _loadingHints;

    [Header("Attributes")]
    [SerializeField]
    private StatsDisplayer.StatType[] _stats;

    /// <summary>
    /// Static, so Unity never saves it with the asset; it holds null until some caller assigns a
    /// setup.
    /// </summary>
    private static MatchSetup _match;
    public static MatchSetup Match
    {
        get { return _match; }
        set { _match = value; }
    }

    public LevelBananaData[] Levels
    {
        get { return _levels; }
    }

    public GridSlot[] Units
    {
        get { return _units; }
    }

    public int UnlockedAtStart
    {
        get { return _unlockedAtStart; }
    }

    public UpgradeGroup HealthLevels
    {
        get { return _healthLevels; }
    }

    public UpgradeGroup AttackLevels
    {
        get { return _attackLevels; }
    }

    public UpgradeGroup SpeedLevels
    {
        get { return _speedLevels; }
    }

    public SpecialItem[] Specials
    {
        get { return _specials; }
    }

    public Flag FlagPrefab
    {
        get
        {
            return _flagPrefab;
        }
    }

    public Sprite[] Flags
    {
        get { return _flags; }
    }

    public IAPProduct[] Products
    {
        get { return _products; }
    }

    /// <summary>
    /// Picks a random entry on every read, so two reads can differ. Random.Range with int arguments
    /// excludes the upper bound, so with 4 images the index is 0 to 3. The array needs at least one
    /// entry: an empty array gives index 0, and that lookup throws.
    /// </summary>
    public string GetLoadingImage
    {
        get { return _loadingImages[Random.Range(0, _loadingImages.Length)]; }
    }

    /// <summary>
    /// Uses the same selection as GetLoadingImage but draws separately, so the hint and the image
    /// are not paired.
    /// </summary>
    public string GetLoadingHint
    {
        get { return _loadingHints[Random.Range(0, _loadingHints.Length)]; }
    }

    public int DefaultFlag
    {
        get { return _defaultFlag; }
    }

    public StatsDisplayer.StatType[] Stats
    {
        get { return _stats; }
    }

    public IAPProduct NoAdsIAP
    {
        get { return _noAdsIAP; }
    }

    /// <summary>
    /// Unity calls this in the editor when the asset loads or a value changes in the inspector. It
    /// writes each unit asset's Id as its array index, so Ids are positions, not fixed keys: moving
    /// a unit from index 3 to index 0 changes its Id from 3 to 0. Every entry must be non-null.
    /// </summary>
    void OnValidate()
    {
        for (int i = 0; i < _units.Length; i++)
        {
            _units[i].Id = i;
        }
    }

    /// <summary>
    /// One upgrade track with three tiers, each pairing a level value with a gold value; Level and
    /// Gold look tiers up by number.
    /// </summary>
    [System.Serializable]
    public class UpgradeGroup
    {
        [SerializeField]
        private int _level1;
        [SerializeField]
        private int _gold1;
        [SerializeField]
        private int _level2;
        [SerializeField]
        private int _gold2;
        [SerializeField]
        private int _level3;
        [SerializeField]
        private int _gold3;

        public int Level1
        {
            get { return _level1; }
        }

        public int Level2
        {
            get { return _level2; }
        }
        public int Level3
        {
            get { return _level3; }
        }

        public int Gold1
        {
            get { return _gold1; }
        }

        public int Gold2
        {
            get { return _gold2; }
        }

        public int Gold3
        {
            get { return _gold3; }
        }

        /// <summary>
        /// Maps tier 1, 2 or 3 to its field and returns 0 for any other number. Level(2) gives the
        /// second level value, and Level(0) or Level(4) give 0 instead of throwing.
        /// </summary>
        public int Level(int level)
        {
            if (level == 1)
                return Level1;
            else if (level == 2)
                return Level2;
            else if (level == 3)
                return Level3;
            else
                return 0;
        }

        /// <summary>
        /// Uses the same tier mapping for prices: Gold(3) returns the third price, and any tier
        /// outside 1 to 3 gives 0.
        /// </summary>
        public int Gold(int level)
        {
            if (level == 1)
                return Gold1;
            else if (level == 2)
                return Gold2;
            else if (level == 3)
                return Gold3;
            else
                return 0;
        }
    }

    /// <summary>
    /// A shop entry that pairs a Special value with its display name, description, icon and gold
    /// price.
    /// </summary>
    [System.Serializable]
    public class SpecialItem
    {
        [SerializeField]
        private string _name;
        [TextArea]
        [SerializeField]
        private string _description;
        [SerializeField]
        private Sprite _icon;
        [SerializeField]
        private Special _special;
        [SerializeField]
        private int _gold;

        public Special Special
        {
            get { return _special; }
        }

        public int Gold
        {
            get { return _gold; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _description; }
        }

        public Sprite Icon
        {
            get { return _icon; }
        }
    }

    /// <summary>
    /// Store entry with a generic id, separate Apple and Google ids, a gold amount and an icon; the
    /// name has no public getter.
    /// </summary>
    [System.Serializable]
    public class IAPProduct
    {
        [SerializeField]
        private string _name;
        [SerializeField]
        private string _id;
        [SerializeField]
        private string _appleId;
        [SerializeField]
        private string _googleId;
        [SerializeField]
        private int _gold;
        [SerializeField]
        private Sprite _icon;

        public string Id
        {
            get { return _id; }
        }

        public string AppleId
        {
            get { return _appleId; }
        }

        public string GoogleId
        {
            get { return _googleId; }
        }

        public int Gold
        {
            get { return _gold; }
        }

        public Sprite Icon
        {
            get { return _icon; }
        }
    }

    /// <summary>
    /// Plain, non-serialized holder for one match's choices, reached through GameDatabase.Match.
    /// GridSlotButton reads CostLimit to cap the combined unit cost a formation may hold.
    /// </summary>
    public class MatchSetup
    {
        public int Level;
        public string Scene;
        public Special SpecialA;
        public Special SpecialB;
        public int CostLimit;
        public menuMode MenuMode;
        public bool UnitControlling;

        /// <summary>
        /// Scene names that RandomScene leaves out; adding an enum member here keeps it out of the
        /// random pool.
        /// </summary>
        private static LevelBananaData.sceneNames[] bannedMaps = new LevelBananaData.sceneNames[]
        {
           LevelBananaData.sceneNames.Beach,
        };
        /// <summary>
        /// Builds the candidate list from every name of the sceneNames enum, removes each banned
        /// name, then picks one at random. If the enum had five names and Beach were banned,
        /// Random.Range(0, 4) would choose among the other four. If every name were banned, the
        /// list would be empty and indexing it would throw.
        /// </summary>
        public static string RandomScene()
        {
            //Get a list of all enums
            string[] theEnums = System.Enum.GetNames(typeof(LevelBananaData.sceneNames));

            List<string> mapNames = new List<string>(theEnums);
            for (int i = 0; i < bannedMaps.Length; i++)
            {
                // Remove compares strings, so each banned value is turned into its name to match
                // the entries from GetNames. A name not in the list is ignored.
                mapNames.Remove(bannedMaps[i].ToString());
            }

            int index = Random.Range(0, mapNames.Count);

            //Get random enum from list.
            return mapNames[index];
        }

        /// <summary>
        /// Backed by int, so the members are 0 (Main) through 5 (Multiplayer) in declaration order;
        /// inserting a member shifts the numbers of every member after it.
        /// </summary>
        public enum menuMode : int
        {
            Main,
            Levels,
            NextLevel,
            RematchCustom,
            RematchLevel,
            Multiplayer,
        }
    }
}
