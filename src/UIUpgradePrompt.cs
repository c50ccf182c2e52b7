/*
 * Shows an upgrade offer for one item with a row for each cost that fits the slots. A cost is
 * white when the player's balance covers it and red when it does not. SetData stores the costs and
 * callbacks. Upgrade rechecks the balances, sends a shortfall to a dialog or to the shop, and
 * otherwise runs onUpgraded and closes. Disabling hides the rows and drops onUpgraded, so SetData
 * must run again before a reopened prompt can report an upgrade.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

#pragma warning disable 0649

public class UIUpgradePrompt : MonoBehaviour
{
    public TextMeshProUGUI TextItemName;
    public List<UIResourceCost> ResourceCosts = new List<UIResourceCost>();
    public Button ButtonUpgrade;
    public Image ItemIcon;

    Action onUpgraded;
    Action onClosed;
    List<GameDB.UpgradeCost> upgradeCosts;

    void OnEnable()
    {
        AndroidInputHandler.onInputBack += Close;
    }
    public void OnDisable()
    {
        AndroidInputHandler.onInputBack -= Close;
        ResourceCosts.ForEach(r => r.gameObject.SetActive(false));
        // onClosed is not cleared here, so hiding the object some other way keeps it.
        onUpgraded = null;
    }

    public void SetData(EquipmentData data, List<GameDB.UpgradeCost> upgradeCosts, Action onUpgraded, Action onClosed = null)
    {
        this.onUpgraded = onUpgraded;
        this.upgradeCosts = upgradeCosts;
        this.onClosed = onClosed;

        ItemIcon.sprite = GameDB.ins.GetEquipmentIcon(data.Type, data.SetID);
        ResourceCosts.ForEach(r => r.gameObject.SetActive(false));
        TextItemName.text = data.Name;

        for (int i = 0; i < upgradeCosts.Count; i++)
        {
            if (i < ResourceCosts.Count && upgradeCosts[i].Value > 0)
            {
                ResourceCosts[i].TextCost.text = "x" + upgradeCosts[i].Value;
                // The currency ID string is turned into a CurrencyTypes value to look up the
                // player's balance.
                int currency = GameDB.ins.GetCurrency(Helper.ConvertStringToEnum<GameDB.CurrencyTypes>(upgradeCosts[i].CurrencyID));
                if (currency >= upgradeCosts[i].Value)
                {
                    ResourceCosts[i].TextCost.color = Color.white;
                }
                else
                {
                    ResourceCosts[i].TextCost.color = Color.red;
                }
                ResourceCosts[i].ResourceIcon.sprite = GameDB.ins.CurrencyIcons.Find(c => c.name == "icon_" + upgradeCosts[i].CurrencyID);
                ResourceCosts[i].gameObject.SetActive(true);
            }
        }
    }

    public void Upgrade()
    {
        bool upgradeable = true;
        bool pay = true;

        // Repeats the SetData pass so the colors match the balances at the moment of the tap.
        for (int i = 0; i < upgradeCosts.Count; i++)
        {
            if (i < ResourceCosts.Count && upgradeCosts[i].Value > 0)
            {
                ResourceCosts[i].TextCost.text = "x" + upgradeCosts[i].Value;
                int currency = GameDB.ins.GetCurrency(Helper.ConvertStringToEnum<GameDB.CurrencyTypes>(upgradeCosts[i].CurrencyID));
                if (currency >= upgradeCosts[i].Value)
                {
                    ResourceCosts[i].TextCost.color = Color.white;
                }
                else
                {
                    ResourceCosts[i].TextCost.color = Color.red;
                    // A gem shortfall (matched case-insensitively) sends the player to the shop,
                    // and any other shortfall opens the materials dialog. If both gems and another
                    // currency fall short, the dialog wins because pay is checked first.
                    if (upgradeCosts[i].CurrencyID.ToLower() == "gems")
                    {
                        upgradeable = false;
                    }
                    else
                    {
                        pay = false;
                    }
                }
                ResourceCosts[i].ResourceIcon.sprite = GameDB.ins.CurrencyIcons.Find(c => c.name == "icon_" + upgradeCosts[i].CurrencyID);
                ResourceCosts[i].gameObject.SetActive(true);
            }
        }

        if (!pay)
        {
            DialogBox.ins.ShowDialog("Not enough materials", "Scrap items to get more crafting materials!", true, false, "Okay", "Cancel");
            AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_buttonPressed);
            return;
        }
        if (!upgradeable)
        {
            PanelManager.ins.ShowPanel("[Panel] IAPShop");
            AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_buttonPressed);
            return;
        }

        // Nothing in this method deducts the costs before onUpgraded runs.
        if (onUpgraded != null)
            onUpgraded();

        AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_upgradePressed);
        // Close also runs onClosed, so a successful upgrade fires both callbacks, onUpgraded
        // first.
        Close();
    }
    public void Close()
    {
        if (onClosed != null)
            onClosed();
        // onClosed is cleared after firing so a later close does not repeat it.
        onClosed = null;
        gameObject.SetActive(false);
    }
}
