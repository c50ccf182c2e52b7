/*
 * Describes one reward as a kind, an amount and extra GameSparks data.
 */
using GameSparks.Core;

[System.Serializable]
public class RewardData
{
    public enum RewardTypes { ITEM, GEMS, TOKENS, EXP ,RP }

    public RewardTypes Type;
    public int Amount;
    public GSData Meta;
}
