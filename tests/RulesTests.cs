/*
 * Checks two tables loaded from shipped assets: rank thresholds in MultiplayerSettings and upgrade
 * tiers in GameDatabase. Changing those assets changes the expected numbers.
 */
using UnityEngine;
using Xunit;

public class RulesTests
{
    [Fact]
    public void RankIsTheHighestReachedThreshold()
    {
        var settings = Resources.Load<MultiplayerSettings>("MultiplayerSettings");
        // Negative points match no rank.
        Assert.Null(settings.GetRankData(-1));
        Assert.Equal(0, settings.GetRankData(0).index);
        Assert.Equal(1, settings.GetRankData(299).index);
        Assert.Equal(settings.ranks.Count - 1, settings.GetRankData(1000000).index);
    }

    [Fact]
    public void UpgradeTiersOutsideOneToThreeAreFree()
    {
        var health = Resources.Load<GameDatabase>("GameDatabase").HealthLevels;
        Assert.Equal(new[] { 0, 10, 20, 30, 0 }, new[] { health.Level(0), health.Level(1), health.Level(2), health.Level(3), health.Level(4) });
        Assert.Equal(0, health.Gold(4));
        Assert.True(health.Gold(3) > health.Gold(1));
    }
}
