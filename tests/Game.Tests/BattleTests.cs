using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle against the server stand-in's AI opponent (J8 to J16) and the tutorial (J28), driven
/// through the host's commands; then the rules they rest on.
/// </summary>
public class BattleTests
{
    /// <summary>From the menu into a match; the seed fixes the server's shuffles and rolls.</summary>
    static void ToMatch(int seed, Action setup = null)
    {
        Play.ToMenu();
        GameServer.Random = new System.Random(seed);
        setup?.Invoke();
        Play.Run("tap GameManager.FindMatch false", "wait 8");
    }

    /// <summary>An opponent without cards, who never rolls, and with this much health.</summary>
    static void WeakAi(long health)
    {
        GameServer.State.GetGSData("ai").BaseData["equipment"] = new List<object>();
        GameServer.State.GetGSData("ai").GetGSData("playerStats").BaseData["maxHealth"] = health;
    }

    /// <summary>Half seconds of game time until the screen shows the text; the screen then.</summary>
    static string WaitFor(string text, int halfSeconds = 80)
    {
        string screen = Play.Run("screen");
        for (int i = 0; i < halfSeconds && !screen.Contains(text); i++)
            screen = Play.Run("wait 0.5", "screen");
        Assert.Contains(text, screen);
        return screen;
    }

    static string State(string name) => GameObject.Find(name)?.GetComponent<Animator>()?.CurrentState;

    [Fact]
    public void FindMatchFallsBackToTheAiAndStartsTheChallenge()
    {
        Play.ToMenu();
        string searching = Play.Run("tap GameManager.FindMatch false", "screen");
        Assert.Contains("[Panel] Loading", searching);
        // A second press while searching: the menu buttons are locked.
        Assert.Equal("ButtonBattle is not interactable", Play.Run("tap GameManager.FindMatch false"));

        string banner = Play.Run("wait 1", "screen");
        Assert.Contains("[Panel] Info (current)", banner);
        Assert.Contains("TextNameOpponent: Grimwald", banner);
        Assert.DoesNotContain("[Panel] Loading", banner);
    }

    [Fact]
    public void BattleShowsTurnTimerBarsAndTheRoundResult()
    {
        ToMatch(3);
        string turn = Play.Run("screen");
        Assert.Contains("TextMyTurn: <", turn);
        Assert.Contains("ManaText: 5/5", turn);
        Assert.Contains("Bars: PlayerStats 30/30, OpponentStats 30/30, Timer fill 0.8", turn);

        Play.Run("tap GameManager.EndTurn");
        string hit = WaitFor(" Damage");
        Assert.Equal("winner_opponent", State("WinnerBanner(Clone)"));
        Assert.Contains("InfoText: 10 Damage", hit);
        Assert.Contains("PlayerStats: HealthText=20/30", hit);
    }

    [Fact]
    public void PlayingACardRollsItsDieAndSpendsMana()
    {
        ToMatch(3);
        string played = Play.Run("click Card 5", "wait 4", "screen");
        Assert.DoesNotContain("Card 5:", played);
        Assert.Contains("ManaText: 4/5", played);
        Assert.Contains("TextResult: 1", played);
        Assert.Contains("TotalRollUpText=1 ", played);

        // Meteor costs 5: with 4 left the click does nothing.
        string refused = Play.Run("click Card 1", "wait 2", "screen");
        Assert.Contains("Card 1: TextName=Meteor", refused);
        Assert.Contains("ManaText: 4/5", refused);
    }

    [Fact]
    public void ASecondCardPlayedBeforeTheFirstHasPlayedSpendsBoth()
    {
        ToMatch(3);
        // Mend's answer brings the hand without Spark before Spark's turn message plays.
        string played = Play.Run("click Card 5", "click Card 3", "wait 6", "screen");
        Assert.Contains("HandSizeText=3 ", played);
        Assert.Contains("ManaText: 2/5", played);
    }

    [Fact]
    public void DicePickingCardRerollsTheDieOfThePlayerThatIsClicked()
    {
        ToMatch(11);
        // Round 2 begins with the opponent, so its dice are on the field on the player's turn.
        Assert.Contains("TextMyTurn: >", Play.Run("tap GameManager.EndTurn", "wait 2", "screen"));
        WaitFor("TextMyTurn: <");
        Play.Run("click Card 4", "wait 4");
        string picking = Play.Run("click Card 2", "wait 0.5", "screen");
        Assert.Contains("TextActionInfo: Pick one of your dice", picking);

        // The opponent's die is not the player's to pick: nothing happens.
        string wrongDie = Play.Run("click Dice 17", "wait 1", "screen");
        Assert.Contains("TextActionInfo: Pick one of your dice", wrongDie);
        Assert.Contains("Card 2: TextName=Second Chance", wrongDie);

        string rerolled = Play.Run("click Dice 20", "wait 5", "screen");
        Assert.DoesNotContain("TextActionInfo", rerolled);
        Assert.DoesNotContain("Card 2:", rerolled);
        Assert.Contains("Dice 21", rerolled);
        Assert.DoesNotContain("Dice 20", rerolled);
        Assert.Contains("ManaText: 3/5", rerolled);
    }

