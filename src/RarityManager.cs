using System.Collections.Generic;
using UnityEngine;

public class RarityManager : MonoBehaviour
{
    public static RarityManager ins;

    /// <summary>
    /// One entry per tier, indexed by tier.
    /// </summary>
    public List<Rarity> Rarities = new List<Rarity>();

    void Awake()
    {
        ins = this;
    }

    /// <summary>
    /// Null for a tier without an entry.
    /// </summary>
    public Rarity GetRarity(int tier)
    {
        if (tier < 0 || tier >= Rarities.Count)
        {
            return null;
        }

        return Rarities[tier];
    }
}
