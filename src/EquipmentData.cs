using System.Collections.Generic;

/// <summary>
/// An item of the equipment catalogue (AllEquipment). Tier is the rarity index and indexes
/// GameDB.MetaData.TierBoosts.
/// </summary>
[System.Serializable]
public class EquipmentData
{
    /// <summary>
    /// The top row of the equipment panel is HAT, ROBE, STAFF and the bottom row PET, COSMETIC,
    /// ISLAND, laid out by the enum value, so keep this order. The server sends the names in lower
    /// case.
    /// </summary>
    public enum EquipmentTypes { HAT, ROBE, STAFF, PET, COSMETIC, ISLAND }

    public string ID;
    public string Name;
    public string Info;
    public string SetID;
    public EquipmentTypes Type;
    public int Tier;
    public int Level;

    /// <summary>
    /// The cards the item gives, keyed by tier ("tier_0").
    /// </summary>
    public Dictionary<string, List<CardGroup>> Cards = new Dictionary<string, List<CardGroup>>();

    [System.Serializable]
    public class CardGroup
    {
        public string CardID;
        public int Amount;
    }
}
