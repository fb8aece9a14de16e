/*
 * Drives one level-select button. Setup styles it as locked, next or beaten by comparing its level
 * with the player's current level, and records the cost limit and scene. Press then loads that
 * level into the match settings and the grid. It copies the level's enemy formation and flag,
 * counts enemies by name for the menu, sets the level title and refreshes the grid.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelButton : MonoBehaviour {

    private Button _button;

    [SerializeField]
    private Text _numberText;
    
    private int _levelId;
    public int LevelId
    {
        get { return _levelId; }
        set { _levelId = value; }
    }

    private int _costLimit;

    private string _scene;

    [SerializeField]
    private GameObject _beatenIndicator;

    [SerializeField]
    private GameObject _lockIcon;

    /// <summary>
    /// Setup must run before Press, since it supplies the id, cost limit and scene that Press
    /// writes into the match. Ids are 0-based and shown from 1, so id 0 reads "1".
    /// </summary>
    public void Setup(int id, int currentLevel,int limit, string scene)
    {
        _button = GetComponent<Button>();
        _levelId = id;
        _numberText.text = (_levelId + 1).ToString();
        _scene = scene;

        // If the current level equals this id, this is the next level to play. If it is higher,
        // the level is beaten; if it is lower, the level is locked.
        if(currentLevel == id)
        {
            _button.image.sprite = MainMenu.Instance.NextLevelIcon;
            _button.interactable = true;
            _beatenIndicator.SetActive(false);
            _lockIcon.SetActive(false);
            _numberText.gameObject.SetActive(true);
            _costLimit = limit;
        }
        else if(currentLevel < id)
        {
            // A locked button stores no cost limit, but it is also not interactable.
            _button.image.sprite = MainMenu.Instance.LockedLevelIcon;
            _button.interactable = false;
            _beatenIndicator.SetActive(false);
            _lockIcon.SetActive(true);
            _numberText.gameObject.SetActive(false);
        }
        else if (currentLevel > id)
        {
            _button.image.sprite = MainMenu.Instance.UnlockedLevelIcon;
            _button.interactable = true;
            _beatenIndicator.SetActive(true);
            _lockIcon.SetActive(false);
            _numberText.gameObject.SetActive(true);
            _costLimit = limit;
        }
    }

    public void Press()
    {
        // The grid and both formations are cleared before loading, so only this level's units are
        // shown.
        GridUI.Instance.Clear();
        GameDatabase.Match.Level = _levelId;
        GameDatabase.Match.CostLimit = _costLimit;
        GameDatabase.Match.Scene = _scene;
        GridUI.Instance.PlayerFormation.Clear();
        GridUI.Instance.EnemyFormation.Clear();

        //Load level data into enemy formation
        LevelBananaData levelData = MainMenu.Instance.Database.Levels[_levelId];
        GridFormationData formation = levelData.GridFormation;
        // Copies the level's slots index for index, over the level's slot count.
        for (int i = 0; i < formation.Slots.Length; i++)
        {
            GridUI.Instance.EnemyFormation.Slots[i] = formation.Slots[i];
        }
        GridUI.Instance.EnemyFormation.Flag = levelData.Flag;

        //Update enemy names
        Dictionary<string, int> dictionary = new Dictionary<string, int>();
        // Counts enemies per unit name and skips empty slots. For example, two Archer slots and
        // one Knight slot give Archer 2 and Knight 1.
        for (int i = 0; i < GridUI.Instance.EnemyFormation.Slots.Length; i++)
        {
            if(GridUI.Instance.EnemyFormation.Slots[i])
            { 
                string unitName = GridUI.Instance.EnemyFormation.Slots[i].Name;
                if (dictionary.ContainsKey(unitName))
                {
                    dictionary[unitName]++;
                }
                else
                {
                    dictionary.Add(unitName, 1);
                }
            }
        }

        MainMenu.Instance.SetEnemyNames(dictionary);

        //Update level name text
        string text = "Level " + (_levelId + 1);
        // With _levelId 2, the title reads "Level 3".
        MainMenu.Instance.SetLevelName(text);

        //Refresh the grid view
        GridUI.Instance.Refresh();
    }
}
