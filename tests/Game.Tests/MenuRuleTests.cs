using System.Collections.Generic;
using GameSparks.Api;
using GameSparks.Core;
using UnityEngine;
using Xunit;
using static MenuJobTests;

/// <summary>
/// The rules the menu's jobs rest on: equipment totals, the deck bounds, the item game's win rule and
/// paid roll, the upgrade gates.
/// </summary>
public class MenuRuleTests
{
    /// <summary>Totals = base + per item: perLevel * level + round(perTier * (tier + 1 + tierBoosts[tier])).</summary>
    [Theory]
    [InlineData(3, 10, 15, 47)] // Ember Staff, tier 3 level 1: damage 1 + round(2 * 4.5)
    [InlineData(2, 8, 9, 59)]   // Ember Robe, tier 2 level 2: health 3 * 2 + round(4 * 3.25)
    public void EquipmentTotalsCountLevelTierAndTierBoost(int worn, int wear, int damage, int health)
    {
        ToMenu(s =>
        {
            Set(Owned(worn), "isEquipped", false);
            Set(Owned(wear), "isEquipped", true);
        });

        string screen = Play.Run("tap GameManager.OpenEquipmentScreen", "wait 1", "screen");
        Assert.Contains("TextTotalDamage: " + damage, screen);
        Assert.Contains("TextTotalHealth: " + health, screen);
    }

    [Theory]
    [InlineData(19, false)]
    [InlineData(20, true)]
    [InlineData(31, false)]
    public void TheDeckCanBeSavedWithTwentyToThirtyCards(int cards, bool canSave)
    {
        ToMenu();
        Play.Run("tap PanelManager.ShowPanel Inventory", "wait 1");

        // Set directly, so no ownership limit applies and 31 copies are possible; the filter
        // toggle below redraws the view.
        GameManager.ins.Inventory.CurrentDeck = new List<CardEntry> { new CardEntry { cardID = "spark", amount = cards, level = 1 } };
        string screen = Play.Run("tap UIInventory.ToggleFilterDeck", "wait 1", "screen");
        Assert.Contains("TextDeckSize: Deck Size / " + cards + "/30", screen);
        Assert.Contains(canSave ? "ButtonSave," : "ButtonSave (off)", screen);
    }

    [Fact]
    public void TheDeckHoldsNoMoreCopiesThanOwnedAndDropsThemOneAtATime()
    {
        ToMenu();
        Play.Run("tap PanelManager.ShowPanel Inventory", "wait 1");

        GameManager.ins.Inventory.Cards = new List<CardEntry> { new CardEntry { cardID = "spark", amount = 2, level = 1 } };
        // The third add is refused because only 2 copies are owned.
        Assert.Contains("EquipOverlay#1: TextAmount=2/2", Play.Run("tap UIInventory.EquipCard spark", "tap UIInventory.EquipCard spark", "tap UIInventory.EquipCard spark", "screen"));
        // 0 is the deck position, and only one copy is removed.
        Assert.Contains("EquipOverlay#1: TextAmount=1/2", Play.Run("tap UIInventory.UnequipCard 0", "screen"));
    }

    static void ItemGameThresholds(GSData account, int min, int max)
    {
        // The thresholds of the first tier are written as long.
        GSData tier1 = account.GetGSData("itemGame").GetGSDataList("tiers")[0];
        Set(tier1, "min", (long)min);
        Set(tier1, "max", (long)max);
    }

    /// <summary>A roll wins when min &lt;= roll1 + roll2 &lt;= max (5..8 here).</summary>
    [Theory]
    [InlineData(2, 2, false)]
    [InlineData(1, 4, true)]
    [InlineData(3, 6, false)]
    public void TheItemGameIsWonBetweenTheThresholds(int roll1, int roll2, bool won)
    {
        ToMenu(s => ItemGameThresholds(s, 5, 8), roll1, roll2);

        string screen = Play.Run("tap PanelManager.ShowPanel ItemGame", "wait 1", "tap UIItemGame.rollPressed", "wait 4", "screen");
        Assert.Contains("resultText: " + (roll1 + roll2), screen);
        Assert.Equal(won ? "banner_win" : "banner_lose", Object.FindObjectOfType<UIItemGame>().bannerObject.GetComponent<Animator>().CurrentState);
        // A lost roll offers a reroll for 15 gems.
        Assert.Contains(won ? "rollButtonText: NEXT PRIZE" : "rollButtonText: AGAIN / 15x", screen);
        Assert.Contains(won ? "EquipmentNew: TextTitle=" : "ButtonExitText: Stop", screen);
    }

