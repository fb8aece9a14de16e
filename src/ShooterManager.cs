/*
 * Exposes itself through a static instance set in Awake and forwards ManageUpdate to every listed
 * shooter.
 */
using UnityEngine;

public class ShooterManager : MonoBehaviour {

    public Shooter[] shooters;
    public static ShooterManager instance;

    private void Awake()
    {
        instance = this;
    }

    public void ManageUpdate()
    {
        for (int i = 0; i < shooters.Length; i++)
        {
            shooters[i].ManageUpdate();
        }
    }
}
