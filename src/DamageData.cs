using System.Collections.Generic;

/// <summary>
/// A damage packet of a card ("damage" of a dealDamage target) or a temporary attack bonus of a
/// player (an entry of tempAttackDamage). The server sends both as {amount, type, target,
/// powerType}, with the enum names in any case.
/// </summary>
[System.Serializable]
public class DamageData
{
    public enum TargetTypes { OPPONENT, SELF }

    /// <summary>
    /// FIXED: Amount is a number of points. PERCENT: Amount is in percent, of the defender's
    /// MaxHealth for damage and of the attack for a bonus.
    /// </summary>
    public enum DamageTypes { FIXED, PERCENT }

    /// <summary>
    /// How much of the attacker's attack is added to a damage packet: nothing, only the bonuses
    /// above its base attack, or the whole attack with bonuses.
    /// </summary>
    public enum PowerTypes { NONE, BONUS, FULL }

    public int Amount;
    public TargetTypes Target;
    public DamageTypes Type;
    public PowerTypes PowerType;
    /// <summary>
    /// The bonus as PlayerData adds it: points for FIXED, a fraction for PERCENT (25 percent is
    /// 0.25).
    /// </summary>
    public float Value;

    /// <summary>
    /// Reads a player's tempAttackDamage, a list of entries (or an object of them). Missing keys
    /// keep their defaults.
    /// </summary>
    public static List<DamageData> ParseData(JSONObject data)
    {
        List<DamageData> result = new List<DamageData>();
        if (data == null || data.list == null)
            return result;

        foreach (JSONObject entry in data.list)
        {
            if (entry == null || entry.type != JSONObject.Type.OBJECT)
                continue;

            DamageData damage = new DamageData();
            if (entry.HasField("amount"))
                damage.Amount = (int)entry.GetField("amount").n;
            if (entry.HasField("target"))
                damage.Target = Helper.ConvertStringToEnum<TargetTypes>(entry.GetField("target").str);
            if (entry.HasField("type"))
                damage.Type = Helper.ConvertStringToEnum<DamageTypes>(entry.GetField("type").str);
            if (entry.HasField("powerType"))
                damage.PowerType = Helper.ConvertStringToEnum<PowerTypes>(entry.GetField("powerType").str);

            damage.Value = damage.Type == DamageTypes.PERCENT ? damage.Amount / 100f : damage.Amount;
            result.Add(damage);
        }
        return result;
    }

    /// <summary>
    /// The damage this packet deals to defender, before the caller drops the fraction. A PERCENT
    /// packet of 10 against 45 max health gives 4.5; with PowerType BONUS an attacker with attack 10,
    /// +5 and +50 percent adds 12.5 more.
    /// </summary>
    public float CalculateDamage(PlayerData attacker, PlayerData defender)
    {
        float damage = Amount;

        if (Type == DamageTypes.PERCENT)
            damage = defender.MaxHealth * Amount / 100f;

        if (PowerType == PowerTypes.BONUS)
            damage += attacker.GetExtraDamage(false);
        else if (PowerType == PowerTypes.FULL)
            damage += attacker.GetExtraDamage(true);

        return damage;
    }
}
