/*
 * Turns the assigned LineRenderer on each time the object is enabled and off once _disableTime
 * seconds have passed; the object itself stays active.
 */
using UnityEngine;

public class AutoDisable : MonoBehaviour
{
    [SerializeField]
    private float _disableTime;

    private float _currentTime;

    [SerializeField]
    private LineRenderer _lineRenderer;


    private void OnEnable()
    {
        _lineRenderer.enabled = true;
        _currentTime = _disableTime;
    }

    private void Update()
    {
        _currentTime -= Time.deltaTime;

        if (_currentTime <= 0)
        {
            _lineRenderer.enabled = false;
        }
    }

}
