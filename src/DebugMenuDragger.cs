/*
 * Component with empty Start and Update; attaching it changes nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DebugMenuDragger : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
