/*
 * Forwards a button press to the shared social manager's achievements display.
 */
using UnityEngine;

public class AchievementsButton : MonoBehaviour {

    public void ShowAchievements()
    {
        SocialManager.Instance.ShowAchievements();
    }
}
