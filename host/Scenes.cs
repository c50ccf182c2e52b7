// The game's two scenes, "intro" and "playground", as the Unity player would load them: the real
// components, wired to each other as the scene files wire them, with art left blank (Player.FillBlanks
// gives the engine-typed fields that are left null a blank object). Also the prefabs that the code
// instantiates, the Resources paths it loads and the animation clip events the code waits on.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A button's OnClick entry as the Inspector keeps it: the component, the handler's name and the
/// argument set there (null: the argument the press brings, see Commands). Instantiate points the
/// target at the clone, as Unity does with persistent listeners.
/// </summary>
public class ButtonWire : MonoBehaviour
{
    public Component Target;
    public string Method;
    public string Arg;
    /// <summary>
    /// Not serialized, so a clone does not inherit arguments left from a press on the original.
    /// </summary>
    [NonSerialized] public string[] PressArgs;

    public void Press()
    {
        // An Arg set in the Inspector always wins over what the press brings. With "[Panel] Main"
        // the call gets {"[Panel] Main"}; with neither an Arg nor press args it gets an empty
        // array.
        string[] args = Arg != null ? new[] { Arg } : PressArgs ?? new string[0];
        // Cleared after each press, so a later press that brings no arguments does not reuse the
        // ones from the previous press.
        PressArgs = null;
        Commands.Call(Target, Method, args);
    }
}

public static class Scenes
{
    /// <summary>
    /// A portrait screen; the canvas and every panel take this size.
    /// </summary>
    public static readonly Vector2 ScreenSize = new Vector2(1080, 1920);

    // Prefabs: assets outside the scenes, built once by Register.
    static HandObject card;
    static UIEquipmentInfo equipmentInfo;
    static List<DiceAnimation> dice;
    static List<UIReward> rewards;
    static List<ShopModuleBase> shopModules;
    static UIQuestBar questBar;
    static UIManaBlip manaBlip;
    static UIInfoText infoText;
    static UICalloutInfo callout;
    static UICardEquipOverlay equipOverlay;
    static Animator winnerBanner;
    static ImpactEffect impact;
    static List<Animator> pets;
    static GameObject fakeHolder, gemFanfare, healEffect, rollUpEffect, powerUpEffect, diceExplosion, diceImpact;
    static bool buttonSound;

    /// <summary>The parts of a mage that the equipment sets dress (hat, robe, staff, island).</summary>
    static readonly string[] slotParts = { "Hat", "Robe", "Staff", "Isle" };

    /// <summary>Builds the prefabs and registers the scenes (build index 0 intro, 1 playground).</summary>
    public static void Register()
    {
        // Prefabs are built before any scene so the builders can hand out the shared static
        // instances. Every load of a scene reuses the same prefab objects.
        BuildPrefabs();
        Player.RegisterScene("intro", BuildIntro);
        Player.RegisterScene("playground", BuildPlayground);
    }

    // ---- helpers ----

