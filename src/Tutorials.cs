using System.Collections.Generic;

/// <summary>
/// The card IDs of the tutorial match, in the order the tutorial deals them. The last one, at 20,
/// ends the tutorial fight: its attack also clears every summon on the field.
/// </summary>
public static class Tutorials
{
    public static List<string> CardIDs = new List<string>
    {
        "d6_t1",
        "d6_t1",
        "reroll_t1",
        "d6_t1",
        "attackUp_t1",
        "d10_t1",
        "healPlayer_t1",
        "rollup_t1",
        "d6_t1",
        "duplicateDice_t1",
        "d10_t1",
        "defendPlayer_t1",
        "attackDown_t1",
        "reroll_t1",
        "d20_t1",
        "dealDamage_t1",
        "destroyDice_t1",
        "d10_t1",
        "spawnSummon_t1",
        "rerollMax_t1",
        "banish_t1"
    };
}
