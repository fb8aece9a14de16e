using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    // A save holding only this much gold, launched with the flag picker closed and the shop open.
    private static string OpenShop(int gold)
    {
        string save = Directory.CreateTempSubdirectory("save").FullName;
        File.WriteAllText(Path.Combine(save, SaveManager._savePath), "Gold\t" + gold + "\n");
        TestGame.Launch(save);
        TestGame.Click("CloseButton");
        TestGame.Click("MainPanel/ShopButton");
        return save;
    }

    private static string SaveFile(string save)
    {
        return File.ReadAllText(Path.Combine(save, SaveManager._savePath));
    }

    // The active card (a clone named like path) whose Name reads name.
    private static Transform Card(string path, string name)
    {
        return SceneKit.FindAll(path).Select(g => g.transform).FirstOrDefault(t => t.Find("Name").GetComponent<Text>().text == name);
    }

    private static void Tap(Transform card, string child, float seconds = 0.5f)
    {
        PointerInput.Click(card.Find(child).gameObject);
        EngineLoop.Run(seconds);
    }

    [Theory]
    [InlineData(600, true)]
    [InlineData(499, false)]
    public void BuyingAUnitTakesItsPriceOrShowsTheMessage(int gold, bool bought)
    {
        string save = OpenShop(gold);
        string before = SaveFile(save);

        Tap(Card("Units/UnitTemplate(Clone)", "Spearman"), "BuyButton");

        if (!bought)
        {
            Assert.Equal("You don't have enough money to buy this unit.", TestGame.Text("MessageBox/Message"));
            Assert.Equal(before, SaveFile(save));
            return;
        }
        Assert.Equal((gold - 500).ToString(), TestGame.Saved(save, "Gold"));
        Assert.Equal((gold - 500).ToString(), TestGame.Text("GoldText"));
        Assert.Equal("[true,true,true,false,false,false,false,false]", TestGame.Saved(save, "Units"));
        Assert.False(Card("Units/UnitTemplate(Clone)", "Spearman").Find("BuyButton").gameObject.activeSelf);
        Assert.NotNull(Card("Upgrades/UpgradeTemplate(Clone)", "Spearman"));
        TestGame.Click("ShopPanel/HomeButton");
        TestGame.Click("MainPanel/PlayButton");
        TestGame.Click("LevelButton(Clone)");
        Assert.NotNull(Card("FormationPanel/Units/UnitButton(Clone)", "Spearman"));
    }

    // Each tier costs its percentage of the unit's gold and adds its percentage of the stat.
    [Theory]
    [InlineData("Swordsman", 0, new[] { 50, 125, 250 }, new[] { "Health + 10", "Health + 20", "Health + 30" }, "Stats/Health", "Health: 160")]
    [InlineData("Archer", 1, new[] { 100, 240, 480 }, new[] { "Attack + 1", "Attack + 2", "Attack + 2" }, "Stats/Damage", "Damage: 13")]
    public void UpgradeTiersCostTheirShareOfTheUnitsGoldUntilTierThree(string unit, int id, int[] prices, string[] bonuses, string stat, string upgraded)
    {
        string save = OpenShop(1000);
        Transform card = Card("Upgrades/UpgradeTemplate(Clone)", unit);
        int gold = 1000;
        for (int tier = 0; tier < 3; tier++)
        {
            Assert.Equal(prices[tier].ToString("#,###"), card.Find("BuyButton/Price").GetComponent<Text>().text);
            Assert.Equal(bonuses[tier], card.Find("Amount").GetComponent<Text>().text);
            Tap(card, "BuyButton");
            gold -= prices[tier];
            Assert.Equal(gold.ToString(), TestGame.Saved(save, "Gold"));
            Assert.Equal(tier + 1, SaveManager.Instance.Data.Upgrades[id]);
            Assert.Equal(tier + 1, card.GetComponentsInChildren<Text>().Count(t => t.text == "*"));
        }
        Assert.False(card.Find("BuyButton").gameObject.activeSelf);
        Assert.Equal(upgraded, card.Find(stat).GetComponent<Text>().text);
    }

    [Theory]
    [InlineData(1200, "RentButton", 900)]
    [InlineData(1200, "BuyGoldButton", 0)]
    [InlineData(299, "RentButton", 299)]
    public void RentPanelRentsForItsShareOrBuysForTheWholePrice(int gold, string button, int left)
    {
        string save = OpenShop(gold);
        Transform card = Card("Units/UnitTemplate(Clone)", "Brawler");
        Tap(card, "InfoButton");
        Assert.Equal("300", TestGame.Text("RentPanel/RentButton/RentPrice"));

        TestGame.Click("RentPanel/" + button);

        bool paid = left != gold;
        Assert.Equal(left.ToString(), TestGame.Saved(save, "Gold"));
        Assert.Equal(paid, SaveManager.Instance.Data.Units[5]);
        Assert.Equal(paid, SceneKit.Find("RentPanel") == null);
        Assert.Equal(!paid, card.Find("BuyButton").gameObject.activeSelf);
        Assert.Equal(!paid, SceneKit.Find("MessageBox") != null);
    }

    // The store declines every purchase; only this test's own call makes the next one paid.
    [Theory]
    [InlineData("GoldPacks/IAPTemplate(Clone)", "Gold", "0", "1000", true)]
    [InlineData("ShopPanel/NoAdsButton", "NoAds", "false", "true", false)]
    [InlineData("RentPanel/BuyIAPButton", "Units", "[true,true,false,false,false,false,false,false]", "[true,true,true,false,false,false,false,false]", false)]
    public void StoreAnswersUnpaidAndGrantsOnlyAPaidPurchase(string button, string tag, string before, string after, bool stays)
    {
        string save = OpenShop(0);
        if (button.StartsWith("RentPanel"))
        {
            Tap(Card("Units/UnitTemplate(Clone)", "Spearman"), "InfoButton");
        }
        string unpaid = SaveFile(save);

        TestGame.Click(button);
        Assert.Equal(unpaid, SaveFile(save));
        Assert.Equal(before, TestGame.Saved(save, tag));

        FakeStore.NextPurchaseSucceeds = true;
        TestGame.Click(button);
        Assert.Equal(after, TestGame.Saved(save, tag));
        Assert.Equal(stays, SceneKit.Find(button) != null);
        // One upgrade card for each owned unit: the unit bought from the store gets exactly one.
        Assert.Equal(SaveManager.Instance.Data.Units.Count(owned => owned), SceneKit.FindAll("Upgrades/UpgradeTemplate(Clone)").Count);
    }

    [Theory]
    [InlineData(800, true)]
    [InlineData(799, false)]
    public void BoughtSpecialIsEquippedInTheFormationAndShownInBattle(int gold, bool bought)
    {
        string save = OpenShop(gold);
        Tap(Card("Specials/SpecialTemplate(Clone)", "Heal"), "BuyButton");
        Assert.Equal(bought ? "[true,false,false]" : "[false,false,false]", TestGame.Saved(save, "Specials"));
        if (!bought)
        {
            Assert.Equal("You don't have enough money to buy this Special.", TestGame.Text("MessageBox/Message"));
            return;
        }

        TestGame.Click("ShopPanel/HomeButton");
        TestGame.Click("MainPanel/PlayButton");
        TestGame.Click("LevelButton(Clone)");
        TestGame.Click("FormationPanel/Specials/SpecialButton(Clone)");
        Assert.Same(MainMenu.Instance.Database.Specials[0].Special, GameDatabase.Match.SpecialA);
        PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)")[0]);
        TestGame.Click("Grid/Slot0", 0.1f);
        TestGame.Click("StartButton", 6f);
        Assert.Equal("SpecialHeal", SceneKit.Find("Game panel/SpecialA").GetComponent<Image>().sprite.name);
    }

    // Holding a stat for half a second shows its help; letting go or sliding off hides it.
    [Theory]
    [InlineData("Epics/EpicTemplate(Clone)", "Dragon", "KnockbackRow/Knockback", "Knockback: 8", "Knockback", true)]
    [InlineData("Units/UnitTemplate(Clone)", "Swordsman", "Accuracy", "Accuracy: 100%", "Accuracy", false)]
    public void HoldingAStatShowsItsHelp(string cards, string unit, string stat, string shown, string help, bool epic)
    {
        OpenShop(0);
        Transform card = Card(cards, unit);
        GameObject label = card.Find("Stats/" + stat).gameObject;
        Assert.Equal(shown, label.GetComponent<Text>().text);
        Assert.Equal(epic, card.Find("Stats/Epic").gameObject.activeSelf);

        PointerInput.Down(label);
        EngineLoop.Run(0.3f);
        Assert.Null(SceneKit.Find("StatInfo"));
        EngineLoop.Run(0.3f);
        Assert.Equal(help, TestGame.Text("StatInfo/Title"));
        Assert.Equal(MainMenu.Instance.Database.Stats.First(s => s.Name == help).Description, TestGame.Text("StatInfo/Description"));
        PointerInput.Release(label);
        Assert.Null(SceneKit.Find("StatInfo"));

        PointerInput.Down(label);
        EngineLoop.Run(0.6f);
        PointerInput.Exit(label);
        Assert.Null(SceneKit.Find("StatInfo"));
    }
}
