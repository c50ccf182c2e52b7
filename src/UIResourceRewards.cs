/*
 * Shows currency rewards in a fixed set of preassigned rows and closes on Exit or on the Android
 * back input. The back handler is attached only while the object is enabled, so a hidden panel
 * ignores it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

#pragma warning disable 0649

public class UIResourceRewards : MonoBehaviour
{
    public List<UIResourceCost> ResourceCosts = new List<UIResourceCost>();

    public Action OnClosed;

    void OnEnable()
    {
        AndroidInputHandler.onInputBack += Exit;
    }
    void OnDisable()
    {
        AndroidInputHandler.onInputBack -= Exit;
    }

    public void SetData(List<GameDB.UpgradeCost> upgradeCosts)
    {
        ResourceCosts.ForEach(r => r.gameObject.SetActive(false));

        for (int i = 0; i < upgradeCosts.Count; i++)
        {
            // Costs beyond the slot count are dropped, and non-positive values leave their slot
            // hidden. Slot i always shows cost i, so a skipped zero leaves a gap.
            if (i < ResourceCosts.Count && upgradeCosts[i].Value > 0)
            {
                ResourceCosts[i].TextCost.text = "x" + upgradeCosts[i].Value;
                ResourceCosts[i].ResourceIcon.sprite = GameDB.ins.CurrencyIcons.Find(c => c.name == "icon_" + upgradeCosts[i].CurrencyID);
                ResourceCosts[i].gameObject.SetActive(true);
            }
        }
    }

    public void Exit()
    {
        Debug.LogError("Exit");
        if (OnClosed != null)
            OnClosed();
        // Clearing the callback after it fires stops a later close from running it again unless it
        // is reassigned.
        OnClosed = null;
        gameObject.SetActive(false);
    }
}
