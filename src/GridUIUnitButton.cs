/*
 * Shows one unit slot in a list, with stats raised by the saved upgrade level, and makes that slot
 * GridUI's selected unit when chosen. Turning the toggle on and calling Select both end in Select,
 * while a pointer press asks the stats displayer to Hold.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GridUIUnitButton : MonoBehaviour,IPointerDownHandler
{
	//---------------------------------------------- PROPERTIES -------------------------------------------------------------

	//--------------------> Other ----------------//
	private GridSlot _unit;
	[SerializeField] private StatsDisplayer _stats;
	public Toggle toggle;

	//------------------------------------------- ACCESORS ------------------------------------------------------------------
	public GridSlot Unit
	{
		get { return _unit; }
	}

	//---------------------------------------------- METHODS ---------------------------------------------------------------
	//--------------------> Setup ----------------//
	void Awake()
	{
		// Builds the display only when a unit was already assigned; cloned buttons get theirs
		// through Setup(GridSlot).
		if(_unit)
		{
			Setup();
		}
	}

	public void Setup(GridSlot unit)
	{
		_unit = unit;
		Setup();
	}

	void Setup()
	{
		// Sums rounded-up percentage bonuses for levels 0 through the saved level, for the stat
		// matching the upgrade type; e.g. level 1, percents 10 and 5, damage 25:
		// ceil(2.5)+ceil(1.25)=5. Other types add 0.
		int level = SaveManager.Instance.Data.Upgrades[_unit.Id];
		int addStats = 0;
		if(_unit.Upgrade == GridSlot.upgrade.Attack)
		{
			for(int i = 0; i < level+1; i++)
			{
				int levelBonus = Mathf.CeilToInt(MainMenu.Instance.Database.AttackLevels.Level(i) / 100f * _unit.damage);
				addStats += levelBonus;
			}
		}
		else if(_unit.Upgrade == GridSlot.upgrade.Health)
		{
			for(int i = 0; i < level+1; i++)
			{
				int levelBonus = Mathf.CeilToInt(MainMenu.Instance.Database.HealthLevels.Level(i) / 100f * _unit.lives);
				addStats += levelBonus;
			}
		}
		else if(_unit.Upgrade == GridSlot.upgrade.Speed)
		{
			for(int i = 0; i < level+1; i++)
			{
				int levelBonus = Mathf.CeilToInt(MainMenu.Instance.Database.SpeedLevels.Level(i) / 100f * _unit.speed);
				addStats += levelBonus;
			}
		}
		_stats.Setup(_unit,0,addStats);
	}
	public void SetUnit(GridSlot unit)
	{
		_unit = unit;
		Setup();
	}

	public void Select()
	{
		GridUI.Instance.SelectedUnit = Unit;
		if(toggle != null)
		{
			// Setting isOn fires the toggle's change event, which calls Select again; the check
			// keeps that from repeating once the toggle is on.
			if(!toggle.isOn)
			{
				toggle.isOn = true;
			}
		}
	}

	//--------------------> Select Hold ----------------//
	public void OnPointerDown(PointerEventData eventData)
	{
		if(_stats)
		{
			_stats.Hold();
		}
	}

	public void OnToggleChanged(bool selected)
	{
		if(selected)
		{
			Select();
		}
	}
}
