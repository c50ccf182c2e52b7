/*
 * Holds the art lists for mage equipment, eyes and skins, and serves lookups to other scripts
 * through the ins singleton set in Awake. Equipment lookups search the list for the requested type
 * by ID and fall back to the entry with ID "default". Eye and skin lookups wrap the index into
 * range.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipmentDataManager : MonoBehaviour {
    public static EquipmentDataManager ins;

    public List<EquipmentAssets> Hats = new List<EquipmentAssets>();
    public List<EquipmentAssets> Robes = new List<EquipmentAssets>();
    public List<EquipmentAssets> Staffs = new List<EquipmentAssets>();
    public List<EquipmentAssets> Islands = new List<EquipmentAssets>();

    public List<MageEyeSprites> Eyes = new List<MageEyeSprites>();
    public List<MageSkinSprites> Skins = new List<MageSkinSprites>();

    void Awake() {
        ins = this;
    }

    public MageEyeSprites GetEyeSprites(int index) {
        // The index wraps with %, so 7 with five eyes gives 2; a negative index stays negative
        // under % (for example -3) and is clamped to 0. An empty list makes % throw a
        // DivideByZeroException.
        index %= Eyes.Count;
        if (index < 0) {
            index = 0;
        }

        return Eyes[index];
    }

    public MageSkinSprites GetSkinSprites(int index) {
        // Same wrap and clamp as GetEyeSprites, over Skins.
        index %= Skins.Count;
        if (index < 0) {
            index = 0;
        }

        return Skins[index];
    }

    /// <summary>
    /// Returns null if neither setID nor "default" is in that type's list, or if type matches no
    /// case.
    /// </summary>
    public EquipmentAssets GetAssets(string setID, EquipmentData.EquipmentTypes type) {
        EquipmentAssets asset = null;
        switch (type) {
            case EquipmentData.EquipmentTypes.HAT:
                EquipmentAssets hat = Hats.Find(e => e.ID == setID);
                if (hat == null) {
                    hat = Hats.Find(e => e.ID == "default");
                }
                asset = hat;
                break;
            case EquipmentData.EquipmentTypes.ROBE:
                EquipmentAssets robe = Robes.Find(e => e.ID == setID);
                if (robe == null) {
                    robe = Robes.Find(e => e.ID == "default");
                }
                asset = robe;
                break;
            case EquipmentData.EquipmentTypes.STAFF:
                EquipmentAssets staff = Staffs.Find(e => e.ID == setID);
                if (staff == null) {
                    staff = Staffs.Find(e => e.ID == "default");
                }
                asset = staff;
                break;
            case EquipmentData.EquipmentTypes.ISLAND:
                EquipmentAssets island = Islands.Find(e => e.ID == setID);
                if (island == null) {
                    island = Islands.Find(e => e.ID == "default");
                }
                asset = island;
                break;
        }
        return asset;
    }
}
