/// <summary>
/// One rolled die. Result is the face shown, from 1.
/// </summary>
[System.Serializable]
public class DiceData
{
    /// <summary>
    /// The server's "size" is cast to this, and a missing size reads as 0, a D6. The values are
    /// also stored on the dice prefabs, so add new sizes only at the end.
    /// </summary>
    public enum DiceSizes { D6, D10, D20 }

    /// <summary>
    /// TEMP dice stay on the field after an attack and cannot be picked for a card.
    /// </summary>
    public enum DiceTypes { NORMAL, TEMP }

    public int RefID;
    public int Result;
    public DiceSizes Size;
    public DiceTypes Type;
    public bool IsPlayerDice;
}