    [Fact]
    public void ARerollWithTooFewGemsOpensTheShopAndAnAdGivesAFreeOne()
    {
        // 10 gems are below the 15-gem reroll cost; the first roll gives 4 and loses, and the ad
        // roll gives 3 + 3 = 6 and wins.
        ToMenu(s => { ItemGameThresholds(s, 5, 8); Set(Stats, "currency1", 10L); }, 2, 2, 3, 3);

        string screen = Play.Run("tap PanelManager.ShowPanel ItemGame", "wait 1", "tap UIItemGame.rollPressed", "wait 4", "screen");
        Assert.Contains("ButtonRerollAds", screen);

        Assert.Contains("[Panel] IAPShop (current)", Play.Run("tap UIItemGame.rollPressed", "wait 1", "screen"));
        Assert.Contains("[Panel] ItemGame (current)", Play.Run("tap UIShop.Exit", "wait 1", "screen"));

        screen = Play.Run("tap UIItemGame.RollWithAds", "wait 5", "screen");
        Assert.Contains("resultText: 6", screen);
        Assert.Contains("rollButtonText: NEXT PRIZE", screen);
        // The ad roll takes no gems.
        Assert.Contains("Counters: gems 10", screen);
        Assert.DoesNotContain("[Panel] Loading", screen);
    }

    [Fact]
    public void AFailedRollGivesTheRollAndExitButtonsBack()
    {
        ToMenu();
        Play.Run("tap PanelManager.ShowPanel ItemGame", "wait 1");

        // The session ends before the roll, so the server refuses it.
        GS.Reset();
        Assert.Contains("RollButton, ButtonExit", Play.Run("tap UIItemGame.rollPressed", "wait 4", "screen"));
    }

    [Fact]
    public void AWonPrizeMissingFromTheLoadedCatalogueStillEndsTheRoll()
    {
        ToMenu(s => Set(s.GetGSData("itemGame"), "itemTypes", new List<object> { "hat" }), 3, 4);
        // The server's hats are replaced after the client has loaded the catalogue.
        GameServer.State.GetGSDataList("equipment").FindAll(e => e.GetString("type") == "hat").ForEach(e => Set(e, "id", e.GetString("id") + "_v2"));

        string screen = Play.Run("tap PanelManager.ShowPanel ItemGame", "wait 1", "tap UIItemGame.rollPressed", "wait 4", "screen");
        Assert.Contains("rollButtonText: NEXT PRIZE", screen);
    }

    /// <summary>The staff (tier 0, player level 3, max level 10, cost 5 craftingMat1).</summary>
    [Theory]
    [InlineData(10, 20, false, "Can't upgrade | You cannot upgrade this item above level 10")]
    [InlineData(3, 20, false, "Can't upgrade | You must be at least level 4 to upgrade this item to level 4")]
    [InlineData(2, 4, true, "Not enough materials | Scrap items to get more crafting materials!")]
    public void UpgradesAreRefusedAtMaxLevelAbovePlayerLevelAndWithoutMaterials(int level, int materials, bool prompt, string dialog)
    {
        ToMenu(s => { Set(Owned(3), "level", (long)level); Set(Stats, "craftingMat1", (long)materials); });

        Play.Run("tap GameManager.OpenEquipmentScreen", "wait 1", "click EquipmentInfoSmall#3", "wait 1", "tap UIEquipmentPanel.UpgradeItem", "wait 1");
        if (prompt)
            Play.Run("tap UIUpgradePrompt.Upgrade", "wait 1");

        Assert.Contains("Dialog: " + dialog, Play.Run("screen"));
        // A refused upgrade leaves both the level and the materials unchanged.
        Assert.Equal(level, Owned(3).GetInt("level"));
        Assert.Equal(materials, Stats.GetInt("craftingMat1"));
    }
}
