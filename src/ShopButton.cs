using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Button logic in the shop.
/// </summary>
public class ShopButton : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Get the unit of this button.
    /// </summary>
    public GridSlot Unit
    {
        get { return _unit; }
    }

    [SerializeField]private Image _icon;
    [SerializeField]private Text _name;
    [SerializeField]private Text _price;
    [SerializeField]private Button _buyButton;
    [SerializeField]private StatsDisplayer _stats;

    private GridSlot _unit;
    private int _id;
    private bool _unlocked;

    /// <summary>
    /// Save data can mark the unit owned without the bought event reaching this button. Unlocking
    /// here and unsubscribing keeps the handler from running the unlock a second time.
    /// </summary>
    void OnEnable()
    {
        //if we have received the unit, unlock it now
        if (!_unlocked && SaveManager.Instance.Data.Units[_id])
        {
            Setup(_id, _unit, true);
            Shop.Instance.UnlockUpgradeUnit(_id);
            Shop.Instance.onUnitBought -= Shop_onUnitBought;
        }
    }

    /// <summary>
    /// Setup the button.
    /// </summary>
    /// <param name="id">ID. Warning: This id is not a save id, it's only useful to know what button it is</param>
    /// <param name="unit">Unit in the button.</param>
    /// <param name="unlocked">If set to <c>true</c> unlocked.</param>
    public void Setup(int id, GridSlot unit, bool unlocked)
    {
        _id = id;
        _unit = unit;
        _unlocked = unlocked;

        _icon.sprite = unit.Icon;
        _name.text = unit.Name;

        if (!_unlocked)
        {
            if (_price)
            {
                // The "#,###" format groups thousands, so 1500 shows as 1,500. A price of 0 shows
                // as empty text.
                _price.text = unit.Gold.ToString("#,###");
            }

            //subscribe to the unit bought event for future needs, once
            Shop.Instance.onUnitBought -= Shop_onUnitBought;
            Shop.Instance.onUnitBought += Shop_onUnitBought;
        }

        _stats.Setup(unit, 0,0);
        // Owned units hide the buy button. Disable also hides it, without changing ownership.
        _buyButton.gameObject.SetActive(!_unlocked);
    }

    /// <summary>
    /// Buy the unit.
    /// </summary>
    public void Buy()
    {
        if (SaveManager.Instance.Data.Gold >= _unit.Gold)
        {
            SaveManager.Instance.Data.Gold -= _unit.Gold;
            PlayFabManager.Instance.OnGoldChanged(-_unit.Gold, true);
            // Ownership must be saved before UnlockUnit below, because achievement progress is
            // counted from the saved unit data.
            SaveManager.Instance.Data.Units[_id] = true;
            SaveManager.Instance.Save();

            SocialManager.Instance.UnlockUnit();
            // Running Setup again as unlocked hides the buy button and does not subscribe to the
            // bought event again.
            Setup(_id, _unit, true);
            Shop.Instance.UnlockUpgradeUnit(_id);
            Shop.Instance.onUnitBought -= Shop_onUnitBought;
            MainMenu.Instance.PlayPurchase();

            //PushData
            PlayFabManager.Instance.PushData();
        }
        else
        {
            MainMenu.Instance.ShowMessage("You don't have enough money to buy this unit.");
        }
    }

    /// <summary>
    /// Opens the rent panel.
    /// </summary>
    public void Options()
    {
        MainMenu.Instance.OpenRentPanel(_unit, this);
    }

    /// <summary>
    /// Disable the buying this unit.
    /// </summary>
    public void Disable()
    {
        _buyButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Raises the pointer down event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (_stats)
        {
            _stats.Hold();
        }
    }

    //the unit has been unlocked through other method and we need to update it in this shop
    void Shop_onUnitBought(GridSlot unit)
    {
        // Every locked button listens to the same event, so units belonging to other buttons are
        // ignored.
        if (unit != Unit)
        {
            return;
        }

        // No gold is taken here because the unit was granted elsewhere; only ownership is
        // recorded.
        SaveManager.Instance.Data.Units[_id] = true;
        SaveManager.Instance.Save();

        SocialManager.Instance.UnlockUnit();
        Setup(_id, _unit, true);
        Shop.Instance.UnlockUpgradeUnit(_id);

        //and remove the event
        Shop.Instance.onUnitBought -= Shop_onUnitBought;

        //PushData
        PlayFabManager.Instance.PushData();
    }
}
