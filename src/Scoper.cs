/*
 * Moves the camera between its normal parent and a scope mount by smoothly re-parenting it and
 * easing it to a zero local offset. The scope visuals show only once the camera has settled. Scope
 * starts and reverses the transition, stopping any running transition first so the enter and exit
 * coroutines never fight over the camera. The parent recorded on entry is where exit returns the
 * camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Scoper : MonoBehaviour
{

    [SerializeField] Transform _cameraContainer;
    [SerializeField] GameObject _visuals;
    [SerializeField] float _scopeSpeed = 10;
    Transform _originalCameraContainer;
    
    public bool Scoping
    {
        get { return _scoping; }
    }
    bool _scoping;

    void Awake()
    {
        if (_visuals)
            _visuals.SetActive(false);
    }

    /// <summary>
    /// Stops any transition and hides the visuals, but leaves the camera where it currently is.
    /// </summary>
    public void ResetScope()
    {
        StopAllCoroutines();
        _scoping = false;
        if (_visuals)
            _visuals.SetActive(false);
    }

    public void Scope(Transform camera, bool scope)
    {
        // Entering is allowed only in the Fps camera mode, while exiting is always allowed.
        if(scope && Manager.Instance.CameraMode != Manager.cameraMode.Fps)
        {
            return;
        }

        StopAllCoroutines();

        if (scope)
        {
            // This must be recorded before re-parenting, because exitScope puts the camera back
            // under this transform.
            _originalCameraContainer = camera.parent;
            StartCoroutine(enterScope(camera));
            _scoping = true;
        }
        else
        {
            StartCoroutine(exitScope(camera));
            _scoping = false;
        }
    }

    IEnumerator enterScope(Transform camera)
    {
        camera.SetParent(_cameraContainer);
        // Each frame covers a deltaTime * _scopeSpeed fraction of the remaining distance. At 60
        // fps with a speed of 10, that is about 17% per frame. The loop ends once the camera is
        // within 0.1 units, then snaps. Only position is tested, so the rotation is snapped as
        // well.
        while (camera.localPosition.magnitude > 0.1f)
        {

            camera.localPosition = Vector3.Lerp(camera.localPosition, Vector3.zero, Time.deltaTime * _scopeSpeed);
            camera.localRotation = Quaternion.Lerp(camera.localRotation, Quaternion.identity, Time.deltaTime * _scopeSpeed);

            yield return null;
        }

        camera.localPosition = Vector3.zero;
        camera.localRotation = Quaternion.identity;

        if (_visuals)
            _visuals.SetActive(true);
    }

    IEnumerator exitScope(Transform camera)
    {
        // The visuals are hidden first so the overlay is gone before the camera starts moving
        // back.
        if (_visuals)
            _visuals.SetActive(false);

        camera.SetParent(_originalCameraContainer);

        while (camera.localPosition.magnitude > 0.1f)
        {
            camera.localPosition = Vector3.Lerp(camera.localPosition, Vector3.zero, Time.deltaTime * _scopeSpeed);
            camera.localRotation = Quaternion.Lerp(camera.localRotation, Quaternion.identity, Time.deltaTime * _scopeSpeed);
            yield return null;
        }

        camera.localPosition = Vector3.zero;
        camera.localRotation = Quaternion.identity;
    }
}
