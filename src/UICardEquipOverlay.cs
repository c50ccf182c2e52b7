/*
 * Deck-building control for one card that shows copies in the current deck against copies owned,
 * and enables the add and remove buttons to match. The callbacks passed to SetData make the actual
 * deck change, and the overlay reruns Refresh after each one to show the result.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UICardEquipOverlay : MonoBehaviour {
    public Button ButtonRemove;
    public Button ButtonAdd;
    public TextMeshProUGUI TextAmount;

    private string cardID;

    private Action<string> onAdded;
    private Action<string> onRemoved;

    public void SetData(string cardID, Action<string> onAdded, Action<string> onRemoved) {
        this.cardID = cardID;
        this.onAdded = onAdded;
        this.onRemoved = onRemoved;
        Refresh();
    }

    public void Refresh() {
        var entryInDeck = GameManager.ins.Inventory.CurrentDeck.Find(c => c.cardID == cardID);
        // A card with no entry counts as zero, in the deck and in the owned list alike.
        var amountInDeck = entryInDeck == null ? 0 : entryInDeck.amount;

        var entry = GameManager.ins.Inventory.Cards.Find(c => c.cardID == cardID);
        var amountAvailable = entry == null ? 0 : entry.amount;

        TextAmount.text = string.Format("{0}/{1}", amountInDeck, amountAvailable);

        // Add is enabled only while the deck holds fewer copies than are owned, e.g. "2/3" allows
        // adding and "3/3" does not.
        ButtonAdd.interactable = amountInDeck < amountAvailable;
        ButtonRemove.interactable = amountInDeck > 0;
    }

    public void Remove() {
        onRemoved?.Invoke(cardID);
        Refresh();
    }

    public void Add() {
        onAdded?.Invoke(cardID);
        Refresh();
    }
}
