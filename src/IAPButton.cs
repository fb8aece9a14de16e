/*
 * Fills one shop button's icon, gold, bonus and price labels, and routes a click to Shop.Instance,
 * either by product index or by store product id. Any label that is not assigned is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPButton : MonoBehaviour {
    int _id;
    string _idString;
    [SerializeField] Image _icon;
    [SerializeField] Text _gold;
    [SerializeField] Text _bonus;
    [SerializeField] Text _price;

    public void Setup(int id, Sprite icon, int gold, string price, decimal bonus, string idstring = "")
    {
        _id = id;
        if (_icon)
            _icon.sprite = icon;

        if (_gold)
        {
            // A gold value of 0 or less hides the gold label. Otherwise "#,###" adds group
            // separators, so 12500 shows as 12,500 under an English culture.
            if(gold > 0)
            _gold.text = gold.ToString("#,###");
            else
            {
                _gold.gameObject.SetActive(false);
            }

        }

        // An empty idstring leaves any earlier _idString in place, so BuyStringId keeps its
        // previous target.
        if (!string.IsNullOrEmpty(idstring))
        {
            _idString = idstring;
        }

        if (_bonus)
        {
            if(bonus <= 0)
            {
                _bonus.gameObject.SetActive(false);
            }
            else
            {
                // Whole percentages only. For example, a bonus of 12.7 shows as "12% BONUS".
                _bonus.text = System.Math.Floor(bonus) + "% BONUS";
            }
        }

        if (_price)
            _price.text = price;
    }

    public void Buy()
    {
        Shop.Instance.BuyConsumable(_id);
    }

    public void BuyStringId()
    {
        if (!string.IsNullOrEmpty(_idString))
            Shop.Instance.BuyProductID(_idString);
    }

}
