/*
 * Cycles an eye index through EquipmentDataManager.ins.Eyes with wraparound, then applies it. Both
 * SwitchEyes and UpdateEye(int) end in UpdateEye, which sends the index to the mage, tints this
 * object's Image with that eye's icon tint and replays a scale pop from half size. Nothing happens
 * while the data manager is missing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles eye equip store UI
/// </summary>
public class MageEyeSelect : MonoBehaviour
{
    public MageSetup mage;
    public int currentEye = 0;

    public void SwitchEyes(bool reverse)
    {
        if (EquipmentDataManager.ins == null)
            return;

        if (!reverse)
        {
            // Wraps at both ends; with 3 eyes, forward from 2 goes to 0 and backward from 0 goes
            // to 2.
            if (currentEye < EquipmentDataManager.ins.Eyes.Count - 1)
            {
                currentEye++;
            }
            else
            {
                currentEye = 0;
            }
        }
        else
        {
            if (currentEye > 0)
            {
                currentEye--;
            }
            else
            {
                currentEye = EquipmentDataManager.ins.Eyes.Count - 1;
            }
        }

        UpdateEye();
    }

    public void UpdateEye(int id)
    {
        currentEye = id;
        UpdateEye();
    }

    public void UpdateEye()
    {
        if (EquipmentDataManager.ins == null)
            return;

        MageEyeSprites s = EquipmentDataManager.ins.GetEyeSprites(currentEye);

        mage.UpdateEyes(currentEye);

        gameObject.GetComponent<Image>().color = s.iconTint;

        transform.localScale = new Vector2(0.5f, 0.5f);

        // Cancelling first stops an earlier pop, so rapid switching restarts the tween from 0.5
        // instead of stacking.
        LeanTween.cancel(gameObject);

        LeanTween.scale(gameObject, new Vector3(1, 1, 1), 0.5f).setEaseOutElastic();
    }
}
