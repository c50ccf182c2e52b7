/*
 * Runs a scripted tutorial from a list of Entry steps shown in an overlay panel. NextStep first
 * restores whatever the previous step highlighted, then applies the next entry's text, bubble,
 * background, panel and pointer settings. SetFinger highlights a target by moving it under this
 * panel, and keeps its old parent, position and button state in temp fields until the next
 * NextStep puts them back. An entry may name a CustomMethod, called by name on this component;
 * most public methods here are such hooks, which subscribe to a game event and advance the
 * tutorial when it fires. Progress is kept in GameDB.TutorialStep and in per-player PlayerPrefs
 * keys, and CheckTutorial uses these to resume at fixed entry indices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
	public static Tutorial ins;

	public TextMeshProUGUI TutorialText;
	public List<Entry> TutorialEntries = new List<Entry>();
	public Image Background;
	public RectTransform SpeechBubble;
	public Transform Finger;
	public Transform ButtonAnchor;
	public bool IsRunning;
	public RectTransform ContinueText;

	[Header("Custom Stuff")]
	public bool CanEndTurn;
	public GameObject SignUpBox;

	public int SecondPartIndex;

	private Entry currentStep;
	private int index = 0;
	private Vector3 tempOldPos;
	private Transform tempOldAnchor;
	private Transform tempTarget;
	private bool buttonWasEnabled;
	/// <summary>
	/// The bubble sits at y 130 on isAtTop steps and at y -130 otherwise.
	/// </summary>
	private Vector3 DefaultBubblePos = new Vector3(0, 130, 0);
	private Vector3 DefaultFingerOffset = new Vector3(0.05f, -0.11f, 0);
	private Transform trainingBarAnchor;
	/// <summary>
	/// Captured in Awake so that steps which do not hide the background can fade it back to its
	/// authored alpha.
	/// </summary>
	private float defaultBGAlpha;
	private int miniGameRollCount;
	public GameObject categoryButton;

	private void Awake()
	{
		ins = this;
		defaultBGAlpha = Background.color.a;

		SignUpBox.SetActive(false);
	}

	void Start ()
	{
		// Loads the saved step under a per-player key. It defaults to 0 when nothing is saved.
		GameDB.ins.TutorialStep = PlayerPrefs.GetInt(GameSparksManager.Ins.PlayerID + "_TutorialStep", 0);
	}

	public void HidePanel()
	{
		StopAllCoroutines();
		Finger.gameObject.SetActive(false);
	}

	public void CheckTutorial()
	{
		if (GameDB.ins != null && GameDB.ins.TutorialActive)
		{
			// A saved step of 2 resumes at entry 21 with the item game panel shown. A step of 4 or
			// more resumes at entry 29. Any other value leaves index as it is, which is 0 on a
			// fresh start.
			if (GameDB.ins.TutorialStep == 2)
			{
				index = 21;
				PanelManager.ins.ShowPanel("[Panel] ItemGame");
			}
			else if (GameDB.ins.TutorialStep >= 4)
			{
				index = 29;
			}

			// The start event is sent only for a run that begins at entry 0. The flag is set
			// either way, so a resumed run cannot send it later.
			if (index == 0 && PlayerPrefs.GetInt("sentTutorialStarted", 0) == 0)
			{
				AdjustManager.SendEvent("3dccgv", "Tutorial Started");
			}

			if (PlayerPrefs.GetInt("sentTutorialStarted", 0) == 0)
			{
				PlayerPrefs.SetInt("sentTutorialStarted", 1);
			}
			// NextStep is deferred by Invoke, so it runs on a later frame rather than inside this
			// call.
			Invoke("NextStep", 0.01f);
		}
	}

	public void TriggerStepManually(int step)
	{
		// Shows entry `step` at once; index then points at step + 1.
		index = step;
		NextStep();
	}

	public void TapToContinue()
	{
		if (currentStep != null)
		{
			// Taps are ignored while the pointer is visible away from its local origin. Such steps
			// must be advanced by the target itself, for example through the onClick listener that
			// SetFinger adds.
			if (!Finger.gameObject.activeSelf || Finger.localPosition == Vector3.zero)
				NextStep();
		}
	}

	public void NextStep()
	{
		// Undoes the previous SetFinger: the target returns to its old parent and position. Its
		// button, animator and white colour are restored only if the button was enabled
		// beforehand. The NextStep listener is removed so a later click does not advance twice.
		if (tempTarget != null)
		{
			tempTarget.SetParent(tempOldAnchor);
			tempTarget.localPosition = tempOldPos;
			
			if (tempTarget.GetComponent<Button>() != null)
			{
				if (buttonWasEnabled)
				{
					if (tempTarget.GetComponent<Animator>() != null)
						tempTarget.GetComponent<Animator>().enabled = true;

					tempTarget.GetComponent<Button>().enabled = true;
					tempTarget.GetComponent<Image>().color = Color.white;
				}

				tempTarget.GetComponent<Button>().onClick.RemoveListener(NextStep);
			}

			tempTarget = null;
		}

		// index always names the next entry to show. For example, after CheckTutorial sets 21,
		// entry 21 is shown and index becomes 22.
		if (index < TutorialEntries.Count)
		{
			IsRunning = true;

			PanelManager.ins.ShowPanelKeepOthers(GetComponent<Panel>());

			currentStep = TutorialEntries[index];
			index++;

			// A PassthroughBG step stops the background from catching raycasts, so taps reach the
			// UI behind it.
			Background.raycastTarget = !currentStep.PassthroughBG;
			
			TutorialText.text = currentStep.Text;
			Finger.gameObject.SetActive(false);

			if (currentStep.ShowBubble)
			{
				// The bubble only pops in when it was hidden. It starts at scale (0, 1.5) and
				// tweens to (1, 1) over 0.25 s; a bubble that is already visible keeps its scale.
				if (!SpeechBubble.gameObject.activeSelf)
				{
					SpeechBubble.localScale = new Vector3(0, 1.5f);
					SpeechBubble.gameObject.SetActive(true);

					LeanTween.scale(SpeechBubble.gameObject, new Vector3(1, 1), 0.25f).setEaseOutBack();
				}
			}
			else
			{
				SpeechBubble.gameObject.SetActive(false);
			}

			Background.gameObject.SetActive( currentStep.ShowBubble || currentStep.ForceShowBackground);

			// Both branches keep the background active and apply the same button setting. They
			// differ only in the alpha, which is set instantly with a duration of 0: either 0 or
			// the stored default.
			if (currentStep.HideBackground)
			{
				Background.GetComponent<Button>().enabled = currentStep.ActiveBGButton;
				Background.CrossFadeAlpha(0, 0, true);
			}
			else
			{
				Background.GetComponent<Button>().enabled = currentStep.ActiveBGButton;
				Background.CrossFadeAlpha(defaultBGAlpha, 0, true);
			}

			if (!string.IsNullOrEmpty(currentStep.TargetPanel))
			{
				if (!currentStep.KeepOtherPanels)
					PanelManager.ins.ShowPanel(currentStep.TargetPanel);
				else
					PanelManager.ins.ShowPanelKeepOthers(currentStep.TargetPanel);
			}

			// The continue prompt appears only on steps with no pointer target and an active
			// background button, meaning a step that is advanced by tapping.
			ContinueText.gameObject.SetActive(false);
			if (currentStep.PointerTarget != null)
			{
				SetFinger(currentStep.PointerTarget.transform, currentStep.ShowPointer);
			}
			else if (currentStep.ActiveBGButton)
			{
				ContinueText.gameObject.SetActive(true);
			}

			// If no target placed the finger, a bubble step that asks for a pointer shows it at
			// the default offset plus the entry's offset, in local coordinates.
			if (currentStep.ShowBubble && !Finger.gameObject.activeSelf && currentStep.ShowPointer)
			{
				Finger.localPosition = DefaultFingerOffset + currentStep.PointerOffset;
				Finger.gameObject.SetActive(true);
			}

			Vector3 temp = Finger.localScale;
			// Abs is taken before the sign is applied, so the flip depends only on this entry's
			// FlipPointer and never on the previous step's scale.
			temp.y = Mathf.Abs(Finger.localScale.y) * (currentStep.FlipPointer ? -1 : 1);
			Finger.localScale = temp;

			// The continue text is mirrored against the bubble: y -43 when the bubble is at the
			// top, y 43 when it is at the bottom.
			if (currentStep.isAtTop)
			{
				SpeechBubble.localPosition = DefaultBubblePos;
				ContinueText.localPosition = new Vector3(ContinueText.localPosition.x, -43);
			}
			else
			{
				SpeechBubble.localPosition = new Vector3(DefaultBubblePos.x, -DefaultBubblePos.y, DefaultBubblePos.z);
				ContinueText.localPosition = new Vector3(ContinueText.localPosition.x, 43);
			}

			// The name must match a method on this component. The call runs after the step is
			// fully set up, not inside NextStep.
			if (!string.IsNullOrEmpty(currentStep.CustomMethod))
				Invoke(currentStep.CustomMethod, 0);
		}
		else
		{
			// The entries have run out. The tutorial is marked inactive, the completion events are
			// sent, and the panel object is switched off.
			IsRunning = false;
			GameDB.ins.TutorialActive = false;
			GameSparksManager.Ins.SendLogEvent("FinishTutorial");

			AdjustManager.SendEvent("kskjle", "Tutorial Item Equipped");
			AdjustManager.SendEvent("f71o0x", "Tutorial Equipment Completed");
			AdjustManager.SendEvent("1fqwnx", "Tutorial Completed");
			gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Shows free text in the bubble, offset from the default position, without touching index or
	/// currentStep.
	/// </summary>
	public void DisplayTask(string text, Vector3 offset)
	{
		PanelManager.ins.ShowPanelKeepOthers(GetComponent<Panel>());
		SpeechBubble.gameObject.SetActive(true);
		SpeechBubble.localPosition = DefaultBubblePos + offset;
		TutorialText.text = text;
	}

	public void HideTask()
	{
		SpeechBubble.gameObject.SetActive(false);
	}

	private void SetFinger(Transform target, bool showPointer = true)
	{
		ContinueText.gameObject.SetActive(false);

		// Only one target is remembered; NextStep uses these fields to put it back.
		tempOldAnchor = target.parent;
		tempOldPos = target.localPosition;
		tempTarget = target;

		target.SetParent(transform);
		// Sibling index 1 puts the target right after this panel's first child, so it draws above
		// that child and below the later ones.
		target.SetSiblingIndex(1);

		if (showPointer)
		{
			Finger.gameObject.SetActive(true);
			// Reads currentStep.PointerOffset, so a step must already be current when this is
			// called.
			Finger.position = target.position + currentStep.PointerOffset + DefaultFingerOffset;
		}

		Button btn = target.GetComponent<Button>();
		if (btn != null)
		{
			buttonWasEnabled = btn.enabled;

			// A DisableButton step shows the button frozen in its normal colour, with its animator
			// off and clicks disabled. Otherwise a click on it advances the tutorial.
			if (currentStep.DisableButton)
			{
				if (btn.GetComponent<Animator>() != null)
					btn.GetComponent<Animator>().enabled = false;

				btn.GetComponent<Image>().color = btn.colors.normalColor;
				btn.enabled = false;
			}
			else
			{
				btn.interactable = true;
				btn.onClick.AddListener(NextStep);
			}
		}
	}

	public void CheckSignUp()
	{
		if (PlayerPrefs.GetInt("useFacebook", 0) == 0)
		{
			SignUpBox.SetActive(true);
		}
	}

	public void HideSignUp()
	{
		SignUpBox.SetActive(false);
	}

	public void HideStuff()
	{
		if (GameDB.ins.TutorialStep == 0)
		{
		}
	}

	public void EndTutorial()
	{
		GameDB.ins.TutorialActive = false;
		// Sign-up and the name check only apply while useFacebook is unset or 0.
		if (PlayerPrefs.GetInt("useFacebook", 0) == 0)
		{
			GameSparksManager.Ins.CheckGameCenterName();
		}
	}

	public void ProceedTutorial()
	{
		ProceedTutorial(NextStep);
	}

	/// <summary>
	/// Logs progress together with the current challenge ID. The callback runs only when the server
	/// response arrives; the overload without a parameter passes NextStep.
	/// </summary>
	public void ProceedTutorial(System.Action callback)
	{
		JSONObject data = new JSONObject();
		data.Add(GameSparksManager.Ins.AddRequestData("challengeID", GameManager.ins.CurrentChallengeID));
		GameSparksManager.Ins.SendLogEvent("ProceedTutorial", data, (response) =>
		{
			print(response.JSONString);

			if (callback != null) callback();
		});
    }

	public void WaitForRoll1()
	{
		Invoke("NextStep", 2);
	}

	public void HighlightD6()
	{
		StartCoroutine(PointOnD6());
		// PlayedCard and AdjustPlayedD6 each unsubscribe on their first call, so only the next
		// card played counts, whichever card it is.
		CardHandManager.ins.onPlayedCard += PlayedCard;
		CardHandManager.ins.onPlayedCard += AdjustPlayedD6;
	}

	private void AdjustPlayedD6(CardData data)
	{
		AdjustManager.SendEvent("cjt8ux", "Tutorial D6 Played");
		CardHandManager.ins.onPlayedCard -= AdjustPlayedD6;
	}

	public void HighlightReroll()
	{
		CardHandManager.ins.onPlayedCard += PlayedCard;
		CardHandManager.ins.onPlayedCard += AdjustPlayedReroll;
	}

	private void AdjustPlayedReroll(CardData data)
	{
		AdjustManager.SendEvent("df7flk", "Tutorial Reroll Played");
		CardHandManager.ins.onPlayedCard -= AdjustPlayedReroll;
	}

	private void PlayedCard(CardData data)
	{
		CardHandManager.ins.onPlayedCard -= PlayedCard;
		// Each card played through these hooks raises the saved step by one before the next entry
		// is shown.
		GameDB.ins.TutorialStep += 1;
		NextStep();
	}

	public void IncreaseStep()
	{
		GameDB.ins.TutorialStep += 1;
	}

	public void WaitForPlayerTurn()
	{
		GameManager.OnPlayerEndedTurn += PlayerEndedTurn;
	}

	public void WaitForEnemyTurn()
	{
		GameManager.OnPlayerEndedTurn += EnemyEndedTurn;
	}

	private void EnemyEndedTurn(bool isPlayerTurn)
	{
		// OnPlayerEndedTurn passes a flag. This handler waits for false and PlayerEndedTurn waits
		// for true; a call with the other value is ignored and the handler stays subscribed.
		if (!isPlayerTurn)
		{
			GameManager.OnPlayerEndedTurn -= EnemyEndedTurn;
			NextStep();
		}
	}

	private void PlayerEndedTurn(bool isPlayerTurn)
	{
		if (isPlayerTurn)
		{
			GameManager.OnPlayerEndedTurn -= PlayerEndedTurn;

			NextStep();
		}
	}

	public void WaitForPlayerTurn2()
	{
		GameManager.OnPlayerTurn += WaitForPlayerTurn2_Next;
	}

	void WaitForPlayerTurn2_Next()
	{
		GameManager.OnPlayerTurn -= WaitForPlayerTurn2_Next;
		NextStep();
	}

	public void WaitForXP()
	{
		// Saving step 2 here makes a restarted game resume at entry 21 through CheckTutorial.
		PlayerPrefs.SetInt(GameSparksManager.Ins.PlayerID + "_TutorialStep", 2);
		UIRewardPanel.ins.OnRewardShown += WaitForXP_Callback;
	}

	private void WaitForXP_Callback(RewardData.RewardTypes type)
	{
		UIRewardPanel.ins.OnRewardShown -= WaitForXP_Callback;
		NextStep();
	}

	public void WaitForRP()
	{
		// Reuses the XP callback, which advances on the next reward shown, whatever its type.
		UIRewardPanel.ins.OnRewardShown += WaitForXP_Callback;

	}

	public void WaitTillMinigame()
	{
		UIItemGame.OnGameLoaded += WaitTillMinigame_Callback;
	}

	private void WaitTillMinigame_Callback()
	{
		AdjustManager.SendEvent("gique7", "Tutorial Item Game Started");
		UIItemGame.OnGameLoaded -= WaitTillMinigame_Callback;
		NextStep();
	}

	public void WaitTillMinigameRoll()
	{
		UIItemGame.OnGameRolled += WaitTillMinigameRoll_Callback;
	}

	private void WaitTillMinigameRoll_Callback()
	{
		// The count survives across calls. The first roll sends one event, and the call made when
		// the count is 2 sends the other.
		if (miniGameRollCount == 0)
			AdjustManager.SendEvent("s15quy", "Tutorial Item Game First Roll");
		else if (miniGameRollCount == 2)
			AdjustManager.SendEvent("3lz5ga", "Tutorial Item Game Reroll");

		miniGameRollCount++;

		UIItemGame.OnGameRolled -= WaitTillMinigameRoll_Callback;
		NextStep();
		// The step is set in GameDB right away, but it is saved to PlayerPrefs only in
		// AcceptRollReward. After that save, a restart resumes at entry 29.
		GameDB.ins.TutorialStep = 4;

		// Removing the handler before adding it keeps a single subscription however many rolls
		// occur.
		UIItemGame.OnGameCompleted -= AcceptRollReward;
		UIItemGame.OnGameCompleted += AcceptRollReward;
	}

	private void AcceptRollReward(EquipmentData item)
	{
		PlayerPrefs.SetInt(GameSparksManager.Ins.PlayerID + "_TutorialStep", 4);
		// HighlightItemCategory later reads this saved item ID.
		PlayerPrefs.SetString(GameSparksManager.Ins.PlayerID + "_tutorialItem", item.ID);
		AdjustManager.SendEvent("cryxuq", "Tutorial Item Game Item Claimed");
		AdjustManager.SendEvent("jidqkx", "Tutorial Item Game Finished");
	}

	public void EquipmentTutorialStarted()
	{
		AdjustManager.SendEvent("u8zbp6", "Tutorial Equipment Started");
	}

	public void HighlightItemCategory()
	{
		EquipmentTutorialStarted();

		// Finds the item saved by AcceptRollReward and points at the equipment category button for
		// that item's type, logging a warning if either lookup fails.
		string itemID = PlayerPrefs.GetString(GameSparksManager.Ins.PlayerID + "_tutorialItem");
		EquipmentData data = GameManager.ins.AllEquipment.Find((e) => e.ID == itemID);

		if (data != null)
		{
			categoryButton = UIEquipmentPanel.ins.GetCategoryButton(data.Type);
			if (categoryButton != null)
			{
				SetFinger(categoryButton.transform);
			}
			else
			{
				Debug.LogWarning("Couldnt find equipment button");
			}
		}
		else
		{
			Debug.LogWarning("item for tutorial doesn't exist!");
		}
	}

	public void ItemsCompared()
	{
		AdjustManager.SendEvent("2238bi", "Tutorial Item Compared");
	}

	public void WaitForItemSelection()
	{
	}

	public void FakeSelectItem()
	{
		categoryButton = gameObject;
		AdjustManager.SendEvent("ylzjp8", "Tutorial Item Tapped");
	}

	public void HideCards()
	{
	}

	private float tempZ;
	public void HighlightCards()
	{
		foreach (CardContainer container in UIEquipmentPanel.ins.equippedCards)
		{
			// tempZ holds one value, taken from the last card in the loop, and ResetCards writes
			// that value back to every card.
			tempZ = container.transform.localPosition.z;

			container.transform.localPosition = new Vector3(container.transform.localPosition.x, container.transform.localPosition.y, -50);
		}
	}

	public void ResetCards()
	{
		foreach (CardContainer container in UIEquipmentPanel.ins.equippedCards)
		{
			container.transform.localPosition = new Vector3(container.transform.localPosition.x, container.transform.localPosition.y, tempZ);
		}
	}

	public IEnumerator PointOnD6()
	{
		// Waits for a card to appear in the hand, then moves the finger onto the first hand object
		// every frame. It only stops when StopAllCoroutines runs, for example in HidePanel.
		while (CardHandManager.ins.handObjects.Count <= 0)
			yield return null;

		CardContainer obj = CardHandManager.ins.handObjects[0].GetComponent<CardContainer>();
		Finger.gameObject.SetActive(true);

		while (true)
		{
			Finger.position = obj.transform.position;
			yield return null;
		}
	}

	public void PointOnReroll()
	{
		StartCoroutine(_PointOnReroll());
	}

	public IEnumerator _PointOnReroll()
	{
		while (CardHandManager.ins.handObjects.Count <= 0)
			yield return null;

		// Follows the hand object whose card ID is "reroll_t1". The null check keeps the loop
		// running if there is no such card or it goes away.
		HandObject obj = CardHandManager.ins.handObjects.Find((o) => o.GetComponent<CardContainer>().Card.CardID == "reroll_t1");
		Finger.gameObject.SetActive(true);

		while (true)
		{
			if (obj != null && obj.transform != null)
				Finger.position = obj.transform.position;
			yield return null;
		}
	}

	public void EnableEndTurnButton()
	{
		CanEndTurn = true;
	}

	/// <summary>
	/// Serializable, so each step can be edited in the inspector. ShowBubble, isAtTop and
	/// ActiveBGButton default to true.
	/// </summary>
	[Serializable]
	public class Entry
	{
		public string Text;
		public string TargetPanel;
		public bool KeepOtherPanels;
		public Transform PointerTarget;
		public Vector3 PointerOffset;
		public bool FlipPointer;
		public bool ShowPointer;
		public bool ShowBubble = true;
		public bool isAtTop = true;
		public string CustomMethod;
		public bool DisableButton;
		public bool HideBackground;
		public bool ForceShowBackground;
		public bool ActiveBGButton = true;
		public bool PassthroughBG;
	}
}
