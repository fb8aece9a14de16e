/*
 * Plays its assigned clip through MainMenu when PlayAudio is called, and does nothing if no clip
 * is set.
 */
using UnityEngine;

public class UIEvent : MonoBehaviour
{
    [SerializeField]
    private AudioClip _audio = null;

    public void PlayAudio()
    {
        if (_audio)
        {
            MainMenu.Instance.PlaySound(_audio);
        }
    }
}
