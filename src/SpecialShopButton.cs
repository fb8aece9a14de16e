using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Logic for the special skill buttons in the shop.
/// </summary>
public class SpecialShopButton : MonoBehaviour
{
    [SerializeField]private Image _icon;
    [SerializeField]private Text _name;
    [SerializeField]private Text _description;
    [SerializeField]private Text _price;
    [SerializeField]private Button _buyButton;

    private int _id;
    private GameDatabase.SpecialItem _special;

    private int _gold;
    private GameDatabase.SpecialItem _specialItem;
    private bool _unlocked;

    [SerializeField]private SpecialShopButton _currentSpecialIndicator;

    /// <summary>
    /// Setup the button.
    /// </summary>
    /// <param name="special">Special.</param>
    /// <param name="locked">If set to <c>true</c> locked.</param>
    /// <param name="id">Identifier. Warning: This id is not a save id, it's only useful to know what button it is</param>
    public void Setup(GameDatabase.SpecialItem special, bool locked, int id)
    {
        _id = id;
        _specialItem = special;
        // The flag is inverted from ShopButton.Setup: locked set to true shows the price and the
        // buy button.
        _unlocked = !locked;
        _gold = special.Gold;
        _special = special;

        _icon.sprite = special.Icon;
        _name.text = special.Name;

        if (_description)
        {
            _description.text = special.Description;
        }

        if (locked && _price)
        {
            _price.text = special.Gold.ToString("#,###");
        }

        if (_buyButton)
        {
            _buyButton.gameObject.SetActive(locked);
        }
    }

    /// <summary>
    /// Buy this special.
    /// </summary>
    public void Buy()
    {
        //if we don't have enough gold, stop it
        if (_gold > SaveManager.Instance.Data.Gold)
        {
            MainMenu.Instance.ShowMessage("You don't have enough money to buy this Special.");
            return;
        }

        // The check above uses strict greater-than, so having exactly the price is enough to buy.
        SaveManager.Instance.Data.Gold -= _gold;
        SaveManager.Instance.Data.Specials[_id] = true;
        SaveManager.Instance.Save();
        // Setting up as unlocked hides the buy button and lets Equip go through.
        Setup(_specialItem, false, _id);
        MainMenu.Instance.PlayPurchase();
        PlayFabManager.Instance.OnGoldChanged(-_gold, true);
    }

    /// <summary>
    /// Equip this Special.
    /// </summary>
    public void Equip()
    {
        // Locked specials cannot be equipped, so the tap does nothing.
        if (!_unlocked)
        {
            return;
        }

        GameDatabase.Match.SpecialA = _special.Special;

        if (_currentSpecialIndicator)
        {
            // The indicator is set up as unlocked, so it never shows a price or a buy button.
            _currentSpecialIndicator.Setup(_special, false, _id);
        }
    }
}
