using System.Collections.Generic;

/// <summary>
/// A summon in play, added to GameManager.Summons when a spawnSummon card lands. CardIDs are the
/// cards that belong to the summon (its own card first); their effects are drawn on the side of
/// ControllerID. ID and Type pick the weapon the summon becomes on the mage (MageSetup).
/// </summary>
public class SummonObject
{
    public enum WeaponTypes { WEAPON, SIDEARM }

    public string CardID;
    public List<string> CardIDs = new List<string>();
    public string ControllerID;
    public string ID;
    public WeaponTypes Type = WeaponTypes.WEAPON;

    public SummonObject(string cardID, string controllerID)
    {
        CardID = cardID;
        CardIDs.Add(cardID);
        ControllerID = controllerID;
        ID = cardID;
    }
}
