/*
 * Holds one combatant's serializable stats and turn state, and computes totals from them.
 * GetExtraDamage and GetTotalRolls use only this object's fields. GetTotalDamage and
 * GetTotalHealth also add bonuses from equipped items. They match each item by id in
 * GameManager.ins.AllEquipment, then by type in GameDB.ins.EquipmentStats. Those singletons must
 * exist before either method runs.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    #region Player Info
    public int MaxHealth;
    public int CurHealth;

    public int MaxMana;
    public int CurMana;

    public int Level;
    public int CurEXP;
    public int MaxEXP;
    public int TotalExp;

    public int CurRP;
    public int MaxRP;
    public int TotalRP;

    public int Rank;

    public bool TookTurn;
    public bool HasPulled;
    public bool CanAct;

    public int AttackDamage;
    public int TempRollUp;

    public int CardsInHand;
    public bool RequiresDiscard;

    /// <summary>
    /// GetExtraDamage reads these: FIXED entries add to the flat bonus, PERCENT entries add to the
    /// multiplier, and any other type is ignored.
    /// </summary>
    public List<DamageData> TempAttackDamage = new List<DamageData>();
    /// <summary>
    /// GetTotalRolls sums each entry's Result.
    /// </summary>
    public List<DiceData> Rolls = new List<DiceData>();

    public string ID;

    public bool IsPlayer;

    public string Name;

    public int EyeID;
    public int SkinID;

    public bool IsWinning;

    public AnimationController AnimationPtr;
    #endregion
    #region Getter Functions
    // Gets the extra attack damage player has, player's base is optional
    public float GetExtraDamage(bool includeBaseDamage = true)
    {
        float flatBonus = AttackDamage;
        // The multiplier starts at 1 so percent entries stack by addition, not by compounding: two
        // entries of 0.5 give 2.0.
        float percentBonus = 1.0f;

        foreach (DamageData data in TempAttackDamage)
        {
            // Fixed bonuses add to the flat bonus, percent bonuses to the percentBonus variable
            if (data.Type == DamageData.DamageTypes.FIXED)
                flatBonus += data.Value;

            else if (data.Type == DamageData.DamageTypes.PERCENT)
                percentBonus += data.Value;
        }

        // The multiplier scales the base and the fixed bonuses together: base 10 plus 5 fixed,
        // times 2.0, gives 30.
        flatBonus *= percentBonus;

        // Only the unscaled base is removed, so the base's share of the percent bonus stays: with
        // a base of 10, +5 fixed and +50 percent, (10 + 5) * 1.5 - 10 = 12.5, not 7.5.
        if (!includeBaseDamage)
            flatBonus -= AttackDamage;

        return flatBonus;
    }
    // Gets the total rolls of the player's dice
    public int GetTotalRolls()
    {
        int rolls = 0;

        foreach (DiceData data in Rolls)
            rolls += data.Result;

        // TempRollUp is added once after all dice, so an empty Rolls list returns TempRollUp
        // alone.
        return rolls + TempRollUp;
    }
    // Returns the total damage
    public int GetTotalDamage(bool useBaseStrength = false)
    {
        int dmg = AttackDamage;

        // When the flag is false, only AttackDamage is returned and equipment is not read.
        if (useBaseStrength)
        {
            foreach (InventoryData.EquipmentEntry equipment in GameManager.ins.Inventory.Equipment)
            {
                if (equipment.isEquipped)
                {
                    // An equipped item adds nothing if its id has no match or its type has no
                    // stat.
                    EquipmentData serverEquipment = GameManager.ins.AllEquipment.Find(e => e.ID == equipment.id);

                    if (serverEquipment != null)
                    {
                        GameDB.EquipmentStat stat = GameDB.ins.EquipmentStats.Find(s => s.Type == serverEquipment.Type);

                        if (stat != null)
                        {
                            dmg += stat.DamagePerLevel * equipment.level;
                            // The tier term is round(DamagePerTier * (tier + 1 +
                            // TierBoosts[tier])). With DamagePerTier 2, tier 0 and a boost of 0.5,
                            // that is round(3.0) = 3. The tier indexes TierBoosts directly, so it
                            // must be within that array.
                            dmg += Mathf.RoundToInt(stat.DamagePerTier * (equipment.tier + 1 + GameDB.MetaData.TierBoosts[equipment.tier]));
                        }
                    }
                }
            }
        }

        return dmg;
    }
    // Returns the total health given by items
    public int GetTotalHealth()
    {
        // Unlike GetTotalDamage, equipment health is always added here, with no flag.
        int total = MaxHealth;

        foreach (InventoryData.EquipmentEntry equipment in GameManager.ins.Inventory.Equipment)
        {
            if (equipment.isEquipped)
            {
                EquipmentData serverEquipment = GameManager.ins.AllEquipment.Find(e => e.ID == equipment.id);

                if (serverEquipment == null)
                    continue;

                GameDB.EquipmentStat stat = GameDB.ins.EquipmentStats.Find(s => s.Type == serverEquipment.Type);

                if (stat != null)
                {
                    total += stat.HealthPerLevel * equipment.level;
                    // Same tier formula as in GetTotalDamage, using the health stats.
                    total += Mathf.RoundToInt(stat.HealthPerTier * (equipment.tier + 1 + GameDB.MetaData.TierBoosts[equipment.tier]));
                }
            }
        }

        return total;
    }

    // Returns the total roll up given by items
    public int GetTotalRollUp()
    {
        // Returns TempRollUp directly, with no equipment lookup.
        return TempRollUp;
    }
    #endregion
}
