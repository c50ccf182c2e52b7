using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The menu's jobs (J17-J27): item game, shop, ads, gem packs, equipment, scrap, upgrade, mage look,
/// deck editor, quests and leaderboards, each once through the host's commands.
/// </summary>
public class MenuJobTests
{
    /// <summary>The server's dice: the given faces in turn (then 1s); other picks from a fixed seed.</summary>
    public class Dice : System.Random
    {
        readonly Queue<int> faces;

        public Dice(params int[] faces) : base(7) { this.faces = new Queue<int>(faces); }

        /// <summary>
        /// Only calls with maxValue 7 are die rolls, so they take the queued faces in order and
        /// then 1s; every other pick comes from seed 7, so prizes and other picks repeat from run
        /// to run.
        /// </summary>
        public override int Next(int minValue, int maxValue) => maxValue == 7 ? (faces.Count > 0 ? faces.Dequeue() : 1) : base.Next(minValue, maxValue);
    }

    /// <summary>Boots, lets the test change the account before login, then goes to the main menu.</summary>
    internal static void ToMenu(Action<GSData> account = null, params int[] dice)
    {
        // Boot comes first, so the dice and account changes below land before login reads them.
        Play.Boot();
        // Set before login, so every server roll in the test uses these faces.
        GameServer.Random = new Dice(dice);
        // The account is edited before TapToContinue logs in, so the client loads it already
        // changed.
        account?.Invoke(GameServer.State);
        Play.Run("wait 1", "click TapToContinue", "wait 3");
    }

    public static GSData Stats => GameServer.State.GetGSData("playerStats");

    /// <summary>
    /// List.Find gives null when no item has this refID; the scrap tests rely on that to show an
    /// item is gone.
    /// </summary>
    public static GSData Owned(int refID) => GameServer.State.GetGSData("inventory").GetGSDataList("equipment").Find(e => e.GetInt("refID") == refID);

    /// <summary>
    /// Writes straight into the backing dictionary, so the caller picks the stored type; the tests
    /// pass numbers as long.
    /// </summary>
    internal static void Set(GSData data, string key, object value) => data.BaseData[key] = value;

    [Fact]
    public void ItemGameWinShowsThePrizeAndKeepingItAddsItToTheAccount()
    {
        // 3 + 4 = 7, a winning total with the default thresholds.
        ToMenu(null, 3, 4);
        var game = UnityEngine.Object.FindObjectOfType<UIItemGame>();

        string screen = Play.Run("tap PanelManager.ShowPanel ItemGame", "wait 1", "tap UIItemGame.rollPressed", "wait 4", "screen");
        Assert.Equal("banner_win", game.bannerObject.GetComponent<Animator>().CurrentState);
        Assert.Contains("resultText: 7", screen);
        Assert.Contains("rollButtonText: NEXT PRIZE", screen);
        Assert.Contains("EquipmentNew: TextTitle=", screen);

        Assert.Contains("Card#1: TextName=", Play.Run("tap UIItemGame.Compare", "wait 1", "screen"));
        // Only leaving through ExitAndAccept keeps the prize.
        screen = Play.Run("tap UIItemGame.ExitAndAccept Main", "wait 1", "screen");
        Assert.Contains("[Panel] Main (current)", screen);
        // 12 includes the kept prize.
        Assert.Equal(12, GameServer.State.GetGSData("inventory").GetGSDataList("equipment").Count);
    }

    [Fact]
    public void BuyingAChestTakesGemsAndShowsItsRewardsThenTooFewGemsIsRefused()
    {
        ToMenu();

        Play.Run("tap PanelManager.ShowPanel IAPShop", "wait 1", "tap ChestItem1.Activate 1", "wait 1");
        // Chest 1 costs 40 gems: 150 becomes 110.
        Assert.Equal(110, Stats.GetInt("currency1"));
        Assert.Contains("RewardsText: Tap Chest", Play.Run("screen"));
        Assert.Contains("TextTitle: ", Play.Run("click RewardsText", "wait 2", "screen"));
        Assert.Contains("RewardText: +10 gems", Play.Run("click ContinueText", "wait 2", "screen"));

        // Chest 2 costs more than the 110 gems left, so it is refused and the gem count does not
        // change.
        string screen = Play.Run("click ContinueText", "wait 2", "tap ChestItem2.Activate 2", "wait 1", "screen");
        Assert.Contains("[Panel] IAPShop (current)", screen);
        Assert.Contains("Dialog:  | Not enough gems!", screen);
        Assert.Contains("Counters: gems 110", screen);
        Assert.Equal(110, Stats.GetInt("currency1"));

        // An answer with no script data (the session has ended) takes nothing and stays in the shop.
        GS.Reset();
        // The dialog is closed first so the second chest tap reaches the shop.
        screen = Play.Run("tap DialogBox.Confirm", "tap ChestItem1.Activate 1", "wait 1", "screen");
        Assert.Contains("[Panel] IAPShop (current)", screen);
        Assert.Contains("Counters: gems 110", screen);
    }

