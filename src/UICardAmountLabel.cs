/*
 * Shows how many copies of one card the player owns, as "x" plus the inventory amount. AssignData
 * stores the card and refreshes at once, and UpdateData can be called again later.
 */
using TMPro;
using UnityEngine;

public class UICardAmountLabel : MonoBehaviour
{
    public TextMeshProUGUI TextAmount;
    private CardData cardData;

    public void AssignData(CardData data)
    {
        this.cardData = data;

        UpdateData();
    }

    public void UpdateData()
    {
        // With no card or no inventory yet, the label keeps its current text.
        if(this.cardData != null &&
           GameManager.ins.Inventory!=null)
        {
            var existingInventoryObject = GameManager.ins.Inventory.Cards.Find(c => c.cardID == this.cardData.CardID);
            if (existingInventoryObject != null)
            {
                TextAmount.text = "x" + existingInventoryObject.amount;
            }
            else
            {
                // A card with no inventory entry counts as zero owned.
                TextAmount.text = "x0";
            }
        }
    }
}
