/*
 * Finds the equipment whose ID matches the reward's "id" meta and shows it, marked new, in
 * EquipmentPtr.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles information regarding reward panel's items rewards
/// </summary>
public class UIRewardItem : UIReward
{
    public UIEquipmentInfo EquipmentPtr;

    public override void SetData(UIRewardPanel.RewardContainer container)
    {
        base.SetData(container);

        var e = GameManager.ins.AllEquipment.Find(ee => ee.ID == container.data.Meta.GetString("id"));

        if (e == null)
        {
            Debug.LogError("Couldn't find equipment with ID " + container.data.Meta.GetString("id"));
            // The label from the base class is already set; only the equipment view is skipped.
            return;
        }

        // Missing tier defaults to 0, missing level to 1.
        EquipmentPtr.SetData(e, container.data.Meta.GetInt("tier") ?? 0, container.data.Meta.GetInt("level") ?? 1);
        EquipmentPtr.SetNew(true);
    }
}