    [Fact]
    public void WatchingTheRewardedVideoAddsGems()
    {
        Play.Boot();
        // Before login no ad is set up: there is none to show.
        Assert.False(AdmobManager.Ins.DisplayAd());
        Play.Run("wait 1", "click TapToContinue", "wait 3");

        string screen = Play.Run("tap PanelManager.ShowPanel IAPShop", "wait 1", "tap GemItem0.Activate 0", "wait 2", "screen");
        // The video adds 10 gems: 150 becomes 160.
        Assert.Contains("Counters: gems 160", screen);
        Assert.DoesNotContain("[Panel] Loading", screen);
        Assert.Equal(160, Stats.GetInt("currency1"));
    }

    [Fact]
    public void AnUnpaidGemPackShowsTheFailureAndAPaidOneCreditsGems()
    {
        ToMenu();

        string screen = Play.Run("tap PanelManager.ShowPanel IAPShop", "wait 1", "tap GemItem1.Activate 1", "wait 1", "screen");
        Assert.Contains("Dialog: Something went wrong | Purchase not successful", screen);
        Assert.DoesNotContain("[Panel] Loading", screen);
        // The failed purchase leaves the 150 starting gems untouched.
        Assert.Equal(150, Stats.GetInt("currency1"));

        // Set before the tap, so this purchase is the paid one.
        StoreStandIn.PayNext = true;
        screen = Play.Run("tap DialogBox.Confirm", "tap GemItem2.Activate 2", "wait 1", "screen");
        // Pack 2 credits 550 gems: 150 becomes 700.
        Assert.Equal(700, Stats.GetInt("currency1"));
        Assert.DoesNotContain("Dialog:", screen);
        Assert.DoesNotContain("[Panel] Loading", screen);
    }

    [Fact]
    public void EquippingAComparedStaffSavesItAndRaisesTheDamageTotal()
    {
        ToMenu();

        string screen = Play.Run("tap GameManager.OpenEquipmentScreen", "wait 1", "screen");
        // 9 is the total with the starting Apprentice Staff; the Ember Staff raises it to 15, as
        // the totals theory also expects.
        Assert.Contains("TextTotalDamage: 9", screen);
        Assert.Contains("EquipmentInfoSmall#3: TextTitle=Apprentice Staff", screen);

        screen = Play.Run("click EquipmentInfoSmall#3", "wait 1", "click EquipmentInfoSmall#2", "wait 1", "screen");
        Assert.Contains("TextName=Meteor", screen);
        Assert.Contains("ButtonEquip,", screen);

        screen = Play.Run("tap UIEquipmentPanel.CompareItems", "wait 1", "screen");
        Assert.Contains("EquipmentInfoSmall#2: TextTitle=Ember Staff", screen);
        Assert.Contains("ButtonEquipCompared", screen);

        screen = Play.Run("tap UIEquipmentPanel.EquipCard", "wait 1", "tap UIEquipmentPanel.GoBack", "wait 1", "screen");
        Assert.Contains("EquipmentInfoSmall#3: TextTitle=Ember Staff", screen);
        Assert.Contains("TextTotalDamage: 15", screen);
        Assert.Contains("Staff=set_1 Staff", screen);
        // Item 10 is the Ember Staff and item 3 the Apprentice Staff; equipping one must unequip
        // the other on the server too.
        Assert.True(Owned(10).GetBoolean("isEquipped"));
        Assert.False(Owned(3).GetBoolean("isEquipped"));
    }

    /// <summary>The item list scrolls no further than its last full page, also without arrow buttons.</summary>
    [Fact]
    public void TheItemListStopsAtItsLastFullPageWithoutArrowButtons()
    {
        ToMenu();
        var snap = UnityEngine.Object.FindObjectOfType<HorizontalSnap>();
        // Without arrow buttons, the clamping must still hold on its own.
        snap.ButtonNext = snap.ButtonBack = null;

        // Index 9 lies past the last full page.
        Play.Run("tap GameManager.OpenEquipmentScreen", "wait 1", "click EquipmentInfoSmall#3", "wait 1", "tap HorizontalSnap.GoToIndex 9", "wait 2");
        // 0 means the list stayed on its first page, which is also its last full page.
        Assert.Equal(0f, snap.Container.localPosition.x);
    }

