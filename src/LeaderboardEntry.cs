/*
 * Holds references to one leaderboard row's name text, score text and layout rectangle.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour
{
    public Text nameText;
    public Text scoreText;
    public RectTransform rectTransform;
}
