/*
 * Runs a dice prize game in which a GameSparks backend decides the tiers, thresholds, dice values
 * and any prize, and this component animates those results. ShowPanel asks for the current state
 * with "ItemGameInit" and then calls setUpGame. rollPressed sends "ItemGameRoll", applies the
 * reply and starts rollAction, which chains rollDie1, rollDie2 and their result steps through
 * Invoke timers to determineResult. determineResult shows the win or lose banner and the prize
 * beside any equipped item of the same type, then sets up the next roll or reroll. The resetGame
 * flag tells a full reset apart from a return from the shop, lockedOutForAnimation blocks new
 * rolls while one is in flight, and a rewarded ad can grant a free roll when currency runs short.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using GoogleMobileAds.Api;
using System.Collections.Generic;
using System.Linq;
using System;
using GameSparks.Core;

public class UIItemGame : MonoBehaviour, IInputHandler
{
    #region Variables

    #region Item Game Variables

    public TextMeshPro currentTierText;
    public TextMeshPro thresholdText;
    public TextMeshPro die1Text;
    public TextMeshPro die2Text;
    public TextMeshPro resultText;
    public TextMeshProUGUI rollButtonText;
    public List<SpriteRenderer> ItemSprites = new List<SpriteRenderer>();

    [Space(10)]
    public int minThreshold;
    public int maxThreshold;
    public int die1Roll;
    public int die2Roll;
    /// <summary>
    /// Running sum shown by the arrow and the result text; it starts at 0 each roll and grows by
    /// die1Roll, then by die2Roll, as each die's result step runs.
    /// </summary>
    public int totalRoll;
    public int currentTier;
    /// <summary>
    /// Delay between starting a die animation and adding that die's value to totalRoll.
    /// </summary>
    private float rollTime = 0.01f;
    private float timeBetweenRolls = 0.78f;
    /// <summary>
    /// Length of the arrow tween, also used as the wait in determineResult so the banner appears
    /// only after the arrow settles.
    /// </summary>
    private float arrowMoveTime = 0.78f;
    public int sparkParticlesOverDist = 25;
    private bool tierWon;
    /// <summary>
    /// Arrow position for a roll of 0; its x of -1.2 matches barInitialXPosition and the base of
    /// the tween target in moveArrow.
    /// </summary>
    private Vector3 barArrowDefaultPos = new Vector3(-1.2f, -0.07f, -0.035f);

    [Space(10)]
    public DiceAnimation die1Script;
    public DiceAnimation die2Script;

    [Space(10)]
    public GameObject barBG;
    public GameObject barBack;
    public GameObject minThresholdNumber;
    public GameObject maxThresholdNumber;
    public GameObject barArrow;
    public ParticleSystem arrowSparks;
    public GameObject rollButton;
    /// <summary>
    /// Set to 2.4 on reset, so each roll point spans 2.4 / 12 = 0.2 units, the same step moveArrow
    /// uses.
    /// </summary>
    public float barWidth;
    public float barInitialXPosition;
    public Animator altarAnimator;
    public Animator rollBTNAnimator;

    [Space(10)]
    public GameObject Table;
    public GameObject bannerObject;
    public GameObject BlackBackground;
    public CardContainer CardPrefab;

    [Space(10)]
    public GameObject ButtonExit;
    public GameObject ButtonRerollAds;
    public TextMeshProUGUI ButtonExitText;
    public TextMeshProUGUI ButtonRerollText;
    public GameObject ButtonKeep;
    public GameObject ButtonCompare;
    public GameObject ButtonGroupCompare;
    public GameObject ButtonShop;
    public GameObject WatchAdIcon;

    [Space(10)]
    public Light Spotlight;

    [Space(10)]
    public UIEquipmentInfo EquipmentOwnedSmall;
    public UIEquipmentInfo EquipmentNewSmall;

    /// <summary>
    /// Invoked from HidePanel with wonPrize, which is null when nothing was won, and then cleared
    /// so subscribers are dropped after one game.
    /// </summary>
    public static System.Action<EquipmentData> OnGameCompleted;    
    public static System.Action OnGameLoaded;
    public static System.Action OnGameRolled;

    /// <summary>
    /// True from the moment a roll is sent until determineResult finishes, and cleared early by the
    /// error branch of the roll reply; rollPressed ignores presses while it is set.
    /// </summary>
    private bool lockedOutForAnimation;
    /// <summary>
    /// Deep copy of the catalogue equipment the server named, with tier and level from the reply;
    /// it is set to null before each roll, so a roll with no prize leaves it null.
    /// </summary>
    private EquipmentData wonPrize;
    /// <summary>
    /// Per-game cost from the init reply, compared against GameDB.ins.Currency1 to decide between
    /// rolling, opening the shop or offering the ad reroll.
    /// </summary>
    private int gemCost;
    private bool canGoBack;

    //Ad stuff
    bool gameMuted;
    /// <summary>
    /// Set by the OnReward handler and read by WaitForAds once the ad closes.
    /// </summary>
    bool gotRewarded;

    //Free roll state
    bool freeRoll = true;
    /// <summary>
    /// Set after a confirmed rewarded ad, sent as "adRoll" with the next roll request, and cleared
    /// as soon as that request's reply arrives.
    /// </summary>
    bool freeAdRoll = false;
    /// <summary>
    /// Polled every frame by WaitForAds; set by the OnAdClosed handler.
    /// </summary>
    bool closedAd = false;

    #endregion

    #region Game Control Variables

    /// <summary>
    /// When true, ShowPanel reinitializes and HidePanel tears down and fires OnGameCompleted.
    /// OpenShop clears it so a trip to the shop and back keeps the current game, and ShowPanel sets
    /// it true again at its end.
    /// </summary>
    private bool resetGame = true;

    // Variables used for Adjust analytics
    private string[] adjustRollKeys = new string[6] { "h371cm", "6nm384", "tro79m", "thyg4w", "54autw", "du6f76" };
    private string[] adjustReRollKeys = new string[6] { "k3y545", "3wqzle", "chaa8w", "eq624g", "ekwuhr", "ma3jqk" };
    /// <summary>
    /// Card containers for the equipped item and the new item in the compare view; DisplayCards
    /// reuses them, and every reset destroys them.
    /// </summary>
    private List<CardContainer> equippedCards = new List<CardContainer>();
    private List<CardContainer> comparedCards = new List<CardContainer>();
    /// <summary>
    /// Home positions of the two item panels, restored by rollPressed after Compare has tweened
    /// them away; Vector3.zero marks a position not yet captured.
    /// </summary>
    private Vector3 newItemPos = Vector3.zero;
    private Vector3 ownedItemPos = Vector3.zero;

    #endregion

    #endregion

    #region Loading

    public void ShowPanel()
    {
        // Either restarts the game or, when returning from the shop, only replays the altar start
        // animations for tiers 1 to currentTier. On restart, thresholds stay 0 and the tier stays
        // 1 until the "ItemGameInit" reply arrives and calls setUpGame.
        AudioPlayer.ins.SetMusic(GameDB.ins.MusicItemGame);

        Table.SetActive(true);
        ButtonShop.SetActive(true);
        canGoBack = true;

        if(resetGame)
        {
            // Preloading here gives the ad a head start before a loss can offer the ad reroll
            // button.
            AdmobManager.Ins.PreloadAd();

            ButtonRerollAds.SetActive(false);
            // Centres the roll button again, because a loss with too little currency moves it to x
            // 37 to make room for the ad button.
            var pos = rollButton.transform.localPosition;
            pos.x = 0f;
            rollButton.transform.localPosition = pos;

            equippedCards.ForEach(c => {
                Destroy(c.gameObject);
            });
            comparedCards.ForEach(c => {
                Destroy(c.gameObject);
            });

            equippedCards.Clear();
            comparedCards.Clear();

            // Positions are captured only once, so a panel position left moved by Compare on a
            // later reset is never stored as home.
            if(newItemPos == Vector3.zero)
                newItemPos = EquipmentNewSmall.transform.position;
            if(ownedItemPos == Vector3.zero)
                ownedItemPos = EquipmentOwnedSmall.transform.position;

            Spotlight.intensity = 2f;
            ButtonExitText.text = "Exit";

            canGoBack = true;
            ButtonExit.SetActive(true);
            ButtonKeep.SetActive(false);
            ButtonGroupCompare.SetActive(false);
            ButtonCompare.SetActive(false);
            barWidth = 2.4f;
            bannerObject.SetActive(false);
            BlackBackground.SetActive(false);
            EquipmentOwnedSmall.gameObject.SetActive(false);
            EquipmentNewSmall.gameObject.SetActive(false);
            currentTier = 1;
            minThreshold = 0;
            maxThreshold = 0;
            rollButtonText.text = "ROLL!";
            freeRoll = true;

            // The callback runs later. A transport error or a script "error" field both lead to
            // the out-of-tokens dialog, whose button returns to the main panel.
            GameSparksManager.Ins.SendLogEvent("ItemGameInit", null, (response) => {
                if(!response.HasErrors && response.ScriptData.GetString("error") == null)
                {
                    this.minThreshold = response.ScriptData.GetInt("currentThresholdMin") ?? 0;
                    this.maxThreshold = response.ScriptData.GetInt("currentThresholdMax") ?? 0;
                    this.currentTier = response.ScriptData.GetInt("currentTier") ?? 0;
                    var itemTypes = response.ScriptData.GetStringList("rolledItemTypes");
                    this.gemCost = response.ScriptData.GetInt("costPerGame") ?? 0;
                    // Each entry of rolledItemTypes sets the icon at the same index of
                    // ItemSprites, so the list must not be longer than ItemSprites.
                    for(int i = 0; i < itemTypes.Count; i++)
                        ItemSprites[i].sprite = GameDB.ins.GetEquipmentIcon(Helper.ConvertStringToEnum<EquipmentData.EquipmentTypes>(itemTypes[i]), "default");
                    setUpGame();
                    OnGameLoaded?.Invoke();
                }
                else
                {
                    DialogBox.ins.ShowDialog("Not enough tokens", "You do not own enough item tokens!", true, false, "Okay", "Cancel", () => {
                        PanelManager.ins.ShowPanel("[Panel] Main");
                    });
                }
            });
        }
        else
        {
            // Show the altars after returning from shop
            for(int i = 1; i <= currentTier; i++)
                altarAnimator.Play("altar_chest" + i + "_start");
        }

        // Re-armed here so the next hide and show do a full reset unless OpenShop clears the flag
        // again.
        resetGame = true;
    }

    public void OpenShop(bool throughButton = false)
    {
        // Ignored while the tutorial runs. Clearing resetGame stops HidePanel from tearing down
        // and ShowPanel from reinitializing when the shop's exit callback reopens this panel.
        if(Tutorial.ins.IsRunning)
            return;

        resetGame = false;
        canGoBack = false;

        // throughButton only selects which of two analytics events is sent.
        if(throughButton)
            AdjustManager.SendEvent("39g6p0");
        else
            AdjustManager.SendEvent("8e6thp");

        PanelManager.ins.ShowPanel("[Panel] IAPShop");
        UIShop.Ins.ExitCallback = () => { PanelManager.ins.ShowPanel("[Panel] ItemGame"); };
    }
    public void ExitAndAccept(Panel panel)
    {   
        // The accept request goes out only when a prize was won, and the panel switches at once
        // without waiting for it; the inventory refresh in the reply is skipped while a challenge
        // ID is set.
        if(wonPrize != null)
        {
            GameSparksManager.Ins.SendLogEvent("ItemGameAccept", null, (response) => {
                if(String.IsNullOrEmpty(GameManager.ins.CurrentChallengeID))
                    GameManager.ins.RefreshInventory();
            });
        }

        canGoBack = false;
        PanelManager.ins.ShowPanel(panel);
    }

    public void HidePanel()
    {
        // Teardown happens only when resetGame is set, so a trip to the shop leaves dice, cards
        // and the pending callback in place.
        Table.SetActive(false);

        if(resetGame)
        {
            // Stops dice timers, card scanning and the ad poll; CancelInvoke also drops any
            // pending die step or HideBanner call.
            StopAllCoroutines();
            equippedCards.ForEach(c => {
                Destroy(c.gameObject);
            });

            comparedCards.ForEach(c => {
                Destroy(c.gameObject);
            });

            equippedCards.Clear();
            comparedCards.Clear();

            CancelInvoke();
            LeanTween.cancel(bannerObject);
            // Puts the banner back at y 0, because HideBanner tweens it down to -7.
            bannerObject.transform.position = new Vector3(bannerObject.transform.position.x, 0f, bannerObject.transform.position.z);

            OnGameCompleted?.Invoke(wonPrize);
            OnGameCompleted = null;
        }
    }

    #endregion

    #region In-game ads
    IEnumerator CheckForAvailability()
    {
        // Polls once per frame until an ad is available, then relabels the reroll button and makes
        // it interactable. It is started by name, which lets the string form of StopCoroutine
        // elsewhere stop it.
        Button button = ButtonRerollAds.GetComponent<Button>();
        ButtonRerollText.text = "AGAIN\n(ad loading)";
        WatchAdIcon.SetActive(false);

        while(!AdmobManager.Ins.IsAdAvailable)
        {
            yield return null;
        }

        ButtonRerollText.text = "AGAIN\n(view ad)";
        button.interactable = true;
    }

    public void RollWithAds()
    {
        // Does nothing when no ad is ready; the loading overlay shown here is hidden by CleanupAds
        // after the ad closes.
        if(AdmobManager.Ins.IsAdAvailable)
        {
            UILoading.ins.Show();
            ShowAds();
        }
    }

    private void ShowAds()
    {
        // Registers three handlers: one records the reward, one preloads another ad when this one
        // opens, and one flags the close. WaitForAds starts before DisplayAd so the close is not
        // missed.
        StopCoroutine("CheckForAvailability");

        AdmobManager.Ins.OnReward += (reward) =>
        {
            gotRewarded = true;
        };

        // Should the video play back audio? Pause the game's music if it's enabled
        if(AudioPlayer.ins.IsMusicEnabled)
        {
            // gameMuted records that this code muted the music, so CleanupAds turns it back on
            // only in that case.
            gameMuted = true;
            AudioPlayer.ins.ToggleMusic();
        }

        // Preload another ad in case the user gets unlucky
        AdmobManager.Ins.OnAdOpened += () =>
        {
            AdmobManager.Ins.PreloadAd();
        };

        AdmobManager.Ins.OnAdClosed += () => { closedAd = true; };

        StartCoroutine(WaitForAds());
        // Display ads
        AdmobManager.Ins.DisplayAd();
    }

    // Wait for the user get the good stuff
    private IEnumerator WaitForAds()
    {
        // Once the ad closes, the reward is confirmed with the server before the free roll; with
        // freeAdRoll true, rollPressed skips the currency check.
        while(!closedAd)
            yield return null;

        AdmobManager.Ins.PreloadAd();
        CleanupAds();

        if(gotRewarded)
        {
            GameSparksManager.Ins.SendLogEvent("RewardAd", null, (response) => {
                if(!response.HasErrors)
                {
                    // Reward the user with a free roll
                    freeAdRoll = true;

                    rollPressed();

                    AdjustManager.SendEvent("x808zh", "Rewarded Video Viewed");
                }
                else
                    Debug.LogWarning(response.Errors.ToString());
            });

            // Reset right after the request is sent, without waiting for its reply.
            gotRewarded = false;
        }

        closedAd = false;
    }

    private void CleanupAds()
    {
        // Detaches the ad event handlers, hides the loading overlay and restores music only if
        // ShowAds had muted it.
        AdmobManager.Ins.CleanUpEvents();
        UILoading.ins.Hide();

        // Turn back on the game's music if it was toggled off earlier
        if(gameMuted)
        {
            AudioPlayer.ins.ToggleMusic();
            gameMuted = false;
        }
    }

    #endregion

    #region Item Game Data
    public void rollPressed()
    {
        // A press during an animation is ignored. Otherwise the UI is locked down and cleared, and
        // the roll request goes out; its reply feeds the animation chain through rollAction.
        if(lockedOutForAnimation == false)
        {
            // Example: freeRoll false, freeAdRoll false, Currency1 5 and gemCost 10 open the shop
            // and change nothing else.
            if(freeAdRoll == false && freeRoll == false && GameDB.ins.Currency1 < gemCost)
            {
                // If not enough tokens, take the player to the shop.
                OpenShop();
                return;
            }

            // A roll in progress must count as a game to tear down on hide, even if a shop trip
            // had cleared the flag.
            resetGame = true;

            // Check if ad is available and turn off the ad button if the user uses a free roll
            StopCoroutine("CheckForAvailability");
            ButtonRerollAds.SetActive(false);
            var pos = rollButton.transform.localPosition;
            pos.x = 0f;
            rollButton.transform.localPosition = pos;
            canGoBack = false;

            //Turn off Shop button
            ButtonShop.SetActive(false);
            ButtonExit.SetActive(false);
            //Reset all values and timings
            StopAllCoroutines();
            CancelInvoke();

            bannerObject.SetActive(false);
            ButtonKeep.SetActive(false);
            ButtonGroupCompare.SetActive(false);
            ButtonCompare.SetActive(false);

            StartCoroutine(FadeLight(2f));

            // Restores the item panels that Compare moved beside the cards.
            EquipmentNewSmall.transform.position = newItemPos;
            EquipmentOwnedSmall.transform.position = ownedItemPos;

            equippedCards.ForEach(c => {
                Destroy(c.gameObject);
            });
            comparedCards.ForEach(c => {
                Destroy(c.gameObject);
            });

            equippedCards.Clear();
            comparedCards.Clear();

            LeanTween.cancel(bannerObject);
            bannerObject.transform.position = new Vector3(bannerObject.transform.position.x, 0f, bannerObject.transform.position.z);
                

            totalRoll = 0;
            updateText();
            lockedOutForAnimation = true;

            //Hide black background
            BlackBackground.SetActive(false);

            rollButton.SetActive(false);
            EquipmentOwnedSmall.gameObject.SetActive(false);
            EquipmentNewSmall.gameObject.SetActive(false);
            // Cleared so that a roll with no prize does not show the previous prize.
            wonPrize = null;

            JSONObject data = new JSONObject();
            // Tells the server whether this roll comes from a rewarded ad.
            data.Add(GameSparksManager.Ins.AddRequestData("adRoll", freeAdRoll));

            GameSparksManager.Ins.SendLogEvent("ItemGameRoll", data, (response) => {

                // The error branch hands the roll and exit buttons back so the player can try
                // again or leave.
                if(response.HasErrors || response.ScriptData.GetString("error") != null)
                {
                    /* This implies that the item game failed to execute how it should have
                     * This really shouldn't happen (as I see it) */
                    // The lockout is released and the roll and exit buttons come back, so the
                    // player can roll again or leave.
                    lockedOutForAnimation = false;
                    ButtonShop.SetActive(true);
                    rollButton.SetActive(true);
                    ButtonExit.SetActive(true);
                    canGoBack = true;
                    return;
                }
                int paidAmount = response.ScriptData.GetInt("paidAmount") ?? 0;
                // Local currency is reduced by what the server reports as paid, not by gemCost.
                GameDB.ins.Currency1 -= paidAmount;
                die1Roll = response.ScriptData.GetInt("roll1") ?? 0;
                die2Roll = response.ScriptData.GetInt("roll2") ?? 0;
                this.minThreshold = response.ScriptData.GetInt("currentThresholdMin") ?? 0;
                this.maxThreshold = response.ScriptData.GetInt("currentThresholdMax") ?? 0;
                var wonPrizeData = response.ScriptData.GetGSData("wonPrize"); // Null if the roll fails
                // Kept to detect a tier change in the reply.
                int previousTier = this.currentTier;
                this.currentTier = response.ScriptData.GetInt("currentTier") ?? 0;
                // The new tier indexes the six analytics tokens, so it must be from 1 to 6 here.
                if(freeRoll)
                    AdjustManager.SendEvent(adjustRollKeys[currentTier - 1], "Item Game T" + currentTier + " Roll");
                else
                    AdjustManager.SendEvent(adjustReRollKeys[currentTier - 1], "Item Game T" + currentTier + " Reroll");
                // On a tier change, setThresholds moves the threshold labels, rescales the range
                // bar and plays the altar start animation for the new tier.
                if(currentTier != previousTier)
                {
                    setThresholds();
                    updateText();
                }

                freeAdRoll = false;
                if(wonPrizeData != null)
                {
                    // The prize is looked up by id in the catalogue; an unknown id leaves wonPrize
                    // null, so no item is shown.
                    EquipmentData serverEquipment = GameManager.ins.AllEquipment.Find(e => e.ID == wonPrizeData.GetString("id"));
                    if(serverEquipment == null)
                        Debug.Log("Couldn't find server equipment with id " + wonPrizeData.GetString("id"));
                    else
                    {
                        // The deep copy keeps the tier and level set below from changing the
                        // shared catalogue entry; level defaults to 1 and tier to 0 when missing.
                        wonPrize = Helper.DeepCopy(serverEquipment);
                        wonPrize.Tier = wonPrizeData.GetInt("tier") ?? 0;
                        wonPrize.Level = wonPrizeData.GetInt("level") ?? 1;
                        wonPrize.SetID = serverEquipment.SetID;
                    }
                }

                rollAction();
            });
        }
    }

    //Starting statements for roll
    public void rollAction()
    {
        // Returns the arrow to 0 and clears the sparks so the trail does not streak from the last
        // spot. Timing: die 1 adds its value after 0.01 s, die 2 starts at 0.78 s, and
        // determineResult waits another 0.78 s after die 2's step.
        var ps = arrowSparks.emission;
        ps.enabled = false;
        ps.rateOverDistance = 0f;
        barArrow.transform.localPosition = barArrowDefaultPos;
        arrowSparks.Clear(true);

        //Roll dice 1
        rollDie1();

        //Roll dice 2 after some time
        Invoke(nameof(rollDie2), timeBetweenRolls);
    }

    //Initial set up for the game (roll 0/force it)
    public void setUpGame()
    {
        // Resets the dice and totals for a fresh game, then draws the bar from the current
        // thresholds.
        rollButton.SetActive(true);
        barInitialXPosition = -1.2f;
        tierWon = false;
        die1Roll = 0;
        die2Roll = 0;
        totalRoll = 0;

        setThresholds();
        updateText();

        resultText.text = "2";
    }

    //Set up thresholds and Tier changes
    public void setThresholds()
    {
        // Maps each roll value to bar x = barInitialXPosition + value * barWidth / 12. Example
        // with min 5, max 8 and width 2.4: min label at -0.2, max label at 0.4, and the range bar
        // scaled by 3 on x and placed at the min label's world x, just in front of barBack.
        totalRoll = 0;

        //Set Text
        minThresholdNumber.GetComponent<TextMeshPro>().text = minThreshold + "";
        maxThresholdNumber.GetComponent<TextMeshPro>().text = maxThreshold + "";

        //Move Text
        minThresholdNumber.transform.localPosition = new Vector2(barInitialXPosition + ((minThreshold * barWidth) / 12), minThresholdNumber.transform.localPosition.y);
        maxThresholdNumber.transform.localPosition = new Vector2(barInitialXPosition + ((maxThreshold * barWidth) / 12), maxThresholdNumber.transform.localPosition.y);

        //Scale Bar FG and Move to Low Roll
        barBG.transform.localScale = new Vector2(maxThreshold - minThreshold, 1);
        barBG.transform.position = new Vector3
            (
            minThresholdNumber.transform.position.x,
            barBG.transform.position.y,
            barBack.transform.position.z - 0.01f
            );

        //Reset Arrow
        var ps = arrowSparks.emission;
        ps.enabled = false;
        ps.rateOverDistance = 0f;
        barArrow.transform.localPosition = barArrowDefaultPos;
        arrowSparks.Clear(true);

        //Move arrow to 0 after 0.01
        Invoke(nameof(moveArrow), 0.01f);

        //Make Altar Appear
        altarAnimator.Play("altar_chest" + currentTier + "_start");
    }

    public void moveArrow()
    {
        //Start emitting sparks
        var ps = arrowSparks.emission;
        ps.enabled = true;
        ps.rateOverDistance = (float)sparkParticlesOverDist;
        arrowSparks.Clear(true);

        //Tween arrow to next position
        LeanTween.cancel(barArrow);
        LeanTween.moveLocal(barArrow, new Vector3(-1.2f + (totalRoll * 0.2f), barArrowDefaultPos.y, barArrowDefaultPos.z), arrowMoveTime).setEaseOutExpo();
    }

    #region Die Roll
    //Roll die 1
    public void rollDie1()
    {
        // The die animation is told the value the server already chose; totalRoll changes only in
        // the result step that follows.
        AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_itemGameDieRolled);
        die1Script.RollDice(value: die1Roll);
        Invoke(nameof(showRoll1Result), rollTime);
    }

    //Show die 1 results
    public void showRoll1Result()
    {
        // Adds die 1 to the running total and moves the arrow to the partial sum.
        totalRoll += die1Roll;
        Invoke(nameof(moveArrow), 0.01f);
        updateText();
    }

    //Roll die 2
    public void rollDie2()
    {
        AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_itemGameDieRolled);
        die2Script.RollDice(value: die2Roll);
        Invoke(nameof(showRoll2Result), rollTime);
    }

    //Show die 2 results
    public void showRoll2Result()
    {
        // Only the second die's step starts determineResult, which waits for the arrow tween to
        // finish.
        totalRoll += die2Roll;
        Invoke(nameof(moveArrow), 0.01f);
        updateText();
        StartCoroutine(determineResult(arrowMoveTime));
    }
    #endregion

    //Determine Win or Lose
    public IEnumerator determineResult(float delay)
    {
        // The win test is inclusive and uses die1Roll + die2Roll: with range 5 to 8, a total of 8
        // wins and 9 loses. The banner shows for 1 s while HideBanner tweens it away, then the
        // prize and button states follow.
        yield return new WaitForSeconds(delay);

        bannerObject.SetActive(true);

        if((die1Roll + die2Roll <= maxThreshold) && (minThreshold <= die1Roll + die2Roll))
        {
            AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_itemFound);
            bannerObject.GetComponent<Animator>().Play("banner_win");
        }
        else
        {
            AudioPlayer.ins.PlaySFXDelayed(GameDB.ins.SFX_itemGameLose, 0.416f);
            bannerObject.GetComponent<Animator>().Play("banner_lose");
        }

        Invoke(nameof(HideBanner), 1f);
        yield return new WaitForSeconds(1f);

        // The prize display depends only on whether the server sent a prize, not on the win test
        // above.
        if(wonPrize != null)
        {
            BlackBackground.SetActive(true);

            if(EquipmentNewSmall != null && EquipmentOwnedSmall != null)
            {
                EquipmentNewSmall.SetData(wonPrize, wonPrize.Tier, wonPrize.Level);
                EquipmentNewSmall.gameObject.SetActive(true);
                EquipmentNewSmall.SetNew(true);

                // Takes the first equipped inventory entry whose catalogue item has the prize's
                // type; with none, the owned panel and Compare button stay hidden.
                foreach(InventoryData.EquipmentEntry entry in GameManager.ins.Inventory.Equipment)
                {
                    if(entry.isEquipped == true)
                    {
                        EquipmentData equipment = GameManager.ins.AllEquipment.Find(e => e.ID == entry.id);
                        if(equipment != null && equipment.Type == wonPrize.Type)
                        {
                            EquipmentOwnedSmall.SetData(equipment, entry.tier, entry.level);
                            EquipmentOwnedSmall.gameObject.SetActive(true);
                            EquipmentOwnedSmall.SetEquipped(true);
                            ButtonCompare.SetActive(true);
                            break;
                        }
                    }
                }
            }

            // Runs until StopAllCoroutines in rollPressed or HidePanel ends it.
            StartCoroutine(ScanForCards());
        }

        //Prepare player to enter next tier?
        ButtonShop.SetActive(true);
        rollButton.SetActive(true);
        rollBTNAnimator.Play("button_green_idle");

        if((die1Roll + die2Roll <= maxThreshold) && (minThreshold <= die1Roll + die2Roll))
        {
            // A win makes the next roll free and swaps Exit for Keep.
            rollButtonText.text = "NEXT PRIZE";
            freeRoll = true;

            tierWon = true;
            ButtonExit.SetActive(false);
            ButtonKeep.SetActive(true);
            canGoBack = true;

            StartCoroutine(FadeLight(0f));

            // The tier's slot icon at index currentTier - 1 now shows the prize.
            if(wonPrize != null)
                ItemSprites[currentTier - 1].sprite = GameDB.ins.GetEquipmentIcon(wonPrize.Type, wonPrize.SetID);

            if(currentTier == 1)
                altarAnimator.Play("altar_chest1_open");
            if(currentTier == 2)
                altarAnimator.Play("altar_chest2_open");
            if(currentTier == 3)
                altarAnimator.Play("altar_chest3_open");
            if(currentTier == 4)
                altarAnimator.Play("altar_chest4_open");
            if(currentTier == 5)
                altarAnimator.Play("altar_chest5_open");
            if(currentTier == 6)
            {
                altarAnimator.Play("altar_chest6_open");
                // Tier 6 hides the roll button, so no further roll can start from here.
                rollButton.SetActive(false);
            }
        }
        else
        {
            freeRoll = false;

            // Outside the tutorial, a loss with too little currency offers the ad reroll and
            // shifts the roll button aside to x 37.
            if(Tutorial.ins.IsRunning == false && GameDB.ins.Currency1 < gemCost)
            {
                ButtonRerollAds.SetActive(true);

                if(AdmobManager.Ins.IsAdAvailable == false)
                    StartCoroutine("CheckForAvailability");
                else
                {
                    ButtonRerollText.text = "AGAIN";
                    WatchAdIcon.SetActive(true);
                }

                var pos = rollButton.transform.localPosition;
                pos.x = 37f;
                rollButton.transform.localPosition = pos;
            }
            // Once the player unlocks the retry button, make the reroll unlockable too
            rollButtonText.text = "AGAIN\n"+ gemCost + "x <sprite name=gems>";

            tierWon = false;
            ButtonExitText.text = "Stop";
            canGoBack = true;
            ButtonExit.SetActive(true);
        }

        // Unlocks rolling only after every result step above has run.
        lockedOutForAnimation = false;
        updateText();
        OnGameRolled?.Invoke();
    }

    private IEnumerator FadeLight(float targetVal)
    {
        // Timer rises 4 per second, so the fade takes about 0.25 s with SmoothStep easing from the
        // starting intensity; the last line lands exactly on the target.
        float timer = 0f;
        float curVal = Spotlight.intensity;
        while(timer < 1f)
        {
            timer += Time.deltaTime * 4f;
            Spotlight.intensity = Mathf.SmoothStep(curVal, targetVal, timer);
            yield return null;
        }
        Spotlight.intensity = targetVal;
    }

    public void Compare()
    {
        // First move the owned item beside the new one to make the order more reasonable
        LeanTween.move(EquipmentOwnedSmall.gameObject, new Vector3(-1.6f, 0.84f, EquipmentNewSmall.transform.position.z), 0.25f).setEaseOutBack();
        LeanTween.move(EquipmentNewSmall.gameObject, new Vector3(-1.6f, -1.7f, EquipmentNewSmall.transform.position.z), 0.25f).setEaseOutBack().setOnComplete(() => {
            // Then spawn the cards next to the items
            DisplayCards(EquipmentOwnedSmall, equippedCards, 0f, 1.5f, 5f / 2f);
            DisplayCards(EquipmentNewSmall, comparedCards, 0f, 1.5f, 5f / 2f);
            ButtonGroupCompare.SetActive(true);
        });

        ButtonKeep.SetActive(false);
        ButtonCompare.SetActive(false);
    }

    private void HideBanner()
    {
        LeanTween.moveY(bannerObject, -7f, 0.25f).setEaseInExpo();
    }

    private void DisplayCards(UIEquipmentInfo item, List<CardContainer> list, float xOffset = 0f, float yOffset = 0f, float spacing = 0f)
    {
        // Reuses containers: every one is hidden, then each card in the catalogue item's "tier_0"
        // list re-enables a container with the same CardID, fills the first hidden one, or creates
        // a new one up to 3 in total.
        if(item == null)
            return;

        EquipmentData equipmentData = GameManager.ins.AllEquipment.Find(e => e.ID == item.Data.ID);
        if(equipmentData == null)
        {
            Debug.LogWarning("Couldn't find card", this);
            return;
        }

        list.ForEach(c => c.gameObject.SetActive(false));

        foreach(var card in equipmentData.Cards["tier_0"])
        {
            CardData cardData = GameManager.ins.AllCards.Find(c => c.CardID == card.CardID);
            if(cardData == null)
                continue;

            // A repeated CardID finds its container already active and leaves it unchanged.
            var sameCardContainer = list.Find(c => c.Card.CardID == card.CardID);
            if(sameCardContainer != null)
            {
                if(!sameCardContainer.gameObject.activeSelf)
                {
                    sameCardContainer.Amount = card.Amount;
                    sameCardContainer.gameObject.SetActive(true);
                }
            }
            else
            {
                bool success = false;
                foreach(var c in list)
                {
                    if(!c.gameObject.activeSelf)
                    {
                        c.SetData(cardData, equipmentData, item.Data.Level, item.Data.Tier, true);
                        c.Amount = card.Amount;
                        c.gameObject.SetActive(true);
                        success = true;
                        break;
                    }
                }

                if(!success)
                {
                    if(list.Count >= 3)
                    {
                        Debug.LogWarning("We are trying to add more than 3 cards!", this);
                    }
                    else
                    {
                        var container = Instantiate(CardPrefab, Table.transform);
                        container.SetData(cardData, equipmentData, item.Data.Level, item.Data.Tier, true);
                        container.transform.localScale = Vector3.one * 2f;
                        container.Amount = card.Amount;
                        list.Add(container);
                    }
                }
            }
        }

        // Spacing is 2.5 / count. With 2 cards, spacing is 1.25, so x is item.x + 1.875 and item.x
        // + 3.125, and z is -3 and -3.1, which puts later cards in front. Hidden containers still
        // count toward the layout.
        spacing = 5f / 2 / list.Count; //Hard-coded the width of the card here for now
        for(int i = 0; i < list.Count; i++)
        {
            list[i].transform.localPosition = new Vector3(item.transform.localPosition.x + i * spacing - spacing / 2 + 2.5f, item.transform.localPosition.y + 0.2f, -i / 10f - 3f);
        }
    }

    private void RearrangeDisplayedCards(UIEquipmentInfo item, List<CardContainer> list)
    {
        // Same layout as DisplayCards, but tweened; after a click moves a card to the end of the
        // list, that card slides to the rightmost, frontmost slot.
        float spacing = 5f / 2 / list.Count; //Hard-coded the width of the card here for now
        for(int i = 0; i < list.Count; i++)
        {
            Vector3 pos;
            pos = new Vector3(item.transform.localPosition.x + i * spacing - spacing / 2 + 2.5f, item.transform.localPosition.y + 0.2f, -i / 10f - 3f);
            LeanTween.moveLocal(list[i].gameObject, pos, 0.25f).setEaseOutExpo();
        }
    }

    private IEnumerator ScanForCards()
    {
        while(true)
        {
            // On each left click, casts a 2D ray from the click's world point; a hit card is moved
            // to the end of its own list and that list is laid out again.
            if(Input.GetMouseButtonDown(0))
            {
                var hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector3.forward);
                if(hit.collider != null)
                {
                    CardContainer cc = hit.transform.GetComponent<CardContainer>();
                    if(cc != null)
                    {
                        if(equippedCards.Contains(cc))
                        {
                            equippedCards.Remove(cc);
                            equippedCards.Add(cc);
                            RearrangeDisplayedCards(EquipmentOwnedSmall, equippedCards);
                        }
                        else if(comparedCards.Contains(cc))
                        {
                            comparedCards.Remove(cc);
                            comparedCards.Add(cc);
                            RearrangeDisplayedCards(EquipmentNewSmall, comparedCards);
                        }
                    }
                }

            }
            yield return null;
        }
    }

    //Move to next tier if available
    public void moveToNextTier()
    {
        //Hide reroll button during the transition
        rollButton.SetActive(false);

        if(currentTier > 6)   //Max Tiers of 6
        {
            return;
        }
        else
        {
            tierWon = false;
            setThresholds();
            Invoke(nameof(rollAction), 0.5f);
        }

        //Update UI elements
        updateText();
    }

    /// <summary>
    /// Refreshes the tier, dice and threshold labels; the last line leaves resultText showing
    /// totalRoll.
    /// </summary>
    public void updateText()
    {
        //Update Text
        currentTierText.text = "Current Loot Tier " + currentTier;
        die1Text.text = "D1 Roll: " + die1Roll;
        die2Text.text = "D2 Roll: " + die2Roll;
        thresholdText.text = minThreshold + " - " + maxThreshold;
        if(tierWon)
        {
            resultText.text = "" + (die1Roll + die2Roll);
        }
        else
        {
            resultText.text = "You rolled " + (die1Roll + die2Roll) + " and lost, Press space to try again.";
        }

        resultText.text = "" + totalRoll;
    }

    #endregion

    public void Back()
    {
        // Leaving goes through ExitAndAccept, so a won prize is accepted on the way out.
        if(canGoBack)
            ExitAndAccept(PanelManager.ins.GetPanel("[Panel] Main"));
    }
}