    [Fact]
    public void HandOverSevenCardsAsksForADiscard()
    {
        ToMatch(3, () => GameServer.State.GetGSData("match").BaseData["handSize"] = 9L);
        string asked = Play.Run("screen");
        Assert.Contains("[Panel] CardSelector", asked);
        Assert.Contains("TextTitle: Discard 2 more card(s)", asked);
        Assert.Equal("ButtonConfirm is not interactable", Play.Run("tap UICardSelector.Confirm"));

        Assert.Contains("TextTitle: Discard 0 more card(s)", Play.Run("click Card 1", "click Card 2", "screen"));
        string discarded = Play.Run("tap UICardSelector.Confirm", "wait 2", "screen");
        Assert.DoesNotContain("CardSelector", discarded);
        Assert.DoesNotContain("Card 1:", discarded);
        Assert.Contains("HandSizeText=7 ", discarded);
    }

    [Fact]
    public void EndTurnHandsTheTurnToTheOpponentAndBack()
    {
        ToMatch(3);
        string theirs = Play.Run("tap GameManager.EndTurn", "wait 1", "screen");
        Assert.Contains("TextMyTurn: >", theirs);
        Assert.Contains("EndTurnButton (off)", theirs);
        Assert.Equal("EndTurnButton is not interactable", Play.Run("tap GameManager.EndTurn"));

        // The round ends, the opponent begins the next one, then it is the player's turn again
        // with two new cards.
        string mine = WaitFor("TextMyTurn: <");
        Assert.Contains("PlayerStats: HealthText=20/30", mine);
        Assert.Contains("HandSizeText=7 ", mine);
        Assert.Contains("ManaText: 5/5", mine);
        Assert.DoesNotContain("EndTurnButton (off)", mine);
    }

    [Fact]
    public void WithdrawAfterConfirmingLosesTheMatchAndReturnsToTheMenu()
    {
        ToMatch(3);
        Assert.Contains("Dialog: Withdraw Match?", Play.Run("key Escape", "screen"));
        Assert.DoesNotContain("Dialog:", Play.Run("tap DialogBox.Cancel", "screen"));
        Assert.Contains("Dialog: Withdraw Match?", Play.Run("key Escape", "screen"));

        Play.Run("tap DialogBox.Confirm");
        Assert.Contains("[Panel] Main (current)", WaitFor("RewardText: +20 xp"));
        Collect("RewardText: -15 rp");
        WaitFor("Tap to continue");
        string menu = Play.Run("click ContinueText", "wait 3", "screen");
        Assert.DoesNotContain("RewardText", menu);
        Assert.DoesNotContain("ButtonBattle (off)", menu);
        Assert.Equal(115, GameServer.State.GetGSData("playerStats").GetInt("totalRP"));
    }

    [Fact]
    public void ClickingTheMageOpensTheEmoteWheelAndPlaysTheEmote()
    {
        ToMatch(3);
        Assert.Contains("Clickable: PlayerMage, Emote1, Emote2, Emote3, Emote4,", Play.Run("click PlayerMage", "screen"));
        string played = Play.Run("click Emote2", "screen");
        Assert.Equal("emote2", GameManager.ins.Player.AnimationPtr.Emote.AnimatorPtr.CurrentState);
        Assert.DoesNotContain("Emote1", played);

        // While the emote plays the wheel stays shut.
        Assert.DoesNotContain("Emote1", Play.Run("click PlayerMage", "screen"));
        Assert.Contains("Emote1", Play.Run("wait 2", "click PlayerMage", "screen"));
    }

