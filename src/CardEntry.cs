/// <summary>
/// A card in the inventory or the deck with how many copies are held.
/// </summary>
[System.Serializable]
public class CardEntry
{
    public string cardID;
    public int amount;
    public int level;
}
