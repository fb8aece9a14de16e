/*
 * Fills a shop panel for one unit and carries out its purchase with gold, by renting, or through
 * in-app payment. Show must run first, because it stores the unit and the shop button that every
 * buy path reads. Gold purchases debit SaveManager's data, mark the unit owned and save. Each
 * completed purchase disables the shop button and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class RentPanel : MonoBehaviour {

    [SerializeField]
    private Text _name;
    [SerializeField]
    private Text _description;
    [SerializeField]
    private Image _icon;


    private GridSlot _unit;
    private ShopButton _shopButton;

    [SerializeField]
    private Text _iapPrice;
    [SerializeField]
    private Text _rentPrice;
    [SerializeField]
    private Text _goldPrice;

    public GridSlot Unit {
        get {
            return _unit;
        }
    }

    public void Show(GridSlot unit, ShopButton shopbutton) {
        if (!unit || !shopbutton)
            return;
        _unit = unit;
        _shopButton = shopbutton;

        _name.text = _unit.Name;
        _icon.sprite = _unit.Icon;
        if (_description)
            _description.text = _unit.Description;
        if(_rentPrice) {
            // Rent costs RentCostPercent of the full gold price, truncated, so 5000 gold at 20
            // percent gives 1000. The "#,###" pattern groups thousands and renders 0 as an empty
            // string.
            int rentingPrice = (int)((double)_unit.Gold * MainMenu.Instance.Setup.RentCostPercent / 100);
            _rentPrice.text = rentingPrice.ToString("#,###");
        }
        _iapPrice.text = Shop.Instance.GetOnlineProduct(_unit.IAP.Id).metadata.localizedPriceString;
        _goldPrice.text = _unit.Gold.ToString("#,###");
    }

    public void BuyGold() {
        if(SaveManager.Instance.Data.Gold >= _unit.Gold)
        {
            SaveManager.Instance.Data.Gold -= _unit.Gold;
            SaveManager.Instance.Data.Units[_unit.Id] = true;
            SaveManager.Instance.Save();
            SocialManager.Instance.UnlockUnit();
            Shop.Instance.UnlockUpgradeUnit(_unit.Id);
            MainMenu.Instance.PlayPurchase();
            PurchaseCompleted();

            // The gold change is reported as a negative amount, for example -5000 for a 5000 gold
            // unit, before the data push.
            PlayFabManager.Instance.OnGoldChanged(-_unit.Gold, true);
            PlayFabManager.Instance.PushData();
        } else {
            MainMenu.Instance.ShowMessage("You don't have enough money to buy this unit.");
        }
    }

    public void RentGold() {
        // Uses the same percentage as Show, but here the product is truncated before the integer
        // division by 100. 5000 at 20 percent still gives 1000.
        int rentingPrice = (int)(_unit.Gold * MainMenu.Instance.Setup.RentCostPercent) / 100;
        if(SaveManager.Instance.Data.Gold >= rentingPrice)
        {
            SaveManager.Instance.Data.Gold -= rentingPrice;
            SaveManager.Instance.Data.Units[_unit.Id] = true;
            SaveManager.Instance.Save();
            SocialManager.Instance.UnlockUnit();
            Shop.Instance.UnlockUpgradeUnit(_unit.Id);
            MainMenu.Instance.PlayPurchase();
            PurchaseCompleted();
        } else {
            MainMenu.Instance.ShowMessage("You don't have enough money to rent this unit.");
        }
    }

    public void BuyIAP() {
        Shop.Instance.BuyProductID(_unit.IAP.Id);
    }

    /// <summary>
    /// Runs after a finished in-app payment. It does not change saved gold or unit flags itself.
    /// </summary>
    public void IAPComplete() {
        MainMenu.Instance.PlayPurchase();
        PurchaseCompleted();
        PlayFabManager.Instance.PushData();
    }

    private void PurchaseCompleted() {
        _shopButton.Disable();
        gameObject.SetActive(false);
    }
}
