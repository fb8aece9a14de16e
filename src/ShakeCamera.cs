/*
 * Rotates a child camera transform randomly for a set time, and the strength fades linearly to
 * zero. Calling Shake while a shake is running only replaces the amount and duration that the
 * running coroutine reads, so one coroutine serves all requests.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShakeCamera : MonoBehaviour
{

    private Transform _transform;
    [SerializeField] Transform _cameraChild;
    private float shakeAmount;
    private float shakeDuration;
    private float shakePercentage;
    private float startAmount;
    private float startDuration;
    private bool isRunning = false;

    public bool smooth;
    public float smoothAmount = 5f;

    void Awake()
    {
        _transform = transform;
    }

    public void Shake(float amount, float duration)
    {
        shakeAmount = amount;
        startAmount = shakeAmount;

        shakeDuration = duration;
        startDuration = shakeDuration;
        // isRunning prevents a second coroutine. A new request restarts the fade from its own
        // values.
        if (!isRunning)
        {
            StartCoroutine(Shake());
        }
    }


    IEnumerator Shake()
    {
        isRunning = true;

        while (shakeDuration > 0)
        {
            // The offset is made from the previous frame's amount, so the first frame uses the
            // full strength. Zeroing z keeps the shake from rolling the camera.
            Vector3 rotationAmount = Random.insideUnitSphere * shakeAmount;
            rotationAmount.z = 0;

            // Linear fade. With a duration of 1 and a strength of 4, after 0.5 seconds the
            // strength is 2.
            shakePercentage = shakeDuration / startDuration;
            shakeAmount = startAmount * shakePercentage;

            // Unscaled time keeps the shake running and ending even when Time.timeScale is 0.
            shakeDuration -= Time.unscaledDeltaTime;

            if (smooth)
            {
                _cameraChild.localRotation = Quaternion.Lerp(_cameraChild.localRotation, Quaternion.Euler(rotationAmount), Time.unscaledDeltaTime * smoothAmount);
            }
            else
            {
                _cameraChild.localRotation = Quaternion.Euler(rotationAmount);
            }

            yield return null;
        }
        // The rotation is reset to identity when the shake finishes, so the child ends at its rest
        // orientation.
        _cameraChild.localRotation = Quaternion.identity;
        isRunning = false;
    }
}
