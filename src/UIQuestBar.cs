/*
 * Shows one quest from a GSData record: its description, reward icon and amount, and either a
 * progress fill or a countdown to its start time. SetInfo reads the record. When the quest has not
 * started yet, SetInfo registers a push note and starts the CountDown coroutine. CountDown updates
 * the text each second and asks GameManager to recheck quests once the start passes. OnEnable
 * starts the countdown again when the object is re-enabled, since Unity stops coroutines when an
 * object is deactivated.
 */
using System.Collections;
using GameSparks.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIQuestBar : MonoBehaviour
{
    public Image ProgressFill;
    public Image RewardIcon;
    public TextMeshProUGUI TextDescription, TextProgress;
    public TextMeshProUGUI TextRewardAmount;

    /// <summary>
    /// UTC start time built from the record's "startTime". A missing value passes 0 to
    /// Helper.FromUnixTime.
    /// </summary>
    System.DateTime startTime;
    /// <summary>
    /// Set by the first SetInfo, so OnEnable never starts a countdown before a start time exists.
    /// </summary>
    bool assignedInfo;
    GSData data;

    private void OnEnable()
    {
        if (assignedInfo)
        {
            StopAllCoroutines();
            StartCoroutine(CountDown());
        }
    }

    public void SetInfo(GSData data)
    {
        this.data = data;

        startTime = Helper.FromUnixTime(data.GetLong("startTime") ?? 0);
        TextDescription.text = data.GetString("info");

        //Either show countdown or progress

        var rewards = data.GetGSDataList("reward");
        if (rewards != null && rewards.Count > 0)
        {
            TextRewardAmount.text = "x" + rewards[0].GetInt("amount");
            // Only the first reward entry is shown.
            switch (rewards[0].GetString("type"))
            {
                case "gems":
                    RewardIcon.sprite = GameDB.ins.CurrencyIcons.Find((s) => s.name == "icon_gems"); //Use icon_gems
                    break;
                case "item":
                    EquipmentData.EquipmentTypes type = Helper.ConvertStringToEnum<EquipmentData.EquipmentTypes>(rewards[0].GetString("itemType"));
                    string itemID = rewards[0].GetString("itemID");
                    // Pet item IDs have their first four characters removed before the icon
                    // lookup.
                    if (type == EquipmentData.EquipmentTypes.PET)
                        itemID = itemID.Substring(4);
                    if (string.IsNullOrEmpty(itemID))
                        itemID = "default";
                    RewardIcon.sprite = GameDB.ins.GetEquipmentIcon(type, itemID);
                    break;
                case "chest":
                    string chestID = rewards[0].GetString("itemID");
                    // The ID "chest1" maps to one chest icon, and any other ID maps to the other.
                    RewardIcon.sprite = GameDB.ins.ChestIcons.Find((s) => s.name == (chestID == "chest1" ? "itemChest03_icon" : "itemChest06_icon"));
                    break;
            }
        }

        if (System.DateTime.UtcNow >= startTime)
        {
            // A missing count reads as 0 and a missing maxCount as 1, so a count of 3 with a
            // maxCount of 4 fills 0.75 of the bar.
            ProgressFill.fillAmount = (data.GetFloat("count") ?? 0) / (data.GetFloat("maxCount") ?? 1);
            TextProgress.text = string.Format("Progress: {0}/{1}", data.GetFloat("count") ?? 0, data.GetFloat("maxCount") ?? 1);
        }
        else
        {
            NotificationManager.RefreshNotes();
            // The delay is the minutes left, rounded up, so 90 seconds left gives 2.
            NotificationManager.RegisterPushNote("A new quest is ready!", Mathf.CeilToInt((float)(startTime - System.DateTime.UtcNow).TotalMinutes));
            ProgressFill.fillAmount = 0;
            StopAllCoroutines();
            StartCoroutine(CountDown());
        }
        assignedInfo = true;
    }

    public void DisplayQuestReward()
    {
        var rewards = data.GetGSDataList("reward");
        if (rewards != null && rewards.Count > 0)
            UIQuestRewardInfo.ins.SetInfo(rewards[0]);

        // Opens the reward info panel even when the quest has no reward to fill it with.
        PanelManager.ins.ShowPanelKeepOthers("[Panel] QuestRewardInfo");
    }

    IEnumerator CountDown()
    {
        bool hadChecked = false;
        // hadChecked records that the countdown actually waited, so CheckQuests is called only
        // when a pending quest has just started. A quest that had already started when the
        // coroutine began does not trigger it.
        while (System.DateTime.UtcNow <= startTime)
        {
            TextProgress.text = string.Format("Starts in: {0}", Helper.FormatTime((float)(startTime - System.DateTime.UtcNow).TotalSeconds));
            hadChecked = true;
            yield return new WaitForSeconds(1f);
        }

        if (hadChecked)
        {
            GameManager.ins.CheckQuests();
        }
    }
}
