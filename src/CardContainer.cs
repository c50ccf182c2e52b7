using TMPro;
using UnityEngine;

/// <summary>
/// Sprite-based card: name, mana cost, text and portrait, with the item it comes from when shown
/// beside equipment. It carries a 2D collider, so the hand, the equipment panel and the item game
/// find it with a raycast.
/// </summary>
public class CardContainer : MonoBehaviour
{
    public TextMeshPro TextName;
    public TextMeshPro TextMana;
    public TextMeshPro TextInfo;
    public TextMeshPro TextLevel;
    public TextMeshPro TextAmount;
    public SpriteRenderer PortraitBG;
    public SpriteRenderer PortraitFG;
    public SpriteRenderer ItemIcon;
    public SpriteRenderer ItemGlow;
    public GameObject Glow;

    CardData card;
    public CardData Card { get { return card; } }

    int amount;
    /// <summary>
    /// How many of this card the item gives; hidden while 0.
    /// </summary>
    public int Amount
    {
        get { return amount; }
        set
        {
            amount = value;
            TextAmount.text = "x" + amount;
            TextAmount.gameObject.SetActive(amount > 0);
        }
    }

    /// <summary>
    /// With showItem the card also shows the item's icon, level and rarity colour; the hand passes
    /// no item and false.
    /// </summary>
    public void SetData(CardData card, EquipmentData equipment, int level, int tier, bool showItem)
    {
        this.card = card;

        TextName.text = card.Name;
        TextMana.text = card.Mana.ToString();
        TextInfo.text = card.Info;
        PortraitBG.sprite = GameDB.ins.GetPortraitSprite(card.PortraitBGName);
        PortraitFG.sprite = GameDB.ins.GetPortraitSprite(card.PortraitFGName);

        showItem = showItem && equipment != null;
        ItemIcon.gameObject.SetActive(showItem);
        TextLevel.gameObject.SetActive(showItem);
        if (showItem)
        {
            ItemIcon.sprite = GameDB.ins.GetEquipmentIcon(equipment.Type, equipment.SetID);
            TextLevel.text = "Lvl " + level;

            var pack = RarityManager.ins != null ? RarityManager.ins.GetRarity(tier) : null;
            if (pack != null)
            {
                ItemGlow.color = pack.RarityColor;
            }
        }

        Amount = 0;
        ToggleGlow(false);
    }

    public void ToggleGlow(bool enable)
    {
        Glow.SetActive(enable);
    }
}