    [Fact]
    public void VictoryShowsTheRewardsThenTheItemGameThenReloadsTheMenu()
    {
        ToMatch(3, () => WeakAi(1));
        Play.Run("click Card 5", "wait 4", "tap GameManager.EndTurn");
        WaitFor("RewardText: +60 xp");
        Assert.Equal("vs_playerwinner", GameManager.ins.VersusBannerPtr.AnimatorPtr.CurrentState);
        // A press before the reward has settled is not taken.
        Assert.Contains("RewardText: +60 xp", Play.Run("click RewardPanel", "wait 1", "screen"));
        Collect("RewardText: 25 rp");
        Collect("RewardsText: Tap Chest");
        Play.Run("click RewardChest");
        Assert.Contains("Counters: gems 160", WaitFor("RewardText: +10 gems"));
        Collect("RewardText: x1");
        Collect("[Panel] ItemGame (current)");

        string menu = Play.Run("tap UIItemGame.ExitAndAccept", "wait 3", "screen");
        Assert.Contains("[Panel] Main (current)", menu);
        Assert.Contains("GemsLabel: 160", menu);
        Assert.DoesNotContain("ButtonBattle (off)", menu);
        Assert.Equal(160, GameServer.State.GetGSData("playerStats").GetInt("currency1"));
        Assert.Equal(12, GameServer.State.GetGSData("inventory").GetGSDataList("equipment").Count);
    }

    /// <summary>Once the shown reward takes a tap, taps it away, until the screen shows next.</summary>
    static void Collect(string next)
    {
        WaitFor("Tap to continue");
        Play.Run("click ContinueText");
        WaitFor(next);
    }

    [Fact]
    public void TutorialRunsFromItsResetThroughBattleItemGameAndEquipmentToItsEnd()
    {
        Play.ToMenu();
        GameServer.Random = new System.Random(1);
        Assert.Contains("TutorialText: Welcome to the arena, apprentice!", Play.Run("tap GameManager.ResetTutorial", "wait 4", "screen"));
        string battle = Play.Run("tap Tutorial.TapToContinue", "wait 1", "tap GameManager.FindMatch false", "wait 9", "screen");
        Assert.Contains("TutorialText: Your cards are at the bottom.", battle);

        // Neither a withdraw nor an early end of the turn is taken during the tutorial.
        string refused = Play.Run("key Escape", "tap GameManager.EndTurn", "wait 1", "screen");
        Assert.DoesNotContain("Dialog:", refused);
        Assert.Contains("TextMyTurn: <", refused);

        Play.Run("click Card 1", "wait 4", "click Card 3", "wait 1", "click Dice 6", "wait 4", "tap GameManager.EndTurn", "wait 12",
            "tap Tutorial.TapToContinue", "wait 1", "tap Tutorial.TapToContinue", "wait 1");
        Assert.Contains("TutorialText: Win the duel!", Play.Run("screen"));

        // Each tap on the rewards is also a tap on the tutorial, as one tap on the screen.
        Play.Run("click Card 2", "wait 4", "click Card 4", "wait 4", "tap GameManager.EndTurn", "wait 9", "click ContinueText", "wait 2");
        foreach (string reward in new[] { "ContinueText", "RewardChest", "ContinueText", "ContinueText" })
            Play.Run("tap Tutorial.TapToContinue", "click " + reward, "wait 2");
        Assert.Contains("TutorialText: Good luck!", Play.Run("screen"));

        Play.Run("tap Tutorial.TapToContinue", "wait 1", "tap UIItemGame.rollPressed", "wait 6", "tap UIItemGame.ExitAndAccept", "wait 6");
        // The step's entry does not keep the other panels: the equipment screen opens alone.
        string slot = Play.Run("screen");
        Assert.Contains("TutorialText: Tap the slot of your new item.", slot);
        Assert.Contains("Panels: [Panel] Equipment (current), [Panel] Tutorial", slot);
        Play.Run("click " + Commands.Label(Tutorial.ins.categoryButton), "wait 2", "click EquipmentInfoSmall#2", "wait 2",
            "tap UIEquipmentPanel.CompareItems", "wait 2", "tap UIEquipmentPanel.EquipCard", "wait 2");
        Assert.Contains("TutorialText: Sign up to keep your progress.", Play.Run("screen"));

        string done = Play.Run("tap Tutorial.TapToContinue", "wait 1", "tap Tutorial.TapToContinue", "wait 2", "screen");
        Assert.DoesNotContain("Tutorial", done);
        Assert.False(GameServer.State.GetGSData("playerStats").GetBoolean("isTutorial"));
    }

    // ---- rules ----

    /// <summary>A turn message as the server sends it, that sets the opponent's health.</summary>
    static void Deliver(int messageID, int opponentHealth, string challengeID = null)
    {
        Dictionary<string, object> Stats(int health) => new Dictionary<string, object>
        {
            { "curHealth", (long)health }, { "maxHealth", 30L }, { "curMana", 5L }, { "maxMana", 5L }, { "hasPulled", true },
            { "tookTurn", false }, { "attackDamage", 2L }, { "tempRollUp", 0L }, { "requiresDiscard", false }, { "level", 3L },
            { "totalRP", 0L }, { "name", "" }, { "cardsInHand", 5L },
        };
        string me = GameSparksManager.Ins.PlayerID;
        var scriptData = new Dictionary<string, object>
        {
            { "lastActionID", 0L }, { "round", 1L }, { "part", 1L }, { "currentTurnPart", "draw" },
            { "playerStats", new Dictionary<string, object> { { me, Stats(30) }, { GameManager.ins.Opponent.ID, Stats(opponentHealth) } } },
        };
        var challenge = new Dictionary<string, object> { { "challengeId", challengeID ?? GameManager.ins.CurrentChallengeID }, { "nextPlayer", me }, { "scriptData", scriptData } };
        var data = new Dictionary<string, object> { { "challenge", challenge }, { "scriptData", new Dictionary<string, object> { { "messageID", (long)messageID } } } };
        ChallengeTurnTakenMessage.Listener(new ChallengeTurnTakenMessage(new GSData(data)));
    }

