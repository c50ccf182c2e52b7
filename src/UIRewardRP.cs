/*
 * Shows an RP reward. SetData tints the text and icon by the sign of the amount and adds RemoveBar
 * to the container's dismiss callback. This works because UIRewardPanel reads OnDismissed only
 * after calling SetData. PerformAction records where the RP bar sits, slides it under this reward
 * and adds the amount once the move ends. RemoveBar slides the bar back to that recorded spot.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class UIRewardRP : UIReward
{
	public Sprite SpriteGaining;
	public Sprite SpriteLosing;
	public Color ColorGaining;
	public Color ColorLosing;

	private Vector3 barPos;

	public override void SetData(UIRewardPanel.RewardContainer container)
	{
		base.SetData(container);

		// An amount of zero uses the losing look.
		if (data.Amount > 0)
		{
			RewardText.color = ColorGaining;
			Icon.sprite = SpriteGaining;
		}
		else
		{
			RewardText.color = ColorLosing;
			Icon.sprite = SpriteLosing;
		}
		container.OnDismissed += RemoveBar;
	}

	private void RemoveBar()
	{
		LeanTween.move(GameManager.ins.BarRP.gameObject, barPos, 0.25f).setEaseLinear();
	}

	public override IEnumerator PerformAction()
	{
		barPos = GameManager.ins.BarRP.transform.position;
		LeanTween.move(GameManager.ins.BarRP.gameObject, transform.position + new Vector3(0f, -0.1f, 0f), 0.25f).setEaseLinear();
		yield return new WaitForSeconds(0.25f);
		GameManager.ins.BarRP.Add(data.Amount);
	}
}
