/*
 * Each late update, moves and turns this object to match a target transform. With offset enabled,
 * Awake creates a child of the target at this object's current pose and follows that instead. This
 * keeps the starting offset as the target moves and rotates.
 */
using UnityEngine;

public class TransformCopier : MonoBehaviour {

    [SerializeField]
    private Transform _target;

    [SerializeField]
    private bool _offset;

    private Transform _transform;
    private Quaternion _previousTargetRotation;

    private void Awake()
    {
        _transform = transform;

        if (_offset)
        {
            // The dummy takes this object's world pose before being parented. SetParent keeps
            // world pose, so the dummy's local pose under the target holds the offset.
            Transform dummy = new GameObject(name + "_dummy").transform;
            dummy.position = _transform.position;
            dummy.rotation = _transform.rotation;
            dummy.SetParent(_target);
            _target = dummy;
        }
    }

    private void LateUpdate()
    {
        // Nothing is copied while the target neither turns nor moves.
        if (_target.rotation == _previousTargetRotation && _target.position == _transform.position)
        {
            return;
        }

        _transform.rotation = _target.rotation;
        _transform.position = _target.position;
        // Only rotation is remembered here; the position check compares directly against this
        // object.
        _previousTargetRotation = _target.rotation;
    }
}
