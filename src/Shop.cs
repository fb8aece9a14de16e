/*
 * Runs the in-game store. It registers the database's products with Unity IAP, starts Unity Ads,
 * builds the unit, upgrade, epic, special and gold-pack buttons from the MainMenu database and the
 * save data, and applies completed purchases and ad rewards to the save. Store setup is
 * asynchronous. InitShop requests it, OnInitialized stores the controller and builds the gold-pack
 * buttons, and until then a loading panel stays visible. Purchases flow from a button through
 * BuyProductID to ProcessPurchase, which grants gold, removes ads, or reports a bought unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class Shop : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// These are static so a store that is already initialized survives a new Shop instance.
    /// InitShop and InitializePurchasing then skip setting it up again.
    /// </summary>
    private static IStoreController _storeController;
    private static IExtensionProvider _storeExtension;
    private static Shop _instance;

    [SerializeField] ShopButton _buyUnitTemplate;
    Transform _buyUnitTemplateParent;

    [SerializeField] UpgradeShopButton _upgradeTemplate;
    Transform _upgradeTemplateParent;

    [SerializeField] SpecialShopButton _specialTemplate;
    [SerializeField] IAPButton _iapButtonTemplate;

    [SerializeField] IAPButton[] _noAdsButtons;
    [SerializeField] int _adsGoldReward;
    [SerializeField] GameObject _loadingPanel;

    [Header("Epic units")]
    [SerializeField] ShopButton _buyEpicUnitTemplate;
    Transform _buyEpicUnitTemplateParent;


    public delegate void OnUnitBought(GridSlot unit);
    /// <summary>
    /// Raised from ProcessPurchase with the unit whose IAP id matched the purchase.
    /// </summary>
    public event OnUnitBought onUnitBought;

    public static Shop Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        _instance = this;
        Advertisement.debugMode = true;
    }

    public void InitShop()
    {
        _instance = this;
        Advertisement.debugMode = true;

        if (_storeController == null)
        {
            InitializePurchasing();
        }

        if (!Advertisement.isInitialized)
        {
            Advertisement.Initialize("YOUR_ADS_GAME_ID");
        }
        // Purchasing and ads are started even without a main menu, but the buttons are built only
        // when MainMenu exists.
        if (!MainMenu.Instance)
            return;
        // If the store was initialized before, the gold-pack buttons are built at once. Otherwise
        // the loading panel shows and OnInitialized builds them later.
        if (!IsInitialized())
        {
            if (_loadingPanel)
                _loadingPanel.SetActive(true);
        }
        else
        {
            GenerateItems();
        }

        GridSlot[] units = MainMenu.Instance.Database.Units;

        _buyUnitTemplateParent = _buyUnitTemplate.transform.parent;
        _upgradeTemplateParent = _upgradeTemplate.transform.parent;
        _buyEpicUnitTemplateParent = _buyEpicUnitTemplate.transform.parent;

        // These save arrays run parallel to Database.Units by index. Units[i] marks unit i as
        // owned, and Upgrades[i] holds that unit's upgrade value.
        bool[] _data = SaveManager.Instance.Data.Units;
        int[] _dataUpgrades = SaveManager.Instance.Data.Upgrades;

        List<ShopButton> _shopButtons = new List<ShopButton>();
        List<UpgradeShopButton> _upgradeButtons = new List<UpgradeShopButton>();
        List<ShopButton> _shopButtonsEpics = new List<ShopButton>();

        for (int i = 0; i < MainMenu.Instance.Database.Units.Length; i++)
        {
            GridSlot _unit = units[i];

            if (!_unit.Epic)
            {
                ShopButton unitButton = Instantiate(_buyUnitTemplate, _buyUnitTemplateParent);
                unitButton.Setup(i, _unit, _data[i]);
                unitButton.transform.localScale = Vector3.one;
                _shopButtons.Add(unitButton);
            }
            else
            {
                ShopButton epicButton = Instantiate(_buyEpicUnitTemplate, _buyEpicUnitTemplateParent);
                epicButton.Setup(i, _unit, _data[i]);

                epicButton.transform.localScale = Vector3.one;
                _shopButtonsEpics.Add(epicButton);
            }

            // Upgrade buttons are created only for owned units that have an upgrade.
            if (_data[i] && _unit.Upgrade != GridSlot.upgrade.None)
            {
                UpgradeShopButton upgradeButton = Instantiate(_upgradeTemplate, _upgradeTemplateParent);
                upgradeButton.Setup(i, _unit, _dataUpgrades[i]);
                upgradeButton.transform.localScale = Vector3.one;

                _upgradeButtons.Add(upgradeButton);
            }

        }

        // Orders by Gold, then by Cost. SetAsLastSibling in sorted order rebuilds the layout
        // order, so gold 100/cost 5 comes before gold 100/cost 8, which comes before gold 200.
        _shopButtons.Sort((ShopButton x, ShopButton y) => { int result = x.Unit.Gold.CompareTo(y.Unit.Gold); if (result == 0) result = x.Unit.Cost.CompareTo(y.Unit.Cost); return result; });
        for (int i = 0; i < _shopButtons.Count; i++)
        {
            _shopButtons[i].transform.SetAsLastSibling();
        }

        _upgradeButtons.Sort((UpgradeShopButton x, UpgradeShopButton y) => { int result = x.Unit.Gold.CompareTo(y.Unit.Gold); if (result == 0) result = x.Unit.Cost.CompareTo(y.Unit.Cost); return result; });
        for (int i = 0; i < _upgradeButtons.Count; i++)
        {
            _upgradeButtons[i].transform.SetAsLastSibling();
        }

        _shopButtonsEpics.Sort((ShopButton x, ShopButton y) => { int result = x.Unit.Gold.CompareTo(y.Unit.Gold); if (result == 0) result = x.Unit.Cost.CompareTo(y.Unit.Cost); return result; });
        for (int i = 0; i < _shopButtonsEpics.Count; i++)
        {
            _shopButtonsEpics[i].transform.SetAsLastSibling();
        }

        ///////SPECIALS
        bool[] _dataSpecials = SaveManager.Instance.Data.Specials;
        Transform _specialsTemplateParent = _specialTemplate.transform.parent;

        for (int i = 0; i < MainMenu.Instance.Database.Specials.Length; i++)
        {
            SpecialShopButton specialButton = Instantiate(_specialTemplate, _specialsTemplateParent);
            // The saved special flag is passed inverted.
            specialButton.Setup(MainMenu.Instance.Database.Specials[i], !_dataSpecials[i], i);
            specialButton.transform.localScale = Vector3.one;

        }

        // The templates are hidden only after every clone is made, so the clones start active.
        _buyUnitTemplate.gameObject.SetActive(false);
        _upgradeTemplate.gameObject.SetActive(false);
        _specialTemplate.gameObject.SetActive(false);

        _buyEpicUnitTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Adds an upgrade button at value 0 for a unit that was just unlocked. It relies on
    /// _upgradeTemplateParent having been set by InitShop. The new button goes at the end of the
    /// list and is not sorted.
    /// </summary>
    public void UnlockUpgradeUnit(int id)
    {
        if (!MainMenu.Instance)
            return;
        GridSlot[] units = MainMenu.Instance.Database.Units;
        GridSlot _unit = units[id];
        if(_unit.Upgrade != GridSlot.upgrade.None)
        {
            UpgradeShopButton upgradeButton = Instantiate(_upgradeTemplate, _upgradeTemplateParent);
            upgradeButton.Setup(id, _unit, 0);
            upgradeButton.transform.localScale = Vector3.one;
            // The clone comes from a template that InitShop has already deactivated, so it has to
            // be switched on explicitly.
            upgradeButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Registers every store product under one id that maps to its Apple and Google ids. Gold packs
    /// are consumable. The no-ads product and unit purchases are non-consumable, and they are added
    /// only when their id is not empty (for no-ads, also only when no-ads buttons exist). The
    /// result arrives in OnInitialized or OnInitializeFailed.
    /// </summary>
    public void InitializePurchasing()
    {

        if (IsInitialized())
        {
            print("already initialized");
            return;

        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        for (int i = 0; i < MainMenu.Instance.Database.Products.Length; i++)
        {
            GameDatabase.IAPProduct _p = MainMenu.Instance.Database.Products[i];
            builder.AddProduct(_p.Id, ProductType.Consumable, new IDs() { { _p.AppleId, AppleAppStore.Name }, { _p.GoogleId, GooglePlay.Name }, });
        }

        if(_noAdsButtons.Length > 0)
        {
            GameDatabase.IAPProduct _n = MainMenu.Instance.Database.NoAdsIAP;
            string _noads = _n.Id;
            if (!string.IsNullOrEmpty(_noads))
            {
                builder.AddProduct(_n.Id, ProductType.NonConsumable, new IDs() { { _n.AppleId, AppleAppStore.Name }, { _n.GoogleId, GooglePlay.Name }, });
            }
        }

        

        for (int i = 0; i < MainMenu.Instance.Database.Units.Length; i++)
        {
            GridSlot _unit = MainMenu.Instance.Database.Units[i];
            string _unitid = _unit.IAP.Id;
            if (!string.IsNullOrEmpty(_unitid))
            {
                builder.AddProduct(_unit.IAP.Id, ProductType.NonConsumable, new IDs() { { _unit.IAP.AppleId, AppleAppStore.Name }, { _unit.IAP.GoogleId, GooglePlay.Name }, });
            }
        }


        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return _storeController != null && _storeExtension != null;
    }

    /// <summary>
    /// The index is the same one GenerateItems gave each gold-pack button.
    /// </summary>
    public void BuyConsumable(int productindex)
    {
        GameDatabase.IAPProduct _p = MainMenu.Instance.Database.Products[productindex];
        BuyProductID(_p.Id);
    }

    /// <summary>
    /// A purchase starts only when the store is initialized and the product exists and is
    /// purchasable. The outcome arrives in ProcessPurchase or OnPurchaseFailed. Exceptions are
    /// logged, not rethrown.
    /// </summary>
    public void BuyProductID(string productId)
    {
        try
        {
            if (IsInitialized())
            {
                Product product = _storeController.products.WithID(productId);
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    _storeController.InitiatePurchase(product);
                }
                else
                {
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }
        catch (Exception e)
        {
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));

        // InitializePurchasing returns early when the store is already initialized, so this sets
        // the store up again only if it is not.
        InitializePurchasing();
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        // The controller must be stored before GenerateItems, because GenerateItems reads prices
        // from it.
        _storeController = controller;
        _storeExtension = extensions;

        GenerateItems();

    }

    /// <summary>
    /// Only Apple platforms restore purchases here. Restored transactions are delivered through
    /// ProcessPurchase.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("Restoring Purchases");

            // Fetch the Apple store-specific subsystem.
            var appleExtensions = _storeExtension.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases.
            appleExtensions.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }



    /// <summary>
    /// The purchased id is compared exactly (ordinal, case-sensitive) against gold packs, the
    /// no-ads product and unit products. Each group applies its own effect. Complete is returned
    /// even when nothing matched, so the store treats the transaction as finished either way.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        for (int i = 0; i < MainMenu.Instance.Database.Products.Length; i++)
        {
            GameDatabase.IAPProduct product = MainMenu.Instance.Database.Products[i];
            if (string.Equals(args.purchasedProduct.definition.id, product.Id, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

                // Gold is added and saved first, then PlayFabManager is told the amount.
                SaveManager.Instance.Data.Gold += product.Gold;
                SaveManager.Instance.Save();
                PlayFabManager.Instance.OnGoldChanged(product.Gold, true);
                break;
            }
        }

        // No-ads is checked only while it is not yet owned, so a repeated or restored no-ads
        // purchase does nothing.
        if (!SaveManager.Instance.Data.NoAds)
        {
            GameDatabase.IAPProduct noadsp = MainMenu.Instance.Database.NoAdsIAP;
            if (string.Equals(args.purchasedProduct.definition.id, noadsp.Id, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

                SaveManager.Instance.Data.NoAds = true;
                SaveManager.Instance.Save();
            }
        }

        for (int i = 0; i < MainMenu.Instance.Database.Units.Length; i++)
        {
            GridSlot unit = MainMenu.Instance.Database.Units[i];
            if (!string.IsNullOrEmpty(unit.IAP.Id))
            {
                if (string.Equals(args.purchasedProduct.definition.id, unit.IAP.Id, StringComparison.Ordinal))
                {
                    Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                    MainMenu _mm = MainMenu.Instance;
                    if (onUnitBought != null)
                        onUnitBought(unit);
                    // The rent panel is notified only if it is showing this exact unit.
                    if (_mm.RentPanel.Unit == unit)
                        _mm.RentPanel.IAPComplete();
                    break;
                }
            }
        }

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Does nothing unless an ad is ready. The reward is decided in HandleShowResult.
    /// </summary>
    public void ShowAd()
    {
        if (Advertisement.IsReady())
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show(string.Empty, options);
        }
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            // Only a fully watched ad grants _adsGoldReward. A skipped or failed ad is just
            // logged.
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");

                SaveManager.Instance.Data.Gold += _adsGoldReward;

                PlayFabManager.Instance.OnGoldChanged(_adsGoldReward, true);

                SaveManager.Instance.Save();

                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    /// <summary>
    /// A serializable record of a product's name, id and store ids, read-only from code.
    /// </summary>
    [System.Serializable]
    public class IAPData
    {
        [SerializeField] string _name;
        [SerializeField] string _id;
        [SerializeField] string _appleId;
        [SerializeField] string _googleId;

        public string Name
        {
            get { return _name; }
        }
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
    }

    /// <summary>
    /// Creates one IAPButton per database product, using the store's localized price. It needs
    /// _storeController, so it runs from OnInitialized or from InitShop once the store is
    /// initialized.
    /// </summary>
    void GenerateItems()
    {
        if (MainMenu.Instance)
        {
            Transform _templateParent = _iapButtonTemplate.transform.parent;
            int _gold = 0;
            decimal _cost = 0;

            // Bonus percentages by product index. Index 0 gets none and index 2 shows "6% BONUS".
            int[] _percentages = new int[] { 0, 2, 6, 12 };

            for (int i = 0; i < MainMenu.Instance.Database.Products.Length; i++)
            {
                GameDatabase.IAPProduct _iap = MainMenu.Instance.Database.Products[i];
                Product _product = _storeController.products.WithID(_iap.Id);

                IAPButton _button = Instantiate(_iapButtonTemplate, _templateParent);

                decimal _bonus = 0;
                if (i == 0)
                {
                    _gold = _iap.Gold;
                    _cost = _product.metadata.localizedPrice;

                }
                else
                {
                    _bonus = (_percentages[i]);
                }

                _button.Setup(i, _iap.Icon, _iap.Gold, _product.metadata.localizedPriceString, _bonus);

            }
            _iapButtonTemplate.gameObject.SetActive(false);

            if(_noAdsButtons.Length > 0)
            {
                for (int i = 0; i < _noAdsButtons.Length; i++)
                {
                    if (SaveManager.Instance.Data.NoAds)
                    {
                        _noAdsButtons[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        GameDatabase.IAPProduct _n = MainMenu.Instance.Database.NoAdsIAP;
                        Product _product = _storeController.products.WithID(_n.Id);
                        // No-ads buttons get index -1 and the no-ads id, which BuyStringId uses.
                        // Once no-ads is owned, they are hidden instead.
                        _noAdsButtons[i].Setup(-1, _n.Icon, _n.Gold, _product.metadata.localizedPriceString, 0, _n.Id);
                    }
                }
            }


            if (_loadingPanel)
                _loadingPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Requires OnInitialized to have run, since it reads _storeController directly.
    /// </summary>
    public Product GetOnlineProduct(string id)
    {
        return _storeController.products.WithID(id);
    }

    /// <summary>
    /// Only hides the no-ads buttons when no-ads is owned. It never shows them again.
    /// </summary>
    public void CheckAdButtons()
    {
        if(_noAdsButtons.Length > 0)
        {
            if (SaveManager.Instance.Data.NoAds)
            {
                for (int i = 0; i < _noAdsButtons.Length; i++)
                {
                    _noAdsButtons[i].gameObject.SetActive(false);
                }

            }
        }
    }

    /// <summary>
    /// Every frame while the main menu exists, the loading panel follows the store state: it shows
    /// until initialized and hides after.
    /// </summary>
    private void Update()
    {
        if (MainMenu.Instance)
        {
            if (IsInitialized())
            {
                if (_loadingPanel)
                    _loadingPanel.SetActive(false);
            }
            else
            {
                if (_loadingPanel)
                    _loadingPanel.SetActive(true);
            }
        }
    }
}
