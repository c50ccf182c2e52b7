using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The art of one equipment set for one slot. EquipmentDataManager keeps a list per slot and finds
/// a set by ID ("default", "set_1" and so on).
/// </summary>
[System.Serializable]
public class EquipmentAssets
{
    public string ID;
    // Each sprite replaces the one on the mage's part whose name ends the sprite's name.
    public List<Sprite> Sprites = new List<Sprite>();
}
