using System.Linq;
using com.adjust.sdk;
using GameSparks.Api;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// First throws if no equipment entry has this refID.
    /// </summary>
    static void Wear(int refID, bool equipped) =>
        GameServer.State.GetGSData("inventory").GetGSDataList("equipment").First(e => e.GetInt("refID") == refID).BaseData["isEquipped"] = equipped;

    /// <summary>
    /// Throws unless the screen has exactly such a line to start from.
    /// </summary>
    static string MenuMage() => Play.Run("screen").Split('\n').First(l => l.StartsWith("Mage MenuMage:"));

    [Fact]
    public void J3_LoginFillsTheMainMenuFromTheAccount()
    {
        Play.Boot();
        // State is edited after boot but before the tap, so the login reads these values;
        // currency1 surfaces as the gems counter.
        GameServer.State.GetGSData("playerStats").BaseData["currency1"] = 321L;
        // The hat and robe asserted below follow from these two equipment flags.
        Wear(1, false);
        Wear(7, true);

        // Half a second after the tap the battle button is still disabled; by the later wait no
        // button is.
        string early = Play.Run("wait 1", "click TapToContinue", "wait 0.5", "screen");
        Assert.Contains("ButtonBattle (off)", early);
        string menu = Play.Run("wait 3", "screen");
        Assert.Contains("NameTag: Player", menu);
        Assert.Contains("BarXP: LevelText=3 | ValueText=40 / 200", menu);
        Assert.Contains("BarRP: LevelText=2 | ValueText=130 / 200", menu);
        // The RP bar counts from the previous rank's size, so the label's 130 / 200 shows as 30 /
        // 100 here.
        Assert.Contains("Bars: BarXP 40/200, BarRP 30/100", menu);
        Assert.Contains("Counters: gems 321, materials 20/5/1", menu);
        Assert.DoesNotContain("(off)", menu);
        Assert.Contains("Hat=set_1 Hat, Robe=default Robe", MenuMage());
        Assert.NotNull(GameManager.ins.MenuMageSetup.PetSlot.Find("default(Clone)"));
    }

    [Fact]
    public void J4_FacebookLoginAndLogoutChangeTheButtonAndTheNames()
    {
        Play.ToMenu();

        string options = Play.Run("tap Canvas.ShowPanelKeepOthers Options", "tap FacebookButton.Authenticate", "wait 3",
            "tap Canvas.ShowPanelKeepOthers Options", "screen");
        Assert.Contains("TextButton: LOGOUT OF FACEBOOK", options);
        Assert.Contains("NameFacebook: Label=Facebook: Fay Book", options);
        Assert.Contains("Counters: gems 150", options);

        options = Play.Run("tap FacebookButton.Authenticate", "wait 3", "tap Canvas.ShowPanelKeepOthers Options", "screen");
        Assert.Contains("TextButton: LOGIN WITH FACEBOOK", options);
    }

    [Fact]
    public void J5_TheChosenDisplayNameIsShownAndSaved()
    {
        Play.ToMenu();
        Play.Run("tap Canvas.ShowPanelKeepOthers Options", "tap FacebookButton.Authenticate", "wait 3");

        string menu = Play.Run("tap Canvas.ShowPanelKeepOthers Options", "tap NameFacebook.isOn true", "tap Options.Back", "wait 1", "screen");
        Assert.Contains("NameTag: Fay Book", menu);
        Assert.Equal("Fay Book", GameServer.State.GetString("displayName"));

        // No Google Play sign-in: its name is empty and the default shows.
        menu = Play.Run("tap Canvas.ShowPanelKeepOthers Options", "tap NameGooglePlay.isOn true", "tap Options.Back", "wait 1", "screen");
        Assert.Contains("NameTag: Player", menu);
        Assert.DoesNotContain("PrivacyButton", Play.Run("tap Canvas.ShowPanelKeepOthers Options", "screen"));
    }

    [Fact]
    public void J6_SoundTogglesMuteAndAreKept()
    {
        Play.ToMenu();
        var audio = AudioPlayer.ins;
        Assert.Equal("MusicMain", audio.MusicSource.clip.name);
        int sounds = audio.SFXSource.Played.Count;
        Play.Run("tap Canvas.ShowPanelKeepOthers Options");
        // Opening Options plays exactly one sound effect.
        Assert.Equal(sounds + 1, audio.SFXSource.Played.Count);

        string options = Play.Run("tap MusicToggle.isOn false", "tap SFXToggle.isOn false", "screen");
        Assert.Contains("StatusText=Music OFF", options);
        Assert.Contains("StatusText=SFX OFF", options);
        Assert.Equal(0, audio.MusicSource.volume);
        sounds = audio.SFXSource.Played.Count;
        Play.Run("tap Options.Back");
        // With SFX off, Back plays nothing.
        Assert.Equal(sounds, audio.SFXSource.Played.Count);

        // Toggles must persist across quitting the game.
        options = Play.Run("tap GameManager.QuitGame", "wait 3", "tap Canvas.ShowPanelKeepOthers Options", "screen");
        Assert.Contains("StatusText=Music OFF", options);
        Assert.Equal(0, AudioPlayer.ins.MusicSource.volume);
    }

    [Fact]
    public void J7_BackClosesPanelsThenAsksToQuit()
    {
        Play.ToMenu();

        string screen = Play.Run("tap Canvas.ShowPanel IAPShop", "wait 1", "key Escape", "wait 1", "screen");
        // The first Escape closes the shop; on Main the next one asks to quit, and another
        // dismisses the dialog.
        Assert.Contains("Panels: [Panel] Main (current)", screen);
        Assert.Contains("Dialog: Quit game | Do you want to quit the game? [Quit] [Cancel]", Play.Run("key Escape", "wait 1", "screen"));
        Assert.DoesNotContain("Dialog:", Play.Run("key Escape", "wait 1", "screen"));
        Play.Run("key Escape", "wait 1", "tap DialogBox.Confirm");
        Assert.True(Player.QuitRequested);
    }

    /// <summary>A dialog that a button's callback opens stays up.</summary>
    [Fact]
    public void ADialogOpenedFromConfirmOrCancelStaysUp()
    {
        Play.ToMenu();
        // The callback runs while the first dialog closes, and the new dialog must not be closed
        // with it.
        System.Action next = () => DialogBox.ins.ShowDialog("Next", "Opened by the callback", true, false);

        DialogBox.ins.ShowDialog("First", "Go on?", true, true, "Okay", "Cancel", next);
        Assert.Contains("Dialog: Next | Opened by the callback [Okay]", Play.Run("tap DialogBox.Confirm", "screen"));
        Play.Run("tap DialogBox.Confirm");
        DialogBox.ins.ShowDialog("First", "Go on?", true, true, "Okay", "Cancel", null, next);
        Assert.Contains("Dialog: Next | Opened by the callback [Okay]", Play.Run("tap DialogBox.Cancel", "screen"));
    }

    /// <summary>Back to the last panel (none yet, then the menu with a slide), and a loading screen
    /// hidden before its delay is up.</summary>
    [Fact]
    public void TheLastPanelSlidesBackAndAHiddenLoadingScreenStaysHidden()
    {
        Play.ToMenu();

        // With no earlier panel, the menu stays on Main.
        Assert.Contains("Panels: [Panel] Main (current)", Play.Run("tap PanelManager.ShowLastPanel", "screen"));
        Assert.Contains("Panels: [Panel] Main (current)", Play.Run("tap Canvas.ShowPanel IAPShop", "wait 1", "tap PanelManager.ShowLastPanel true", "wait 1", "screen"));
        // Hiding before the one-second delay ends keeps the loading panel from appearing even
        // after it.
        Assert.DoesNotContain("[Panel] Loading", Play.Run("tap UILoading.Show 1", "tap UILoading.Hide", "wait 2", "screen"));
    }

    [Theory]
    [InlineData(3, 1, true)]
    [InlineData(3, 0, false)]
    [InlineData(2, 1, false)]
    public void J29_RatePromptAfterThreeBattlesWithTheLastWon(int battles, int wonLast, bool prompt)
    {
        Play.Boot();
        string id = GameServer.State.GetString("userId");
        // The keys carry the booted account's userId prefix; under any other id the prompt logic
        // would not see them.
        PlayerPrefs.SetInt(id + "_numOfBattles", battles);
        PlayerPrefs.SetInt(id + "_wonLastFight", wonLast);

        Play.Run("wait 1", "click TapToContinue", "wait 3");
        Assert.Equal(prompt, Game.Log.Any(l => l.StartsWith("Rate prompt")));
    }

    [Fact]
    public void J30_EventsAndRevenueReachAdjust()
    {
        Play.ToMenu();
        Assert.Equal(new[] { "3mq0gu", "riwg99" }, Adjust.TrackedEvents.Select(e => e.EventToken));

        // The next purchase succeeds, so the revenue event is the last one tracked.
        StoreStandIn.PayNext = true;
        Play.Run("tap Canvas.ShowPanel IAPShop", "wait 2", "tap GemItem1.Activate 1", "wait 3");
        AdjustEvent revenue = Adjust.TrackedEvents.Last();
        Assert.Equal("ADJUST_EVENT_TOKEN_IAP_1", revenue.EventToken);
        Assert.Equal(0.99, revenue.Revenue);
        Assert.Equal("USD", revenue.Currency);
        Assert.False(string.IsNullOrEmpty(revenue.TransactionId));
    }

    [Fact]
    public void J31_SceneToolsRunWhereTheScenePlacesThem()
    {
        Play.ToMenu();
        Assert.Contains("Labels: 30 fps", Play.Run("screen"));
        Play.Run("key R");
        Assert.DoesNotContain("default", MenuMage());
        Play.Run("key N");
        Assert.Contains("Hat=set_2 Hat, Robe=set_2 Robe, Staff=set_2 Staff, Isle=set_2 Isle", MenuMage());
        // Twelve presses in all bring the cycle back to set_1.
        for (int i = 0; i < 11; i++) Play.Run("key N");
        Assert.Contains("Hat=set_1 Hat", MenuMage());

        var diceTest = Object.FindObjectOfType<DiceTest>();
        diceTest.result = 3;
        Play.Run("wait 0.1");
        // A small tolerance absorbs float rounding in the rotation.
        Assert.InRange(diceTest.NumberMesh.transform.localEulerAngles.z, 119.9f, 120.1f);
        var d20 = Object.FindObjectOfType<d20Animation>();
        Assert.InRange(d20.result, 1, 20);
        Assert.Equal("showNum" + d20.result, d20.showNum.material.mainTexture.name);
        // Orthographic size scales with the 1080x1920 aspect: 5 * 0.75 / 0.5625 ≈ 6.667, checked
        // to three decimals.
        Assert.Equal(5 * 0.75f / (1080f / 1920f), Camera.main.orthographicSize, 3);
        Assert.NotNull(Object.FindObjectOfType<PetSetup>().petSlot.Find("set_1(Clone)"));

        Play.Run("tap EmoteTest.PlayEmote");
        Assert.Equal("emote1", Object.FindObjectOfType<EmoteTest>().emote.CurrentState);
        Play.Run("key UpArrow");
        Assert.True(Object.FindObjectOfType<ExampleWheelController>().GetComponent<Rigidbody>().angularVelocity.x < 0);
        Play.Run("tap Callouts.DisplayCallout \"Spark\" \"Roll a d6\" true", "tap Callouts.DisplayCallout \"Bolt\" \"Roll a d10\" true");
        Assert.Equal(new Vector3(-80, 160, 0), UICalloutManager.ins.transform.GetChild(1).localPosition);
        Assert.Equal("Bolt\nRoll a d10", UICalloutManager.ins.transform.GetChild(1).GetComponent<UICalloutInfo>().TextTitle.text);
        Assert.Equal(new Vector2(0, -1), Object.FindObjectOfType<UIShopScroll>().Chains.material.mainTextureOffset);

        // The battle field's background pans.
        Play.Run("tap GameManager.FindMatch false", "wait 10");
        var level = GameManager.ins.Levels.Single(l => l.activeInHierarchy).GetComponent<MeshRenderer>();
        // The offset grows with Time.time at 0.05 per second.
        Assert.Equal(Time.time * 0.05f, level.material.mainTextureOffset.x, 3);
    }

    /// <summary>A full bar moves up a level (rank) and takes the next one's size from GameDB.</summary>
    [Fact]
    public void LevelAndRankUpsTakeTheNextSizes()
    {
        Play.ToMenu();
        GameManager.ins.BarXP.Add(170);
        GameManager.ins.BarRP.Add(80);

        string screen = Play.Run("wait 8", "screen");
        Assert.Contains("BarXP: LevelText=4 | ValueText=10 / 250", screen);
        Assert.Contains("BarRP: LevelText=3 | ValueText=210 / 300", screen);
        // XP carries its overflow into the next level (40 + 170 = 210, so 10 of 250), while RP's
        // label keeps the running total and its bar shows progress since the last rank (210 - 200
        // = 10 of 300 - 200 = 100).
        Assert.Contains("Bars: BarXP 10/250, BarRP 10/100", screen);
    }

    /// <summary>Each currency as the game names it (server cost types, scrap materials) and the
    /// menu label that shows it.</summary>
    [Theory]
    [InlineData("gems", -10, "GemsLabel: 140")]
    [InlineData("craftingMat1", 3, "Mat1Label: 23")]
    [InlineData("craftingMat2", -5, "Mat2Label: 0")]
    [InlineData("craftingMat3", 4, "Mat3Label: 5")]
    public void CurrencyUpdatesReachTheLabels(string currency, int amount, string label)
    {
        Play.ToMenu();
        var type = Helper.ConvertStringToEnum<GameDB.CurrencyTypes>(currency);
        int before = GameDB.ins.GetCurrency(type);
        GameDB.ins.AddCurrency(type, amount);
        Assert.Equal(before + amount, GameDB.ins.GetCurrency(type));
        Assert.Contains(label, Play.Run("screen"));
    }
}
