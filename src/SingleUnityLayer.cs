/*
 * Stores one Unity layer index for the inspector and turns it into a single-bit layer mask.
 */
using System;
using UnityEngine;

[Serializable]
public class SingleUnityLayer
{
    [SerializeField]
    private int m_LayerIndex;
    public int LayerIndex
    {
        get { return m_LayerIndex; }
    }

    public void Set(int layerIndex)
    {
        // Values outside 1 to 31 are ignored, so layer 0 can only come from the default or from
        // serialized data.
        if (layerIndex > 0 && layerIndex < 32)
        {
            m_LayerIndex = layerIndex;
        }
    }

    public int Mask
    {
        // For example, layer 5 gives 1 << 5 = 32.
        get { return 1 << m_LayerIndex; }
    }
}
