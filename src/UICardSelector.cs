/*
 * Discard panel that makes the player pick cards from the hand until seven remain, then sends the
 * picks to GameSparks as a DiscardCard challenge event. ShowPanel puts the hand in DISCARD mode
 * and sends card clicks to SelectObject. SelectObject toggles picks, and UpdateButton keeps the
 * title count and the Confirm button in step. Confirm and Cancel both end by putting the hand back
 * in HAND mode, hiding the panel and showing the mana bar again. An ended turn calls Cancel while
 * the component is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;

public class UICardSelector : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at the most recent instance to wake.
    /// </summary>
    public static UICardSelector ins;

    public TextMeshProUGUI TextTitle;
    public Button ButtonConfirm;
    public bool IsActive;

    private List<HandObject> selectedObjects = new List<HandObject>();

    /// <summary>
    /// Sent to the server as the consumeTurn flag when the discard is confirmed.
    /// </summary>
    private bool requiresDiscard;   

    private void Awake()
    {
        ins = this;
    }

    private void OnEnable()
    {
        // Subscribed only while enabled, so a disabled selector does not react when a turn ends.
        GameManager.OnPlayerEndedTurn += Cancel;
    }

    private void OnDisable()
    {
        GameManager.OnPlayerEndedTurn -= Cancel;
    }

    public void SetData(string title, bool requiresDiscard)
    {
        this.requiresDiscard = requiresDiscard;

        TextTitle.text = title;
        // Replaces the title just set with the discard count, e.g. 9 cards in hand and none
        // selected gives "Discard 2 more card(s)".
        TextTitle.text = $"Discard {GameManager.ins.Player.CardsInHand - selectedObjects.Count - 7} more card(s)";
    }

    public void Cancel(bool isPlayerTurn)
    {
        GameManager.ins.UpdateHand();

        CardHandManager.ins.SwitchModeType(CardHandManager.ModeTypes.HAND);
        PanelManager.ins.HidePanel(GetComponent<Panel>());

        UIManaBar.ins.gameObject.SetActive(true);

        selectedObjects.ForEach(o => {
            if (o != null)
            {
                Destroy(o.gameObject);
            }
        });
    }
    
    // Panel Callbacks
    public void HidePanel()
    {
        IsActive = false;
    }

    public void ShowPanel()
    {
        IsActive = true;
        // Empties any earlier selection so that each opening starts from zero.
        selectedObjects.Clear();

        CardHandManager.ins.SwitchModeType(CardHandManager.ModeTypes.DISCARD);
        // Hand clicks go to SelectObject while the panel is open.
        CardHandManager.ins.SetCardAction(this.SelectObject);

        UIManaBar.ins.gameObject.SetActive(false);
        ButtonConfirm.interactable = false;

        UpdateButton();
    }

    // Gameplay
    public void SelectObject(HandObject obj)
    {
        // A selected card is deselected and set back to scale 2. An unselected card is added at
        // scale 1, but only while the hand is still above seven after the current picks.
        if(selectedObjects.Contains(obj)){
            selectedObjects.Remove(obj);
            obj.transform.localScale = Vector3.one * 2f;
        }
        else if(GameManager.ins.Player.CardsInHand - selectedObjects.Count - 7 > 0)
        {
            selectedObjects.Add(obj);
            obj.transform.localScale = Vector3.one * 1f;
        }

        UpdateButton();
    }

    public void Confirm()
    {
        List<int> cardsList = new List<int>();
        // Loop through cards and get cardIDs
        foreach (HandObject obj in selectedObjects)
        {
            // Destroyed objects and objects without a card are skipped, so fewer IDs than
            // selections may be sent.
            if (obj == null) continue;
            var container = obj.GetComponent<CardContainer>();
            if (container != null && container.Card != null)
            {
                cardsList.Add(container.Card.RefID);
            }
        }

        var data = new JSONObject();
        data.Add(Singleton<GameSparksManager>.Ins.AddRequestData("cardList", new GSRequestData().AddNumberList("cards", cardsList)));
        data.Add(Singleton<GameSparksManager>.Ins.AddRequestData("consumeTurn", requiresDiscard));

        // The hand is refreshed and the panel closed only when the response arrives, while the
        // selected objects below are destroyed at once.
        Singleton<GameSparksManager>.Ins.SendLogChallengeEvent("DiscardCard", GameManager.ins.CurrentChallengeID, data, (response) => {
            GameManager.ins.UpdateHand();

            CardHandManager.ins.SwitchModeType(CardHandManager.ModeTypes.HAND);
            PanelManager.ins.HidePanel(GetComponent<Panel>());

            UIManaBar.ins.gameObject.SetActive(true);
        });

        selectedObjects.ForEach(o => {
            if (o != null)
            {
                Destroy(o.gameObject);
            }
        });
    }

    private void UpdateButton()
    {
        TextTitle.text = $"Discard {GameManager.ins.Player.CardsInHand - selectedObjects.Count - 7} more card(s)";
        // Confirm is enabled only when the picks bring the hand to exactly seven, e.g. 9 in hand
        // with 2 selected.
        ButtonConfirm.interactable = GameManager.ins.Player.CardsInHand - selectedObjects.Count == 7;
    }
}
