/*
 * Moves the shared XP bar beside this reward, adds the amount, and moves the bar back once the
 * container is dismissed.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Handles information regarding reward panel's EXP rewards
/// </summary>
public class UIRewardEXP : UIReward
{
    private Vector3 barPos;

    public override void SetData(UIRewardPanel.RewardContainer container)
    {
        base.SetData(container);
        container.OnDismissed += this.RemoveBar;
    }

    private void RemoveBar()
    {
        LeanTween.move(GameManager.ins.BarXP.gameObject, barPos, 0.25f).setEaseLinear();
    }

    public override IEnumerator PerformAction()
    {
        // RemoveBar returns to this saved position, so it relies on PerformAction having run
        // first.
        barPos = GameManager.ins.BarXP.transform.position;

        LeanTween.move(GameManager.ins.BarXP.gameObject, transform.position + new Vector3(0, -0.1f, 0), 0.25f).setEaseLinear();
        // Waits the tween's 0.25 seconds so Add runs once the bar has arrived.
        yield return new WaitForSeconds(0.25f);

        GameManager.ins.BarXP.Add(data.Amount);
    }
}
