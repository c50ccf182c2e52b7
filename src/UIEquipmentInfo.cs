/*
 * Sprite-based view of one equipment item with title, info, level, a damage or health stat, icon,
 * rarity panel and glow, and numbered rarity slots. SetData keeps a deep copy with the given tier
 * and level written into it, and UpdateStats redraws level, stat, icon and rarity art from that
 * copy. Selection is held in IsSelected through SetGlow. The equipped and new markers are switched
 * separately.
 */
using TMPro;
using UnityEngine;

public class UIEquipmentInfo : MonoBehaviour
{
    /// <summary>
    /// One numbered slot, made of a parent object whose SpriteRenderer shows the rarity icon and a
    /// text holding the number.
    /// </summary>
    [System.Serializable]
    public class CardNumber
    {
        public GameObject Parent;
        public TextMeshPro NumText;
    }

    public GameObject StatsBar;
    public SpriteRenderer Icon;
    public SpriteRenderer StatIcon;
    public SpriteRenderer IconGlow;
    public SpriteRenderer Panel;
    public SpriteRenderer EquippedBG;
    public GameObject GlowBG;
    public GameObject NewObject;
    public TextMeshPro TextTitle;
    public TextMeshPro TextInfo;
    public TextMeshPro TextStat;
    public TextMeshPro TextLevel;

    public CardNumber[] CardNumbers;

    public int RefID;
    public bool IsSelected;

    EquipmentData data;
    /// <summary>
    /// Returns the copy made in SetData, or null before SetData has run.
    /// </summary>
    public EquipmentData Data { get { return data;  } }

    public void SetEquipped(bool equipped)
    {
        EquippedBG.gameObject.SetActive(equipped);
    }

    public void SetCardNumber(int slot, int num, int rarity)
    {
        // Slots outside the array are ignored instead of throwing.
        if(slot <0 || slot >= CardNumbers.Length)
        {
            return;
        }

        CardNumbers[slot].NumText.text = num.ToString();

        CardNumbers[slot].Parent.SetActive(true);

        var rarityPack = RarityManager.ins.GetRarity(rarity);
        if(rarityPack != null)
        {
            CardNumbers[slot].Parent.GetComponent<SpriteRenderer>().sprite = rarityPack.SmallCardIconSprite;
        }
    }

    public void HideCardNumber(int slot)
    {
        if (slot < 0 || slot >= CardNumbers.Length)
        {
            return;
        }

        CardNumbers[slot].Parent.SetActive(false);
    }

    public void HideAllCardNumbers()
    {
        for(var i = 0; i < CardNumbers.Length; i++)
        {
            HideCardNumber(i);
        }
    }
    
    public void SetGlow(bool glow)
    {
        GlowBG.SetActive(glow);
        IsSelected = glow;
    }

    public void SetNew(bool enable = true)
    {
        NewObject.SetActive(enable);
    }

    public void SetData(EquipmentData data, int rarity, int level)
    {
        // Clears the new marker, slot numbers and glow so that nothing from the previous item
        // stays shown.
        NewObject.SetActive(false);

        // Tier and Level are written to the copy returned by Helper.DeepCopy, not to the data
        // passed in.
        this.data = Helper.DeepCopy<EquipmentData>(data);
        this.data.Tier = rarity;
        this.data.Level = level;

        HideAllCardNumbers();
        SetGlow(false);

        TextTitle.text = data.Name;
        TextInfo.text = data.Info;
        TextLevel.text = "Lvl " + level;
        // Stays hidden unless a damage or health stat applies below.
        StatsBar.SetActive(false);

        var stat = GameDB.ins.EquipmentStats.Find(s => s.Type == data.Type);

        if (stat != null)
        {
            // Damage takes priority, so health is shown only when DamagePerLevel is zero.
            if(stat.DamagePerLevel != 0)
            {
                int newStat = stat.DamagePerLevel * level;
                // Stat is per-level times level plus round(per-tier times (tier + 1 + boost)),
                // e.g. DamagePerLevel 2, level 3, DamagePerTier 4, tier 1 and TierBoosts[1] of 0
                // give 6 + round(8) = 14. rarity must be a valid index into TierBoosts.
                newStat += Mathf.RoundToInt(stat.DamagePerTier * (rarity + 1 + GameDB.MetaData.TierBoosts[rarity]));
                TextStat.text = "<sprite name=sword>+" + newStat;
                StatsBar.SetActive(true);
            }
            else if(stat.HealthPerLevel != 0)
            {
                int newStat = stat.HealthPerLevel * level;
                newStat += Mathf.RoundToInt(stat.HealthPerTier * (rarity + 1 + GameDB.MetaData.TierBoosts[rarity]));
                TextStat.text = "<sprite name=heart>+" + newStat;
                StatsBar.SetActive(true);
            }
        }

        Icon.sprite = GameDB.ins.GetEquipmentIcon(data.Type, data.SetID);

        var pack = RarityManager.ins.GetRarity(rarity);
        if (pack != null)
        {
            Panel.sprite = pack.EquipmentPanelSmallSprite;
            IconGlow.color = pack.RarityColor;
        }
    }

    /// <summary>
    /// Recalculates from the stored copy, so it needs SetData first. Unlike SetData, it does not
    /// hide StatsBar beforehand, so a bar already shown stays visible when no stat applies.
    /// </summary>
    public void UpdateStats()
    {
        TextLevel.text = "Lvl " + data.Level;

        var stat = GameDB.ins.EquipmentStats.Find(s => s.Type == data.Type);

        if (stat != null)
        {
            if(stat.DamagePerLevel != 0)
            {
                int newStat = stat.DamagePerLevel * data.Level;
                newStat += Mathf.RoundToInt(stat.DamagePerTier * (data.Tier + 1  + GameDB.MetaData.TierBoosts[data.Tier]));
                TextStat.text = "<sprite name=sword>+" + newStat;
                StatsBar.SetActive(true);
            }
            else if(stat.HealthPerLevel != 0)
            {
                int newStat = stat.HealthPerLevel * data.Level;
                newStat += Mathf.RoundToInt(stat.HealthPerTier * (data.Tier + 1 + GameDB.MetaData.TierBoosts[data.Tier]));
                TextStat.text = "<sprite name=heart>+" + newStat;
                StatsBar.SetActive(true);
            }
        }

        Icon.sprite = GameDB.ins.GetEquipmentIcon(data.Type, data.SetID);

        var pack = RarityManager.ins.GetRarity(data.Tier);
        if (pack != null)
        {
            Panel.sprite = pack.EquipmentPanelSmallSprite;
            IconGlow.color = pack.RarityColor;
        }
    }
}
