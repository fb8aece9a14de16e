using UnityEngine;
using UnityEngine.EventSystems;

public class DebugMenuDragger : MonoBehaviour
{
    public DebugMenuDragger()
    {
        
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
