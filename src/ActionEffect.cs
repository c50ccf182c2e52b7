using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class ActionEffect : MonoBehaviour
{

    public List<GameObject> ObjectsToHide;
    public AudioClip SFX;

    /// <summary>
    /// The object rises 2 units, turns toward the target after 0.1 s, then flies to it after
    /// another 0.35 s. The callback runs when the flight completes.
    /// </summary>
    public virtual IEnumerator PlayAnimation(Vector3 target, Action callback)
    {
        LeanTween.moveY(gameObject, transform.position.y + 2f, 0.5f).setEaseOutBack();
        if (SFX != null) AudioPlayer.ins.PlaySFX(SFX, 0);

        yield return new WaitForSeconds(0.1f);

        Vector3 diff = (target - transform.position);
        diff.Normalize();
        var rot_z = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        // Subtracting 90 aligns the object's up axis with the direction, e.g. a target straight
        // right gives -90.
        LeanTween.rotateZ(gameObject, rot_z - 90, 0.4f).setEaseOutBack();

        yield return new WaitForSeconds(0.35f);
        LeanTween.move(gameObject, target, 0.5f).setEaseInBack().setOnComplete(() => {
            ObjectsToHide.ForEach(o => o.SetActive(false));
            // Invoke by name reaches the virtual Destroy, so subclasses can change cleanup. It
            // runs 2 s after arrival.
            Invoke("Destroy", 2);
            if (callback != null) callback();
        });
        yield return new WaitForSeconds(0.5f);


    }

    /// <summary>
    /// Flies at the mage of the side in the target's targetID. When it lands, the dice in the
    /// target's diceData are rolled for that side; each die gets its result label once it has
    /// finished rolling, and the roll totals are refreshed.
    /// </summary>
    public void StartAnimate(GameSparks.Core.GSData target)
    {
        bool isPlayer = target.GetString("targetID") == GameSparksManager.Ins.PlayerID;
        PlayerData side = isPlayer ? GameManager.ins.Player : GameManager.ins.Opponent;

        StartCoroutine(PlayAnimation(side.AnimationPtr.transform.position, () =>
        {
            var dice = target.GetGSDataList("diceData");
            if (dice == null)
                return;

            foreach (var diceData in dice)
            {
                // Run on DiceManager, so the roll goes on after this effect is destroyed.
                DiceManager.ins.StartCoroutine(DiceManager.ins.PlayDice(diceData, rolled =>
                {
                    PlayerData player = GameManager.ins.Player, opponent = GameManager.ins.Opponent;
                    player.IsWinning = player.GetTotalRolls() > opponent.GetTotalRolls();
                    opponent.IsWinning = opponent.GetTotalRolls() > player.GetTotalRolls();
                    if (GameManager.OnPlayerStatsUpdated != null)
                        GameManager.OnPlayerStatsUpdated();

                    UIDiceInfo infoPrefab = Resources.Load<UIDiceInfo>("Prefabs/Dice/DiceInfo");
                    if (infoPrefab != null)
                        Instantiate(infoPrefab, rolled.transform).SetData(rolled.Data);
                }, isPlayer));
            }
        }));
    }

    protected virtual void Destroy()
    {
        Destroy(gameObject);
    }
}
