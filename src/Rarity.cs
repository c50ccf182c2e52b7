using UnityEngine;

/// <summary>
/// The look of one rarity tier, kept by RarityManager in tier order.
/// </summary>
[System.Serializable]
public class Rarity
{
    /// <summary>
    /// The equipment tiers 0 to 5 in order; the names are shown, for example "Rare Hat".
    /// </summary>
    public enum RarityTypes { COMMON, UNCOMMON, RARE, EPIC, LEGENDARY, MYTHIC }

    public Sprite SmallCardIconSprite;
    public Sprite EquipmentPanelSmallSprite;
    public Color RarityColor;
}
