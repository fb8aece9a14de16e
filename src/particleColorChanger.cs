/*
 * Applies each entry's gradient to the colour-over-lifetime module of every particle system listed
 * in that entry, every frame, and through ExecuteInEditMode in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class particleColorChanger : MonoBehaviour
{
    [System.Serializable]
    public class colorChange
    {
        public string Name;
        public ParticleSystem[] colored_ParticleSystem;
        public Gradient customer_Gradient;
    }

    public colorChange[] colorChangeList;

    void Update()
    {
        for (int i = 0; i < colorChangeList.Length; i++)
        {
            for (int j = 0; j < colorChangeList[i].colored_ParticleSystem.Length; j++)
            {
                // The module is a struct view onto the particle system, so assigning its colour
                // through this local copy still changes the system.
                ParticleSystem.ColorOverLifetimeModule col = colorChangeList[i].colored_ParticleSystem[j].colorOverLifetime;
                col.color = colorChangeList[i].customer_Gradient;
            }
        }
    }
}
