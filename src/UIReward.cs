/*
 * Fills a reward row's label from its container's data, passing the amount as {0} and a unit word
 * as {1} to RewardTextFormat. Subclasses extend SetData and override PerformAction, which here
 * only waits a frame.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles instances of rewards on the reward panel
/// </summary>
public class UIReward : MonoBehaviour
{
    public TextMeshProUGUI RewardText;
    public string RewardTextFormat;
    public Image Icon;
    public RewardData.RewardTypes RewardType;

    protected RewardData data;

    public virtual void SetData(UIRewardPanel.RewardContainer container)
    {
        data = container.data;

        string t = string.Empty;

        switch (data.Type)
        {
            case RewardData.RewardTypes.GEMS:
                t = "gems";
                // Gems are credited here in SetData, so each call adds the amount again.
                GameDB.ins.Currency1 += data.Amount;
                break;
            case RewardData.RewardTypes.TOKENS:
                t = "Item Game Token";
                break;
            case RewardData.RewardTypes.EXP:
                t = "xp";
                break;
            case RewardData.RewardTypes.RP:
                t = "rp";
                break;
        }

        // Types not listed leave t empty; e.g. format "+{0} {1}" with EXP 50 gives "+50 xp".
        RewardText.text = String.Format(RewardTextFormat, data.Amount, t);
    }

    public virtual IEnumerator PerformAction()
    {
        yield return null;
    }
}