    static string OpponentHealth(params string[] commands) =>
        Play.Run(commands.Append("screen").ToArray()).Split('\n').First(l => l.Contains("OpponentStats:")).Split('|')[0].Trim();

    [Fact]
    public void TurnMessagesPlayInOrderAndStaleOnesAreHandled()
    {
        // The server's first turn message was number 1.
        ToMatch(3);

        // Arrived out of order: 2 then 3.
        Deliver(3, 20);
        Deliver(2, 25);
        Assert.Equal("OpponentStats: HealthText=20/30", OpponentHealth("wait 1"));

        // Another challenge's message is dropped.
        Deliver(4, 1, "another");
        Deliver(4, 15);
        Assert.Equal("OpponentStats: HealthText=15/30", OpponentHealth("wait 1"));

        // 5 never comes: 6 waits about 2 seconds, then plays.
        Deliver(6, 10);
        Assert.Equal("OpponentStats: HealthText=15/30", OpponentHealth("wait 1"));
        Assert.Equal("OpponentStats: HealthText=10/30", OpponentHealth("wait 1.5"));

        // -1 plays (after the wait), but 7 is still the one expected, so 8 waits too.
        Deliver(-1, 9);
        Assert.Equal("OpponentStats: HealthText=9/30", OpponentHealth("wait 2.5"));
        Deliver(8, 8);
        Assert.Equal("OpponentStats: HealthText=9/30", OpponentHealth("wait 1"));
        Assert.Equal("OpponentStats: HealthText=8/30", OpponentHealth("wait 1.5"));

        // An old one, 5 after 8, is dropped once the wait runs out, and 9 then plays at once.
        Deliver(5, 30);
        Assert.Equal("OpponentStats: HealthText=8/30", OpponentHealth("wait 2.5"));
        Deliver(9, 7);
        Assert.Equal("OpponentStats: HealthText=7/30", OpponentHealth("wait 0.5"));
    }

    [Fact]
    public void HealthStaysBetweenZeroAndMaxAndZeroAloneDoesNotEndTheMatch()
    {
        ToMatch(3);
        GameManager.ins.DamagePlayer(true, 2);
        GameManager.ins.HealPlayer(true, 5);
        Assert.Contains("PlayerStats: HealthText=30/30", Play.Run("screen"));

        GameManager.ins.DamagePlayer(false, 40);
        string hit = Play.Run("screen");
        Assert.Contains("OpponentStats: HealthText=0/30", hit);
        // The end screen waits for the server's word on the match.
        Assert.Contains("[Panel] Info (current)", Play.Run("wait 5", "screen"));
    }

    [Theory]
    [InlineData(DamageData.DamageTypes.FIXED, DamageData.PowerTypes.NONE, 7, 7f)]
    [InlineData(DamageData.DamageTypes.PERCENT, DamageData.PowerTypes.NONE, 10, 4.5f)]
    [InlineData(DamageData.DamageTypes.FIXED, DamageData.PowerTypes.BONUS, 7, 19.5f)]
    [InlineData(DamageData.DamageTypes.FIXED, DamageData.PowerTypes.FULL, 7, 29.5f)]
    public void CalculateDamageAddsTheAttackThePowerTypeAsks(DamageData.DamageTypes type, DamageData.PowerTypes power, int amount, float expected)
    {
        // Attack 10 with +5 and +50 percent: 22.5 in all, 12.5 above the base.
        var attacker = new PlayerData { AttackDamage = 10 };
        attacker.TempAttackDamage.Add(new DamageData { Type = DamageData.DamageTypes.FIXED, Value = 5 });
        attacker.TempAttackDamage.Add(new DamageData { Type = DamageData.DamageTypes.PERCENT, Value = 0.5f });
        var defender = new PlayerData { MaxHealth = 45 };

        var damage = new DamageData { Amount = amount, Type = type, PowerType = power };
        Assert.Equal(expected, damage.CalculateDamage(attacker, defender), 3);
    }
}
