/*
 * Drives the formation-building menu: it registers itself as the shared instance, builds unit and
 * special buttons from the database and save data, and keeps cost labels, sliders and zoom
 * animators in step with the player and enemy formations. Start subscribes the unit list to
 * save-data changes, so each change rebuilds the buttons. Three grids exist, the standard grid
 * plus team A and team B grids for custom matches, and the refresh and clear methods walk all of
 * them. The setup methods write level, cost limit and scene into GameDatabase.Match, and a start
 * method then sets up both formations and loads the loading screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class GridUI : MonoBehaviour
{

	//---------------------------------------------- PROPERTIES -------------------------------------------------------------

	// Singleton
	private static GridUI _instance;
	[SerializeField] private string _battleScene;
	[SerializeField] private GridFormation _playerFormation;
	[SerializeField] private GridFormation _enemyFormation;

	//-------------------> Selected Unit ----------------#
	private GridSlot _selectedUnit;
	/// <summary>
	/// Every displayer in this array is pointed at the new slot whenever SelectedUnit is assigned.
	/// </summary>
	[Header ("Selected Unit")]
	[SerializeField] private GridUIUnitButton[] _unitDisplayers;

	//-------------------> Other ----------------#
	[Header ("Other")]
	[SerializeField] private Sprite _emptySlot;
	[SerializeField] private Animator _animator;
	/// <summary>
	/// Animator parameter names; Awake turns each into an int hash in the matching field below, and
	/// the zoom methods and Update pass those hashes to the animators.
	/// </summary>
	const string _flip = "Flip";
	const string _leftUp = "ZoomLeftUp";
	const string _rightUp = "ZoomRightUp";
	const string _leftBottom = "ZoomLeftBottom";
	const string _rightBottom = "ZoomRightBottom";
	const string _zoomOutMode = "ZoomOutMode";
	int _flipHash;
	int _leftUpHash;
	int _rightUpHash;
	int _leftBottomHash;
	int _rightBottomHash;
	int _zoomOutModeHash;

	//-------------------> Grid slots ----------------#
	[SerializeField] private GridSlotButton[] _gridIcons;


	//-------------------> Units ----------------#
	[SerializeField] private GridUIUnitButton _unitButtonTemplate;
	/// <summary>
	/// Holds the standard and the custom-mode unit buttons together, so one rebuild destroys both
	/// kinds.
	/// </summary>
	List<GameObject> _createdUnits = new List<GameObject>();



	//-------------------> Specials ----------------#
	[SerializeField] private SpecialShopButton _specialButtonTemplate;
	List<GameObject> _createdSpecials = new List<GameObject>();



	//-------------------> Grid cost ----------------#
	[SerializeField] private Slider _costSlider;
	[SerializeField] private Text _costText;


	//-------------------> Custom Mode ----------------#
	[Header ("Custom Mode")]
	[SerializeField] private Animator _teamAAnimator;
	[SerializeField] private Animator _teamBAnimator;
	[SerializeField] private GridSlotButton[] _gridIconsA;
	[SerializeField] private GridSlotButton[] _gridIconsB;
	[SerializeField] private GridUIUnitButton _customUnitButtonTemplate;
	[SerializeField] private Slider _teamACostSlider;
	[SerializeField] private Text _teamACostText;
	[SerializeField] private Slider _teamBCostSlider;
	[SerializeField] private Text _teamBCostText;
	/// <summary>
	/// Stays "Desert" until SetSceneCustom changes it; SetupCustom copies it into
	/// GameDatabase.Match.Scene.
	/// </summary>
	string _customScene = "Desert";
	[SerializeField][Header ("Multiplayer")] private Slider _multiplayerCostSlider;
	[SerializeField] private Text _multiplayerCostText;
	[SerializeField] private Text _customSceneText;
	[SerializeField] private Animator _gridWarning;

	//-------------------> Tutorial ----------------#
	[SerializeField][Header ("Tutorial")] private int _tutorialId;
	[SerializeField] private int _stepNumber;
	[SerializeField] private TutorialManager.Tutorial.TargetType _tutorialStep;
	/// <summary>
	/// Keeps the tutorial step from being inserted again when the unit list is rebuilt.
	/// </summary>
	bool _tutorialAdded = false;

	//------------------------------------------- ACCESORS ------------------------------------------------------------------
	public static GridUI Instance
	{
		get { return _instance; }
	}
	public GridSlot SelectedUnit
	{
		get { return _selectedUnit; }
		// Assigning pushes the slot to each displayer; a null displayer array is skipped.
		set
		{
			_selectedUnit = value;
			if(_unitDisplayers != null)
			{
				for(int i = 0; i < _unitDisplayers.Length; i++)
				{
					_unitDisplayers[i].SetUnit(_selectedUnit);	
				}	
			}
		}
	}
	public Sprite EmptySlot
	{
		get { return _emptySlot; }
	}
	public GridFormation PlayerFormation
	{
		get { return _playerFormation; }
	}
	public GridFormation EnemyFormation
	{
		get { return _enemyFormation; }
	}

	// Custom mode
	public GridSlotButton[] GridIconsA
	{
		get { return _gridIconsA; }
	}
	public GridSlotButton[] GridIconsB
	{
		get { return _gridIconsB; }
	}
	public GridSlotButton[] GridIcons
	{
		get { return _gridIcons; }
	}
	/// <summary>
	/// Decides whether the standard list or the custom list selects its first button during a
	/// rebuild.
	/// </summary>
	public bool IsCustomMatchOpen
	{
		get;set;
	}

	//---------------------------------------------- METHODS ---------------------------------------------------------------
	//Awake
	void Awake()
	{
		// Set in Awake so that other scripts' Start methods and later callers can reach it; a
		// second GridUI would replace it.
		_instance = this;

		// The loop bound comes from GridIcons alone, so GridIconsA and GridIconsB need at least as
		// many entries or indexing throws; each slot's Index equals its array position.
		for(int i = 0; i < GridIcons.Length; i++)
		{
			GridIcons[i].Index = i;
			GridIconsA[i].Index = i;
			GridIconsB[i].Index = i;
		}

		_flipHash = Animator.StringToHash(_flip);
		_leftUpHash = Animator.StringToHash(_leftUp);
		_rightUpHash = Animator.StringToHash(_rightUp);
		_leftBottomHash = Animator.StringToHash(_leftBottom);
		_rightBottomHash = Animator.StringToHash(_rightBottom);
		_zoomOutModeHash = Animator.StringToHash(_zoomOutMode);
	}
	void Start()
	{

		//-------------------> Available units ----------------#
		SaveManager.Instance.OnDataChange += RefreshUnitsList;
		// Called once directly because the subscription only fires on later data changes.
		RefreshUnitsList();
	}

	//-------------------> UNITS ----------------#
	void RefreshUnitsList()
	{
		// A data change always rebuilds category 0, whatever category was showing.
		RefreshUnitListByCategory(0);
	}
	/// <summary>
	/// Destroys all earlier buttons, then clones templates for each database unit whose Category,
	/// cast to int, equals categoryIndex. data.Units and data.Specials are read with the same
	/// indexes as the database arrays, so they must be at least as long.
	/// </summary>
	public void RefreshUnitListByCategory(int categoryIndex)
	{
		//Destroy the created units
		for(int i = 0; i < _createdUnits.Count; i++)
		{
			Destroy(_createdUnits[i]);
		}
		// Cleared after destroying so the list holds only buttons from this rebuild.
		_createdUnits.Clear();

		//Destroy the created specials
		for(int i = 0; i < _createdSpecials.Count; i++)
		{
			Destroy(_createdSpecials[i]);
		}
		_createdSpecials.Clear();

		//Get references
		Transform group = _unitButtonTemplate.transform.parent;
		Transform group_custom = _customUnitButtonTemplate.transform.parent;
		Transform group_specials = _specialButtonTemplate.transform.parent;
		SaveManager.SaveData data = SaveManager.Instance.Data;

		List<GridUIUnitButton> inMatchList = new List<GridUIUnitButton>();
		List<GridUIUnitButton> customMatchList = new List<GridUIUnitButton>();

		//Create the units
		for(int i = 0; i < MainMenu.Instance.Database.Units.Length; i++)
		{
			if(((int)MainMenu.Instance.Database.Units[i].Category) != categoryIndex)
				continue;

			//In match units
			bool enable = data.Units[i];
			// Standard-match buttons exist only for units unlocked in the save data.
			if(enable)
			{
				GridUIUnitButton b = Instantiate(_unitButtonTemplate,group);
				b.Setup(MainMenu.Instance.Database.Units[i]);
				b.gameObject.SetActive(true);
				_createdUnits.Add(b.gameObject);
				inMatchList.Add(b);
				// Runs before sorting, so the auto-selected button is the first unlocked unit in
				// database order, not the cheapest.
				if(IsCustomMatchOpen == false && inMatchList.Count == 1)
					b.Select();

				// Database unit 0, when unlocked, is the tutorial target; the step is inserted at
				// _stepNumber once, and only while that tutorial is unfinished.
				if(i == 0 && !_tutorialAdded)
				{
					_tutorialAdded = true;

					if(!SaveManager.Instance.TutorialIsFinished(_tutorialId))
					{
						_tutorialStep.SetNewTarget(b.transform);
						TutorialManager.Instance.GetTutorialById(_tutorialId).AddStepAt(_tutorialStep,_stepNumber);
					}
				}

				// Later rebuilds re-point the stored step at the fresh button, because the old one
				// was destroyed.
				if(i == 0)
					_tutorialStep.SetNewTarget(b.transform);
			}

			//Custom mode
			bool enableCustom = true;
			// Every unit in the category gets a custom-mode button, unlocked or not.
			if(enableCustom)
			{
				GridUIUnitButton b = Instantiate(_customUnitButtonTemplate,group_custom);
				b.Setup(MainMenu.Instance.Database.Units[i]);
				b.gameObject.SetActive(true);
				_createdUnits.Add(b.gameObject);
				customMatchList.Add(b);
				if(IsCustomMatchOpen && customMatchList.Count == 1)
					b.Select();
			}
		}
		//Sort the lists by cost ascending
		inMatchList.Sort((GridUIUnitButton x, GridUIUnitButton y) => { return x.Unit.Cost.CompareTo(y.Unit.Cost); });
		// Moving each button to last sibling in sorted order reorders the parent by ascending
		// cost, e.g. costs 30, 10, 20 become 10, 20, 30; List.Sort is not stable, so equal costs
		// keep no set order.
		for(int i = 0; i < inMatchList.Count; i++)
		{
			inMatchList[i].transform.SetAsLastSibling();
		}

		customMatchList.Sort((GridUIUnitButton x, GridUIUnitButton y) => { return x.Unit.Cost.CompareTo(y.Unit.Cost); });
		for(int i = 0; i < customMatchList.Count; i++)
		{
			customMatchList[i].transform.SetAsLastSibling();
		}

		//Create the specials
		for(int i = 0; i < MainMenu.Instance.Database.Specials.Length; i++)
		{
			//Unlocked specials
			bool enable = data.Specials[i];
			if(enable)
			{
				SpecialShopButton b = Instantiate(_specialButtonTemplate,group_specials);
				b.Setup(MainMenu.Instance.Database.Specials[i],false, i);
				b.gameObject.SetActive(true);
				_createdSpecials.Add(b.gameObject);
			}
		}

		//Disable the templates
		_unitButtonTemplate.gameObject.SetActive(false);
		// Templates are hidden after cloning, which is why each clone is activated explicitly.
		_specialButtonTemplate.gameObject.SetActive(false);
		_customUnitButtonTemplate.gameObject.SetActive(false);
	}

	//-------------------> Zoom Grid ----------------#
	// Command: 0 - reset / 1 - Left up/ 2 - Right up / 3 - Left bottom / 4 - Right bottom
	public void ZoomGrid(int command)
	{
		// Fires Flip and clears all four corner flags first, so at most one is true; command 1 to
		// 4 sets one, while 0 or any other value leaves all false.
		_animator.SetTrigger(_flipHash);
		_animator.SetBool(_leftUpHash, false);
		_animator.SetBool(_rightUpHash, false);
		_animator.SetBool(_leftBottomHash, false);
		_animator.SetBool(_rightBottomHash, false);
		switch (command)
		{
			case 1:
				_animator.SetBool(_leftUpHash, true);
				break;
			case 2:
				_animator.SetBool(_rightUpHash, true);
				break;
			case 3:
				_animator.SetBool(_leftBottomHash, true);
				break;
			case 4:
				_animator.SetBool(_rightBottomHash, true);
				break;
		}
	}
	/// <summary>
	/// Same command scheme as ZoomGrid, applied to the team A animator.
	/// </summary>
	public void ZoomCustomGridA(int command)
	{
		_teamAAnimator.SetTrigger(_flipHash);
		_teamAAnimator.SetBool(_leftUpHash, false);
		_teamAAnimator.SetBool(_rightUpHash, false);
		_teamAAnimator.SetBool(_leftBottomHash, false);
		_teamAAnimator.SetBool(_rightBottomHash, false);
		switch (command)
		{
			case 1:
				_teamAAnimator.SetBool(_leftUpHash, true);
				break;
			case 2:
				_teamAAnimator.SetBool(_rightUpHash, true);
				break;
			case 3:
				_teamAAnimator.SetBool(_leftBottomHash, true);
				break;
			case 4:
				_teamAAnimator.SetBool(_rightBottomHash, true);
				break;
		}
	}
	/// <summary>
	/// Same command scheme as ZoomGrid, applied to the team B animator.
	/// </summary>
	public void ZoomCustomGridB(int command)
	{
		_teamBAnimator.SetTrigger(_flipHash);
		_teamBAnimator.SetBool(_leftUpHash, false);
		_teamBAnimator.SetBool(_rightUpHash, false);
		_teamBAnimator.SetBool(_leftBottomHash, false);
		_teamBAnimator.SetBool(_rightBottomHash, false);
		switch (command)
		{
			case 1:
				_teamBAnimator.SetBool(_leftUpHash, true);
				break;
			case 2:
				_teamBAnimator.SetBool(_rightUpHash, true);
				break;
			case 3:
				_teamBAnimator.SetBool(_leftBottomHash, true);
				break;
			case 4:
				_teamBAnimator.SetBool(_rightBottomHash, true);
				break;
		}
	}

	//--------------------> Grid cost ----------------//
	/// <summary>
	/// Refresh the ui grid cost texts and sliders.
	/// </summary>
	public void Refresh()
	{
		int costLimit = GameDatabase.Match.CostLimit;
		int currentCost = PlayerFormation.TotalCost;
		// Unity objects test false when unassigned, so widgets a scene lacks are skipped; e.g.
		// cost 45 with limit 100 shows "45/100" and a slider at 0.45.
		if (_costText)
		{
			_costText.text = currentCost + "/" + costLimit;
		}
		if (_costSlider)
		{
			_costSlider.value = (float)currentCost / (float)costLimit;
		}
		if(_multiplayerCostText)
		{
			_multiplayerCostText.text = currentCost + "/" + costLimit;
		}
		if(_multiplayerCostSlider)
		{
			_multiplayerCostSlider.value = (float)currentCost / (float)costLimit;
		}

		//Custom Mode
		float combinedCost = PlayerFormation.TotalCost + EnemyFormation.TotalCost;

		//Team A
		if(_teamACostText)
		{
			_teamACostText.text = currentCost.ToString();
		}
		if(_teamACostSlider)
		{
			// Each team's share of the combined cost, e.g. 30 and 10 give 0.75 and 0.25; with both
			// at zero, 0/0 is NaN and is shown as 0.
			float value = currentCost / combinedCost;
			if(float.IsNaN(value))
			{
				value = 0;
			}
			_teamACostSlider.value = value;
		}

		//Team B
		int enemyCost = EnemyFormation.TotalCost;
		if(_teamBCostText)
		{
			_teamBCostText.text = enemyCost.ToString();
		}
		if(_teamBCostSlider)
		{
			float value = enemyCost / combinedCost;
			if(float.IsNaN(value))
			{
				value = 0;
			}
			_teamBCostSlider.value = value;
		}
	}
	/// <summary>
	/// Redraws the slots of all three grids.
	/// </summary>
	public void RefreshSlots()
	{
		for(int i = 0; i < GridIcons.Length; i++)
		{
			GridIcons[i].Refresh();
		}
		for(int i = 0; i < GridIconsA.Length; i++)
		{
			GridIconsA[i].Refresh();
		}
		for(int i = 0; i < GridIconsB.Length; i++)
		{
			GridIconsB[i].Refresh();
		}
	}
	/// <summary>
	/// ClearA and ClearB each call Refresh too, so Refresh runs three times here.
	/// </summary>
	public void Clear()
	{
		for(int i = 0; i < GridIcons.Length; i++)
		{
			GridIcons[i].Clear();
		}
		ClearA();
		ClearB();

		Instance.Refresh();
	}
	/// <summary>
	/// Only the standard grid's slots are told to clear their player content.
	/// </summary>
	public void ClearPlayer()
	{
		for(int i = 0; i < GridIcons.Length; i++)
		{
			GridIcons[i].ClearPlayer();
		}
		Instance.Refresh();
	}
	public void ClearA()
	{
		for(int i = 0; i < GridIconsA.Length; i++)
		{
			GridIconsA[i].Clear();
		}

		Instance.Refresh();
	}
	public void ClearB()
	{
		for(int i = 0; i < GridIconsB.Length; i++)
		{
			GridIconsB[i].Clear();
		}

		Instance.Refresh();	
	}

	//--------------------> Standard Match ----------------//
	public void SetupCustom(bool clear)
	{
		// With clear set, both formations and all three grids are emptied first; then level -1, a
		// cost limit of 100000 and the stored custom scene are written to the match.
		if(clear)
		{
			Instance.PlayerFormation.Clear();
			Instance.EnemyFormation.Clear();
			Instance.Clear();
		}
		GameDatabase.Match.Level = -1;
		GameDatabase.Match.CostLimit = 100000;
		GameDatabase.Match.Scene = _customScene;
		Refresh();
	}
	public void SetupMultiplayer(bool clear)
	{
		if(clear)
		{
			Instance.PlayerFormation.Clear();
			Instance.EnemyFormation.Clear();
			Instance.Clear();
		}
		// Multiplayer uses level -2, the cost limit from PhotonManager and a randomly picked
		// scene.
		GameDatabase.Match.Level = -2;
		GameDatabase.Match.CostLimit = PhotonManager.Instance.GetCostLimit();
		SetSceneCustom("Random");
		Refresh();
	}
	public void SetSceneCustom(string scene)
	{
		// "Random" is replaced by GameDatabase.MatchSetup.RandomScene(); any other name is stored
		// as given, and both the label and the match scene are updated.
		if(scene == "Random")
		{
			scene = GameDatabase.MatchSetup.RandomScene();
		}
		_customScene = scene;
		_customSceneText.text = _customScene;
		GameDatabase.Match.Scene = _customScene;
	}
	/// <summary>
	/// Both formations need a total cost of at least 1, otherwise the warning animator (if set)
	/// shows and nothing loads; the player flag comes from the saved flag index, and
	/// "LoadingScreen" is loaded rather than the match scene itself.
	/// </summary>
	public void StartBattle()
	{
		//Asegura un minimo de unidades
		if(_playerFormation.TotalCost < 1 || EnemyFormation.TotalCost < 1)
		{
			if(_gridWarning)
			{
				_gridWarning.SetTrigger("Show");
			}
			return;
		}

		//Configura las formaciones
		_playerFormation.Flag = MainMenu.Instance.Database.Flags[SaveManager.Instance.Data.Flag];
		_playerFormation.Setup();
		EnemyFormation.Setup();

		GameDatabase.Match.UnitControlling = true;
	
		//Carga la batalla
		SceneManager.LoadScene("LoadingScreen");
	}	
	/// <summary>
	/// Like StartBattle, but the enemy also gets a flag; Random.Range with int bounds excludes the
	/// maximum, so the index always falls inside Flags.
	/// </summary>
	public void StartCustomBattle()
	{
		//Asegura un minimo de unidades
		if(_playerFormation.TotalCost < 1 || EnemyFormation.TotalCost < 1)
		{
			if(_gridWarning)
			{
				_gridWarning.SetTrigger("Show");
			}

			return;
		}

		//Configura las formaciones
		_playerFormation.Flag = MainMenu.Instance.Database.Flags[SaveManager.Instance.Data.Flag];
		EnemyFormation.Flag = MainMenu.Instance.Database.Flags[Random.Range(0,MainMenu.Instance.Database.Flags.Length)];

		_playerFormation.Setup();
		EnemyFormation.Setup();

		GameDatabase.Match.UnitControlling = true;

		//Carga la batalla
		print("Loading scene: " + GameDatabase.Match.Scene);
		SceneManager.LoadScene("LoadingScreen");
	}
	/// <summary>
	/// Unlike the other start methods, no minimum-cost check is made before loading.
	/// </summary>
	public void StartMultiplayer()
	{
		//Configura las formaciones
		_playerFormation.Flag = MainMenu.Instance.Database.Flags[SaveManager.Instance.Data.Flag];

		_playerFormation.Setup();
		EnemyFormation.Setup();

		GameDatabase.Match.UnitControlling = true;

		//Carga la batalla
		SceneManager.LoadScene("LoadingScreen");

	}

	//--------------------> Update ----------------//
	void Update()
	{
		// Checked every frame, so changing the saved ZoomGrid setting reaches all three animators
		// without a reload.
		bool staticGrid = !SaveManager.Instance.Data.ZoomGrid;
		_animator.SetBool(_zoomOutModeHash, staticGrid);
		_teamAAnimator.SetBool(_zoomOutModeHash, staticGrid);
		_teamBAnimator.SetBool(_zoomOutModeHash, staticGrid);
	}
}
