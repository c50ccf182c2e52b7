/*
 * Toggle row for one equipment item that takes its equipped state from the inventory and flips it
 * on click, then has UIInventory refresh its equipment buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIEquipment : MonoBehaviour
{
    public TextMeshProUGUI TextName;
    public TextMeshProUGUI TextInfo;

    EquipmentData data;
    
    public void SetData(EquipmentData data)
    {
        this.data = data;

        TextName.text = data.Name;
        TextInfo.text = data.Info;

        var entry = GameManager.ins.Inventory.Equipment.Find(e => e.id == data.ID);

        if(entry != null)
        {
            // isOn is set before the listener below is added, so this first sync does not call
            // OnToggle.
            GetComponent<Toggle>().isOn = entry.isEquipped;
        }
        GetComponent<Toggle>().onValueChanged.AddListener(OnToggle);
    }

    public void OnToggle(bool isOn)
    {
        var entry = GameManager.ins.Inventory.Equipment.Find(e => e.id == data.ID);

        if(entry != null)
        {
            // The stored flag is flipped rather than set from isOn. An item missing from the
            // inventory is added as equipped.
            entry.isEquipped = !entry.isEquipped;
        }
        else
        {
            entry = new InventoryData.EquipmentEntry() { id = data.ID, isEquipped = true };
            GameManager.ins.Inventory.Equipment.Add(entry);
        }

        UIInventory.ins.UpdateEquipmentButtons();
    }
}