    [Fact]
    public void ScrappingOneItemAndTheUnusedRestAddsMaterials()
    {
        ToMenu();

        string screen = Play.Run("tap GameManager.OpenEquipmentScreen", "wait 1", "click EquipmentInfoSmall#3", "wait 1",
            "click EquipmentInfoSmall#3", "wait 1", "tap UIEquipmentPanel.Sell", "wait 1", "screen");
        Assert.Contains("Dialog: Scrap item for materials?", screen);
        screen = Play.Run("tap DialogBox.Confirm", "wait 1", "screen");
        // Scrapping item 9 gives 3 of the first material: 20 becomes 23.
        Assert.Contains("TextCost: x3", screen);
        Assert.Contains("materials 23/5/1", screen);
        Assert.Null(Owned(9));

        screen = Play.Run("tap UIResourceRewards.Exit", "tap UIEquipmentPanel.SellUnused", "wait 1", "screen");
        // Only one unworn item is left to scrap, item 10.
        Assert.Contains("Dialog: Scrap <color=green>1</color> item for materials?", screen);
        screen = Play.Run("tap DialogBox.Confirm", "wait 1", "screen");
        Assert.Contains("Material2: TextCost=x3", screen);
        Assert.DoesNotContain("[Panel] Loading", screen);
        Assert.Null(Owned(10));
        // Scrapping the rest gives 10 more of the first material: 23 becomes 33.
        Assert.Equal(33, Stats.GetInt("craftingMat1"));
    }

    [Fact]
    public void ScrappingTheUnusedCosmeticsKeepsTheUnsellableOneAndAnItemTheCatalogueLacksIsSkipped()
    {
        // The player wears the Cosmetic Set 1 scarf and keeps the unsellable one; hat 7 is gone from the catalogue.
        ToMenu(s => { Set(Owned(5), "isEquipped", false); Set(Owned(11), "id", "cosmetic_set_1"); Set(Owned(11), "isEquipped", true); Set(Owned(7), "id", "hat_retired"); });

        // Item 5 is unworn but unsellable, hat 7 is skipped, and item 11 is worn, so the count is
        // 0.
        string screen = Play.Run("tap GameManager.OpenEquipmentScreen", "wait 1", "click EquipmentInfoSmall#6", "wait 1", "tap UIEquipmentPanel.SellUnused", "wait 1", "screen");
        Assert.Contains("Dialog: Scrap <color=green>0</color> item for materials?", screen);
        Play.Run("tap DialogBox.Confirm", "wait 1");
        // The unworn but unsellable item survives the confirm.
        Assert.NotNull(Owned(5));
    }

    [Fact]
    public void UpgradingTheStaffShowsTheCostsAndRaisesItsLevel()
    {
        // The upgrade quest not started yet, so no quest reward takes over the screen.
        ToMenu(s => Set(s.GetGSDataList("quests")[0], "startTime", DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds()));

        string screen = Play.Run("tap GameManager.OpenEquipmentScreen", "wait 1", "click EquipmentInfoSmall#3", "wait 1",
            "tap UIEquipmentPanel.UpgradeItem", "wait 1", "screen");
        Assert.Contains("TextItemName: Apprentice Staff", screen);
        // The upgrade costs 5 of the first material: 20 becomes 15.
        Assert.Contains("TextCost: x5", screen);

        screen = Play.Run("tap UIUpgradePrompt.Upgrade", "wait 2", "screen");
        // The staff goes from level 2 to 3.
        Assert.Contains("UpgradeAnimation: TextLevel=LVL 3 | TextStat=+5", screen);
        Assert.Contains("materials 15/5/1", screen);
        Assert.Equal(3, Owned(3).GetInt("level"));
        Assert.Equal(15, Stats.GetInt("craftingMat1"));
        Assert.Contains("EquipmentInfoSmall#1: TextTitle=Apprentice Staff | TextInfo=A stick, mostly. | TextStat=<sprite name=sword>+5 | TextLevel=Lvl 3",
            Play.Run("click TextTapToContinue", "wait 1", "screen"));

        // Upgrading the unworn Frost Staff leaves the worn staff's slot at its own level.
        Play.Run("click EquipmentInfoSmall#3", "wait 1", "tap UIEquipmentPanel.UpgradeItem", "wait 1", "tap UIUpgradePrompt.Upgrade", "wait 2",
            "click TextTapToContinue", "wait 1");
        // Slot 3 must still show the worn Apprentice Staff at level 3, not the upgraded Frost
        // Staff.
        Assert.Contains("EquipmentInfoSmall#3: TextTitle=Apprentice Staff | TextInfo=A stick, mostly. | TextStat=<sprite name=sword>+5 | TextLevel=Lvl 3",
            Play.Run("tap UIEquipmentPanel.GoBack", "wait 1", "screen"));
    }

