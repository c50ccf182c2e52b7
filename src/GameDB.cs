/*
 * Scene-wide store of game data: sprites, equipment stats, tutorial state, audio clips and effect
 * paths, plus the player's gem and crafting-material counts. Other scripts reach it through the
 * static ins set in Awake, while MetaData, GetXPForLevel and GetRPForRank are static and need no
 * instance. Every write to a currency property raises the static OnCurrencyUpdated action, so both
 * AddCurrency and direct assignments notify listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameDB : MonoBehaviour {
    public static GameDB ins;

    public UIEquipmentInfo EquipmentInfoPrefab;
    public List<Sprite> EquipmentIcons = new List<Sprite>();
    public List<EquipmentStat> EquipmentStats = new List<EquipmentStat>();
    public List<Sprite> CardPortraitBGSprites = new List<Sprite>();
    public List<Sprite> CardPortraitFGSprites = new List<Sprite>();
    public List<Sprite> ChestIcons = new List<Sprite>();
    public Sprite IconDamage, IconHealth;

    public List<Animator> PetList = new List<Animator>();

    public List<Sprite> CurrencyIcons = new List<Sprite>();

    //Upgrade Costs
    public List<List<UpgradeCost>> UpgradeCosts = new List<List<UpgradeCost>>();

    [Header("Tutorial")]
    public bool TutorialActive = true;
    /// <summary>
    /// DiceManager.ToggleRerollEffect limits the reroll indicator to dice showing 1 while this is
    /// below 3 and the tutorial runs.
    /// </summary>
    public int TutorialStep;

    [Header("Music & Sound Effects")]
    public AudioClip MusicMain;
    public AudioClip MusicItemGame;
    public AudioClip MusicBattle;
    public AudioClip SFX_attackUpSpell;
    public AudioClip SFX_buttonPressed;
    public AudioClip SFX_cardDrawSpell;
    public AudioClip SFX_cardReturnToHand;
    public AudioClip SFX_cardSelected;
    public AudioClip SFX_damageSpell;
    /// <summary>
    /// Some sounds, and every particle effect below, are held as path strings rather than asset
    /// references.
    /// </summary>
    public string SFX_diceHitEnemy = "SFX/diceHitEnemy";
    public AudioClip SFX_diceHitGround;
    public AudioClip SFX_diceRolled;
    public AudioClip SFX_diceSacrified;
    public AudioClip SFX_drawCard;
    public AudioClip SFX_healSpell;
    public AudioClip SFX_rewardCollected;
    public AudioClip SFX_rollUpSpell;
    public AudioClip SFX_startDiceAttack;
    public AudioClip SFX_winBanner;
    public AudioClip SFX_itemGameRollPressed;
    public AudioClip SFX_itemGameDieRolled;
    public AudioClip SFX_itemGameLose;
    public AudioClip SFX_itemFound;
    public AudioClip SFX_diceLand2;
    public AudioClip SFX_chestOpen;
    public AudioClip SFX_hammerHit;
    public AudioClip SFX_statUpgraded;

    public AudioClip SFX_upgradePressed;

    public string SFX_lifesteal = "SFX/lifesteal";
    public string SFX_removeDice = "SFX/removeDice";
    public string SFX_removeDice35start = "SFX/removeDice35start";
    public string SFX_removeDiceEffect = "SFX/removeDiceEffect";
    public string SFX_removeDiceReroll = "SFX/removeDiceReroll";
    public string SFX_cardHeal = "SFX/cardHeal";
    public string SFX_castDartingSwallow = "SFX/castDartingSwallow";
    public string SFX_dartingSwallow = "SFX/dartingSwallow";

    [Header("Particle Effects")]
    public string PFX_trailPlayer = "PFX/trailPlayer";
    public string PFX_lifestealProjectile = "PFX/lifestealProjectile";
    public string PFX_lifestealReceivePlayer = "PFX/lifestealReceivePlayer";
    public string PFX_removeDiceTrail = "PFX/removeDiceTrail";
    public string PFX_removeDiceFreezeTrail = "PFX/removeDiceFreezeTrail";
    public string PFX_removeDiceArcaneTrail = "PFX/removeDiceArcaneTrail";
    public string PFX_procBlizzard = "PFX/procBlizzard";
    public string PFX_partnerFallback = "PFX/partnerFallback";
    public string PFX_diceDupTrail = "PFX/diceDupTrail";
    public string PFX_removeDiceRerollTrail = "PFX/removeDiceRerollTrail";
    public string PFX_cardForge = "PFX/cardForge";
    public string PFX_cardForge_BaseRoot = "PFX/cardForge_BaseRoot";
    public string PFX_statusNoRespite = "PFX/statusNoRespite";
    public string PFX_statusRevive = "PFX/statusRevive";

    /// <summary>
    /// Static, so one action is shared by all GameDB instances; it is invoked with no arguments
    /// after a currency value is stored.
    /// </summary>
    public static System.Action OnCurrencyUpdated;
    private int currency1, craftingMat1, craftingMat2, craftingMat3;
    /// <summary>
    /// Each setter stores the value and then notifies, even when the value did not change, as with
    /// AddCurrency and an amount of 0.
    /// </summary>
    public int Currency1 { get { return currency1; } set { currency1 = value; if(OnCurrencyUpdated!=null){OnCurrencyUpdated();} } }
    public int CraftingMat1 { get { return craftingMat1; } set { craftingMat1 = value; if(OnCurrencyUpdated!=null){OnCurrencyUpdated();} } }
    public int CraftingMat2 { get { return craftingMat2; } set { craftingMat2 = value; if(OnCurrencyUpdated!=null){OnCurrencyUpdated();} } }
    public int CraftingMat3 { get { return craftingMat3; } set { craftingMat3 = value; if(OnCurrencyUpdated!=null){OnCurrencyUpdated();} } }

    /// <summary>
    /// GEMS has no case of its own in GetCurrency or AddCurrency and is handled by their default
    /// branches through Currency1.
    /// </summary>
    public enum CurrencyTypes { GEMS, CRAFTINGMAT1, CRAFTINGMAT2, CRAFTINGMAT3 }

    /// <summary>
    /// Level and rank tuning read by GetXPForLevel and GetRPForRank; the numbers stay 0 and
    /// TierBoosts stays empty until assigned.
    /// </summary>
    public static class MetaData {
        //Level Data
        public static int MaxLevel;
        public static int MaxRank;
        public static int RPPerRank;
        public static float MaxEXPPerLevel;
        public static float MaxEXPPerLevelMod;
        public static List<float> TierBoosts = new List<float>();
    }

    public int GetCurrency(CurrencyTypes type) {
        switch (type) {
            // GEMS and any value not listed below land here and map to Currency1.
            default:
                return Currency1;
            case CurrencyTypes.CRAFTINGMAT1:
                return CraftingMat1;
            case CurrencyTypes.CRAFTINGMAT2:
                return CraftingMat2;
            case CurrencyTypes.CRAFTINGMAT3:
                return CraftingMat3;
        }
    }

    /// <summary>
    /// Adds amount as given with no check, so a negative amount subtracts.
    /// </summary>
    public void AddCurrency(CurrencyTypes type, int amount) {
        switch (type) {
            default:
                Currency1 += amount;
                break;
            case CurrencyTypes.CRAFTINGMAT1:
                CraftingMat1 += amount;
                break;
            case CurrencyTypes.CRAFTINGMAT2:
                CraftingMat2 += amount;
                break;
            case CurrencyTypes.CRAFTINGMAT3:
                CraftingMat3 += amount;
                break;
        }
    }

    /// <summary>
    /// Looks for a sprite named icon_&lt;lower-case type&gt;_&lt;setID&gt;, so HAT with set_3 gives
    /// icon_hat_set_3, then falls back to icon_hat_default; returns null if neither exists.
    /// </summary>
    public Sprite GetEquipmentIcon(EquipmentData.EquipmentTypes type, string setID) {
        Sprite icon = EquipmentIcons.Find(e => e.name == string.Format("icon_{0}_{1}", type.ToString().ToLower(), setID));
        if (icon == null) {
            icon = EquipmentIcons.Find(e => e.name == string.Format("icon_{0}_default", type.ToString().ToLower()));
        }
        return icon;
    }

    public Sprite GetPortraitSprite(string name) {
        Sprite portraitSprite = null;
        if (!string.IsNullOrEmpty(name)) {
            // Background sprite names are compared after their first 11 characters and foreground
            // names after their first 5; the foreground list is searched only when no background
            // sprite matches. A name shorter than its prefix length makes Substring throw.
            portraitSprite = CardPortraitBGSprites.Find(s => s.name.Substring(11) == name) ?? CardPortraitFGSprites.Find(s => s.name.Substring(5) == name);
        }
        return portraitSprite;
    }

    /// <summary>
    /// Damage and health growth per level and per tier for one equipment type.
    /// </summary>
    [System.Serializable]
    public class EquipmentStat {
        public EquipmentData.EquipmentTypes Type;
        public int DamagePerLevel;
        public int DamagePerTier;
        public int HealthPerLevel;
        public int HealthPerTier;
    }

    [System.Serializable]
    public class UpgradeCost {
        public string CurrencyID;
        public int Value;
    }

    /// <summary>
    /// XP = MaxEXPPerLevel × (1 + (level − 1) × MaxEXPPerLevelMod), rounded to an int; with 100 and
    /// 0.5, level 1 needs 100 and level 3 needs 200.
    /// </summary>
    public static int GetXPForLevel(float level) {
        return Mathf.RoundToInt(GameDB.MetaData.MaxEXPPerLevel + (GameDB.MetaData.MaxEXPPerLevel * (level-1) * GameDB.MetaData.MaxEXPPerLevelMod));
    }

    /// <summary>
    /// Linear in rank: with RPPerRank 25, rank 4 needs 100.
    /// </summary>
    public static int GetRPForRank(int rank) {
        return rank * MetaData.RPPerRank;
    }

    void Awake() {
        ins = this;
    }
}
