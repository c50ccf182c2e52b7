using System.Collections.Generic;
using GameSparks.Core;

/// <summary>
/// A card of the catalogue (AllCards), or a copy of one in the hand with its own RefID and Level.
/// </summary>
[System.Serializable]
public class CardData
{
    public string CardID;
    public string Name;
    public string Info;
    public string Type;
    public int Rarity;
    public int Mana;
    public int Level;
    public int RefID;
    public bool CanBeAquired;

    public string PortraitBGName;
    public string PortraitFGName;

    public List<DiceData> Dice = new List<DiceData>();
    public List<Action> Actions = new List<Action>();

    /// <summary>
    /// The card's view in the hand, set by CardHandManager; null for catalogue cards.
    /// </summary>
    public CardContainer UIPtr;

    /// <summary>
    /// One server action of the card, for example playDice or reroll.
    /// </summary>
    [System.Serializable]
    public class Action
    {
        public GSData Data;
        public bool RequiresAction;

        /// <summary>
        /// The server's "method" of this action; null without data.
        /// </summary>
        public string Name
        {
            get { return Data != null ? Data.GetString("method") : null; }
        }
    }
}
