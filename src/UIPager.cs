/*
 * Declares a MonoBehaviour whose Start and Update are empty, so it does nothing at run time.
 */
using UnityEngine;

public class UIPager : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
