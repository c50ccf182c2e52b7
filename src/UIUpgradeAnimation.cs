/*
 * Plays the equipment upgrade screen. SetInfo fills in the icon, the current level and the stat
 * bonus, then starts the open animation. UpdateLevel raises the shared level field and UpdateStat
 * recomputes the bonus from it, so UpdateLevel has to run first for the bonus to match the new
 * level. Exit is a coroutine that waits for a fresh tap, then runs the callback once and hides the
 * screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

#pragma warning disable 0649

public class UIUpgradeAnimation : MonoBehaviour
{
    public Image StatIcon;
    public Image ItemIcon;

    public TextMeshProUGUI TextLevel;
    public TextMeshProUGUI TextStat;
    public TextMeshProUGUI TextTapToContinue;

    int level;
    EquipmentData data;
    Action callback;

    public void SetInfo(EquipmentData data, Action callback)
    {
        this.data = data;
        this.callback = callback;

        TextTapToContinue.enabled = false;

        ItemIcon.sprite = GameDB.ins.GetEquipmentIcon(data.Type, data.SetID);
        
        TextLevel.text = "LVL " + data.Level;
        // The level is copied so UpdateLevel can raise the shown value without touching data.
        level = data.Level;
        var stat = GameDB.ins.EquipmentStats.Find(s => s.Type == data.Type);
        if (stat != null)
        {
            // Damage takes precedence, and health is shown only when the type has no per-level
            // damage. If the type has neither, the stat text and icon keep their earlier values.
            if (stat.DamagePerLevel != 0)
            {
                var damage = stat.DamagePerLevel * (level);
                // The bonus is the per-level value times the level, plus the per-tier value times
                // (tier + 1 + that tier's boost), rounded. For example, 2 per level at level 3
                // plus 5 per tier at tier 1 with boost 0.2 gives 6 + 11 = 17.
                damage += Mathf.RoundToInt(stat.DamagePerTier * (data.Tier + 1 + GameDB.MetaData.TierBoosts[data.Tier]));
                TextStat.text = "+" + damage.ToString();
                StatIcon.sprite = GameDB.ins.IconDamage;
            }
            else if (stat.HealthPerLevel != 0)
            {
                var health = stat.HealthPerLevel * (level);
                health += Mathf.RoundToInt(stat.HealthPerTier * (data.Tier + 1 + GameDB.MetaData.TierBoosts[data.Tier]));
                TextStat.text = "+" + health.ToString();
                StatIcon.sprite = GameDB.ins.IconHealth;
            }
        }
        
        GetComponent<Animator>().Play("upgrade_screenOpen");
    }

    public void PlayHammerSound()
    {
        AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_hammerHit);
    }
    public void UpdateLevel()
    {
        // Each call adds one shown level and plays the stat sound.
        level += 1;
        TextLevel.text = "LVL " + level;
        AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_statUpgraded);
    }
    public void UpdateStat()
    {
        var stat = GameDB.ins.EquipmentStats.Find(s => s.Type == data.Type);
        if (stat != null)
        {
            if (stat.DamagePerLevel != 0)
            {
                var damage = stat.DamagePerLevel * (level);
                // This uses the same formula as SetInfo, with the level already raised by
                // UpdateLevel.
                damage += Mathf.RoundToInt(stat.DamagePerTier * (data.Tier + 1 + GameDB.MetaData.TierBoosts[data.Tier]));
                TextStat.text = "+" + damage.ToString();
            }
            else if (stat.HealthPerLevel != 0)
            {
                var health = stat.HealthPerLevel * (level);
                health += Mathf.RoundToInt(stat.HealthPerTier * (data.Tier + 1 + GameDB.MetaData.TierBoosts[data.Tier]));
                TextStat.text = "+" + health.ToString();
            }
        }

        AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_statUpgraded);
    }

    public IEnumerator Exit()
    {
        TextTapToContinue.enabled = true;

        // First waits for any press still held to be released, so a press that began earlier does
        // not count as the continue tap.
        while (Input.GetMouseButton(0))
        {
            yield return null;
        }
        while (!Input.GetMouseButton(0))
        {
            yield return null;
        }

        if (callback != null)
            callback();

        // The callback is cleared so it runs at most once per SetInfo.
        callback = null;
        gameObject.SetActive(false);
    }
}
