/*
 * Same flow as the eye selector, but over EquipmentDataManager.ins.Skins: SwitchSkin steps the
 * index with wraparound, UpdateSkin(int) sets it directly, and UpdateSkin sends it to the mage,
 * tints this Image with the skin's icon tint and replays an elastic scale pop. Nothing runs
 * without the data manager.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles skin equip store UI
/// </summary>
public class MageSkinSelect : MonoBehaviour
{
    public MageSetup mage;
    /// <summary>
    /// Starts at index 2, not 0, until set otherwise.
    /// </summary>
    public int currentSkin = 2;

    public void SwitchSkin(bool reverse)
    {
        if (EquipmentDataManager.ins == null)
            return;

        if (!reverse)
        {
            // With 4 skins, forward from 3 wraps to 0; backward from 0 wraps to 3.
            if (currentSkin < EquipmentDataManager.ins.Skins.Count - 1)
            {
                currentSkin++;
            }
            else
            {
                currentSkin = 0;
            }
        }
        else
        {
            if (currentSkin > 0)
            {
                currentSkin--;
            }
            else
            {
                currentSkin = EquipmentDataManager.ins.Skins.Count - 1;
            }
        }

        UpdateSkin();
    }

    public void UpdateSkin(int id)
    {
        currentSkin = id;
        UpdateSkin();
    }


    public void UpdateSkin()
    {
        if (EquipmentDataManager.ins == null)
            return;

        MageSkinSprites s = EquipmentDataManager.ins.GetSkinSprites(currentSkin);

        mage.UpdateSkin(currentSkin);

        gameObject.GetComponent<Image>().color = s.iconTint;

        // Shrinks to half size so the 0.5 second tween back to full scale plays as a pop.
        transform.localScale = new Vector2(0.5f, 0.5f);

        LeanTween.cancel(gameObject);

        LeanTween.scale(gameObject, new Vector3(1, 1, 1), 0.5f).setEaseOutElastic();
    }
}