    static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        // Parenting with worldPositionStays false before this line makes x and y relative to the
        // parent.
        go.transform.localPosition = new Vector3(x, y, 0);
        // Components added to an object that starts inactive do not run Awake until the object is
        // activated.
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0, bool active = true) where T : Component
    {
        return Go(name, parent, x, y, active).AddComponent<T>();
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var t = Add<TextMeshProUGUI>(name, parent);
        t.text = text;
        return t;
    }

    static Button Btn(string name, Transform parent, Component target, string method, object arg = null, bool active = true)
    {
        return Wire(Add<Button>(name, parent, 0, 0, active), target, method, arg);
    }

    /// <summary>Sets the button's OnClick to target.method(arg); playground buttons carry ButtonAudio.</summary>
    static Button Wire(Button button, Component target, string method, object arg = null)
    {
        // An Image is added only when none is there, so a button that already has one keeps it
        // rather than getting a second.
        if (button.GetComponent<Image>() == null) button.gameObject.AddComponent<Image>();
        var wire = button.gameObject.AddComponent<ButtonWire>();
        wire.Target = target;
        wire.Method = method;
        // The invariant culture keeps arguments the same on every device: true becomes "True" and
        // 1.5 becomes "1.5", never "1,5". An int-cast enum becomes its digits.
        wire.Arg = arg == null ? null : Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture);
        button.onClick.AddListener(wire.Press);
        // Reads the flag at wiring time, so whether a button plays a sound depends on which build
        // step is running. BuildPrefabs and the playground set it, and the intro clears it.
        if (buttonSound) button.gameObject.AddComponent<ButtonAudio>();
        return button;
    }

    static Panel NewPanel(string name, PanelManager manager, bool canClose)
    {
        // Buttons open panels by this full name, such as "[Panel] IAPShop", so changing the prefix
        // or a panel's name breaks those strings.
        var panel = Add<Panel>("[Panel] " + name, manager.transform);
        panel.gameObject.AddComponent<RectTransform>().sizeDelta = ScreenSize;
        panel.CanClosePanel = canClose;
        return panel;
    }

    static T Prefab<T>(string name) where T : Component => Player.NewPrefab(name).AddComponent<T>();

    static void Fill(params Component[] roots)
    {
        foreach (var r in roots) Player.FillBlanks(r.gameObject);
    }

    // ---- prefabs ----

    static void BuildPrefabs()
    {
        // Buttons on prefabs get ButtonAudio like playground buttons do.
        buttonSound = true;

        equipmentInfo = EquipmentInfo(Player.NewPrefab("EquipmentInfoSmall"));

        // The equipment, item game and inventory panels fetch CardContainer from this prefab, so
        // it must stay on the card.
        card = Prefab<HandObject>("Card");
        card.gameObject.AddComponent<CardContainer>();
        card.gameObject.AddComponent<BoxCollider2D>();

        dice = new List<DiceAnimation>
        {
            Die(Player.NewPrefab("D6"), DiceData.DiceSizes.D6, 6),
            Die(Player.NewPrefab("D10"), DiceData.DiceSizes.D10, 10),
            Die(Player.NewPrefab("D20"), DiceData.DiceSizes.D20, 20),
        };
        foreach (var d in dice)
        {
            d.gameObject.AddComponent<BoxCollider2D>();
            var a = d.GetComponent<Animator>();
            // The reroll clip reports FinishedRolling later (1.1) than the roll clip does (0.8).
            Player.RegisterAnimationEvent(a, "roll", 0.8f, "FinishedRolling");
            Player.RegisterAnimationEvent(a, "reroll", 1.1f, "FinishedRolling");
            Player.RegisterAnimationEvent(a, "attack", 0.3f, "DiceAttack");
            Player.RegisterAnimationEvent(a, "attack_ready", 0.1f, "DiceAttack");
        }

        // The item reward must stay at index 0, because the cast after this list gives rewards[0]
        // its equipment tile.
        rewards = new List<UIReward>
        {
            Reward<UIRewardItem>("RewardItem", RewardData.RewardTypes.ITEM, "x{0}"),
            Reward<UIRewardGems>("RewardGems", RewardData.RewardTypes.GEMS, "+{0} {1}"),
            Reward<UIReward>("RewardTokens", RewardData.RewardTypes.TOKENS, "+{0} {1}"),
            Reward<UIRewardEXP>("RewardEXP", RewardData.RewardTypes.EXP, "+{0} {1}"),
            Reward<UIRewardRP>("RewardRP", RewardData.RewardTypes.RP, "{0} {1}"),
        };
        ((UIRewardItem)rewards[0]).EquipmentPtr = EquipmentInfo(Go("EquipmentInfo", rewards[0].transform));

        gemFanfare = Player.NewPrefab("GemFanfare");
        var fanfare = gemFanfare.AddComponent<Animator>();
        gemFanfare.AddComponent<DestroyAnimator>();
        // Each of the six fanfare clips, gemFanfare1 to gemFanfare6, destroys the object at 1.5.
        for (int i = 1; i <= 6; i++) Player.RegisterAnimationEvent(fanfare, "gemFanfare" + i, 1.5f, "Destroy");

        var daily = Prefab<UIShopModuleDaily>("DailyModule");
        daily.ShopType = UIShop.ShopTypes.DAILY;
        // The chests pass indices 1 and 2 to Activate, while the gem items below pass 0 to 5.
        daily.Chests = new[] { ShopItem("ChestItem1", daily.transform, UIShop.ShopTypes.DAILY, 1), ShopItem("ChestItem2", daily.transform, UIShop.ShopTypes.DAILY, 2) };
        var gems = Prefab<UIShopModuleGems>("GemsModule");
        gems.ShopType = UIShop.ShopTypes.GEMS;
        gems.ShopItemAnchor = Go("Items", gems.transform).transform;
        // Six gem items; each item's index reaches Activate as its string, for example "3".
        for (int i = 0; i <= 5; i++) ShopItem("GemItem" + i, gems.ShopItemAnchor, UIShop.ShopTypes.GEMS, i);
        shopModules = new List<ShopModuleBase> { daily, gems };

        questBar = Prefab<UIQuestBar>("QuestBar");
        Wire(questBar.gameObject.AddComponent<Button>(), questBar, "DisplayQuestReward");

        manaBlip = Prefab<UIManaBlip>("ManaBlip");
        infoText = Prefab<UIInfoText>("InfoText");
        infoText.gameObject.AddComponent<TextMeshProUGUI>();

        callout = Prefab<UICalloutInfo>("Callout");
        callout.gameObject.AddComponent<DestroyAnimator>();
        Player.RegisterAnimationEvent(callout.gameObject.AddComponent<Animator>(), "callout_end", 0.5f, "Destroy");

        equipOverlay = Prefab<UICardEquipOverlay>("EquipOverlay");
        equipOverlay.ButtonRemove = Btn("ButtonRemove", equipOverlay.transform, equipOverlay, "Remove");
        equipOverlay.ButtonAdd = Btn("ButtonAdd", equipOverlay.transform, equipOverlay, "Add");

        winnerBanner = Prefab<Animator>("WinnerBanner");
        winnerBanner.gameObject.AddComponent<DestroyAnimator>();
        foreach (var state in new[] { "winner_player", "winner_opponent", "winner_draw" })
            Player.RegisterAnimationEvent(winnerBanner, state, 2f, "Destroy");

        impact = Prefab<ImpactEffect>("ImpactEffect");
        // The order is default, set_1, set_2; the tools' pet setup takes index 1.
        pets = new List<Animator> { Prefab<Animator>("default"), Prefab<Animator>("set_1"), Prefab<Animator>("set_2") };
        fakeHolder = Player.NewPrefab("FakeHolder");
        fakeHolder.AddComponent<RectTransform>();
        healEffect = Player.NewPrefab("HealEffect");
        rollUpEffect = Player.NewPrefab("RollUpEffect");
        powerUpEffect = Player.NewPrefab("PowerUpEffect");
        diceExplosion = Player.NewPrefab("DiceExplosion");
        diceImpact = Player.NewPrefab("DiceImpact");

        // Loaded by path: the projectile of the dice cards (GameDB.PFX_trailPlayer) and the dice's
        // result label.
        var projectile = Prefab<ActionEffect>("trailPlayer");
        projectile.gameObject.AddComponent<Animator>();
        var trail = Add<TrailRenderer>("Trail", projectile.transform);
        trail.gameObject.AddComponent<TrailTexturePanner>().scrollSpeedX = 2;
        projectile.ObjectsToHide = new List<GameObject> { trail.gameObject };
        Player.RegisterResource("PFX/trailPlayer", projectile.gameObject);
        var diceInfo = Prefab<UIDiceInfo>("DiceInfo");
        Player.RegisterResource("Prefabs/Dice/DiceInfo", diceInfo.gameObject);

        Fill(card, equipmentInfo, dice[0], dice[1], dice[2], rewards[0], rewards[1], rewards[2], rewards[3], rewards[4],
            daily, gems, questBar, manaBlip, infoText, callout, equipOverlay, projectile, diceInfo);
    }

    /// <summary>A sprite equipment tile: clickable, with three card count badges.</summary>
    static UIEquipmentInfo EquipmentInfo(GameObject go)
    {
        var info = go.AddComponent<UIEquipmentInfo>();
        go.AddComponent<BoxCollider2D>();
        info.CardNumbers = new UIEquipmentInfo.CardNumber[3];
        for (int i = 0; i < 3; i++)
        {
            var parent = Add<SpriteRenderer>("CardNumber" + (i + 1), go.transform);
            info.CardNumbers[i] = new UIEquipmentInfo.CardNumber { Parent = parent.gameObject, NumText = Add<TextMeshPro>("NumText", parent.transform) };
        }
        // Filled here so every copy of the tile gets its blanks when built: the prefab, the reward
        // child, the quest panel and the item game.
        Player.FillBlanks(go);
        return info;
    }

    static DiceAnimation Die(GameObject go, DiceData.DiceSizes size, int faces)
    {
        go.AddComponent<Animator>();
        var die = go.AddComponent<DiceAnimation>();
        die.Size = size;
        for (int i = 0; i < faces; i++)
        {
            // One rotation and one face texture per face, so both lists hold 6, 10 or 20 entries.
            die.RollRotations.Add(Vector3.zero);
            die.NumberTextures.Add(new Texture2D { name = "face" + (i + 1) });
        }
        return die;
    }

    static T Reward<T>(string name, RewardData.RewardTypes type, string format) where T : UIReward
    {
        var r = Prefab<T>(name);
        r.RewardType = type;
        r.RewardTextFormat = format;
        return r;
    }

    static UIShopItem ShopItem(string name, Transform parent, UIShop.ShopTypes type, int index)
    {
        var item = Add<UIShopItem>(name, parent);
        item.ItemType = type;
        item.BuyButton = Btn("BuyButton", item.transform, item, "Activate", index);
        item.GemFanfare = gemFanfare;
        return item;
    }

    // ---- intro ----

    static void BuildIntro()
    {
        // Intro buttons carry no ButtonAudio.
        buttonSound = false;

        // Kept over scene loads by GameSparksManager (DontDestroyOnLoad of this object); the ads and
        // the store live as long as the session.
        var managers = Go("Managers");
        var gsm = managers.AddComponent<GameSparksManager>();
        managers.AddComponent<AdmobManager>();
        managers.AddComponent<IAPManager>();

        // At z -10 the camera sits in front of the scene objects, which are all placed at z 0.
        Add<Camera>("Main Camera").transform.localPosition = new Vector3(0, 0, -10);

        var intro = Add<IntroScene>("IntroScene");
        intro.TapToContinue = Text("TapToContinue", intro.transform, "Tap to continue").gameObject;

        var privacy = Add<PrivacyConsentHandler>("PrivacyConsentHandler");
        var popup = privacy.consentPopup = Add<ConsentPopup>("ConsentPopup");
        popup.contentHolder1 = Go("Content1", popup.transform);
        Text("TextQuestion", popup.contentHolder1.transform, "May we use your data to show you personalised ads?");
        Btn("YesButton", popup.contentHolder1.transform, popup, "YesButtonPressed");
        Btn("NoButton", popup.contentHolder1.transform, popup, "NoButtonPressed");
        Btn("PrivacyPolicyButton", popup.contentHolder1.transform, popup, "PrivacyPolicyURLButtonPressed");
        popup.contentHolder2 = Go("Content2", popup.transform);
        Text("TextRefusal", popup.contentHolder2.transform, "Without consent you will see ads that are not personalised.");
        Btn("AgreeButton", popup.contentHolder2.transform, popup, "AgreeButtonPressed");
        Btn("BackButton", popup.contentHolder2.transform, popup, "BackButtonPressed");
        Btn("CloseButton", popup.transform, popup, "CloseButtonPressed");

        Fill(gsm, intro, privacy, popup);
    }

    // ---- playground ----

    static void BuildPlayground()
    {
        // Set again because loading the intro cleared it.
        buttonSound = true;

        var camera = Add<Camera>("Main Camera");
        camera.transform.localPosition = new Vector3(0, 0, -10);
        camera.gameObject.AddComponent<CameraScaler>();
        camera.gameObject.AddComponent<FPSDisplay>();

        var db = Add<GameDB>("GameDB");
        db.EquipmentInfoPrefab = equipmentInfo;
        db.PetList = pets;

        var equipmentData = Add<EquipmentDataManager>("EquipmentDataManager");
        // Each of the 13 sets is added to all four slot lists in the same order, so an index names
        // the same set in every list.
        foreach (var set in new[] { "default", "set_1", "set_2", "set_3", "set_4", "set_5", "set_6", "set_7", "set_8", "set_9", "set_10", "set_11", "set_12" })
        {
            equipmentData.Hats.Add(new EquipmentAssets { ID = set });
            equipmentData.Robes.Add(new EquipmentAssets { ID = set });
            equipmentData.Staffs.Add(new EquipmentAssets { ID = set });
            equipmentData.Islands.Add(new EquipmentAssets { ID = set });
        }
        // A set's art for a slot: a blank sprite named after the set and the part of the mage it goes on.
        var slots = new[] { equipmentData.Hats, equipmentData.Robes, equipmentData.Staffs, equipmentData.Islands };
        // The lambda reads i while ForEach runs inside the same pass, so each slot list gets its
        // own part name; the set_3 robe sprite, for example, is named "set_3 Robe".
        for (int i = 0; i < slots.Length; i++) slots[i].ForEach(a => a.Sprites.Add(new Sprite { name = a.ID + " " + slotParts[i] }));
        // Five eye sets and five skins, named by index from 0 to 4.
        for (int i = 0; i < 5; i++)
        {
            equipmentData.Eyes.Add(new MageEyeSprites { eyesSprite = new Sprite { name = "eyes" + i }, eyesHurtSprite = new Sprite { name = "eyesHurt" + i }, eyesAngrySprite = new Sprite { name = "eyesAngry" + i }, eyesBlinkSprite = new Sprite { name = "eyesBlink" + i }, iconTint = Color.white });
            equipmentData.Skins.Add(new MageSkinSprites { headSprite = new Sprite { name = "head" + i }, handRSprite = new Sprite { name = "handR" + i }, handLSprite = new Sprite { name = "handL" + i }, iconTint = Color.white });
        }

        var rarity = Add<RarityManager>("RarityManager");
        // One rarity per enum value, in the order Enum.GetValues returns them, which is numeric
        // order.
        foreach (Rarity.RarityTypes r in Enum.GetValues(typeof(Rarity.RarityTypes)))
            rarity.Rarities.Add(new Rarity { SmallCardIconSprite = new Sprite { name = "card_" + r }, EquipmentPanelSmallSprite = new Sprite { name = "panel_" + r }, RarityColor = Color.white });

        var audio = Add<AudioPlayer>("AudioPlayer");
        var input = Add<AndroidInputHandler>("AndroidInputHandler");
        var gm = Add<GameManager>("GameManager");
        var dialog = Add<DialogBox>("DialogBox");
        dialog.gameObject.AddComponent<CanvasGroup>();

        // The menu mage, which the equipment screen dresses too.
        var menuMage = Add<MageSetup>("MenuMage", null, -10, -2);
        menuMage.gameObject.AddComponent<EquipmentTester>();
        foreach (var part in slotParts) Add<SpriteRenderer>(part, menuMage.transform);

        // The battle field: backgrounds, both mages, the dice and the hand.
        var field = Go("GameField");
        // Three level backgrounds, each scrolling at 0.5.
        gm.Levels = new List<GameObject>();
        for (int i = 1; i <= 3; i++)
        {
            var level = Add<MeshRenderer>("Level" + i, field.transform);
            level.gameObject.AddComponent<TexturePanner>().scrollSpeedX = 0.5f;
            gm.Levels.Add(level.gameObject);
        }
        var playerMage = Mage("PlayerMage", field.transform, 4, -1, true);
        var opponentMage = Mage("OpponentMage", field.transform, -4, 2, false);
        var diceManager = Add<DiceManager>("DiceManager", field.transform);
        diceManager.DicePrefabs = dice;
        diceManager.DiceExplosionPrefab = diceExplosion;
        diceManager.DiceImpactPrefab = diceImpact;
        var hand = Add<CardHandManager>("Hand", field.transform, 0, -5);
        hand.CardPrefab = card;
        hand.CardSpacing = 2.5f;

        // The UI: PanelManager with every panel under it.
        var pm = Add<PanelManager>("Canvas");
        pm.gameObject.AddComponent<RectTransform>().sizeDelta = ScreenSize;

        var main = NewPanel("Main", pm, true);
        pm.StartPanel = main;
        var menu = main.gameObject.AddComponent<UIMainMenu>();
        var nameTag = menu.NameTag = Go("NameTag", main.transform);
        nameTag.AddComponent<UIPlayerName>().TextName = nameTag.AddComponent<TextMeshPro>();
        var top = gm.MainMenuTop = Go("MainMenuTop", main.transform);
        CurrencyLabel("GemsLabel", top.transform, GameDB.CurrencyTypes.GEMS);
        CurrencyLabel("Mat1Label", top.transform, GameDB.CurrencyTypes.CRAFTINGMAT1);
        CurrencyLabel("Mat2Label", top.transform, GameDB.CurrencyTypes.CRAFTINGMAT2);
        CurrencyLabel("Mat3Label", top.transform, GameDB.CurrencyTypes.CRAFTINGMAT3);
        gm.GemButton = Btn("GemButton", top.transform, pm, "ShowPanel", "[Panel] IAPShop");
        gm.BarXP = Add<UIProgressBar>("BarXP", main.transform);
        gm.BarRP = Add<UIProgressBar>("BarRP", main.transform);
        gm.BarRP.isRPBar = true;
        var buttonEquipment = Btn("ButtonEquipment", main.transform, gm, "OpenEquipmentScreen");
        // The new tag starts hidden.
        gm.NewTag = Go("NewTag", buttonEquipment.transform, 0, 0, false);
        // The tutorial takes index 0 of this list as its battle button.
        gm.MenuButtons = new List<Button>
        {
            Btn("ButtonBattle", main.transform, gm, "FindMatch", false),
            buttonEquipment,
            Btn("ButtonShop", main.transform, pm, "ShowPanel", "[Panel] IAPShop"),
            Btn("ButtonDeck", main.transform, pm, "ShowPanel", "[Panel] Inventory"),
            Btn("ButtonLeaderboards", main.transform, pm, "ShowPanelKeepOthers", "[Panel] Leaderboards"),
        };
        Btn("ButtonOptions", main.transform, pm, "ShowPanelKeepOthers", "[Panel] Options");
        Add<UIQuestManager>("Quests", main.transform).QuestBarPrefab = questBar;

        var shopPanel = NewPanel("IAPShop", pm, true);
        var shop = shopPanel.gameObject.AddComponent<UIShop>();
        shop.ObjectsToHide.Add(Go("ShopBackground", shopPanel.transform));
        shop.ModuleAnchor = Go("Modules", shopPanel.transform).transform;
        shop.ShopModules = shopModules;
        Btn("ButtonExit", shopPanel.transform, shop, "Exit");
        shopPanel.gameObject.AddComponent<UIShopScroll>();

        var equipment = EquipmentPanel(NewPanel("Equipment", pm, true), menuMage);
        var itemGame = ItemGamePanel(NewPanel("ItemGame", pm, true));

        var leaderboards = NewPanel("Leaderboards", pm, true).gameObject.AddComponent<UILeaderboards>();
        for (int i = 1; i <= 10; i++) leaderboards.NamePlates.Add(Add<UINamePlate>("NamePlate" + i, leaderboards.transform));
        leaderboards.ButtonNext = Btn("ButtonNext", leaderboards.transform, leaderboards, "Next");
        leaderboards.ButtonPrevious = Btn("ButtonPrevious", leaderboards.transform, leaderboards, "Previous");
        Btn("ButtonToggleType", leaderboards.transform, leaderboards, "ToggleType");
        Btn("ButtonBack", leaderboards.transform, leaderboards, "Back");

        var options = NewPanel("Options", pm, true).gameObject.AddComponent<UIOptions>();
        foreach (var n in new[] { "NameDefault", "NameFacebook", "NameGooglePlay" })
        {
            var toggle = Add<Toggle>(n, options.transform);
            // All three start off, so no user name source is selected until one is picked.
            toggle.isOn = false;
            options.UserNameToggles.Add(toggle);
            options.UserNameToggleTexts.Add(Text("Label", toggle.transform));
        }
        foreach (var toggle in options.UserNameToggles)
        {
            // The three share a ToggleGroup: turning one on turns the others off.
            var t = toggle;
            // Setting isOn on the others raises their onValueChanged with false. OnSelectUserName,
            // added after this listener, therefore hears the switched-off toggles as well as the
            // chosen one.
            t.onValueChanged.AddListener(on => { if (on) options.UserNameToggles.ForEach(o => { if (o != t) o.isOn = false; }); });
            t.onValueChanged.AddListener(options.OnSelectUserName);
        }
        options.PrivacyButton = Btn("PrivacyButton", options.transform, options, "PrivacySettings").gameObject;
        Btn("ButtonBack", options.transform, options, "Back");
        AudioToggle("MusicToggle", options.transform, AudioPlayer.AUDIO_TYPES.MUSIC);
        AudioToggle("SFXToggle", options.transform, AudioPlayer.AUDIO_TYPES.SFX);
        var facebook = Add<UIAuthenticationButton>("FacebookButton", options.transform);
        facebook.Type = GameSparksManager.AuthenticationTypes.FACEBOOK;
        gm.AuthButtonFacebook = Wire(facebook.gameObject.AddComponent<Button>(), facebook, "Authenticate");
        gm.TextPlayerID = Text("TextPlayerID", options.transform);

        var inventory = InventoryPanel(NewPanel("Inventory", pm, true), pm);

        // The loading panel cannot be closed, and neither can the card selector.
        var loadingPanel = NewPanel("Loading", pm, false);
        var loading = gm.LoadingScreen = loadingPanel.gameObject.AddComponent<UILoading>();

        // The battle screen: stats, turn, timer, mana, callouts and the floating texts.
        var info = NewPanel("Info", pm, true).transform;
        gm.PlayerStats = new[] { Add<UIPlayerStats>("PlayerStats", info), Add<UIPlayerStats>("OpponentStats", info) };
        gm.TextMyTurn = Text("TextMyTurn", info);
        gm.TextActionInfo = Text("TextActionInfo", info, "Pick one of your dice");
        gm.TextChallengeID = Text("TextChallengeID", info);
        gm.EndTurnButton = Btn("EndTurnButton", info, gm, "EndTurn");
        Btn("WithdrawButton", info, gm, "Withdraw");
        gm.TurnCallout = Add<Animator>("TurnCallout", info);
        gm.OpponentTurnIndicator = Go("OpponentTurnIndicator", info);
        Add<UITimer>("Timer", info);
        var manaBar = Add<UIManaBar>("ManaBar", info);
        manaBar.ManaBlipPrefab = manaBlip;
        gm.ManaBar = manaBar.gameObject;
        Add<UICalloutManager>("Callouts", info).InfoPrefab = callout;
        Add<UIInfoTextManager>("InfoTexts", info).InfoTextPrefab = infoText;
        Add<UIGameInfoBar>("InfoBar", info);

        var selector = NewPanel("CardSelector", pm, false).gameObject.AddComponent<UICardSelector>();
        selector.ButtonConfirm = Btn("ButtonConfirm", selector.transform, selector, "Confirm");

        var questInfo = NewPanel("QuestRewardInfo", pm, true).gameObject.AddComponent<UIQuestRewardInfo>();
        questInfo.EquipmentInfo = EquipmentInfo(Go("EquipmentInfo", questInfo.transform));
        Btn("ButtonBack", questInfo.transform, questInfo, "Back");

        // The tutorial overlays whatever panel is shown, so it is not among PanelManager's panels; it
        // starts faded out.
        var tutorial = TutorialPanel(NewPanel("Tutorial", pm, false));
        // NewPanel parents every panel under the canvas; passing false keeps the local placement
        // while the tutorial is detached again.
        tutorial.transform.SetParent(null, false);
        var tutorialGroup = tutorial.GetComponent<CanvasGroup>();
        tutorialGroup.alpha = 0;
        tutorialGroup.interactable = tutorialGroup.blocksRaycasts = false;

        // Outside the panels: the reward screen, the dialog, banners and overlays.
        var rewardPanel = Add<UIRewardPanel>("RewardPanel");
        rewardPanel.RewardPrefabs = rewards;
        rewardPanel.BannerWon = Go("BannerWon", rewardPanel.transform, 0, 0, false);
        rewardPanel.BannerLost = Go("BannerLost", rewardPanel.transform, 0, 0, false);
        rewardPanel.ContinueText = Text("ContinueText", rewardPanel.transform, "Tap to continue").gameObject;
        rewardPanel.ContinueText.transform.localPosition = new Vector3(0, -400, 0);
        rewardPanel.RewardChest = Add<Animator>("RewardChest", rewardPanel.transform, 0, 0, false);
        // Starts inactive, like the blackout image below.
        gm.RewardScreen = Go("RewardScreen", null, 0, 0, false);
        gm.MenuBG = Go("MenuBG");
        gm.VersusBannerPtr = Add<VersusBanner>("VersusBanner");
        gm.BlackoutImage = Add<CanvasGroup>("BlackoutImage", null, 0, 0, false);
        gm.Whiteout = Add<Image>("Whiteout");
        gm.EmoteWheel = Go("EmoteHint", field.transform);
        gm.Player = new PlayerData { AnimationPtr = playerMage, IsPlayer = true };
        gm.Opponent = new PlayerData { AnimationPtr = opponentMage };
        gm.GameField = field;
        gm.MenuMage = menuMage.gameObject;
        gm.MenuMageSetup = menuMage;
        gm.WinnerBannerPrefab = winnerBanner;
        gm.ImpactEffect = impact.gameObject;
        gm.HealEffect = healEffect;
        gm.RollUpEffect = rollUpEffect;
        gm.PowerUpEffect = powerUpEffect;

        // Built last because the steps point at buttons of the item game and equipment panels,
        // which must already exist. MenuButtons[0] must stay the battle button.
        tutorial.TutorialEntries = TutorialSteps(gm.MenuButtons[0], gm.EndTurnButton, buttonEquipment, itemGame, equipment);
        var tools = Tools();

        // FillBlanks only gives blanks to fields still null, so everything assigned above keeps
        // its value. The tutorial and the tools sit outside the canvas once detached, so they need
        // entries of their own here.
        Fill(db, equipmentData, rarity, audio, input, gm, dialog, menuMage, field.transform, pm.transform, rewardPanel, gm.VersusBannerPtr, tutorial, tools.transform);

        // Buttons that the blanks gave.
        Wire(dialog.ConfirmButton, dialog, "Confirm");
        Wire(dialog.CancelButton, dialog, "Cancel");
        Wire(tutorial.Background.gameObject.AddComponent<Button>(), tutorial, "TapToContinue");
        // The enum is cast to int, so Authenticate gets the enum's number as digits, not its name.
        Btn("SignUpButton", tutorial.SignUpBox.transform, gm, "Authenticate", (int)GameSparksManager.AuthenticationTypes.FACEBOOK);
        Wire(inventory.ButtonPrevious, inventory, "PreviousPage");
        Wire(inventory.ButtonNext, inventory, "NextPage");
        Wire(inventory.ButtonSave, inventory, "SaveInventory");
        Wire(inventory.ButtonExit, pm, "ShowPanel", "[Panel] Main");
        equipment.UpgradePrompt.ResourceCosts.ForEach(r => Player.FillBlanks(r.gameObject));
        equipment.ResourceRewards.ResourceCosts.ForEach(r => Player.FillBlanks(r.gameObject));
        // Each text the blanks gave is moved under its button, keeping its local placement.
        itemGame.rollButtonText.transform.SetParent(itemGame.rollButton.transform, false);
        itemGame.ButtonRerollText.transform.SetParent(itemGame.ButtonRerollAds.transform, false);
        itemGame.ButtonExitText.transform.SetParent(itemGame.ButtonExit.transform, false);
    }

    static void CurrencyLabel(string name, Transform parent, GameDB.CurrencyTypes type)
    {
        var label = Add<UICurrencyLabel>(name, parent);
        label.gameObject.AddComponent<TextMeshProUGUI>();
        label.CurrencyType = type;
    }

    static void AudioToggle(string name, Transform parent, AudioPlayer.AUDIO_TYPES type)
    {
        var toggle = Add<Toggle>(name, parent);
        toggle.gameObject.AddComponent<AudioToggleButton>().AudioType = type;
    }

    /// <summary>A battle mage: the clickable controller (the emote wheel opens on the player's), the
    /// island with the dressed mage on it, its emote and the turn indicator.</summary>
    static AnimationController Mage(string name, Transform parent, float x, float y, bool isPlayer)
    {
        var ac = Add<AnimationController>(name, parent, x, y);
        var island = ac.AnimatorPtr = Add<Animator>("Island", ac.transform);
        var setup = island.gameObject.AddComponent<MageSetup>();
        setup.UseInventory = isPlayer;
        setup.PetSlot = Go("PetSlot", island.transform).transform;
        var mage = ac.MagePtr = Add<Animator>("Mage", island.transform);
        mage.gameObject.AddComponent<PlayerController>();
        mage.gameObject.AddComponent<MageAnimation>().eyes = setup.Eyes = Add<SpriteRenderer>("Eyes", mage.transform);
        foreach (var part in slotParts) Add<SpriteRenderer>(part, mage.transform);
        Go("HealthBar", mage.transform);
        ac.Emote = Add<EmoteController>("Emote", ac.transform, 0, 2);
        var emoteAnimator = ac.Emote.AnimatorPtr = ac.Emote.gameObject.AddComponent<Animator>();
        // Each of the four emote clips calls SetReady at 1.5, which frees the emote for the next
        // one.
        for (int i = 1; i <= 4; i++) Player.RegisterAnimationEvent(emoteAnimator, "emote" + i, 1.5f, "SetReady");
        if (isPlayer)
        {
            // Only the player's mage gets a collider (2 by 3), so only it can be tapped to open
            // the emote wheel.
            ac.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2, 3);
            ac.Wheel = Add<EmoteWheel>("EmoteWheel", ac.transform);
            ac.Wheel.AnimatorPtr = ac.Wheel.gameObject.AddComponent<Animator>();
            for (int i = 1; i <= 4; i++)
            {
                // With a spacing of 1.2 the four selectors sit at x -1.8, -0.6, 0.6 and 1.8, at a
                // height of 2.5.
                var selector = Add<EmoteSelector>("Emote" + i, ac.Wheel.transform, (i - 2.5f) * 1.2f, 2.5f);
                selector.EmoteID = "emote" + i;
                // Colliders start disabled, so the selectors cannot be hit while the wheel is
                // closed.
                selector.gameObject.AddComponent<BoxCollider2D>().enabled = false;
                ac.EmoteSelectors.Add(selector);
            }
        }
        return ac;
    }

    static UIEquipmentPanel EquipmentPanel(Panel panel, MageSetup mage)
    {
        var p = panel.gameObject.AddComponent<UIEquipmentPanel>();
        var t = p.transform;
        p.Table = Go("Table", t);
        // The small and the big tile share one prefab.
        p.EquipmentInfoSmall = p.EquipmentInfoBig = equipmentInfo;
        p.CardPrefab = card.GetComponent<CardContainer>();
        p.Mage = mage;
        p.ButtonExit = Btn("ButtonExit", t, p, "Exit").gameObject;
        p.ButtonBack = Btn("ButtonBack", t, p, "GoBack").gameObject;
        p.ButtonGroup = Go("ButtonGroup", t);
        p.ButtonUpgrade = Btn("ButtonUpgrade", p.ButtonGroup.transform, p, "UpgradeItem");
        p.ButtonCompare = Btn("ButtonCompare", p.ButtonGroup.transform, p, "CompareItems");
        p.ButtonEquip = Btn("ButtonEquip", p.ButtonGroup.transform, p, "EquipCard");
        p.ButtonSell = Btn("ButtonSell", p.ButtonGroup.transform, p, "Sell");
        p.SellText = Text("SellText", p.ButtonSell.transform);
        p.ButtonSellUnused = Btn("ButtonSellUnused", t, p, "SellUnused");
        p.CompareButtons = Go("CompareButtons", t);
        // The tutorial finds this button by this name, so a rename breaks its Equip step.
        Btn("ButtonEquipCompared", p.CompareButtons.transform, p, "EquipCard");
        Btn("ButtonBackCompare", p.CompareButtons.transform, p, "GoBack");
        p.CardButtons = Go("CardButtons", t);
        var snap = p.SnapList = Add<HorizontalSnap>("SnapList", t, 0, 100);
        snap.Container = Add<GridLayoutGroup>("Container", snap.transform).GetComponent<RectTransform>();
        snap.ItemsPerPage = 3;
        snap.FakeHolderPrefab = fakeHolder;
        snap.ButtonNext = Add<Button>("ButtonNext", p.CardButtons.transform);
        snap.ButtonBack = Add<Button>("ButtonBack", p.CardButtons.transform);
        p.SkinSelectContainer = Go("SkinSelectContainer", t);
        p.MageEyeSelector = Add<MageEyeSelect>("EyeSelect", p.SkinSelectContainer.transform);
        p.MageEyeSelector.gameObject.AddComponent<Image>();
        p.MageEyeSelector.mage = mage;
        // The bool reaches SwitchEyes as "False" for next and "True" for previous; the skin
        // buttons below work the same way.
        Btn("EyeNext", p.MageEyeSelector.transform, p.MageEyeSelector, "SwitchEyes", false);
        Btn("EyePrevious", p.MageEyeSelector.transform, p.MageEyeSelector, "SwitchEyes", true);
        p.MageSkinSelector = Add<MageSkinSelect>("SkinSelect", p.SkinSelectContainer.transform);
        p.MageSkinSelector.gameObject.AddComponent<Image>();
        p.MageSkinSelector.mage = mage;
        Btn("SkinNext", p.MageSkinSelector.transform, p.MageSkinSelector, "SwitchSkin", false);
        Btn("SkinPrevious", p.MageSkinSelector.transform, p.MageSkinSelector, "SwitchSkin", true);

        var prompt = p.UpgradePrompt = Add<UIUpgradePrompt>("UpgradePrompt", t);
        for (int i = 1; i <= 4; i++) prompt.ResourceCosts.Add(Add<UIResourceCost>("Cost" + i, prompt.transform));
        prompt.ButtonUpgrade = Btn("ButtonUpgrade", prompt.transform, prompt, "Upgrade");
        Btn("ButtonClose", prompt.transform, prompt, "Close");

        var upgrade = p.UpgradeAnimation = Add<UIUpgradeAnimation>("UpgradeAnimation", t);
        upgrade.TextTapToContinue = Text("TextTapToContinue", upgrade.transform, "Tap to continue");
        var upgradeAnimator = upgrade.gameObject.AddComponent<Animator>();
        // Events in clip order: the hammer sound at 0.5, the level at 0.7, the stat at 0.9, then
        // Exit at 1.2.
        Player.RegisterAnimationEvent(upgradeAnimator, "upgrade_screenOpen", 0.5f, "PlayHammerSound");
        Player.RegisterAnimationEvent(upgradeAnimator, "upgrade_screenOpen", 0.7f, "UpdateLevel");
        Player.RegisterAnimationEvent(upgradeAnimator, "upgrade_screenOpen", 0.9f, "UpdateStat");
        Player.RegisterAnimationEvent(upgradeAnimator, "upgrade_screenOpen", 1.2f, "Exit");

        var resources = p.ResourceRewards = Add<UIResourceRewards>("ResourceRewards", t, 0, 0, false);
        for (int i = 1; i <= 3; i++) resources.ResourceCosts.Add(Add<UIResourceCost>("Material" + i, resources.transform));
        Btn("ButtonClose", resources.transform, resources, "Exit");
        return p;
    }

    static UIItemGame ItemGamePanel(Panel panel)
    {
        var g = panel.gameObject.AddComponent<UIItemGame>();
        var t = g.transform;
        g.Table = Go("Table", t);
        for (int i = 1; i <= 6; i++) g.ItemSprites.Add(Add<SpriteRenderer>("ItemSprite" + i, g.Table.transform));
        g.die1Script = Die(Go("Die1", g.Table.transform, -1, 0), DiceData.DiceSizes.D6, 6);
        g.die2Script = Die(Go("Die2", g.Table.transform, 1, 0), DiceData.DiceSizes.D6, 6);
        g.minThresholdNumber = Add<TextMeshPro>("MinThreshold", g.Table.transform).gameObject;
        g.maxThresholdNumber = Add<TextMeshPro>("MaxThreshold", g.Table.transform).gameObject;
        g.bannerObject = Add<Animator>("Banner", t, 0, 0, false).gameObject;
        g.CardPrefab = card.GetComponent<CardContainer>();
        g.rollButton = Btn("RollButton", t, g, "rollPressed").gameObject;
        // Exit, Keep and Accept all call ExitAndAccept with the main panel's name.
        g.ButtonExit = Btn("ButtonExit", t, g, "ExitAndAccept", "[Panel] Main").gameObject;
        g.ButtonKeep = Btn("ButtonKeep", t, g, "ExitAndAccept", "[Panel] Main").gameObject;
        g.ButtonCompare = Btn("ButtonCompare", t, g, "Compare").gameObject;
        g.ButtonGroupCompare = Go("ButtonGroupCompare", t);
        Btn("ButtonAccept", g.ButtonGroupCompare.transform, g, "ExitAndAccept", "[Panel] Main");
        g.ButtonShop = Btn("ButtonShop", t, g, "OpenShop", true).gameObject;
        g.ButtonRerollAds = Btn("ButtonRerollAds", t, g, "RollWithAds").gameObject;
        g.EquipmentOwnedSmall = EquipmentInfo(Go("EquipmentOwned", g.Table.transform, 0.5f, 0.84f));
        g.EquipmentNewSmall = EquipmentInfo(Go("EquipmentNew", g.Table.transform, 0.5f, -1.7f));
        return g;
    }

    static UIInventory InventoryPanel(Panel panel, PanelManager pm)
    {
        var inv = panel.gameObject.AddComponent<UIInventory>();
        // Escape in the deck editor, which has no Back of its own, asks to quit.
        panel.gameObject.AddComponent<QuitGameHandler>().MatchPanel = true;
        inv.CardPrefab = card.GetComponent<CardContainer>();
        inv.EquipOverlayPrefab = equipOverlay;
        inv.ButtonSwitchLabel = Text("Label", Btn("ButtonSwitch", inv.transform, inv, "SwitchCategory").transform);
        inv.ButtonViewDeckLabel = Text("Label", Btn("ButtonViewDeck", inv.transform, inv, "ToggleFilterDeck").transform);
        return inv;
    }

    static Tutorial TutorialPanel(Panel panel)
    {
        var tut = panel.gameObject.AddComponent<Tutorial>();
        tut.Background = Add<Image>("Background", tut.transform);
        tut.ContinueText = Text("ContinueText", tut.transform, "Tap to continue").rectTransform;
        return tut;
    }

    /// <summary>A tutorial step: with tap, a bubble that a tap on the background moves on; a pointer
    /// highlights a button whose press moves on; without tap the game goes on under it until the
    /// step's method moves on.</summary>
    static Tutorial.Entry Step(string text, string method = null, Component pointer = null, bool tap = true, string panel = null)
    {
        return new Tutorial.Entry
        {
            Text = text, CustomMethod = method, TargetPanel = panel, PointerTarget = pointer == null ? null : pointer.transform, ShowPointer = pointer != null,
            ActiveBGButton = tap && pointer == null, PassthroughBG = !tap || pointer != null, HideBackground = !tap
        };
    }

    /// <summary>The steps: the battle (from 0), the item game (from 21, where a restart after the
    /// rewards resumes) and the equipment (from 29, where a restart after the item game resumes).</summary>
    static List<Tutorial.Entry> TutorialSteps(Button battle, Button endTurn, Button equipment, UIItemGame itemGame, UIEquipmentPanel equipmentPanel)
    {
        // Positions in this list carry meaning, since the resume points above are indices 21 and
        // 29. A step added or removed before either one shifts which step a restart lands on.
        return new List<Tutorial.Entry>
        {
            Step("Welcome to the arena, apprentice!"),
            Step("Tap BATTLE to duel a training opponent.", null, battle),
            Step("Your opponent is getting ready...", "WaitForRoll1", null, false),
            Step("Your cards are at the bottom. Play the Training Spark: it rolls a d6.", "HighlightD6", null, false),
            Step("The higher total of dice wins the round.", "WaitForRoll1", null, false),
            Step("A low roll? Play the Training Reroll...", "HighlightReroll", null, false),
            Step("...and tap the die to roll it again.", "WaitForRoll1", null, false),
            Step("Done? End your turn.", "EnableEndTurnButton", endTurn),
            Step("Now your opponent rolls.", "WaitForEnemyTurn", null, false),
            Step("Wait for your turn.", "WaitForPlayerTurn2", null, false),
            Step("The winner of a round strikes with its dice."),
            Step("Every turn you draw cards and your mana fills up."),
            Step("Play your cards, then end your turn.", "ProceedTutorial", null, false),
            Step("Win the duel!", "WaitForXP", null, false),
            Step("Experience raises your level.", "WaitForRP", null, false),
            Step("Rank points move you up the leaderboards."),
            Step("Tap to collect the rest of your rewards."),
            Step("Every battle ends with the item game."),
            Step("There you can win new equipment."),
            Step("Collect your rewards.", "WaitTillMinigame", null, false),
            Step("Good luck!"),
            Step("Roll two dice and land between the two numbers to win a prize.", "WaitTillMinigameRoll", null, false),
            Step("You won! Keep your prize.", null, itemGame.ButtonKeep.transform),
            Step("Let's wear it. Open EQUIPMENT.", null, equipment),
            Step("Equipment gives your mage health, damage and cards."),
            Step("Items come in six rarities."),
            Step("Scrap the items you don't need for materials."),
            Step("Materials upgrade your items."),
            Step("Let's equip your new item."),
            // Right after the battle the Keep press reloads the scene (that item game ends in
            // QuitGame) and the tutorial resumes here, so the step opens the equipment screen itself.
            Step("Tap the slot of your new item.", "HighlightItemCategory", null, false, "[Panel] Equipment"),
            Step("Tap your new item.", null, null, false),
            Step("Compare it with the item you wear.", "ItemsCompared", equipmentPanel.ButtonCompare),
            Step("Equip it!", null, equipmentPanel.CompareButtons.transform.Find("ButtonEquipCompared")),
            Step("Sign up to keep your progress.", "CheckSignUp"),
            Step("You are ready for the arena!", "EndTutorial"),
        };
    }

    /// <summary>Effects and tools of the project that run wherever they are placed.</summary>
    static GameObject Tools()
    {
        var tools = Go("Tools", null, 20, 0);
        var diceTest = Add<DiceTest>("DiceTest", tools.transform);
        // Six rotations about z: 0, 60, 120, 180, 240 and 300 degrees.
        for (int i = 0; i < 6; i++) diceTest.RollRotations.Add(new Vector3(0, 0, 60 * i));
        Add<d6Animation>("d6", tools.transform).randomRotationSpread = 10;
        Add<d10Animation>("d10", tools.transform).randomRotationSpread = 10;
        Add<d20Animation>("d20", tools.transform).randomRotationSpread = 10;
        var emoteTest = Add<EmoteTest>("EmoteTest", tools.transform);
        emoteTest.emoteAnimation = "emote1";
        var wheel = Add<ExampleWheelController>("Wheel", tools.transform);
        wheel.gameObject.AddComponent<Rigidbody>();
        wheel.acceleration = 10;
        Add<SummonAnimation>("Summon", tools.transform).summonName = "";
        var petSetup = Add<PetSetup>("PetSetup", tools.transform);
        petSetup.petObject = pets[1].gameObject;
        return tools;
    }
}
