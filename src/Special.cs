using UnityEngine;

/// <summary>
/// Holds special data of special skills. Not really needed now.
/// </summary>
public class Special : MonoBehaviour
{
    /// <summary>
    /// Icon of the special skill.
    /// </summary>
    public Sprite Icon
    {
        get { return _icon; }
    }

    /// <summary>
    /// An offset to spawn this special properly. For example, the Drone morph must spawn in the air, so the offset is at z = 2.
    /// </summary>
    public Vector3 SpawnOffset
    {
        get { return _spawnOffset; }
    }

    /// <summary>
    /// Set only in the Inspector. There are no setters, so other code can read these values but
    /// cannot change them.
    /// </summary>
    [SerializeField] private Sprite _icon;
    [SerializeField] private Vector3 _spawnOffset;
}
