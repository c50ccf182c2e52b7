/*
 * Runs the reward sequence after a match or a purchase. Callers fill the queue with QueueReward,
 * then call DisplayRewards, which sets the banners and either shows a chest to tap or goes
 * straight to DequeueReward. DequeueReward puts one reward on screen through MoveIn. MoveIn slides
 * it in, runs its PerformAction, waits for a tap, slides it out, destroys it and calls
 * DequeueReward again. When the queue is empty, OnFinishedQueue runs once and is then cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using GameSparks.Core;
using GoogleMobileAds.Api;

public class UIRewardPanel :MonoBehaviour
{
	public List<UIReward> RewardPrefabs = new List<UIReward>();
	public static UIRewardPanel ins;
	public Transform RewardAnchor;
	public GameObject BannerWon;
	public GameObject BannerLost;
	public GameObject ContinueText;

	public TextMeshPro RewardsText;
	public Animator RewardChest;
	public Action<RewardData.RewardTypes> OnRewardShown;
	public Action OnFinishedQueue;

	[Serializable]
	public class RewardContainer
	{
		public RewardData data;
		public Action OnMovedIn;
		public Action OnDismissed;
	}

	private Queue<RewardContainer> rewardQueue = new Queue<RewardContainer>();
	private bool isDisplayingReward = false;
	private bool shownChest = false;
	/// <summary>
	/// Picks the chest animation clips by name; for example, 2 plays chest2_appear and then
	/// chest2_open.
	/// </summary>
	private int chestIndex = 1;

	private void Awake()
	{
		ins = this;
		ContinueText.SetActive(false);
	}

	public void QueueReward(RewardData data, Action onMovedIn = null, Action onDismissed = null)
	{
		RewardContainer container = new RewardContainer 
		{
			data = data,
			OnMovedIn = onMovedIn,
			OnDismissed = onDismissed
		};

		rewardQueue.Enqueue(container);
	}

	public void DisplayRewards(bool won, bool isShop = false, int chestIndex = 1)
	{
		this.chestIndex = chestIndex;
		shownChest = false;
		ContinueText.SetActive(false);
		BannerWon.SetActive(won);
		BannerLost.SetActive(!won);

		if (isShop) 
		{
			BannerWon.SetActive(false);
			BannerLost.SetActive(false);
		}

		GameManager.ins.GemButton.interactable = false;

		if (rewardQueue.Count > 0) 
		{
			// EXP and RP rewards skip the chest. Any other type at the front of the queue makes
			// the player open a chest first.
			if (rewardQueue.Peek().data.Type == RewardData.RewardTypes.EXP || rewardQueue.Peek().data.Type == RewardData.RewardTypes.RP || shownChest) 
			{
				RewardChest.gameObject.SetActive(false);
				DequeueReward();
			}
			else 
			{
				RewardChest.gameObject.SetActive(true);
				RewardChest.Play("chest" + chestIndex + "_appear");

				RewardsText.text = "Tap Chest";
				RewardsText.gameObject.SetActive(true);
				StartCoroutine(OpenChest(chestIndex));
			}
		}
		else 
		{
			RewardChest.gameObject.SetActive(false);
			RewardsText.text = "No Rewards";
			// With nothing queued, a tap still reaches DequeueReward, which fires OnFinishedQueue.
			StartCoroutine(WaitForInput());
			ContinueText.SetActive(true);
		}
	}

	IEnumerator OpenChest(int chestIndex)
	{
		// Set before waiting, so the DequeueReward call at the end does not show the chest a
		// second time.
		shownChest = true;

		// Waits for any held press to be released and then for a new press, so a touch still held
		// from the previous screen does not count as the tap.
		while (Input.GetMouseButton(0))
		{
			yield return null;
		}
		while (!Input.GetMouseButton(0))
		{
			yield return null;
		}

		AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_buttonPressed);

		RewardsText.gameObject.SetActive(false);
		RewardChest.Play("chest" + chestIndex + "_open");

		yield return new WaitForSeconds(0.2f);

		AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_chestOpen);

		yield return new WaitForSeconds(0.8f);

		RewardsText.text = "Rewards";
		RewardsText.gameObject.SetActive(true);
		DequeueReward();
	}

	private void DequeueReward()
	{
		if (rewardQueue.Count > 0)
		{
			// A reward is already on screen. MoveIn calls DequeueReward again when it finishes, so
			// the next reward waits until then.
			if (isDisplayingReward)
			{
				return;
			}

			// Catches a chest-type reward that reaches the front only after earlier EXP or RP
			// rewards have been shown.
			if (rewardQueue.Peek().data.Type != RewardData.RewardTypes.EXP 
				&& rewardQueue.Peek().data.Type != RewardData.RewardTypes.RP 
				&& !shownChest)
			{
				RewardChest.gameObject.SetActive(true);
				RewardChest.Play("chest" + chestIndex + "_appear");

				RewardsText.text = "Tap Chest";
				RewardsText.gameObject.SetActive(true);
				StartCoroutine(OpenChest(chestIndex));
				return;
			}

			RewardContainer container = rewardQueue.Dequeue();

			UIReward rewardToDisplay = RewardPrefabs.Find(r=>r.RewardType == container.data.Type);

			// The container is already dequeued at this point, so with no matching prefab the
			// chain stops here and OnFinishedQueue does not run.
			if(rewardToDisplay == null)
			{
				Debug.LogWarning("couldn't find UIReward of type " + container.data.Type);
				return;
			}

			UIReward instantiatedReward = Instantiate(rewardToDisplay, RewardAnchor);

			instantiatedReward.SetData(container);
			StartCoroutine(MoveIn(
				instantiatedReward, 
				container.OnMovedIn,
				container.OnDismissed
			));
		}
		else
		{
			// The gem button is turned back on only when a finish callback was registered.
			if (OnFinishedQueue != null)
			{
				OnFinishedQueue();
				GameManager.ins.GemButton.interactable = true;
				OnFinishedQueue = null;
			}
		}
	}

	IEnumerator WaitForInput()
	{
		while (Input.GetMouseButton(0))
		{
			yield return null;
		}
		while (!Input.GetMouseButton(0))
		{
			yield return null;
		}

		ContinueText.SetActive(false);
		DequeueReward();
	}

	IEnumerator MoveIn(UIReward reward, Action onMovedIn, Action onDismissed)
	{
		isDisplayingReward = true;

		// Starts 400 units to the right and eases to x = 0 over 0.25 s. The 0.75 s wait lets it
		// settle before the callbacks run.
		reward.transform.localPosition = new Vector3(400, 0, -10);
		LeanTween.moveLocalX(reward.gameObject, 0.0f, 0.25f).setEaseOutBack();
		yield return new WaitForSeconds(0.75f);

		if (onMovedIn != null)
		{
			onMovedIn();
		}

		if (OnRewardShown != null)
		{
			OnRewardShown(reward.RewardType);
		}

		// Waits for the reward's own action to finish (for UIRewardRP, moving the RP bar) before
		// offering Continue.
		yield return StartCoroutine(reward.PerformAction());

		ContinueText.SetActive(true);

		while (Input.GetMouseButton(0))
		{
			yield return null;
		}
		while (!Input.GetMouseButton(0))
		{
			yield return null;
		}

		AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_rewardCollected);

		ContinueText.SetActive(false);

		if (onDismissed != null)
		{
			onDismissed();
		}

		LeanTween.moveLocalX(reward.gameObject, -400, 0.25f).setEaseInBack();
		yield return new WaitForSeconds(0.75f);
		// Cleared before DequeueReward so the next reward is allowed to start.
		isDisplayingReward = false;

		Destroy(reward.gameObject);

		DequeueReward();
	}
}
