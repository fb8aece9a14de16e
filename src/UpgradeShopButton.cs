/*
 * Shows one unit's next stat upgrade in the shop and sells it. Setup picks the attack, health or
 * speed level table from the unit's upgrade type. From that table it reads the next level's
 * percentage and price, totals the bonus already earned, and fills the labels, the stars and the
 * child StatsDisplayer. Buy charges the stored price, raises the saved level for this button's id,
 * saves, and calls Setup again with the new level so the view refreshes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Upgrade logic for the buttons in the Shop menu.
/// </summary>
public class UpgradeShopButton : MonoBehaviour
{
    /// <summary>
    /// Get the unit in this button.
    /// </summary>
    public GridSlot Unit
    {
        get { return _slot; }
    }

    [SerializeField]private Image _icon;
    [SerializeField]private Text _name;
    [SerializeField]private Text _upgradeLevelText;
    [SerializeField]private Text _upgradeAmountText;
    [SerializeField]private  GameObject[] _upgradeStars;
    [SerializeField]private Text _upgradePriceText;
    [SerializeField]private Button _buyButton;

    /// <summary>
    /// _id indexes SaveManager's Upgrades array. _price is set by Setup and read by Buy, so Buy
    /// relies on Setup having run.
    /// </summary>
    private int _id;
    private int _price;
    private GridSlot _slot;

    /// <summary>
    /// Setup the button.
    /// </summary>
    /// <param name="id">ID. Warning: This id is not a save id, it's only useful to know what button it is</param>
    /// <param name="unit">Unit.</param>
    /// <param name="level">Level of upgrade.</param>
    public void Setup(int id, GridSlot unit, int level)
    {
        _slot = unit;
        int nextLevel = 0;
        int allUpgrades = 0;
        int price = 0;
        float nextUpgrade = 0f;
        float baseStat = 0f;
        // If the unit's upgrade type is none of these three, every value stays zero, so the price
        // is 0 and no bonus is shown.
        if (unit.Upgrade == GridSlot.upgrade.Attack)
        {
            nextLevel = MainMenu.Instance.Database.AttackLevels.Level(level + 1);
            // Sums the rounded-up bonus of levels 0 through level; for example, damage 40 with
            // Level(0)=10 and Level(1)=25 at level 1 gives 4 + 10 = 14.
            for (int i = 0; i < level + 1; i++)
            {

                int levelBonus = Mathf.CeilToInt(MainMenu.Instance.Database.AttackLevels.Level(i) * unit.damage / 100f);
                allUpgrades += levelBonus;

            }
            price = MainMenu.Instance.Database.AttackLevels.Gold(level + 1);
            baseStat = unit.damage;
        }
        else if (unit.Upgrade == GridSlot.upgrade.Health)
        {
            nextLevel = MainMenu.Instance.Database.HealthLevels.Level(level + 1);
            price = MainMenu.Instance.Database.HealthLevels.Gold(level + 1);
            for (int i = 0; i < level + 1; i++)
            {

                int levelBonus = Mathf.CeilToInt(MainMenu.Instance.Database.HealthLevels.Level(i) * unit.lives / 100f);
                allUpgrades += levelBonus;
            }
            baseStat = unit.lives;
        }
        else if (unit.Upgrade == GridSlot.upgrade.Speed)
        {
            nextLevel = MainMenu.Instance.Database.SpeedLevels.Level(level + 1);
            price = MainMenu.Instance.Database.SpeedLevels.Gold(level + 1);
            for (int i = 0; i < level + 1; i++)
            {

                int levelBonus = Mathf.CeilToInt(MainMenu.Instance.Database.SpeedLevels.Level(i) * _slot.speed / 100f);
                allUpgrades += levelBonus;
            }
            baseStat = _slot.speed;
        }

        nextUpgrade = nextLevel * baseStat / 100f;
        // The table's Gold value is a percentage of the unit's base gold, truncated to an int: a
        // unit costing 2,000 with 50 gives 1,000.
        _price = (int)(unit.Gold * (price / 100f));

        _id = id;
        _icon.sprite = unit.Icon;
        _name.text = unit.Name;
        _upgradeLevelText.text = "UPGRADE " + (level + 1);
        _upgradeAmountText.text = unit.Upgrade.ToString() + " + " + Mathf.CeilToInt(nextUpgrade);
        _upgradePriceText.text = _price.ToString("#,###");

        // Only switches on the first level stars and assumes the array has at least level entries;
        // no star is switched off here.
        for (int i = 0; i < level; i++)
        {
            _upgradeStars[i].SetActive(true);
        }

        if (level >= 3) //if the next update is the last level, disable the buy upgrade button
        {
            _buyButton.gameObject.SetActive(false);
        }

        // StatsDisplayer adds allUpgrades to the base stat and appends nextUpgrade, rounded up, as
        // the coloured bonus.
        GetComponentInChildren<StatsDisplayer>(true).Setup(unit, nextUpgrade, allUpgrades);
    }

    /// <summary>
    /// Upgrades the unit to the next level.
    /// </summary>
    public void Buy()
    {
        if (_price > SaveManager.Instance.Data.Gold)
        {
            MainMenu.Instance.ShowMessage("You don't have enough money to upgrade this unit.");
            return;
        }

        SaveManager.Instance.Data.Gold -= _price;
        SaveManager.Instance.Data.Upgrades[_id]++;
        SaveManager.Instance.Save();
        PlayFabManager.Instance.OnGoldChanged(-_price, true);
        // Saving comes first, so Setup receives the incremented level and shows the following
        // upgrade.
        Setup(_id, _slot, SaveManager.Instance.Data.Upgrades[_id]);
        MainMenu.Instance.PlayPurchase();
        SocialManager.Instance.UpgradeUnit();
    }
}
