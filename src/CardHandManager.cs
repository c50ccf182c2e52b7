using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle hand: builds a card object for every card GameManager reports in OnHandUpdated, lays
/// them out in a row and turns clicks into plays, dice picks or discard picks.
/// </summary>
public class CardHandManager : MonoBehaviour
{
    public static CardHandManager ins;

    /// <summary>
    /// CARDS: a click plays a card. DICE: a click on a die hands it to the callback given to
    /// SwitchControlType, for cards that act on a die.
    /// </summary>
    public enum ControlTypes { DICE, CARDS }

    /// <summary>
    /// HAND is the normal hand; in DISCARD a click on a card goes to the card action that the
    /// discard selector sets.
    /// </summary>
    public enum ModeTypes { HAND, DISCARD }

    /// <summary>
    /// Needs a CardContainer and a 2D collider beside the HandObject, so a click can hit it.
    /// </summary>
    public HandObject CardPrefab;
    public float CardSpacing = 2.5f;
    public float CardScale = 2f;
    public float MoveSpeed = 10f;

    public ModeTypes modeType = ModeTypes.HAND;
    public ControlTypes controlType = ControlTypes.CARDS;

    public List<HandObject> handObjects = new List<HandObject>();

    public event Action<CardData> onPlayedCard;

    private Action<GameObject> onPicked;
    private Action<HandObject> cardAction;

    private void Awake()
    {
        ins = this;
    }

    private void OnEnable()
    {
        GameManager.OnHandUpdated += BuildHand;
    }

    private void OnDisable()
    {
        GameManager.OnHandUpdated -= BuildHand;
    }

    /// <summary>
    /// Switching to DICE marks the player's dice that can be picked; onPicked gets the clicked
    /// die's GameObject and stays set until the control type is switched again.
    /// </summary>
    public void SwitchControlType(ControlTypes type, Action<GameObject> onPicked)
    {
        controlType = type;
        this.onPicked = onPicked;

        DiceManager.ins.ToggleRerollEffect(type == ControlTypes.DICE, null);
    }

    public void SwitchModeType(ModeTypes type)
    {
        modeType = type;

        if (type == ModeTypes.HAND)
        {
            cardAction = null;
        }
    }

    public void SetCardAction(Action<HandObject> action)
    {
        cardAction = action;
    }

    /// <summary>
    /// Replaces every card object with a new one per card in the hand. A card that was already in
    /// the hand starts where its old object was, so the row closes up after a card leaves.
    /// </summary>
    private void BuildHand(List<CardData> hand)
    {
        Dictionary<int, Vector3> oldPositions = new Dictionary<int, Vector3>();
        foreach (HandObject obj in handObjects)
        {
            if (obj == null)
                continue;

            CardContainer oldContainer = obj.GetComponent<CardContainer>();
            if (oldContainer.Card != null)
                oldPositions[oldContainer.Card.RefID] = obj.transform.localPosition;

            Destroy(obj.gameObject);
        }
        handObjects.Clear();

        for (int i = 0; i < hand.Count; i++)
        {
            CardData card = hand[i];

            HandObject obj = Instantiate(CardPrefab, transform);
            obj.name = "Card " + card.RefID;
            obj.transform.localScale = Vector3.one * CardScale;
            // The row is centred on this object: with 3 cards and a spacing of 2.5 they sit at -2.5, 0
            // and 2.5; each card to the right lies a little nearer the camera.
            obj.TargetPos = new Vector3((i - (hand.Count - 1) / 2f) * CardSpacing, 0, -i / 10f);

            Vector3 startPos;
            obj.transform.localPosition = oldPositions.TryGetValue(card.RefID, out startPos) ? startPos : Vector3.zero;

            if (obj.SortingGroupPtr != null)
                obj.SortingGroupPtr.sortingOrder = i;

            CardContainer container = obj.GetComponent<CardContainer>();
            container.SetData(card, null, card.Level, 0, false);
            card.UIPtr = container;

            obj.OnActivated = () => PlayCard(card);

            handObjects.Add(obj);
        }
    }

    /// <summary>
    /// onPlayedCard is raised only for a click GameManager accepts: the local turn, the player
    /// able to act and enough mana.
    /// </summary>
    private void PlayCard(CardData card)
    {
        if (!GameManager.ins.IsItMyTurn || !GameManager.ins.Player.CanAct || GameManager.ins.Player.CurMana < card.Mana)
            return;

        GameManager.ins.PlayCard(card);

        if (onPlayedCard != null)
        {
            onPlayedCard(card);
        }
    }

    void Update()
    {
        handObjects.RemoveAll(o => o == null);

        foreach (HandObject obj in handObjects)
        {
            if (obj.CanBeMoved)
            {
                obj.transform.localPosition = Vector3.Lerp(obj.transform.localPosition, obj.TargetPos, Time.deltaTime * MoveSpeed * obj.TransitionSpeed);
            }
        }

        if (!Input.GetMouseButtonDown(0))
            return;

        // Same raycast as the emote check in GameManager.Update.
        RaycastHit2D[] hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector3.forward);
        foreach (RaycastHit2D hit in hits)
        {
            if (hit.transform == null)
                continue;

            if (modeType == ModeTypes.HAND && controlType == ControlTypes.DICE)
            {
                // Only the player's own dice can be picked; the callback looks the die up in the
                // player's rolls.
                DiceAnimation die = hit.transform.GetComponent<DiceAnimation>();
                if (die != null && die.IsPlayerDice && onPicked != null)
                {
                    onPicked(hit.transform.gameObject);
                    return;
                }
                continue;
            }

            HandObject handObject = hit.transform.GetComponent<HandObject>();
            if (handObject == null || !handObjects.Contains(handObject))
                continue;

            if (modeType == ModeTypes.DISCARD)
            {
                if (cardAction != null)
                {
                    cardAction(handObject);
                }
            }
            else
            {
                handObject.Activate();
            }
            return;
        }
    }
}
