/*
 * Describes one placeable unit as a Unity asset: combat numbers in public fields, shop data such
 * as cost, gold price, icon and category, and a per-team instance limit. The two static methods
 * convert damage, speed and lives to a byte array and back, and both must keep the same field
 * order.
 */
using UnityEngine;
using System.IO;

public class GridSlot : ScriptableObject
{
    [Header("Generic unit parameters - drag below to auto fill")]
    [SerializeField]
    string _unitPath;
    public string fullPath;
    public float damage;
    public float lives;
    public float speed;
    public float range;
    public float shootRate;
    public float accuracyMarginError;
    public float knockBackForce;
    public archer.shootMode shootMode;
    public float areaDamage;
    public float totalDamage;

    [SerializeField]
    private string _name;
    [SerializeField]
    private Sprite _icon;
    [SerializeField]
    private int _cost;
    [SerializeField]
    private int _gold;
    [SerializeField]
    [Tooltip("This unit is considered EPIC!!!")]
    private bool _epic;
    [SerializeField]
    private Shop.IAPData _IAP;

    /// <summary>
    /// GridSlotButton applies this limit only when it is below 100, so the default of 100 means no
    /// limit, and 2 allows two copies per formation.
    /// </summary>
    [SerializeField]
    [Tooltip("Maximum number of instances allowed per team")]
    private int _maxAllowed = 100;

    [SerializeField]
    [Tooltip("Automatically Set")]
    private int _id;

    [SerializeField]
    private upgrade _upgrade;

    [SerializeField]
    [TextArea]
    private string _description;

    [SerializeField]
    private category _category;

    /// <summary>
    /// The inspector keeps it between 0 and 1, but the setter does not clamp.
    /// </summary>
    [Range(0, 1)]
    [SerializeField]
    private float _lifeSteal;

    public bool alternateSpawn;

    public Sprite Icon
    {
        get { return _icon; }
    }

    public string UnitPath
    {
        get { return _unitPath; }
        set { _unitPath = value; }
    }

    public int Cost
    {
        get { return _cost; }
    }

    public string Name
    {
        get { return _name; }
    }

    public int Gold
    {
        get { return _gold; }
    }

    public int Id
    {
        get
        {
            return _id;
        }

        set
        {
            _id = value;
        }
    }

    public upgrade Upgrade
    {
        get { return _upgrade; }
    }

    public int MaxAllowed
    {
        get { return _maxAllowed; }
    }

    public bool Epic
    {
        get { return _epic; }
    }

    public Shop.IAPData IAP
    {
        get { return _IAP; }
    }

    public string Description
    {
        get { return _description; }
    }

    public category Category
    {
        get { return _category; }
        set { _category = value; }
    }

    public float LifeSteal
    {
        get { return _lifeSteal; }
        set { _lifeSteal = value; }
    }

    /// <summary>
    /// Writes damage, speed and lives as three 4-byte floats, 12 bytes in total; a null argument
    /// returns null.
    /// </summary>
    public static byte[] SerializeChangingProperties(object customObject)
    {
        if (customObject == null)
        {
            return null;
        }

        var obj = customObject as GridSlot;

        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(obj.damage);
                writer.Write(obj.speed);
                writer.Write(obj.lives);

                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// Reads the floats back in the order they were written, damage then speed then lives, into an
    /// existing unit; swapping two reads would put each value in the wrong field. The array must
    /// hold at least 12 bytes, or ReadSingle throws EndOfStreamException.
    /// </summary>
    public static void DeserializeChangedProperties(GridSlot gridSlot, byte[] serializedProperties)
    {
        MemoryStream m = new MemoryStream();
        m.Write(serializedProperties, 0, serializedProperties.Length);
        m.Seek(0, SeekOrigin.Begin);
        using (BinaryReader reader = new BinaryReader(m))
        {
            gridSlot.damage = reader.ReadSingle();
            gridSlot.speed = reader.ReadSingle();
            gridSlot.lives = reader.ReadSingle();
        }
    }

    /// <summary>
    /// Names the upgrade track, if any, that applies to the unit; None has value 0.
    /// </summary>
    public enum upgrade
    {
        None,
        Attack,
        Health,
        Speed,
    };

    public enum category
    {
        Medieval,
        Modern,
        Creatures,
        Epic,
        Future,
    };
}
