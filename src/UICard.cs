/*
 * Shows a card's name and mana cost on two optional text fields; SetData keeps the card and writes
 * each label only when its field is assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UICard : MonoBehaviour {

    public TextMeshProUGUI TextName;
    public TextMeshProUGUI TextCost;
    public TextMeshProUGUI TextInfo;

    public CardData Card;
    public int Amount;

    public void SetData(CardData card){
        Card = card;

        if(TextName != null){
            TextName.text = card.Name;
        }

        if(TextCost != null){
            TextCost.text = $"Cost: {card.Mana}";
        }

        Debug.LogError("IM STILL RELEVANT!");
    }

    
}
