using System.Collections.Generic;

/// <summary>
/// The player's inventory. It is sent whole as the "deck" of SaveInventory, so only the saved data
/// are public fields.
/// </summary>
[System.Serializable]
public class InventoryData
{
    public List<CardEntry> Cards = new List<CardEntry>();
    public List<CardEntry> CurrentDeck = new List<CardEntry>();
    public List<EquipmentEntry> Equipment = new List<EquipmentEntry>();

    [System.Serializable]
    public class EquipmentEntry
    {
        public string id;
        public int tier;
        public int level;
        public bool isEquipped;
        public int refID;
    }

    /// <summary>
    /// The number of cards in the deck, counting every copy.
    /// </summary>
    public int DeckCardsTotal()
    {
        int total = 0;
        foreach (CardEntry card in CurrentDeck)
        {
            total += card.amount;
        }
        return total;
    }

    public int ActiveEquipmentCount()
    {
        return Equipment.FindAll(e => e.isEquipped).Count;
    }

    /// <summary>
    /// The catalogue entry of the worn item of this type, or null when none is worn or the item is
    /// not in GameManager's AllEquipment.
    /// </summary>
    public EquipmentData GetEquippedItemByType(EquipmentData.EquipmentTypes type)
    {
        foreach (EquipmentEntry entry in Equipment)
        {
            if (!entry.isEquipped)
                continue;

            EquipmentData item = GameManager.ins.AllEquipment.Find(e => e.ID == entry.id);
            if (item != null && item.Type == type)
            {
                return item;
            }
        }
        return null;
    }
}