    [Fact]
    public void SwitchedEyesAndSkinAreSavedOnExit()
    {
        ToMenu();

        // False steps the eyes one way and true steps the skin the other way.
        Assert.Contains("Eyes=eyes2, Head=head4", Play.Run("tap GameManager.OpenEquipmentScreen", "wait 1", "tap MageEyeSelect.SwitchEyes false",
            "tap MageSkinSelect.SwitchSkin true", "wait 1", "screen"));

        Assert.Contains("[Panel] Main (current)", Play.Run("tap UIEquipmentPanel.Exit", "wait 1", "screen"));
        // These are only checked after Exit, the point where the look is saved.
        Assert.Equal(2, GameServer.State.GetInt("eyeID"));
        Assert.Equal(4, GameServer.State.GetInt("skinID"));
    }

    [Fact]
    public void TheDeckEditorListsTheCatalogueWithNothingOwnedAndSaveOff()
    {
        ToMenu();

        string screen = Play.Run("tap PanelManager.ShowPanel Inventory", "wait 1", "screen");
        Assert.Contains("Card#1: TextName=Spark", screen);
        // Nothing is owned, so each card shows 0 owned and 0 in the deck.
        Assert.Contains("EquipOverlay#6: TextAmount=0/0", screen);
        // An empty deck is under the 20-card minimum, so Save starts off.
        Assert.Contains("TextDeckSize: Deck Size / 0/30", screen);
        Assert.Contains("ButtonSave (off)", screen);
        Assert.Contains("ButtonPrevious (off), ButtonNext,", screen);

        screen = Play.Run("tap UIInventory.NextPage", "wait 1", "tap UIInventory.SwitchCategory", "wait 1", "screen");
        Assert.Contains("ButtonPrevious, ButtonNext (off)", screen);
        Assert.Contains("ButtonSwitch: Label=Deck", screen);
    }

    [Fact]
    public void AFinishedQuestIsRewardedAtLoginAndCountsDownToItsRestart()
    {
        // A count of 1 finishes the first quest, so its reward opens at login.
        ToMenu(s => Set(s.GetGSDataList("quests")[0], "count", 1L));

        string screen = Play.Run("screen");
        Assert.Contains("RewardsText: Tap Chest", screen);
        Assert.Contains("QuestBar#1: TextDescription=Upgrade an item | TextProgress=Starts in: 2", screen);
        Assert.Contains("RewardText: +20 gems", Play.Run("click RewardsText", "wait 2", "screen"));
        // The quest pays 20 gems: 150 becomes 170.
        Assert.Contains("GemsLabel: 170", Play.Run("click ContinueText", "wait 2", "screen"));

        screen = Play.Run("tap QuestBar#2.DisplayQuestReward", "wait 1", "screen");
        Assert.Contains("[Panel] QuestRewardInfo (current)", screen);
        Assert.Contains("TextTitle: Frost Owl", screen);
        Assert.Contains("TextInfo=A new pet", screen);
    }

    [Fact]
    public void LeaderboardsShowMyRankThenTheTopPages()
    {
        ToMenu();

        string screen = Play.Run("tap PanelManager.ShowPanelKeepOthers Leaderboards", "wait 1", "screen");
        Assert.Contains("TextTitle: My Rank", screen);
        // In the My Rank view the player is on the sixth plate, at rank 11.
        Assert.Contains("NamePlate6: TextRank=11 | TextName=Player | TextTotalRP=130", screen);
        var plates = UnityEngine.Object.FindObjectOfType<UILeaderboards>().NamePlates;
        // The player's own name is yellow and the others stay white.
        Assert.Equal(Color.yellow, plates[5].TextName.color);
        Assert.Equal(Color.white, plates[4].TextName.color);

        screen = Play.Run("tap UILeaderboards.ToggleType", "wait 1", "screen");
        Assert.Contains("TextTitle: Top 10", screen);
        Assert.Contains("NamePlate10: TextRank=10", screen);
        screen = Play.Run("tap UILeaderboards.Next", "wait 1", "screen");
        Assert.Contains("NamePlate1: TextRank=11 | TextName=Player", screen);
        // The second page holds fewer than four entries, so plate 4 is missing and Next is off.
        Assert.DoesNotContain("NamePlate4:", screen);
        Assert.Contains("ButtonNext (off)", screen);
        Assert.Contains("NamePlate1: TextRank=1 | TextName=Morgana", Play.Run("tap UILeaderboards.Previous", "wait 1", "screen"));
    }
}
