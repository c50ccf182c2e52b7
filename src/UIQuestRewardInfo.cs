/*
 * Fills a reward detail panel from a GameSparks reward record. The info text and an "x" amount
 * label are set for every reward, and then the reward's type decides whether a chest icon, a gem
 * icon or a full equipment card is shown. Awake stores the instance in the static ins field so
 * other code can reach the panel. HidePanel turns off both the icon and the card, and SetInfo only
 * turns on the one it needs without hiding the other. Back closes the panel through PanelManager,
 * using the Panel component on the same object.
 */
using GameSparks.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

public class UIQuestRewardInfo : MonoBehaviour, IInputHandler
{
    public static UIQuestRewardInfo ins;

    public TextMeshProUGUI TextName;
    public TextMeshProUGUI TextInfo;
    public TextMeshProUGUI TextAmount;
    public Image RewardIcon;
    public UIEquipmentInfo EquipmentInfo;

    void Awake()
    {
        ins = this;
    }

    public void HidePanel()
    {
        EquipmentInfo.gameObject.SetActive(false);
        RewardIcon.gameObject.SetActive(false);
    }
    public void SetInfo(GSData reward)
    {
        TextInfo.text = reward.GetString("info");
        // GetInt gives a nullable int, so a missing amount shows as "x1".
        TextAmount.text = "x" + (reward.GetInt("amount") ?? 1);
        TextAmount.enabled = true;

        // A type with no matching case changes only the texts and leaves the icon and card as they
        // were.
        switch (reward.GetString("type"))
        {
            case "chest":
                var chestID = reward.GetString("itemID");
                // Only itemID "chest1" gets the first sprite, and every other ID gets the second.
                // Find yields null if no sprite has that name.
                RewardIcon.sprite = GameDB.ins.ChestIcons.Find(s => s.name == (chestID == "chest1" ? "itemChest03_icon" : "itemChest06_icon"));
                RewardIcon.gameObject.SetActive(true);
                break;
            case "gems":
                RewardIcon.sprite = GameDB.ins.CurrencyIcons.Find(s => s.name == "icon_gems");
                RewardIcon.gameObject.SetActive(true);
                break;
            case "item":
                // Equipment is described by its own card, so the amount label is hidden.
                TextAmount.enabled = false;
                var itemType = Helper.ConvertStringToEnum<EquipmentData.EquipmentTypes>(reward.GetString("itemType"));
                var setID = reward.GetString("itemID");
                EquipmentData data = null;

                if (itemType == EquipmentData.EquipmentTypes.PET)
                {
                    // For pets, the first four characters of itemID are dropped before it is
                    // matched against SetID.
                    setID = setID.Substring(4);
                }

                // An empty ID falls back to the first equipment of that type and marks it
                // "default", so its title is rebuilt below.
                if (string.IsNullOrEmpty(setID))
                {
                    setID = "default";
                    data = GameManager.ins.AllEquipment.Find(e => e.Type == itemType);
                }
                else
                {
                    data = GameManager.ins.AllEquipment.Find(e => e.Type == itemType && e.SetID == setID);
                }

                if (data != null)
                {
                    // Tier defaults to 0 and level to 1 when the record lacks them.
                    EquipmentInfo.SetData(data, reward.GetInt("tier") ?? 0, reward.GetInt("level") ?? 1);
                    if (setID == "default")
                    {
                        EquipmentInfo.TextInfo.text = string.Empty;
                        // The title is the rarity name for the tier followed by the item type,
                        // each passed through NormalizeString.
                        EquipmentInfo.TextTitle.text = Helper.NormalizeString(((Rarity.RarityTypes)(reward.GetInt("tier") ?? 0)).ToString()) + " " + Helper.NormalizeString(reward.GetString("itemType"));
                    }
                    EquipmentInfo.gameObject.SetActive(true);
                }
                break;
        }
    }

    public void Back()
    {
        PanelManager.ins.HidePanel(GetComponent<Panel>());
    }
}
