/*
 * Holds multiplayer tuning values and the rank table as an asset. GetRankData maps an XP total to
 * the rank the menus display and reward from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerSettings : ScriptableObject
{
    [Serializable]
    public class Rank
    {
        public int index;
        public int xp;
        public Sprite icon;
        public string description;
        public int unitLimitMin;
        public int unitLimitMax;
        public int winReward;
        public int loseReward;
        public int drawReward;
        public int weeklyReward;
    }

    public int xpPointsOnWin = 25;
    public int xpPointsOnDraw;
    [Tooltip("Set unit limit to 10000 regardless of rank")]
    public bool unlimitedUnits;
    [Tooltip("Increase every time game versions cannot play against each other (e.g. new units). Use something different for testing once released")]
    public int version = 1;
    [Tooltip("How many seconds we should wait until looking for an opponent of any rank")]
    public int waitForSameRankPlayer = 10;
    public int gridSetupTime = 90;
    /// <summary>
    /// Used both as XP lost on a ranked loss and as the ranked disconnect penalty.
    /// </summary>
    public int xpPointsOnLoss = -25;
    [Tooltip("In UTC!")]
    public DayOfWeek weeklyRewardDay;
    [Tooltip("In UTC!")][Range(0, 23)]
    public int weeklyRewardHour = 2;
    public int maxBettingGold = 1000;

    public List<Rank> ranks = new List<Rank>();

    /// <summary>
    /// Returns the rank with the highest index whose xp threshold is at most the given XP. With
    /// thresholds 0, 100 and 300 at indexes 0 to 2, 150 XP gives index 1. It returns null when the
    /// list is empty or every threshold is higher.
    /// </summary>
    public Rank GetRankData(int multiplayerXP)
    {
        Rank maxRank = null;

        for (int i = 0; i < ranks.Count; i++)
        {
            Rank rank = ranks[i];

            if (multiplayerXP >= rank.xp)
            {
                if (maxRank == null || rank.index > maxRank.index)
                {
                    maxRank = rank;
                }
            }
        }

        return maxRank;
    }
}
