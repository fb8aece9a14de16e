/*
 * Fills a rank display from a rank record and a points total, turning the icon, name, points, unit
 * limit range and rewards into UI values, and shows one of two labels for a rise or a fall.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankUpPanel : MonoBehaviour
{
    public GameObject _multiplayerRankUpText = null;
    public GameObject _multiplayerRankDownText = null;
    public Image icon = null;
    public Text rankName = null;
    public Text pointsText = null;
    public Text unitLimit = null;
    public Text goldReward = null;
    public Text weeklyReward;

    public void ShowRank(int points, MultiplayerSettings.Rank rankData, bool up)
    {
        icon.sprite = rankData.icon;
        rankName.text = rankData.description;

        pointsText.text = "Points: " + points;
        // The limit is shown as a range: a minimum of 3 and a maximum of 8 give "Unit limit: 3-8".
        unitLimit.text = "Unit limit: " + rankData.unitLimitMin + "-" + rankData.unitLimitMax;
        goldReward.text = "Win reward: " + rankData.winReward;
        weeklyReward.text = "Weekly reward: " + rankData.weeklyReward;

        // Exactly one of the up and down labels stays active after this call.
        _multiplayerRankDownText.SetActive(!up);
        _multiplayerRankUpText.SetActive(up);
    }
}
