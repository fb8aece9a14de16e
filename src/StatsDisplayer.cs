using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// Used to display the stats of a given GridSlot in a menu.
/// </summary>
public class StatsDisplayer : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    /// <summary>
    /// Holds the information to help a stat explain itself. 
    /// </summary>
    [System.Serializable]
    public class StatType
    {
        /// <summary>
        /// Name of the stat.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Description of the stat and how it works.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Icon of the stat.
        /// </summary>
        public Sprite Icon
        {
            get { return _icon; }
        }

        /// <summary>
        /// Serialized so entries can be edited in the Inspector. ShowHelp(int) looks them up by
        /// position in the database's Stats list.
        /// </summary>
        [SerializeField]
        private string _name;
        [SerializeField]
        private string _description;
        [SerializeField]
        private Sprite _icon;
    }

    [SerializeField] private bool _displayStatName = true;
    [SerializeField] private Text _name;
    [SerializeField] private Image _icon;
    [SerializeField] private Text _speed;
    [SerializeField] private Text _damage;
    [SerializeField] private Text _rate;
    [SerializeField] private Text _health;
    [SerializeField] private Text _range;
    [SerializeField] private Text _accuracy;
    [SerializeField] private Text _knockback;
    [SerializeField] private Text _areaDamage;
    [SerializeField] private Text _cost;
    [SerializeField] private Text _lifeSteal;
    [SerializeField] private Image _epicIcon;
    [SerializeField] private Image _colorableBackground;
    [SerializeField] private Color _epicColor;
    [SerializeField] private CanvasGroup _holdToActivate;
    private const float _holdTimer = 0.5f;

    /// <summary>
    /// Clears the hold overlay whenever the panel is hidden or shown again, so it never stays open
    /// from an earlier press.
    /// </summary>
    void OnDisable()
    {
        CancelHold();
    }

    void OnEnable()
    {
        CancelHold();
    }

    /// <summary>
    /// Setup this displayer.
    /// </summary>
    /// <param name="unit">Unit.</param>
    /// <param name="upgradeAmount">Upgrade amount.</param>
    /// <param name="previousUpgrade">Previous upgrade value.</param>
    public void Setup(GridSlot unit, float upgradeAmount, float previousUpgrade = 0f)
    {
        // previousUpgrade and upgradeAmount apply only to the stat matching this type; the other
        // stats show base values.
        GridSlot.upgrade type = unit.Upgrade;

        if (_name)
        {
            _name.text = unit.Name;
        }

        if (_icon)
        {
            _icon.sprite = unit.Icon;
        }

        if (_cost)
        {
            _cost.text = unit.Cost.ToString();
        }

        if (_epicIcon)
        {
            _epicIcon.gameObject.SetActive(unit.Epic);
        }

        if (_colorableBackground)
        {
            if (unit.Epic)
            {
                _colorableBackground.color = _epicColor;
            }
            else
            {
                _colorableBackground.color = Color.white;
            }
        }

        //labels for the values
        string speedText = "Speed: ";
        string damageText = "Damage: ";
        string healthText = "Health: ";
        string rateText = "Attack per sec: ";
        string rangeText = "Range: ";
        string accuracyText = "Accuracy: ";
        string knockbackText = "Knockback: ";
        string areaText = "Area Damage: ";

        // Without stat names only the values are shown. The life steal text has no label either
        // way.
        if (!_displayStatName)
        {
            string blank = string.Empty;
            areaText = blank;
            knockbackText = blank;
            accuracyText = blank;
            rangeText = blank;
            rateText = blank;
            healthText = blank;
            damageText = blank;
            speedText = blank;
        }

        //texts and values
        if (_speed)
        {
            if (type == GridSlot.upgrade.Speed)
            {
                // Bought upgrades are added to the base stat and the next one follows in colour:
                // 200 lives with 30 bought and 20 next shows "Health: 230 + 20".
                _speed.text = speedText + (previousUpgrade + unit.speed).ToString();
                _speed.text += UpgradeText(upgradeAmount);
            }
            else
            {
                _speed.text = speedText + unit.speed.ToString();
            }
        }

        if (_damage)
        {
            if (type == GridSlot.upgrade.Attack)
            {
                _damage.text = damageText + (previousUpgrade + unit.totalDamage).ToString();
                _damage.text += UpgradeText(upgradeAmount);
            }
            else
            {
                _damage.text = damageText + unit.totalDamage.ToString();
            }
        }

        if (_health)
        {
            if (type == GridSlot.upgrade.Health)
            {
                _health.text = healthText + (previousUpgrade + unit.lives).ToString();
                _health.text += UpgradeText(upgradeAmount);
            }
            else
            {
                _health.text = healthText + unit.lives.ToString();
            }
        }

        if (_rate)
        {
            // shootRate is seconds between shots, so 0.5 shows 2.00 per second. A value of 0 gives
            // float infinity rather than an exception.
            float attacksPerSecond = 1f / unit.shootRate;
            _rate.text = rateText + attacksPerSecond.ToString("0.00");
            // _range and _accuracy are written whenever _rate is set, so they must be assigned
            // together with it.
            _range.text = rangeText + unit.range.ToString();
            // Accuracy is 100% at zero margin and drops 10 points per 0.01 of margin: 0.02 shows
            // 80%.
            _accuracy.text = accuracyText + ((0.1f - unit.accuracyMarginError) * 1000f).ToString() + "%";

            if (_knockback)
            {
                if (unit.knockBackForce > 0f)
                {
                    _knockback.text = knockbackText + unit.knockBackForce;
                    // The whole row, which is the text's parent, is hidden when the stat is zero,
                    // so no empty label stays visible.
                    _knockback.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    _knockback.transform.parent.gameObject.SetActive(false);
                }
            }

        }

        if (_areaDamage)
        {
            if (unit.areaDamage > 0f)
            {
                _areaDamage.text = areaText + unit.areaDamage;
                _areaDamage.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                _areaDamage.transform.parent.gameObject.SetActive(false);
            }
        }

        if (_lifeSteal)
        {
            if (unit.LifeSteal > 0f)
            {
                // Stored as a fraction: 0.15 shows as 15%.
                _lifeSteal.text = (unit.LifeSteal * 100f).ToString() + "%";
                _lifeSteal.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                _lifeSteal.transform.parent.gameObject.SetActive(false);
            }
        }

        //validate if we can hold to activate the stat helping info
        CancelHold();
        
    }

    /// <summary>
    /// Adds an upgrade text
    /// </summary>
    /// <returns>String with the upgrade formatted in a color</returns>
    /// <param name="amount">Amount of the upgrade</param>
    string UpgradeText(float amount)
    {
        // The bonus is rounded up, and zero or less adds nothing. The colour tag needs rich text
        // enabled on the Text.
        if (amount > 0f)
        {
            return " <color=#FF00AEFF> + " + Mathf.Ceil(amount) + "</color>";
        }

        return string.Empty;

    }

    /// <summary>
    /// Wait for a hold timer to display help.
    /// </summary>
    public void Hold()
    {
        //if we have nothing to help on the stats, don't continue
        if (!_holdToActivate)
        {
            return;
        }

        // Restarting the timer on each press stops an earlier press from opening the overlay
        // early.
        StopAllCoroutines();
        StartCoroutine(hold());
    }

    IEnumerator hold()
    {

        // WaitForSeconds uses scaled time. The overlay opens only if no release or exit cancels it
        // within 0.5 s.
        yield return new WaitForSeconds(_holdTimer);


        // Once open, the overlay group takes input and blocks raycasts to whatever lies behind it.
        _holdToActivate.interactable = true;
        _holdToActivate.blocksRaycasts = true;

    }

    /// <summary>
    /// Cancel the hold and closes any opened help.
    /// </summary>
    public void CancelHold()
    {
        //if we don't have a stat info, just ignore it
        if (!_holdToActivate)
        {
            return;
        }

        StopAllCoroutines();
        _holdToActivate.interactable = false;
        _holdToActivate.blocksRaycasts = false;
        
    }

    /// <summary>
    /// Show the help text and icon for the stat.
    /// </summary>
    /// <param name="type">Stat index.</param>
    public void ShowHelp(int type)
    {
        // type indexes the database's Stats list and must be within its range.
        StatType stat = MainMenu.Instance.Setup.Database.Stats[type];
        ShowHelp(stat);
    }

    /// <summary>
    /// Show the help text and icon for the stat. Overload implementation
    /// </summary>
    /// <param name="stat">Override stat to display.</param>
    public void ShowHelp(StatType stat)
    {
        MainMenu.Instance.StatInfoPopup.Show(stat.Name, stat.Description, stat.Icon);
    }

    /// <summary>
    /// Tells the popup to hide.
    /// </summary>
    public void HideHelp()
    {
        MainMenu.Instance.StatInfoPopup.Hide();
    }

    /// <summary>
    /// Raises the pointer down event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerDown(PointerEventData eventData)
    {
        Hold();
    }

    /// <summary>
    /// Raises the pointer up event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerUp(PointerEventData eventData)
    {
        // Releasing the press either stops the timer or closes an open overlay.
        CancelHold();
    }

    /// <summary>
    /// Raises the pointer exit event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerExit(PointerEventData eventData)
    {
        CancelHold();
    }
}
