/*
 * Keeps the player's progress and settings in one SaveData object and persists each field under
 * its own ES2 tag in a single file. Load runs once in Start. For every tag it reads the stored
 * value or, when the tag is missing, writes a default, then widens the unit arrays, refreshes the
 * settings controls and fires OnDataChange. Save rewrites every tag and fires OnDataChange. Save
 * calls that arrive while Load runs are held back and replayed once at its end. The settings
 * methods turn slider values into mixer levels and save at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveManager : MonoBehaviour {

    [System.Serializable]
    public class SaveData {
        [SerializeField]
        private int _gold;
        [SerializeField]
        private int _level;
        [SerializeField]
        private int _playerLevel;
        [SerializeField]
        private int _playerExp;
        [SerializeField]
        private bool[] _units;
        [SerializeField]
        private int[] _upgrades;
        [SerializeField]
        private bool[] _specials;
        [SerializeField]
        private int _flag;
        [SerializeField]
        private float _musicVolume;
        [SerializeField]
        private float _sfxVolume;
        [SerializeField]
        private bool _displayBlood;
        [SerializeField]
        private bool _noFirstTime;
        /// <summary>
        /// Persisted as a long through ToBinary; a value never set is the default DateTime.
        /// </summary>
        [SerializeField]
        private System.DateTime _lastAd;
        [SerializeField]
        private bool _noAds;
        [SerializeField]
        private int _interstitialAdCounter;
        [SerializeField]
        private string _displayName = string.Empty;
        [SerializeField]
        private int _multiplayerXP;
        [SerializeField]
        private int _wins;
        [SerializeField]
        private int _losses;
        [SerializeField]
        private int _region;
        [SerializeField]
        private Color _teamColor;
        [SerializeField]
        private System.Collections.Generic.List<int> _finishedTutorials = new System.Collections.Generic.List<int>();
        [SerializeField]
        private bool _zoomGrid;

        public int Gold {
            get { return _gold; }
            set { _gold = value; }
        }
        public int Level {
            get { return _level; }
            set { _level = value; }
        }
        public int PlayerLevel {
            get { return _playerLevel; }
            set { _playerLevel = value; }
        }
        public int PlayerExp {
            get { return _playerExp; }
            set { _playerExp = value; }
        }
        public bool[] Units {
            get { return _units; }
            set { _units = value; }
        }
        public int[] Upgrades {
            get { return _upgrades; }
            set { _upgrades = value; }
        }
        public bool[] Specials {
            get { return _specials; }
            set { _specials = value; }
        }
        public int Flag {
            get { return _flag; }
            set { _flag = value; }
        }
        public float MusicVolume {
            get { return _musicVolume; }
            set { _musicVolume = value; }
        }
        public float SfxVolume {
            get { return _sfxVolume; }
            set { _sfxVolume = value; }
        }
        public bool DisplayBlood {
            get { return _displayBlood; }
            set { _displayBlood = value; }
        }
        public bool NoFirstTime {
            get {return _noFirstTime; }
            set { _noFirstTime = value;}
        }
        public System.DateTime LastAd {
            get { return _lastAd; }
            set { _lastAd = value; }
        }
        public bool NoAds {
            get { return _noAds; }
            set { _noAds  = value; }
        }
        public int InterstitialAdCounter {
            get { return _interstitialAdCounter; }
            set { _interstitialAdCounter = value; }
        }

        public string DisplayName {
            get { return _displayName; }
            set { _displayName = value; }
        }
        public int MultiplayerXP {
            get { return _multiplayerXP; }
            set { _multiplayerXP = value; }
        }

        public int Wins {
            get { return _wins; }
            set { _wins = value; }
        }
        public int Losses {
            get { return _losses; }
            set { _losses = value; }
        }

        public int Region {
            get { return _region; }
            set { _region = value; }
        }
        public Color TeamColor {
            get { return _teamColor; }
            set { _teamColor = value; }
        }

        /// <summary>
        /// Returns a list of tutorials ids.
        /// </summary>
        /// <value>The finished tutorials.</value>
        public System.Collections.Generic.List<int> FinishedTutorials {
            get { return _finishedTutorials; }
            set { _finishedTutorials = value; }
        }

        public bool ZoomGrid {
            get { return _zoomGrid; }
            set { _zoomGrid = value; }
        }
    }

    private static SaveManager _instance;
    [SerializeField]
    private GameSetup _gameSetup;

    [SerializeField] [Header ("Settings")]
    private Slider _musicSlider;
    [SerializeField]
    private Text _musicText;
    [SerializeField]
    private Slider _sfxSlider;
    [SerializeField]
    private Text _sfxText;
    [SerializeField]
    private RandomSfx _sfxTest;

    [SerializeField]
    private Toggle _zoomGrid;

    /// <summary>
    /// Created with field defaults so Data is non-null before Load runs; Load then overwrites its
    /// fields one by one.
    /// </summary>
    private SaveData _data = new SaveData();

    public delegate void d_saveEvent();
    /// <summary>
    /// Raised after each Save that actually writes and at the end of Load.
    /// </summary>
    public d_saveEvent OnDataChange;
    /// <summary>
    /// _loading is true only while Load runs, and _savePending records that Save was requested in
    /// the meantime.
    /// </summary>
    private bool _loading;
    private bool _savePending;
    
    public static SaveManager Instance {
        get {
            return _instance;
        }
    }
    public SaveData Data {
        get {
            return _data;
        }
    }

    /// <summary>
    /// Selects what GetData returns; Units stands for the count of owned units, not the array.
    /// </summary>
    public enum DataSet {
        Gold,
        Level,
        Units,
    }

    /// <summary>
    /// All entries live in this one file, addressed as the file name plus "?tag=" plus a tag name,
    /// for example "banana.dat?tag=Gold".
    /// </summary>
    public const string _savePath = "banana.dat";
    const string _goldPath = "Gold";
    const string _levelPath = "Level";
    const string _unitsPath = "Units";
    const string _upgradesPath = "Upgrades";
    const string _specialsPath = "Specials";
    const string _flagPath = "Flag";
    const string _musicPath = "Music";
    const string _sfxPath = "Sfx";
    const string _firstTimePath = "FirstTime";
    const string _lastAdPath = "LastAd";
    const string _noAdsPath = "NoAds";
    const string _interstitialAdCounterPath = "InterstitialAdCounter";
    const string _displayNamePath = "DisplayName";
    const string _multiplayerXPPath = "MultiplayerXP";
    const string _winsPath = "Wins";
    const string _lossesPath = "Losses";
    const string _regionPath = "Region";
    const string _teamColorPath = "TeamColor";
    const string _tutorialsPath = "Tutorials";
    const string _gridZoomPath = "GridZoom";

    /// <summary>
    /// The instance is published in Awake while Load waits for Start, by which time every scene
    /// object's Awake has run, so singletons assigned in Awake are in place before Load reads
    /// MainMenu.Instance.
    /// </summary>
    void Awake () {
        _instance = this;
    }

    void Start () {
        Load();
	}

    void Load () {
        _loading = true;
        // Writes an init tag when the file is absent, so the file exists before the per-tag checks
        // below.
        if(!ES2.Exists(_savePath)) {
            ES2.Save(true, _savePath + "?tag=init");
        }
        if(ES2.Exists(_savePath + "?tag="+_goldPath)) {
            _data.Gold = ES2.Load<int>(_savePath + "?tag="+_goldPath);
        } else {
            // A missing gold tag means a new save, which starts at 0, or at 1,000,000 when the
            // setup asks for infinite money. Later loads read the stored value and ignore that
            // setting.
            if (MainMenu.Instance.Setup.InfiniteMoney) { _data.Gold = 1000000; }
            ES2.Save(_data.Gold,_savePath + "?tag="+_goldPath);
        }
        if(ES2.Exists(_savePath + "?tag="+_levelPath)) {
            _data.Level =  ES2.Load<int>(_savePath + "?tag="+_levelPath);
        } else {
            ES2.Save(_data.Level,_savePath + "?tag="+_levelPath);
        }
        if(ES2.Exists(_savePath + "?tag="+_unitsPath)) {
            _data.Units = ES2.LoadArray<bool>(_savePath + "?tag="+_unitsPath);
        } else {
            // New saves get one flag per database unit with the first UnlockedAtStart set, so 10
            // units with 3 unlocked leaves indices 0 to 2 owned.
            _data.Units = new bool[_gameSetup.Database.Units.Length];
            for(int i = 0; i < _gameSetup.Database.UnlockedAtStart; i++) {
                _data.Units[i] = true;
            }
            ES2.Save(_data.Units,_savePath + "?tag="+_unitsPath);
        }
        if(ES2.Exists(_savePath + "?tag="+_upgradesPath)) {
            _data.Upgrades = ES2.LoadArray<int>(_savePath + "?tag="+_upgradesPath);
        } else {
            // Upgrade levels start at 0 for each unit and are indexed like Units.
            _data.Upgrades = new int[_gameSetup.Database.Units.Length];
            ES2.Save(_data.Upgrades,_savePath + "?tag="+_upgradesPath);
        }
        if(ES2.Exists(_savePath + "?tag="+_specialsPath)) {
            _data.Specials = ES2.LoadArray<bool>(_savePath + "?tag="+_specialsPath);
        } else {
            _data.Specials = new bool[_gameSetup.Database.Specials.Length];
            ES2.Save(_data.Specials,_savePath + "?tag="+_specialsPath);
        }
        if(ES2.Exists(_savePath + "?tag="+_flagPath)) {
            _data.Flag = ES2.Load<int>(_savePath + "?tag="+_flagPath);
        } else {
            // The default flag goes through MainMenu.SetFlag, and whatever _data.Flag holds
            // afterwards is what gets written.
            MainMenu.Instance.SetFlag(_gameSetup.Database.DefaultFlag);
            ES2.Save(_data.Flag,_savePath + "?tag="+_flagPath);
        }
        // Volumes and the first-time flag get no default entry; when missing they stay at 0 and
        // false.
        if(ES2.Exists(_savePath + "?tag="+_musicPath)) {
            _data.MusicVolume = ES2.Load<float>(_savePath + "?tag="+_musicPath);
        }
        if(ES2.Exists(_savePath + "?tag="+_sfxPath)) {
            _data.SfxVolume = ES2.Load<float>(_savePath + "?tag="+_sfxPath);
        }
        if(ES2.Exists(_savePath + "?tag="+_firstTimePath)) {
            _data.NoFirstTime = ES2.Load<bool>(_savePath + "?tag="+_firstTimePath);
        }
        if(ES2.Exists(_savePath + "?tag="+_lastAdPath)) {
            // The DateTime is stored as the long from ToBinary and rebuilt with FromBinary, which
            // keeps its Kind along with the ticks.
            long binaryDate = ES2.Load<long>(_savePath + "?tag="+_lastAdPath);
            print("Long date: " + binaryDate);
            _data.LastAd = System.DateTime.FromBinary(binaryDate);
            print("Last ad: " + _data.LastAd);
        } else {
            ES2.Save(_data.LastAd.ToBinary(),_savePath + "?tag="+_lastAdPath);
        }
        if(ES2.Exists(_savePath + "?tag="+_noAdsPath)) {
            _data.NoAds = ES2.Load<bool>(_savePath + "?tag="+_noAdsPath);
        } else {
            _data.NoAds = false;
            ES2.Save(_data.NoAds,_savePath + "?tag="+_noAdsPath);
        }
        if(ES2.Exists(_savePath + "?tag="+_interstitialAdCounterPath)) {
            _data.InterstitialAdCounter = ES2.Load<int>(_savePath + "?tag="+_interstitialAdCounterPath);
        } else {
            _data.InterstitialAdCounter = 0;
            ES2.Save(_data.InterstitialAdCounter,_savePath + "?tag="+_interstitialAdCounterPath);
        }
        if (ES2.Exists(_savePath + "?tag=" + _displayNamePath)) {
            _data.DisplayName = ES2.Load<string>(_savePath + "?tag=" + _displayNamePath);
        } else {
            _data.DisplayName = string.Empty;
            ES2.Save(_data.DisplayName, _savePath + "?tag=" + _displayNamePath);
        }
        if (ES2.Exists(_savePath + "?tag=" + _multiplayerXPPath)) {
            _data.MultiplayerXP = ES2.Load<int>(_savePath + "?tag=" + _multiplayerXPPath);
        } else {
            _data.MultiplayerXP = 0;
            ES2.Save(_data.MultiplayerXP, _savePath + "?tag=" + _multiplayerXPPath);
        }
        if (ES2.Exists(_savePath + "?tag=" + _winsPath)) {
            _data.Wins = ES2.Load<int>(_savePath + "?tag=" + _winsPath);
        } else {
            _data.Wins = 0;
            ES2.Save(_data.Wins, _savePath + "?tag=" + _winsPath);
        }
        if (ES2.Exists(_savePath + "?tag=" + _lossesPath)) {
            _data.Losses = ES2.Load<int>(_savePath + "?tag=" + _lossesPath);
        } else {
            _data.Losses = 0;
            ES2.Save(_data.Losses, _savePath + "?tag=" + _lossesPath);
        }
        if (ES2.Exists(_savePath + "?tag=" + _regionPath)) {
            _data.Region = ES2.Load<int>(_savePath + "?tag=" + _regionPath);
        } else {
            // Without a stored region, the none region code is kept as its int value.
            _data.Region = (int)CloudRegionCode.none;
            ES2.Save(_data.Region, _savePath + "?tag=" + _regionPath);
        }
        if (ES2.Exists(_savePath + "?tag=" + _teamColorPath)) {
            _data.TeamColor = ES2.Load<Color>(_savePath + "?tag=" + _teamColorPath);
        } else {
            print("Setting default color");
            // New saves default the team colour to blue and, below, grid zoom to on.
            _data.TeamColor = Color.blue;
            ES2.Save(_data.TeamColor, _savePath + "?tag=" + _teamColorPath);
        }
        if (ES2.Exists(_savePath + "?tag=" + _tutorialsPath)) {
            _data.FinishedTutorials = ES2.LoadList<int>(_savePath + "?tag=" + _tutorialsPath);
        } else {
            _data.FinishedTutorials = new System.Collections.Generic.List<int>();
            ES2.Save(_data.FinishedTutorials, _savePath + "?tag=" + _tutorialsPath);
        }
        if (ES2.Exists(_savePath + "?tag=" + _gridZoomPath)) {
            print("Zoom already set: " + (ES2.Load<bool>(_savePath + "?tag=" + _gridZoomPath)));
            _data.ZoomGrid = ES2.Load<bool>(_savePath + "?tag=" + _gridZoomPath);
        } else {
            _data.ZoomGrid = true;
            ES2.Save(_data.ZoomGrid, _savePath + "?tag=" + _gridZoomPath);
            print("Default zoom: " + _data.ZoomGrid);
        }
        _loading = false;
        if (_savePending) {
            Save();
        }
        // Arrays are widened after the pending save is replayed, so the grown arrays reach the
        // file only on a later Save.
        GrowUnitArrays();
        UpdateUI();
        if(OnDataChange != null) {
            OnDataChange();
        }
    }

    /// <summary>
    /// Extends Units and Upgrades when the database lists more units than the save holds, copying
    /// old entries and leaving new slots unowned at upgrade 0. For example, 8 saved units and 10 in
    /// the database leave indices 8 and 9 false and 0. It never shrinks anything, and it reads
    /// Upgrades at every old Units index, so Upgrades must be at least as long as Units.
    /// </summary>
    private void GrowUnitArrays() {
        if (MainMenu.Instance.Database.Units.Length > _data.Units.Length) {
            print ("Updating database");
            bool[] tempUnits = new bool[MainMenu.Instance.Database.Units.Length];
            int[] tempUpgrades = new int[MainMenu.Instance.Database.Units.Length];
            for (int i = 0; i < _data.Units.Length; i++) {
                tempUnits[i] = _data.Units[i];
                tempUpgrades[i] = _data.Upgrades[i];
            }
            _data.Units = tempUnits;
            _data.Upgrades = tempUpgrades;
        }
    }

    /// <summary>
    /// Rewrites every tracked tag in full even when only one value changed, then notifies
    /// listeners. NoFirstTime is not among these tags; SetFirstTime writes that one on its own.
    /// </summary>
    public void Save () {
        // During Load the request is only recorded, because writing now would put half-loaded
        // values over tags not yet read. Load replays a single Save once all tags are in.
        if (_loading) {
            _savePending = true;
            return;
        }

        ES2.Save(_data.Gold,_savePath + "?tag="+_goldPath);
        ES2.Save(_data.Level,_savePath + "?tag="+_levelPath);
        ES2.Save(_data.Units,_savePath + "?tag="+_unitsPath);
        ES2.Save(_data.Upgrades,_savePath + "?tag="+_upgradesPath);
        ES2.Save(_data.Specials,_savePath + "?tag="+_specialsPath);
        ES2.Save(_data.Flag,_savePath + "?tag="+_flagPath);
        ES2.Save(_data.MusicVolume,_savePath + "?tag="+_musicPath);
        ES2.Save(_data.SfxVolume,_savePath + "?tag="+_sfxPath);
        ES2.Save(_data.LastAd.ToBinary(),_savePath + "?tag="+_lastAdPath);
        ES2.Save(_data.NoAds,_savePath + "?tag="+_noAdsPath);
        ES2.Save(_data.InterstitialAdCounter,_savePath + "?tag="+_interstitialAdCounterPath);
        ES2.Save(_data.DisplayName, _savePath + "?tag=" + _displayNamePath);
        ES2.Save(_data.MultiplayerXP, _savePath + "?tag=" + _multiplayerXPPath);
        ES2.Save(_data.Wins, _savePath + "?tag=" + _winsPath);
        ES2.Save(_data.Losses, _savePath + "?tag=" + _lossesPath);
        ES2.Save(_data.Region, _savePath + "?tag=" + _regionPath);
        ES2.Save(_data.TeamColor, _savePath + "?tag=" + _teamColorPath);
        ES2.Save(_data.FinishedTutorials, _savePath + "?tag=" + _tutorialsPath);
        ES2.Save(_data.ZoomGrid, _savePath + "?tag=" + _gridZoomPath);
        if(OnDataChange != null) {
            OnDataChange();
        }
    }

    public void SetFirstTime() {
        ES2.Save(_data.NoFirstTime,_savePath + "?tag="+_firstTimePath);
    }

    /// <summary>
    /// Ids are kept unique, and the file is rewritten only when the list actually changes; removal
    /// below follows the same rule.
    /// </summary>
    public void AddFinishedTutorial(TutorialManager.Tutorial tutorial) {
        if(!_data.FinishedTutorials.Contains(tutorial.Id)) {
            _data.FinishedTutorials.Add(tutorial.Id);
            Save();
        }
    }

    public void RemoveFinishedTutorial(int id) {
        if (_data.FinishedTutorials.Contains(id)) {
            _data.FinishedTutorials.Remove(id);
            Save();
        }
    }

    public bool TutorialIsFinished(int id) {
        return _data.FinishedTutorials.Contains(id);
    }

    /// <summary>
    /// Gold and Level return the stored value, while Units returns how many units are owned, so
    /// [true, false, true] gives 2.
    /// </summary>
    public int GetData(DataSet type) {
        int data = 0;
        if(type == DataSet.Gold) {
            data = _data.Gold;
        } else if(type == DataSet.Level) {
            data = _data.Level;
        } else if (type == DataSet.Units) {
            int unlocked = 0;
            for (int i = 0; i < _data.Units.Length; i++) {
                if (_data.Units[i]) {
                    unlocked++;
                }
            }
            return unlocked;
        }
        return data;
    }

    /// <summary>
    /// Maps a 0-to-1 volume linearly onto -50 to 0 on the mixer parameter named by _musicPath, so
    /// 0.5 gives -25. The label shows the truncated percentage, so 0.757 shows 75.
    /// </summary>
    public void SetMusic(float volume) {
        _gameSetup.Mixer.SetFloat(_musicPath,-50 + (volume * 50));
        if (_musicText) _musicText.text = ((int)(volume * 100)).ToString();
        _data.MusicVolume = volume;
        Save();
    }
    public void SetSfx(float volume) {
        // Same mapping as music but on the "SFX" parameter, and each change plays a random test
        // clip, subject to RandomSfx's cooldown.
        _gameSetup.Mixer.SetFloat("SFX",-50 + (volume * 50));
        if (_sfxText) _sfxText.text = ((int)(volume * 100)).ToString();
        _data.SfxVolume = volume;
        Save();
        _sfxTest.Play();
    }
    /// <summary>
    /// Same as above, except that the test clip plays only when playtest is true.
    /// </summary>
    public void SetSfx(float volume, bool playtest) {
        _gameSetup.Mixer.SetFloat("SFX",-50 + (volume * 50));
        if (_sfxText) _sfxText.text = ((int)(volume * 100)).ToString();
        _data.SfxVolume = volume;
        Save();
        if (playtest)
            _sfxTest.Play();
    }
    
    public void SetGridZoom(bool enabled) {
        _data.ZoomGrid = enabled;
        Save();
    }

    /// <summary>
    /// Resets all the ui slides values. Useful for the moment that the player
    /// opens the options panel again.
    /// </summary>
    public void UpdateUI() {
        // Each control is optional and skipped when absent. Assigning a Slider's value or a
        // Toggle's isOn from code fires their change events in Unity UI, so any handlers hooked to
        // them also run here.
        if(_musicSlider) {
            _musicSlider.value = _data.MusicVolume;
        }
        if(_sfxSlider) {
            _sfxSlider.value = _data.SfxVolume;
        }
        if(_zoomGrid) {
            _zoomGrid.isOn = _data.ZoomGrid;
        }
    }
}
