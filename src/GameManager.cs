/*
 * Drives this client's side of a server-run, two-player card and dice duel through
 * GameSparksManager. After login, InitiateGame chains the version check, player info, card catalog
 * and inventory, and GetInventory re-enables the menu. HandleChallengeStartedResponse fixes
 * CurrentChallengeID and both players' stats and looks, then DisplayVersusBanner starts
 * ProcessActionQueue. That queue replays turn messages in messageID order through
 * HandleChallengeTurnTakenResponse, PlayedCardRoutine, UpdateTurnData and HandleEndedTurn, while
 * PlayCard, DrawCards, EndTurn and Withdraw send challenge events back. HandleGameOver arms
 * onCheckGameOver, which runs once a health value hits zero or at once on a give-up, ending in the
 * reward screens and a scene reload.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;
using PaperPlaneTools;
using UnityEngine.Purchasing;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set to the newest instance in Awake. Other scripts reach the match state, catalog and hand
    /// operations through it, so after QuitGame reloads the scene it points at the fresh manager.
    /// </summary>
    public static GameManager ins;

    public Transform HandAnchor;
    public UICard CardPrefab;
    public TextMeshProUGUI TextMyTurn;
    public List<Button> MenuButtons;
    public PlayerData Player;
    public PlayerData Opponent;
    /// <summary>
    /// Awake binds element 0 to Player and element 1 to Opponent, so the array needs at least two
    /// entries assigned in the inspector.
    /// </summary>
    public UIPlayerStats[] PlayerStats;

    public TextMeshProUGUI TextActionInfo;
    public TextMeshProUGUI TextGameOver;
    public TMP_FontAsset FontWon;
    public TMP_FontAsset FontLost;
    public Animator WinnerBannerPrefab;

    /// <summary>
    /// Card catalog from the server. UpdateAllCardsList clears and refills it, and hand entries,
    /// played cards and mana costs are all looked up here by CardID.
    /// </summary>
    public List<CardData> AllCards = new List<CardData>();
    /// <summary>
    /// Equipment catalog that UpdateAllCardsList appends to. HandleChallengeStartedResponse
    /// resolves the opponent's item IDs against it, CheckNewTag uses it to classify owned items,
    /// and OpenEquipmentScreen waits until it has entries.
    /// </summary>
    public List<EquipmentData> AllEquipment = new List<EquipmentData>();
    /// <summary>
    /// GetInventory clears its card, deck and equipment lists and refills only the equipment;
    /// SaveInventory sends the whole object back.
    /// </summary>
    public InventoryData Inventory = new InventoryData();

    public TextMeshProUGUI TextPlayerID;
    public TextMeshProUGUI TextChallengeID;

    public GameObject GameField;
    public GameObject MenuBG;

    public UILoading LoadingScreen;
    /// <summary>
    /// Arena variants. HandleChallengeStartedResponse deactivates all of them and activates one,
    /// chosen at random, per match.
    /// </summary>
    public List<GameObject> Levels = new List<GameObject>();

    /// <summary>
    /// These static events outlive the scene reload done by QuitGame, so a subscriber stays
    /// attached until it removes itself. Every raise in this class checks for null first.
    /// </summary>
    public static System.Action OnPlayerStatsUpdated;
    public static System.Action OnInventoryUpdated;
    /// <summary>
    /// Receives the hand list itself, since UpdateHand passes the field, so a listener sees later
    /// changes to it unless it copies the entries.
    /// </summary>
    public static System.Action<List<CardData>> OnHandUpdated;
    public static System.Action<PlayerData, int> OnDamageTaken;
    public static System.Action<bool> OnDiceRolled;
    public static System.Action<PlayerData> OnAttack;
    public static System.Action<bool> OnPlayerEndedTurn;
    public static System.Action OnPlayerInfoUpdated;
    public static System.Action OnPlayerTurn;
    /// <summary>
    /// Cleared after a dice-targeted PlayCard request has been sent.
    /// </summary>
    public static System.Action<int> OnChoseDice;

    /// <summary>
    /// Armed by HandleGameOver and fired by DamagePlayer once either health reaches zero, or run at
    /// once when the match was given up or force-checked. The delegate clears the field before
    /// doing anything else.
    /// </summary>
    private System.Action onCheckGameOver;

    public GameObject MenuMage;
    public MageSetup MenuMageSetup;

    public ActionEffect ProjectileDagger;
    public ActionEffect ProjectileFire;
    public ActionEffect ProjectileSkull;
    public GameObject HealEffect;
    public GameObject RollUpEffect;
    public GameObject PowerUpEffect;
    public GameObject ImpactEffect;

    /// <summary>
    /// Summons on the field. spawnSummon adds one per summoning card, one tutorial card clears them
    /// all, and after every played card PlayedCardRoutine walks this list for the effects that
    /// repeat each time.
    /// </summary>
    public List<SummonObject> Summons = new List<SummonObject>();

    public Button AuthButtonDevice;
    public Button AuthButtonFacebook;
    public Button AuthButtonGplay;
    public Button LogoutButton;
    public Button EndTurnButton;
    public Animator TurnCallout;
    public GameObject MainMenuTop;
    public GameObject RewardScreen;
    public UIProgressBar BarXP;
    public UIProgressBar BarRP;
    public GameObject NewTag;
    public Button GemButton;
    public VersusBanner VersusBannerPtr;
    public CanvasGroup BlackoutImage;
    public GameObject ManaBar;
    public Image Whiteout;
    public GameObject EmoteWheel;
    public GameObject OpponentTurnIndicator;

    /// <summary>
    /// Local copy of this player's hand. UpdateCards rebuilds it from each tempHand the server
    /// sends, and the PlayCard answers and PlayedCardRoutine trim it.
    /// </summary>
    private List<CardData> hand = new List<CardData>();
    /// <summary>
    /// UI cards whose Buttons ToggleCardUse and CheckManaCost switch on or off.
    /// </summary>
    private List<UICard> tempCards = new List<UICard>();

    /// <summary>
    /// The server's currentTurnPart. CheckLateActions opens the discard selector in draw mode when
    /// this is "draw".
    /// </summary>
    private string currentPhase;
    private bool drawnFirstHand = false; //To check if player has pulled at least once
    /// <summary>
    /// Blocks DrawCards once a hand was drawn. It is cleared when an EndTurn answer reports
    /// endTurn, or when a round ends with a winner while it is this player's turn and Player.CanAct
    /// is true.
    /// </summary>
    private bool drawnInitialHand = false;
    /// <summary>
    /// Highest lastActionID already acted on. Only a strictly greater ID replays lastAction, so a
    /// repeated or older snapshot still refreshes stats and turn but does not play an animation
    /// twice.
    /// </summary>
    private int lastActionID = -1;
    /// <summary>
    /// Only ever raised, so an out-of-order message with a lower round cannot move it back.
    /// </summary>
    private int currentRound = -1;
    /// <summary>
    /// Player ID whose turn it is. The previous value is kept when the server sends an empty
    /// nextPlayer, and every turn check compares it with GameSparksManager.Ins.PlayerID.
    /// </summary>
    private string nextPlayer;
    /// <summary>
    /// False while the withdraw dialog is open, so a second back press does not stack another
    /// dialog. Cancel sets it back; confirming leaves it false.
    /// </summary>
    private bool canGoBack = true;
    private int currentPart = 0;
    public string CurrentChallengeID;
    /// <summary>
    /// Cleared while each turn message is replayed and set again from nextPlayer afterwards.
    /// PlayCard refuses to run while it is false.
    /// </summary>
    public bool IsItMyTurn = false;
    private bool isAIGame;
    /// <summary>
    /// Takes effect only in the editor, where FindMatch then requests an AI match whatever the
    /// caller passed.
    /// </summary>
    public bool ForceAIGame = true;
    private int lastplayerActionID = 0; //First dice are manual, we need an id for the animations
    private int timePerTurn = 0;
    /// <summary>
    /// True from the end of the versus banner until ShowEndScreen. Update reads emote clicks only
    /// while it is set.
    /// </summary>
    private bool isChallengeRunning = false;
    private System.DateTime lastTime;
    private bool checkedInitialDice;
    private bool showedInitiative;
    private bool firstTimeStatUpdate = true;

    #region Message Queue
    /// <summary>
    /// Turn messages from GameSparksManager. AddToQueue adds them unordered, and ProcessActionQueue
    /// drains them after sorting by messageID.
    /// </summary>
    private List<GSMessage> actionQueue = new List<GSMessage>();
    /// <summary>
    /// Number of 0.1 second polls spent waiting for a missing messageID before the next available
    /// one is processed anyway. 20 polls make about two seconds, plus frame time.
    /// </summary>
    private int maxMessageWaitCount = 20;
    private int messageWaitedCount = 0;
    /// <summary>
    /// -1 until the first message of the session is processed, and the last processed messageID
    /// after that. While it is -1, any first ID is accepted.
    /// </summary>
    private int curMessageID = -1;
    #endregion

    #region Stat Adjust
    /// <summary>
    /// Indexed by Level - 2, so level 2 maps to index 0 and the nine entries cover levels 2 to 10.
    /// GetPlayerInfo sends the entry when the level rises.
    /// </summary>
    private string[] adjustLevelIDs = new string[] { "8icsl5", "3mq0gu", "jitrc1", "y8oiuv", "vv7uxt", "ws6ame", "1nqc5m", "56o2p0", "bw6w9c" };
    /// <summary>
    /// Same scheme for Rank: index Rank - 2, covering ranks 2 to 10.
    /// </summary>
    private string[] adjustRankIDs = new string[] { "riwg99", "dwltmb", "cc1dn7", "ss602t", "j776h3", "cx52pd", "6o0hi3", "5nuaxk", "hhz9ms" };
    #endregion

    /// <summary>
    /// GameSparksManager outlives this scene, since Awake expects it to exist when the scene loads.
    /// The handlers attached in Awake and Start are therefore removed here; otherwise its events
    /// would keep calling this object after QuitGame reloads the scene.
    /// </summary>
    private void OnDisable()
    {
        if (GameSparksManager.Ins != null)
        {
            GameSparksManager.Ins.OnReceivedChallengeStarted -= HandleChallengeStartedResponse;
            GameSparksManager.Ins.OnReceivedChallengeTurnTaken -= AddToQueue;
            GameSparksManager.Ins.OnGameOver -= HandleGameOver;
            GameSparksManager.Ins.OnLoggedIn -= InitiateGame;
        }
    }

    /// <summary>
    /// Hides the battlefield and versus banner, covers the screen in white only on the first visit,
    /// and leaves for the intro scene if there is no GameSparksManager yet. Otherwise it shows the
    /// loading screen, locks the menu buttons, subscribes to match start, turn messages and game
    /// over, and binds the two stat panels.
    /// </summary>
    private void Awake()
    {
        ins = this;

        GameField.SetActive(false);
        VersusBannerPtr.gameObject.SetActive(false);
        Whiteout.color = Color.white;
        // The white cover is shown only before the intro has been seen; Start then fades it out.
        Whiteout.gameObject.SetActive(!IntroScene.ShownIntroScene);
        TextActionInfo.enabled = false;

        if (GameSparksManager.Ins == null) //Not logged in
        {
            SceneManager.LoadScene("intro");
            return;
        }

        LoadingScreen.Show();
        MenuBG.SetActive(true);

        // The buttons stay locked until GetInventory turns them back on, which happens only after
        // the version check, catalog and inventory have all arrived.
        MenuButtons.ForEach(b => { b.interactable = false; });

        // Turn messages go into the queue instead of being handled directly, so they can be
        // reordered and played one at a time.
        GameSparksManager.Ins.OnReceivedChallengeStarted += HandleChallengeStartedResponse;
        GameSparksManager.Ins.OnReceivedChallengeTurnTaken += AddToQueue;
        GameSparksManager.Ins.OnGameOver += HandleGameOver;

        AuthButtonDevice.gameObject.SetActive(false);
        AuthButtonGplay.gameObject.SetActive(false);

        PlayerStats[0].AssignPlayer(Player);
        PlayerStats[1].AssignPlayer(Opponent);
    }

    /// <summary>
    /// Marks the intro as shown, so later reloads of this scene skip the white fade, then starts
    /// authentication.
    /// </summary>
    IEnumerator Start()
    {
        //Wait one frame to make sure everything is referenced
        yield return null;

        if (!IntroScene.ShownIntroScene)
            StartCoroutine(Fadeout());

        IntroScene.ShownIntroScene = true;

        // InitiateGame is attached before Authenticate is called, so a login answer that arrives
        // right away still reaches it.
        GameSparksManager.Ins.OnLoggedIn += InitiateGame;
        GameSparksManager.Ins.Authenticate();
    }

    /// <summary>
    /// Fades the white cover. The timer falls from 1 by four times the frame time, so the fade
    /// lasts about 0.25 seconds, and the alpha follows the timer down to zero.
    /// </summary>
    IEnumerator Fadeout()
    {
        float timer = 1f;
        Color col = Color.white;

        while (timer > 0f)
        {
            timer -= Time.deltaTime * 4f;
            col.a = timer;
            Whiteout.color = col;
            yield return null;
        }

        Whiteout.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs once per login. It shows the tail of the player ID, hides the auth buttons and starts
    /// the version check. It also uses PlayerPrefs counters to decide whether to show the rating
    /// prompt and the emote wheel; these checks do not wait for the version answer.
    /// </summary>
    public void InitiateGame()
    {
        // Removed first, so a later login event does not run the setup again on this instance.
        GameSparksManager.Ins.OnLoggedIn -= InitiateGame;

        if (!string.IsNullOrEmpty(GameSparksManager.Ins.PlayerID))
        {
            // Shows the last ten characters, so Substring needs an ID at least ten characters
            // long.
            TextPlayerID.text = "PlayerID: " + GameSparksManager.Ins.PlayerID.Substring(GameSparksManager.Ins.PlayerID.Length - 10);
        }

        LogoutButton.gameObject.SetActive(false);
        AuthButtonDevice.gameObject.SetActive(false);
        AuthButtonGplay.gameObject.SetActive(false);

        AdmobManager.Ins.Initialize(true);

        // On an error answer nothing further loads: the loading screen stays up and the menu
        // buttons stay locked.
        GameSparksManager.Ins.CheckVersion(response =>
        {
            if (response.HasErrors)
            {
                return;
            }

            UILoading.ins.Show();
            // CheckQuests removes itself from OnPlayerInfoUpdated, so quests are checked once,
            // after the player info below arrives.
            OnPlayerInfoUpdated += CheckQuests;

            //Get player info, so we can load an appropriate character model.
            GetPlayerInfo(false);

            //Get all the cards
            GameSparksManager.Ins.GetAllCards(UpdateAllCardsList);
        });

        // These counts are written per player ID by ShowEndScreen. From the third finished battle
        // on, the PaperPlaneTools rating prompt shows at any session start that follows a win.
        if (PlayerPrefs.GetInt(GameSparksManager.Ins.PlayerID + "_numOfBattles", 0) >= 3)
        {
            if (PlayerPrefs.GetInt(GameSparksManager.Ins.PlayerID + "_wonLastFight", 0) == 1)
            {
                PaperPlaneTools.RateBox.Instance.Show();
            }
        }

        // The emote wheel is offered from the fourth battle on, and only while this player's
        // _hasUsedEmote key is still 0.
        var showEmote = false;
        if (PlayerPrefs.GetInt(GameSparksManager.Ins.PlayerID + "_numOfBattles", 0) >= 4)
        {
            if (PlayerPrefs.GetInt(GameSparksManager.Ins.PlayerID + "_hasUsedEmote", 0) == 0)
            {
                showEmote = true;
            }
        }

        EmoteWheel.SetActive(showEmote);
    }
    #region Withdraw Game

    /// <summary>
    /// Back-button entry, attached in DisplayVersusBanner and removed in HandleGameOver. It does
    /// nothing while the withdraw dialog is already up.
    /// </summary>
    public void TriggerWithdraw()
    {
        if (!canGoBack)
            return;

        Withdraw();
    }

    /// <summary>
    /// Not available during the tutorial. On confirm it asks the server to withdraw the current
    /// challenge; the end of the match itself follows from the server's messages.
    /// </summary>
    public void Withdraw()
    {
        if (GameDB.ins.TutorialActive)
            return;

        canGoBack = false;
        DialogBox.ins.ShowDialog("Withdraw Match?", "Are you sure you want to withdraw?", true, true, "Withdraw", "Cancel", () =>
        {
            JSONObject la_Data = new JSONObject();
            la_Data.Add(GameSparksManager.Ins.AddRequestData("challengeID", CurrentChallengeID));
            GameSparksManager.Ins.SendLogEvent("WithdrawChallenge", la_Data, response =>
            {
                // The AdjustManager event is sent whatever the response holds; HasErrors is not
                // checked.
                AdjustManager.SendEvent("f2p5st", string.Empty);
            });
        },
        () =>
        {
            canGoBack = true;
        });
    }
    #endregion

    /// <summary>
    /// Reloading the active scene destroys this manager and runs Awake and Start again, which
    /// authenticates anew and rebuilds the menu.
    /// </summary>
    public void QuitGame()
    {
        GameField.SetActive(false);
        GameSparks.Core.GS.GameSparksAuthenticated = null;

        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    #region Message Queue Handling
    /// <summary>
    /// Started once per match by DisplayVersusBanner; it runs until StopAllCoroutines at game over
    /// or until the scene goes. Messages play one at a time in messageID order. Example: with
    /// curMessageID 4 and queue [6, 7], 6 is not 5, so the head waits, polling every 0.1 s. If 5
    /// arrives, the next sort puts it first and it plays. If not, 6 plays after 20 polls and
    /// curMessageID becomes 6; a late 5 then waits out another 20 polls and is dropped as older.
    /// </summary>
    private IEnumerator ProcessActionQueue()
    {
        while (true) //Do forever.
        {
            if (actionQueue.Count == 0)
            {
                // Runs once each time the queue drains, before the wait below, so cards and the
                // discard prompt come back after the last animation finishes.
                CheckLateActions();
            }
            while (actionQueue.Count == 0) //Wait for any messages in the queue
                yield return null;

            //Wait until the challenge ID has been set.
            //Messages for any other challenge are leftovers from the challenge that was before.
            while (string.IsNullOrEmpty(CurrentChallengeID))
                yield return null;

            //Run through the queue (which will likely pick up new messages along the way)
            while (actionQueue.Count > 0)
            {
                //Sort the queue based on message ID. It might not arrive in order
                actionQueue.Sort((a, b)=>a.ScriptData.GetInt("messageID").GetValueOrDefault(0).CompareTo(b.ScriptData.GetInt("messageID").GetValueOrDefault(0)));
                // Only the head is checked. A message for another challenge is dropped and the
                // loop yields a frame, then sorts and checks the next one.
                var challengeID = actionQueue[0].BaseData.GetGSData("challenge").GetString("challengeId");
                if (challengeID != CurrentChallengeID)
                {
                    //Ignore messages from challenges that are not what we've just joined, as that's certainly leftover things.
                    actionQueue.RemoveAt(0);
                    yield return null;
                }
                else
                {
                    // A message without messageID reads as 0. The -1 checks below apply only when
                    // the server sends -1 itself, and such a message is played without moving
                    // curMessageID.
                    int messageID = actionQueue[0].ScriptData.GetInt("messageID").GetValueOrDefault(0);
                    //Initial start, the next message in order, or we gave up waiting for the right one
                    if (messageID == curMessageID + 1 || curMessageID == -1 || (messageWaitedCount >= maxMessageWaitCount) )
                    {
                        // After giving up on the missing ID, a message at or below curMessageID
                        // has already been passed over, so it is discarded unplayed; continue
                        // skips the 0.1 s pause.
                        if (messageWaitedCount >= maxMessageWaitCount) //Didn't actually find the right message
                        {
                            if (messageID <= curMessageID && messageID != -1)
                            {
                                Debug.LogError("Lost message is smaller or equal to the current message. Don't process!");
                                messageWaitedCount = 0;
                                actionQueue.RemoveAt(0);
                                continue;
                            }
                        }
                        // Reset so the next gap gets the full wait again.
                        messageWaitedCount = 0;
                        if(messageID != -1) //If it is -1 it means it's not valid
                        {
                            curMessageID = messageID;
                        }

                        // The head is removed only after its coroutine finishes. The list is not
                        // re-sorted until the next pass, so index 0 is still this message even if
                        // others arrived meanwhile.
                        yield return StartCoroutine(HandleChallengeTurnTakenResponse(actionQueue[0]));
                        actionQueue.RemoveAt(0);
                    }
                    else //Wait for another message
                    {
                        messageWaitedCount++;
                    }
                    // The same 0.1 s step paces both the replays and the gap polling that
                    // maxMessageWaitCount counts.
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Null messages are dropped. Messages for other challenges are kept here and filtered out when
    /// the queue is processed.
    /// </summary>
    private void AddToQueue(GSMessage message) {
        if (message == null) {
            return;
        }

        actionQueue.Add(message);
    }
    #endregion

    /// <summary>
    /// Restores input once the queue is empty. If this player may act, it opens the discard
    /// selector when needed and switches every card button on, without checking mana.
    /// </summary>
    private void CheckLateActions()
    {
        if (Player.CanAct)
        {
            // Opens only for a living player whom the server flagged, who holds more than seven
            // cards, and only if the selector is not already open. Eight flagged cards open it;
            // seven do not.
            if (Player.RequiresDiscard && Player.CurHealth > 0 && !UICardSelector.ins.IsActive && Player.CardsInHand > 7)
            {
                UICardSelector.ins.SetData("Discard cards", currentPhase == "draw");
                PanelManager.ins.ShowPanelKeepOthers(UICardSelector.ins.GetComponent<Panel>());
            }

            ToggleCardUse(true);
        }
    }

    /// <summary>
    /// Maps the side flag to its PlayerData for OnAttack listeners.
    /// </summary>
    public void TriggerPlayerAttackAnimation(bool isPlayer)
    {
        if (OnAttack != null)
        {
            OnAttack(isPlayer ? Player : Opponent);
        }
    }

    /// <summary>
    /// Applies one turn message. It reads round, part and phase, locks the turn, and acts on
    /// lastAction only if lastActionID grew. Then it updates stats and round results, recomputes
    /// who leads on rolls, restores the turn flag and End Turn button from nextPlayer, and rebuilds
    /// the hand when tempHand is present.
    /// </summary>
    private IEnumerator HandleChallengeTurnTakenResponse(GSMessage message)
    {
        if (message == null) {
            yield break;
        }

        var challenge = message.BaseData.GetGSData("challenge");
        var scriptData = challenge.GetGSData("scriptData");
        int tempLastID = scriptData.GetInt("lastActionID").GetValueOrDefault(-1);
        var tempData = scriptData.GetGSData("tempData");
        int newRound = scriptData.GetInt("round").GetValueOrDefault(0);
        // part falls back to 1 and round to 0 when absent.
        currentPart = scriptData.GetInt("part").GetValueOrDefault(1);
        currentPhase = scriptData.GetString("currentTurnPart");
        // The message's own timestamp is passed to UITimer, together with turnTime, when a turn
        // starts.
        var dateString = message.ScriptData.GetString("timestamp");

        if (currentRound < newRound) {
            currentRound = newRound;
        }

        // Locked for the whole replay, so PlayCard returns early and End Turn stays disabled until
        // nextPlayer is checked again below.
        IsItMyTurn = false;

        TextMyTurn.text = TurnString();
        EndTurnButton.interactable = false;

        // An empty nextPlayer keeps the previous value.
        if (!string.IsNullOrEmpty(challenge.GetString("nextPlayer")))
        {
            nextPlayer = challenge.GetString("nextPlayer");
        }

        //If it's based on the last action, "TurnStarted" is sent just before CardPlayed or TurnEnded, resulting it in being ignored or the timer not always starting.
        if (tempLastID > lastActionID) {
            // Example: with lastActionID 12, a second message carrying 12 skips the switch, while
            // 13 runs it and becomes the new mark.
            lastActionID = tempLastID;

            switch (scriptData.GetString("lastAction"))
            {
                // A new turn unpauses the timer and restarts it from turnTime and the message
                // timestamp.
                case "TurnInitialized":
                    UITimer.ins.PauseTimer(false);
                    UITimer.ins.StartTimer(scriptData.GetInt("turnTime").GetValueOrDefault(0), dateString);
                    break;
                case "PlayedCard":
                    yield return StartCoroutine(PlayedCardRoutine(tempData));
                    break;
                case "EndedTurn": //Just to update the turn indicator
                    // A turn that ended by timing out sends an extra AdjustManager event.
                    bool timedOut = scriptData.GetBoolean("timedOut").GetValueOrDefault(false);
                    if (timedOut)
                    {
                        AdjustManager.SendEvent("edbut7", string.Empty);
                    }
                    
                    if (OnPlayerEndedTurn != null)
                    {
                        // IsItMyTurn is still false from the lock above, so listeners receive
                        // false on this call.
                        OnPlayerEndedTurn(IsItMyTurn);
                    }

                    // OnPlayerTurn fires only when the turn passes to this client.
                    if (OnPlayerTurn != null && nextPlayer == GameSparksManager.Ins.PlayerID)
                    {
                        OnPlayerTurn();
                    }

                    UITimer.ins.PauseTimer(false);
                    UITimer.ins.StartTimer(scriptData.GetInt("turnTime").GetValueOrDefault(0), dateString);
                    // tempData may carry a winner for the round, which HandleEndedTurn plays out
                    // before the stats pass below.
                    yield return StartCoroutine(HandleEndedTurn(tempData));
                    break;
            }
        }

        // Awaited, so a round-end attack animation completes before the turn is unlocked.
        yield return StartCoroutine(UpdateTurnData(scriptData));

        // Compares the summed rolls; on a tie both flags are false.
        Player.IsWinning = Player.GetTotalRolls() > Opponent.GetTotalRolls();
        Opponent.IsWinning = Opponent.GetTotalRolls() > Player.GetTotalRolls();
        if (OnPlayerStatsUpdated != null)
        {
            OnPlayerStatsUpdated();
        }

        // Unlocks the turn only if the server names this client as the next player.
        IsItMyTurn = (nextPlayer == GameSparksManager.Ins.PlayerID);

        TextMyTurn.text = TurnString();
        EndTurnButton.interactable = IsItMyTurn;

        // When present, the server's tempHand replaces the local hand entirely.
        var tempHand = message.ScriptData.GetGSDataList("tempHand");
        if (tempHand != null) {
            UpdateCards(tempHand);
        }

        yield return null;
    }

    /// <summary>
    /// Shows the damage text and hit sound, lowers the chosen side's health with a floor of zero,
    /// notifies listeners and checks for the end of the match. Example: 5 health and 8 damage gives
    /// -3, clamped to 0, which fires onCheckGameOver if it is armed.
    /// </summary>
    public void DamagePlayer(bool isPlayer, int dmg)
    {
        UIInfoTextManager.ins.ShowText(dmg + " Damage", isPlayer ? UIInfoTextManager.InfoType.PLAYER : UIInfoTextManager.InfoType.OPPONENT, Color.red);
        AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_diceHitEnemy);

        if (isPlayer)
        {
            Player.CurHealth -= dmg;
            Player.CurHealth = Mathf.Max(0, Player.CurHealth);
        }
        else
        {
            Opponent.CurHealth -= dmg;
            Opponent.CurHealth = Mathf.Max(0, Opponent.CurHealth);
        }

        if (OnPlayerStatsUpdated != null)
        {
            OnPlayerStatsUpdated();
        }

        if (OnDamageTaken != null)
        {
            OnDamageTaken(isPlayer ? Player : Opponent, dmg);
        }

        // Runs only if HandleGameOver has already armed the delegate; before that, zero health
        // ends nothing here.
        if (Player.CurHealth <= 0 || Opponent.CurHealth <= 0)
        {
            if (onCheckGameOver != null)
            {
                onCheckGameOver();
            }
        }
    }

    /// <summary>
    /// The floating text shows the requested amount, but only the missing health is restored.
    /// Example: 18 of 20 health and a heal of 5 shows +5 health yet adds 2, ending at 20.
    /// </summary>
    public void HealPlayer(bool isPlayer, int health)
    {
        UIInfoTextManager.ins.ShowText(string.Format("+{0} health", health), isPlayer ? UIInfoTextManager.InfoType.PLAYER : UIInfoTextManager.InfoType.OPPONENT, Color.green);

        if (isPlayer)
        {
            health = Mathf.Min(health, Player.MaxHealth - Player.CurHealth);
            Player.CurHealth += health;
        }
        else
        {
            health = Mathf.Min(health, Opponent.MaxHealth - Opponent.CurHealth);
            Opponent.CurHealth += health;
        }

        if (OnPlayerStatsUpdated != null)
        {
            OnPlayerStatsUpdated();
        }
    }

    /// <summary>
    /// Copies playerStats, then either plays the round result or shows the turn callout. With a
    /// winner key, the winner's dice attack plays and, at impact, damageDealt (0 if missing) hits
    /// the loser; "none" plays the draw banner and clears the dice. Either way the rolls and dice
    /// are reset for the next round.
    /// </summary>
    private IEnumerator UpdateTurnData(GSData data)
    {
        #region Check Player and Opponent's info
        UpdatePlayerStats(data);
        if (data.ContainsKey("winner"))
        {
            Player.AnimationPtr.TurnIndicator.SetActive(false);
            Opponent.AnimationPtr.TurnIndicator.SetActive(false);
            if (!Tutorial.ins.IsRunning)
            {
                OpponentTurnIndicator.SetActive(false);
                // The mana bar is shown exactly when the opponent-turn indicator is hidden.
                ManaBar.SetActive(!OpponentTurnIndicator.activeSelf);
            }
            var winnerID = data.GetString("winner");

            var winnerBanner = Instantiate(WinnerBannerPrefab);

            // Captured before the attack coroutine, so the impact callback plays this clip.
            string soundPath = GameDB.ins.SFX_diceHitEnemy;
            if (winnerID != "none")
            {
                AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_winBanner);

                winnerBanner.Play(winnerID == Player.ID ? "winner_player" : "winner_opponent");
                // playerHit is true when Player.ID, the key UpdatePlayerStats stored for this
                // client, is not the winner, so the damage lands on the losing side.
                yield return StartCoroutine(DiceManager.ins.PlayDiceAttack(winnerID == Player.ID, () =>
                {
                    AudioPlayer.ins.PlaySFX(soundPath);

                    bool playerHit = winnerID != Player.ID;
                    DamagePlayer(playerHit, data.GetInt("damageDealt").GetValueOrDefault(0));
                }));
            }
            else
            {
                winnerBanner.Play("winner_draw");
                DiceManager.ins.DestroyAllDice();
                yield return new WaitForSeconds(1f);
            }

            // Round reset: lastplayerActionID goes back to 0, the initial dice are marked
            // unchecked, and both roll lists and all dice objects are cleared.
            lastplayerActionID = 0;
            checkedInitialDice = false;
            Player.Rolls.Clear();
            Opponent.Rolls.Clear();
            DiceManager.ins.RemoveAllDice();
        }
        else
        {
            if (!Tutorial.ins.IsRunning)
            {
                OpponentTurnIndicator.SetActive(nextPlayer != GameSparksManager.Ins.PlayerID);
                ManaBar.SetActive(!OpponentTurnIndicator.activeSelf);
            }
            TurnCallout.Play(nextPlayer == GameSparksManager.Ins.PlayerID ? "turn_player" : "turn_opponent");
        }
        #endregion
        // A round that ended with a winner, on this player's turn while they may act, lets
        // DrawCards run again.
        if (nextPlayer == GameSparksManager.Ins.PlayerID && Player.CanAct) {
            if (data.ContainsKey("winner")) {
                drawnInitialHand = false;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Copies per-player stats from the playerStats object, which is keyed by player ID. The key
    /// equal to this client's ID fills Player, and every other key fills Opponent. canAct is
    /// updated only when present, so otherwise the previous value stays; TempAttackDamage is
    /// rebuilt each time.
    /// </summary>
    private void UpdatePlayerStats(GSData data)
    {
        // Converted to JSONObject so the keys can be iterated.
        JSONObject la_JSON = new JSONObject(data.GetGSData("playerStats").JSON);
        foreach (string ls_Key in la_JSON.keys) {
            PlayerData lC_Player;
            // With more than two keys, each non-matching key overwrites Opponent in turn and the
            // last one wins.
            if (ls_Key == GameSparksManager.Ins.PlayerID) {
                lC_Player = Player;
            }
            else {
                lC_Player = Opponent;
            }

            lC_Player.ID = ls_Key;
            lC_Player.CurHealth = (int)la_JSON[ls_Key].GetField("curHealth").n;
            lC_Player.MaxHealth = (int)la_JSON[ls_Key].GetField("maxHealth").n;
            lC_Player.CurMana = (int)la_JSON[ls_Key].GetField("curMana").n;
            lC_Player.MaxMana = (int)la_JSON[ls_Key].GetField("maxMana").n;
            lC_Player.HasPulled = la_JSON[ls_Key].GetField("hasPulled").b;
            lC_Player.TookTurn = la_JSON[ls_Key].GetField("tookTurn").b;
            lC_Player.AttackDamage = (int)la_JSON[ls_Key].GetField("attackDamage").n;
            lC_Player.TempRollUp = (int)la_JSON[ls_Key].GetField("tempRollUp").n;
            lC_Player.RequiresDiscard = la_JSON[ls_Key].GetField("requiresDiscard").b;
            lC_Player.Level = (int)la_JSON[ls_Key].GetField("level").n;
            lC_Player.TotalRP = (int)la_JSON[ls_Key].GetField("totalRP").n;
            lC_Player.Name = la_JSON[ls_Key].GetField("name").str;
            // An empty or missing name shows as "Player".
            if (string.IsNullOrEmpty(lC_Player.Name))
                lC_Player.Name = "Player";

            if (la_JSON[ls_Key].HasField("canAct"))
                lC_Player.CanAct = la_JSON[ls_Key].GetField("canAct").b;

            // Cleared before parsing, so an absent or empty tempAttackDamage leaves the list
            // empty.
            lC_Player.TempAttackDamage.Clear();
            if (la_JSON[ls_Key].HasField("tempAttackDamage"))
            {
                var lC_DamageData = DamageData.ParseData(la_JSON[ls_Key].GetField("tempAttackDamage"));
                if (lC_DamageData != null && lC_DamageData.Count > 0)
                    lC_Player.TempAttackDamage.AddRange(lC_DamageData);
            }

            lC_Player.CardsInHand = (int)la_JSON[ls_Key].GetField("cardsInHand").n;
        }
    }

    /// <summary>
    /// Forwards a dice roll to OnDiceRolled listeners.
    /// </summary>
    public void TriggerOnDiceRolled(bool isPlayer)
    {
        if (OnDiceRolled != null)
        {
            OnDiceRolled(isPlayer);
        }
    }

    /// <summary>
    /// Runs the same round-result handling as UpdateTurnData, but on the ended turn's tempData. It
    /// first announces "Your turn" when the turn passes to this client while it may act.
    /// </summary>
    private IEnumerator HandleEndedTurn(GSData data)
    {
        if (nextPlayer == GameSparksManager.Ins.PlayerID && Player.CanAct)
            UIInfoTextManager.ins.ShowText("Your turn", UIInfoTextManager.InfoType.GENERAL, Color.white);

        if (data.ContainsKey("winner"))
        {
            Player.AnimationPtr.TurnIndicator.SetActive(false);
            Opponent.AnimationPtr.TurnIndicator.SetActive(false);

            if (!Tutorial.ins.IsRunning)
            {
                OpponentTurnIndicator.SetActive(false);
                ManaBar.SetActive(!OpponentTurnIndicator.activeSelf);
            }

            var winnerID = data.GetString("winner");

            var winnerBanner = Instantiate(WinnerBannerPrefab);
            if (winnerID != "none")
            {
                AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_winBanner);

                winnerBanner.Play(winnerID == Player.ID ? "winner_player" : "winner_opponent");
                yield return StartCoroutine(DiceManager.ins.PlayDiceAttack(winnerID == Player.ID, () =>
                {
                    AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_diceHitEnemy);

                    bool playerHit = winnerID != Player.ID;
                    DamagePlayer(playerHit, data.GetInt("damageDealt").GetValueOrDefault(0));
                }));
            }
            else
            {
                winnerBanner.Play("winner_draw");
                DiceManager.ins.DestroyAllDice();
                yield return new WaitForSeconds(1f);
            }

            lastplayerActionID = 0;
            checkedInitialDice = false;
            Player.Rolls.Clear();
            Opponent.Rolls.Clear();
            DiceManager.ins.RemoveAllDice();
        }
        else
        {
            if (!Tutorial.ins.IsRunning)
            {
                OpponentTurnIndicator.SetActive(nextPlayer != GameSparksManager.Ins.PlayerID);
                ManaBar.SetActive(!OpponentTurnIndicator.activeSelf);
            }
            TurnCallout.Play(nextPlayer == GameSparksManager.Ins.PlayerID ? "turn_player" : "turn_opponent");
        }
        // Same rule as in UpdateTurnData: a round won on this player's turn reopens DrawCards.
        if (nextPlayer == GameSparksManager.Ins.PlayerID && Player.CanAct && data.ContainsKey("winner"))
        {
            drawnInitialHand = false;
        }
        yield return null;
    }

    /// <summary>
    /// Sends EndTurn for this player. CanAct is cleared before the request, so repeated taps send
    /// once. If the answer has errors, CanAct stays false until a later playerStats with canAct
    /// sets it.
    /// </summary>
    public void EndTurn()
    {
        if (!Player.CanAct)
            return;

        // In the tutorial, ending the turn waits for Tutorial.CanEndTurn.
        if (GameDB.ins.TutorialActive && !Tutorial.ins.CanEndTurn)
        {
            return;
        }

        Player.CanAct = false;
        
        GameSparksManager.Ins.SendLogChallengeEvent("EndTurn", CurrentChallengeID, null, response =>
        {
            if (response.HasErrors)
            {
                return;
            }

            EndTurnButton.interactable = false;

            this.EmoteWheel.SetActive(false);

            // A true endTurn flag reopens DrawCards for the next turn.
            bool endTurn = response.ScriptData.GetBoolean("endTurn").GetValueOrDefault(false);
            if (endTurn)
            {
                drawnInitialHand = false;
            }
        });
    }

    /// <summary>
    /// Starts the played-card effects without waiting for them; the queue path instead awaits
    /// PlayedCardRoutine.
    /// </summary>
    private void HandlePlayedCard(GSData tempData)
    {
        StartCoroutine(PlayedCardRoutine(tempData));
    }

    /// <summary>
    /// Plays out a played card. Only targets whose method is playDice are handled; each is
    /// dispatched on targetMethod to remove dice, deal damage or heal, track summons or weapons, or
    /// play a timed effect. Effects face this client's side unless the card belongs to a summon,
    /// whose controller then decides. After all targets, every recorded summon replays its standing
    /// effect, and drawnFirstHand is set.
    /// </summary>
    private IEnumerator PlayedCardRoutine(GSData tempData)
    {
        var cardPlayed = tempData.GetGSData("cardPlayed");
        var targets = tempData.GetGSDataList("targetMap");
        // The catalog entry with the played cardID; its CardID keys the summon lookups below.
        var serverCard = AllCards.Find(c => c.CardID == cardPlayed.GetString("cardID"));
        bool isPlayer;
        
        foreach (var target in targets)
        {
            // Targets with any other method are skipped without effect.
            if (target.GetString("method") != "playDice")
            {
                continue;
            }

            // First guess at the side: the target is this client.
            isPlayer = target.GetString("targetID") == GameSparksManager.Ins.PlayerID;
            string soundPath = GameDB.ins.SFX_diceHitEnemy;
            string particlePath = GameDB.ins.PFX_trailPlayer;
            // A card belonging to a recorded summon takes its side from the summon's controller
            // instead.
            SummonObject summonObject = Summons.Find(s => s.CardIDs.Contains(serverCard.CardID));
            if (summonObject != null)
            {
                isPlayer = summonObject.ControllerID == GameSparksManager.Ins.PlayerID;
            }

            // A missing amount reads as 0.
            var dice = target.GetGSDataList("diceData");
            int amount = target.GetInt("amount").GetValueOrDefault(0);

            int pausedOrbIndex = 0;
            switch (target.GetString("targetMethod"))
            {
                // Attack: an optional life-steal effect, then the consumed dice leave
                // Player.Rolls, the card leaves this player's hand, the projectile flies, and one
                // of the removeDice variants may follow.
                case "attackPlayer":
                    {
                        string tempAction = null;
                        if (target.ContainsKey("action"))
                        {
                            tempAction = target.GetString("action");
                            DebugLogger.Log("Attack player: action - " + tempAction);

                            // Life steal: sound, a 0.65 s pause, then the projectile. The
                            // projectile switches to its Opponent state when the target is not
                            // this client and this client is the Opponent record. The receive
                            // effect then goes on Player's model.
                            if (tempAction == "lifeSteal")
                            {
                                string lifeStealSoundPath = GameDB.ins.SFX_lifesteal;
                                string lifeStealParticlePath = GameDB.ins.PFX_lifestealProjectile;
                                AudioPlayer.ins.PlaySFX(lifeStealSoundPath);

                                yield return new WaitForSeconds(0.65f);

                                GameObject lifeStealPtr = null;

                                GameObject lifeStealPref = Resources.Load(lifeStealParticlePath) as GameObject;

                                if (lifeStealPref != null)
                                {
                                    lifeStealPtr = Instantiate(lifeStealPref, transform, false);

                                    if (!isPlayer && GameSparksManager.Ins.PlayerID == Opponent.ID)
                                    {
                                        if (lifeStealPtr)
                                        {
                                            var anim = lifeStealPtr.GetComponent<Animator>();
                                            if (anim)
                                                anim.Play("Opponent");
                                        }
                                    }

                                    if (lifeStealPtr)
                                    {
                                        string playerReceiveParticlePath = GameDB.ins.PFX_lifestealReceivePlayer;
                                        GameObject playerReceivePref = Resources.Load(playerReceiveParticlePath) as GameObject;
                                        Instantiate(playerReceivePref, Player.AnimationPtr.AnimatorPtr.transform, false);
                                    }
                                }
                            }
                        }

                        // Only Player.Rolls is searched, by refID (0 when missing). TEMP dice are
                        // kept; other dice leave the list along with their UIDiceInfo and their
                        // "Dice " object.
                        foreach (var item in dice)
                        {
                            if (item != null)
                            {
                                DiceData diceData = Player.Rolls.Find(r => r.RefID == item.GetInt("refID").GetValueOrDefault(0));
                                if (diceData != null && diceData.Type != DiceData.DiceTypes.TEMP)
                                {
                                    Player.Rolls.Remove(diceData);
                                    UIDiceInfo diceInfo = FindObjectsOfType<UIDiceInfo>().ToList().Find(u => u.Data.RefID == diceData.RefID);
                                    if (diceInfo != null)
                                    {
                                        Destroy(diceInfo.gameObject);
                                    }
                                    // DestroyImmediate rather than Destroy: GameObject.Find still
                                    // returns an object passed to Destroy until the frame ends, so
                                    // the immediate form keeps later lookups by this name from
                                    // finding it.
                                    DestroyImmediate(GameObject.Find("Dice " + diceData.RefID));
                                }
                            }
                        }

                        // Playing this tutorial card clears every recorded summon.
                        if (serverCard.CardID.Equals(Tutorials.CardIDs[20]))
                        {
                            Summons.Clear();
                        }

                        #region If It's My Card, Remove from Hand   
                        if (target.GetString("targetID") == GameSparksManager.Ins.PlayerID)
                        {
                            yield return new WaitForSeconds(0.35f);
                            var playedRefID = cardPlayed.GetInt("refID");
                            // A PlayCard answer (this card's or a later card's tempHand) may have
                            // taken the card out of the hand already; then it is not charged again.
                            var tempCard = hand.Find(c => c.RefID == playedRefID);
                            if (tempCard != null)
                            {
                                // The card's position is taken before removal, so the
                                // CardDestroyer effect spawns where the card was.
                                var tempPos = tempCard.UIPtr.transform.localPosition;
                                hand.Remove(tempCard);
                                UpdateHand();
                                Player.CurMana -= tempCard.Mana;

                                if (OnPlayerStatsUpdated != null)
                                {
                                    OnPlayerStatsUpdated();
                                }

                                GameObject go = Instantiate(Resources.Load("Prefabs/Cards/CardDestroyer") as GameObject);
                                go.transform.localPosition = tempPos;
                            }

                            yield return new WaitForSeconds(0.25f);
                        }
                        #endregion
                        // Defaults for every branch: the enemy hit sound and the player trail.
                        AudioPlayer.ins.PlaySFX(soundPath);

                        yield return new WaitForSeconds(0.65f);

                        //Play projectile animation 
                        ActionEffect ProjectilePtr = null;
                        GameObject ProjectileInstance;

                        // The projectile is parented to this manager and switched to its Opponent
                        // state for the other side; ActionEffect.StartAnimate receives the whole
                        // target entry.
                        GameObject prefabObject = Resources.Load(particlePath) as GameObject;

                        if (prefabObject != null)
                        {
                            ProjectileInstance = Instantiate(prefabObject, transform, false);
                            if (!isPlayer)
                            {
                                var anim = ProjectileInstance.GetComponent<Animator>();
                                if (anim)
                                    anim.Play("Opponent");
                            }

                            ProjectilePtr = ProjectileInstance.GetComponent<ActionEffect>();
                            if (ProjectilePtr)
                            {
                                ProjectilePtr.StartAnimate(target);
                            }
                        }

                        if (tempAction == "removeDice")
                        {
                            string removeDiceSoundPath = GameDB.ins.SFX_removeDice;
                            string removeDiceParticlePath = GameDB.ins.PFX_removeDiceTrail;
                            AudioPlayer.ins.PlaySFX(removeDiceSoundPath);

                            // Six orbs, each with an ImpactEffect that follows it from the same
                            // parent and position.
                            for (int j = 0; j < 6; j++)
                            {
                                AudioPlayer.ins.PlaySFX(removeDiceSoundPath);

                                GameObject ProjectilePtrA = null;

                                GameObject crushOrb = Resources.Load(removeDiceParticlePath) as GameObject;

                                if (crushOrb != null)
                                {
                                    ProjectilePtrA = Instantiate(crushOrb, transform, false);

                                    ImpactEffect impactEffect = Instantiate(ImpactEffect, ProjectilePtrA.transform.parent.transform).GetComponent<ImpactEffect>();
                                    impactEffect.TargetPtr = ProjectilePtrA.transform;
                                    impactEffect.transform.localPosition = ProjectilePtrA.transform.localPosition;
                                }

                                // pausedOrbIndex is 0 here, so only the first orb gets the extra pause:
                                // six orbs take 0.85 + 5 × 0.10 = 1.35 seconds.
                                if (pausedOrbIndex == j)
                                {
                                    yield return new WaitForSeconds(0.75f);
                                }

                                yield return new WaitForSeconds(0.10f);
                            }
                        }
                        else if (tempAction == "removeDice-35")
                        {
                            // Wind-up on Player's mage, 0.5 s, then 0.31 s more, then 35 orbs 0.05
                            // s apart (1.75 s). About 2.56 s pass in all before RemoveAllDice
                            // clears the field.
                            string removeDiceSoundPath = GameDB.ins.SFX_removeDice;
                            GameObject removeDicePart2 = Resources.Load("Prefabs/Actions/RemoveDicePart2") as GameObject;

                            Instantiate(removeDicePart2, Player.AnimationPtr.MagePtr.transform, false);   //Wind-up flip
                            AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_removeDice35start);
                            yield return new WaitForSeconds(0.5f);
                            AudioPlayer.ins.PlaySFX(removeDiceSoundPath);
                            yield return new WaitForSeconds(0.31f);

                            bool playVariety = false;
                            for (int j = 0; j < 35; j++)
                            {
                                GameObject removeDiceFast = Resources.Load("Prefabs/Actions/RemoveDicePart3") as GameObject;
                                ImpactEffect removeDiceImpactFast = Resources.Load<ImpactEffect>("Prefabs/Actions/RemoveDiceImpactNew");

                                GameObject ProjectilePtrB = null;

                                if (removeDiceFast != null)
                                {
                                    ProjectilePtrB = Instantiate(removeDiceFast, transform, false);

                                    if (playVariety == false)
                                    {
                                        ImpactEffect impactEffect = Instantiate(removeDiceImpactFast, ProjectilePtrB.transform.parent.transform);
                                        impactEffect.TargetPtr = ProjectilePtrB.transform;
                                        impactEffect.transform.localPosition = ProjectilePtrB.transform.localPosition;
                                        playVariety = true;
                                    }
                                    else if (playVariety == true)
                                    {
                                        ImpactEffect impactEffect = Instantiate(removeDiceImpactFast, ProjectilePtrB.transform.parent.transform);
                                        impactEffect.TargetPtr = ProjectilePtrB.transform;
                                        impactEffect.transform.localPosition = ProjectilePtrB.transform.localPosition;
                                        playVariety = false;
                                    }
                                }

                                yield return new WaitForSeconds(0.05f); //Time between dice particle effects
                            }
                            DiceManager.ins.RemoveAllDice();
                        }
                        else if (tempAction == "removeDice-008")
                        {
                            // Freeze variant: the cast effect is placed on Player's mage for both
                            // sides, using OpponentAnim for the other side. After 0.7 s the trail
                            // appears at (0, -160) with its impact.
                            string removeDiceSoundPath008 = GameDB.ins.SFX_removeDiceEffect;
                            string removeDiceParticlePath008 = GameDB.ins.PFX_removeDiceFreezeTrail;

                            AudioPlayer.ins.PlaySFX(removeDiceSoundPath008);

                            GameObject removeDiceFreeze = Resources.Load(removeDiceParticlePath008) as GameObject;
                            ImpactEffect removeDiceImpactFreeze = Resources.Load<ImpactEffect>("Prefabs/Actions/RemoveDiceFreezeImpact"); // impact particle

                            if (isPlayer)
                            {
                                GameObject ProjectilePtrD = null;

                                GameObject removeDicePart = Resources.Load("Prefabs/Actions/removedice_008_cast") as GameObject;
                                Instantiate(removeDicePart, Player.AnimationPtr.MagePtr.transform, false);

                                yield return new WaitForSeconds(0.7f);

                                if (removeDiceFreeze != null)
                                {
                                    ProjectilePtrD = Instantiate(removeDiceFreeze, transform, false);
                                    ProjectilePtrD.transform.localPosition = new Vector3(0.0f, -160.0f, 0);

                                    ImpactEffect impactEffect = Instantiate(removeDiceImpactFreeze, ProjectilePtrD.transform.parent.transform);
                                    impactEffect.TargetPtr = ProjectilePtrD.transform;
                                    impactEffect.transform.localPosition = ProjectilePtrD.transform.localPosition;
                                }
                            }
                            else if (!isPlayer)
                            {
                                GameObject ProjectilePtrD = null;

                                GameObject removeDicePart = Resources.Load("Prefabs/Actions/removedice_008_cast") as GameObject;
                                removeDicePart = Instantiate(removeDicePart, Player.AnimationPtr.MagePtr.transform, false);
                                var anim = removeDicePart.GetComponent<Animator>();
                                if (anim)
                                    anim.Play("OpponentAnim");

                                yield return new WaitForSeconds(0.7f);

                                if (removeDiceFreeze != null)
                                {
                                    ProjectilePtrD = Instantiate(removeDiceFreeze, transform, false);
                                    ProjectilePtrD.transform.localPosition = new Vector3(0.0f, -160.0f, 0);
                                    var anim2 = ProjectilePtrD.GetComponent<Animator>();
                                    if (anim2)
                                        anim2.Play("Opponent");

                                    ImpactEffect impactEffect = Instantiate(removeDiceImpactFreeze, ProjectilePtrD.transform.parent.transform);
                                    impactEffect.TargetPtr = ProjectilePtrD.transform;
                                    impactEffect.transform.localPosition = ProjectilePtrD.transform.localPosition;
                                }
                            }
                        }
                        else if (tempAction == "removeDice-arcane")
                        {
                            // Arcane variant: same layout as the freeze one, with a 0.55 s cast
                            // and a further 0.5 s before the impact.
                            string removeDiceSoundPathArcane = GameDB.ins.SFX_removeDiceEffect;
                            string removeDiceParticlePathArcane = GameDB.ins.PFX_removeDiceArcaneTrail;
                            AudioPlayer.ins.PlaySFX(removeDiceSoundPathArcane, 0.3f);

                            GameObject removeDiceArcane = Resources.Load(removeDiceParticlePathArcane) as GameObject;
                            ImpactEffect removeDiceImpactArcane = Resources.Load<ImpactEffect>("Prefabs/Actions/RemoveDiceArcaneImpact"); // impact particle

                            if (isPlayer)
                            {
                                GameObject ProjectilePtrD = null;

                                GameObject removeDicePart = Resources.Load("Prefabs/Actions/removedice_009_cast") as GameObject;
                                Instantiate(removeDicePart, Player.AnimationPtr.MagePtr.transform, false);

                                yield return new WaitForSeconds(0.55f);

                                if (removeDiceArcane != null)
                                {
                                    ProjectilePtrD = Instantiate(removeDiceArcane, transform, false);
                                    ProjectilePtrD.transform.localPosition = new Vector3(0.0f, -160.0f, 0);

                                    var anim2 = ProjectilePtrD.GetComponent<Animator>();
                                    if (anim2)
                                        anim2.Play("Idle");

                                    yield return new WaitForSeconds(0.50f);

                                    ImpactEffect impactEffect = Instantiate(removeDiceImpactArcane, ProjectilePtrD.transform.parent.transform);
                                    impactEffect.TargetPtr = ProjectilePtrD.transform;
                                    impactEffect.transform.localPosition = ProjectilePtrD.transform.localPosition;
                                }
                            }
                            else if (!isPlayer)
                            {
                                GameObject ProjectilePtrD = null;

                                GameObject removeDicePart = Resources.Load("Prefabs/Actions/removedice_009_cast") as GameObject;
                                removeDicePart = Instantiate(removeDicePart, Player.AnimationPtr.MagePtr.transform, false);
                                var anim = removeDicePart.GetComponent<Animator>();
                                if (anim)
                                    anim.Play("OpponentAnim");

                                yield return new WaitForSeconds(0.55f);

                                if (removeDiceArcane != null)
                                {
                                    ProjectilePtrD = Instantiate(removeDiceArcane, transform, false);
                                    ProjectilePtrD.transform.localPosition = new Vector3(0.0f, -160.0f, 0);
                                    var anim2 = ProjectilePtrD.GetComponent<Animator>();
                                    if (anim2)
                                        anim2.Play("Opponent");

                                    yield return new WaitForSeconds(0.50f);

                                    ImpactEffect impactEffect = Instantiate(removeDiceImpactArcane, ProjectilePtrD.transform.parent.transform);
                                    impactEffect.TargetPtr = ProjectilePtrD.transform;
                                    impactEffect.transform.localPosition = ProjectilePtrD.transform.localPosition;
                                }
                            }
                        }
                        else if (tempAction == "removeDice-sporeShroudEffect")
                        {
                            // Reuses the arcane trail and impact, but the trail starts at x 275
                            // for this client and at -275 for the other side.
                            string sporeShroudEffectSoundPath012 = GameDB.ins.SFX_removeDiceEffect;
                            string sporeShroudEffectParticlePath012 = GameDB.ins.PFX_removeDiceArcaneTrail;
                            AudioPlayer.ins.PlaySFX(sporeShroudEffectSoundPath012, 0.3f);

                            GameObject sporeShroudEffectTrail = Resources.Load(sporeShroudEffectParticlePath012) as GameObject;
                            ImpactEffect sporeShroudEffectImpact = Resources.Load<ImpactEffect>("Prefabs/Actions/RemoveDiceArcaneImpact"); // impact particle

                            if (isPlayer)
                            {
                                GameObject ProjectilePtrD = null;

                                GameObject removeDicePart = Resources.Load("Prefabs/Actions/removedice_009_cast") as GameObject;
                                Instantiate(removeDicePart, Player.AnimationPtr.MagePtr.transform, false);

                                yield return new WaitForSeconds(0.55f);

                                if (sporeShroudEffectTrail != null)
                                {
                                    ProjectilePtrD = Instantiate(sporeShroudEffectTrail, transform, false);
                                    ProjectilePtrD.transform.localPosition = new Vector3(275.0f, -15.0f, -40.0f);

                                    var anim2 = ProjectilePtrD.GetComponent<Animator>();
                                    if (anim2)
                                        anim2.Play("PlayerAnim");

                                    yield return new WaitForSeconds(0.50f);

                                    ImpactEffect impactEffect = Instantiate(sporeShroudEffectImpact, ProjectilePtrD.transform.parent.transform);
                                    impactEffect.TargetPtr = ProjectilePtrD.transform;
                                    impactEffect.transform.localPosition = ProjectilePtrD.transform.localPosition;
                                }
                            }
                            else if (!isPlayer)
                            {
                                GameObject ProjectilePtrD = null;

                                GameObject removeDicePart = Resources.Load("Prefabs/Actions/removedice_009_cast") as GameObject;
                                removeDicePart = Instantiate(removeDicePart, Player.AnimationPtr.MagePtr.transform, false);
                                var anim = removeDicePart.GetComponent<Animator>();
                                if (anim)
                                    anim.Play("OpponentAnim");

                                yield return new WaitForSeconds(0.55f);

                                if (sporeShroudEffectTrail != null)
                                {
                                    ProjectilePtrD = Instantiate(sporeShroudEffectTrail, transform, false);
                                    ProjectilePtrD.transform.localPosition = new Vector3(-275.0f, -15.0f, -40.0f);
                                    var anim2 = ProjectilePtrD.GetComponent<Animator>();
                                    if (anim2)
                                        anim2.Play("OpponentAnim");

                                    yield return new WaitForSeconds(0.50f);

                                    ImpactEffect impactEffect = Instantiate(sporeShroudEffectImpact, ProjectilePtrD.transform.parent.transform);
                                    impactEffect.TargetPtr = ProjectilePtrD.transform;
                                    impactEffect.transform.localPosition = ProjectilePtrD.transform.localPosition;
                                }
                            }
                        }
                        break;
                    }
                // Plays the projectile, then removes the target die and its UI from Player.Rolls.
                case "dice":
                    {
                        Debug.Log("###################################### Testing... ######################################");
                        AudioPlayer.ins.PlaySFX(soundPath);

                        yield return new WaitForSeconds(0.65f);

                        //Play projectile animation 
                        ActionEffect ProjectilePtr = null;
                        GameObject ProjectileInstance;

                        GameObject prefabObject = Resources.Load(particlePath) as GameObject;

                        if (prefabObject != null)
                        {
                            ProjectileInstance = Instantiate(prefabObject, transform);

                            ProjectilePtr = ProjectileInstance.GetComponent<ActionEffect>();
                            if (ProjectilePtr)
                            {
                                ProjectilePtr.StartAnimate(target);
                            }
                        }

                        DiceData r;
                        // Every roll carrying the target's dice refID (0 if missing) is removed,
                        // together with its UIDiceInfo and its "Dice " object.
                        while ((r = Player.Rolls.Find(x => x.RefID == target.GetGSData("dice").GetInt("refID").GetValueOrDefault(0))) !=
                               null)
                        {
                            Player.Rolls.Remove(r);

                            UIDiceInfo d = FindObjectsOfType<UIDiceInfo>().ToList().Find(u => u.Data.RefID == r.RefID);
                            if (d != null)
                                Destroy(d.gameObject);

                            DestroyImmediate(GameObject.Find("Dice " + r.RefID));
                        }
                        Debug.Log("###################################### Outer dice removal finished ######################################");
                        DiceData data;
                        if ((data = Player.Rolls.Find(x => x.RefID == target.GetGSData("dice").GetInt("refID").GetValueOrDefault(0))) != null)
                        {
                            Debug.Log("###################################### Inner dice removal starting ######################################");
                            if (GameObject.Find("Dice " + data.RefID) != null)
                                GameObject.Find("Dice " + data.RefID).SetActive(false);

                            Player.Rolls.Remove(data);
                            Destroy(FindObjectsOfType<UIDiceInfo>().ToList().Find(u => u.Data.RefID == data.RefID).gameObject);
                        }
                        Debug.Log("###################################### dice method call end ######################################");
                        break;
                    }
                // Same dice removal as above, without a projectile.
                case "defendPlayer":
                    {
                        DiceData r;
                        while ((r = Player.Rolls.Find(x => x.RefID == target.GetGSData("dice").GetInt("refID").GetValueOrDefault(0))) !=
                               null)
                        {
                            Player.Rolls.Remove(r);

                            UIDiceInfo d = FindObjectsOfType<UIDiceInfo>().ToList().Find(u => u.Data.RefID == r.RefID);
                            if (d != null)
                                Destroy(d.gameObject);

                            DestroyImmediate(GameObject.Find("Dice " + r.RefID));
                        }
                        DiceData data;
                        if ((data = Player.Rolls.Find(x => x.RefID == target.GetGSData("dice").GetInt("refID").GetValueOrDefault(0))) != null)
                        {
                            Player.Rolls.Remove(data);
                            Destroy(FindObjectsOfType<UIDiceInfo>().ToList().Find(u => u.Data.RefID == data.RefID).gameObject);
                        }
                        break;
                    }
                case "dealDamage":
                    {
                        // A targetID other than this client's ID damages Player; this client's ID
                        // damages Opponent.
                        bool playerHit = target.GetString("targetID") != GameSparksManager.Ins.PlayerID;

                        // Starts from amount. A damage object replaces it with
                        // DamageData.CalculateDamage, whose first argument is Player exactly when
                        // Opponent is hit. Without one, a summon card multiplies it by 100, so
                        // amount 3 becomes 300. The cast below truncates.
                        float damage = amount;
                        if (target.GetGSData("damage") != null)
                        {
                            Debug.LogWarning("Returned damage?");

                            DamageData dmg = new DamageData();

                            dmg.Amount = target.GetGSData("damage").GetInt("amount").GetValueOrDefault(0);
                            dmg.Target = Helper.ConvertStringToEnum<DamageData.TargetTypes>(target.GetGSData("damage").GetString("target"));
                            dmg.Type = Helper.ConvertStringToEnum<DamageData.DamageTypes>(target.GetGSData("damage").GetString("type"));
                            dmg.PowerType = Helper.ConvertStringToEnum<DamageData.PowerTypes>(target.GetGSData("damage").GetString("powerType"));

                            damage = dmg.CalculateDamage(!playerHit ? Player : Opponent, playerHit ? Player : Opponent);
                        }
                        else if (summonObject != null)
                        {
                            damage *= 100f;
                        }

                        if (target.ContainsKey("action"))
                        {
                            string tempAction = target.GetString("action");
                            DebugLogger.Log("Deal Damage: action - " + tempAction);

                            // The blizzard effect adds a 0.25 s pause before the damage, and only
                            // when its prefab loads.
                            if (tempAction == "spawnIceShardAll")
                            {
                                string spawnIceShardAllParticlePath = GameDB.ins.PFX_procBlizzard;
                                GameObject SpawnIceShardAllPref = Resources.Load(spawnIceShardAllParticlePath) as GameObject;

                                if (SpawnIceShardAllPref != null)
                                {
                                    Instantiate(SpawnIceShardAllPref, transform, false);
                                    yield return new WaitForSeconds(0.25f);
                                }
                            }
                        }

                        DamagePlayer(playerHit, (int)damage);

                        yield return new WaitForSeconds(0.35f);
                        break;
                    }
                // After 0.7 s, the effect goes under Player's model for this client or under this
                // manager otherwise, with text colored like a D10 die.
                case "rollup":
                    {
                        yield return new WaitForSeconds(0.7f);
                        Instantiate(RollUpEffect, (!isPlayer ? transform : Player.AnimationPtr.transform));

                        UIInfoTextManager.ins.ShowText(string.Format("Roll up the next {0} dice", amount), isPlayer ? UIInfoTextManager.InfoType.PLAYER : UIInfoTextManager.InfoType.OPPONENT, UIDiceInfo.GetColor(DiceData.DiceSizes.D10));
                        break;
                    }
                // Short buff: 0.3 s, a quieter sound, and the bottle effect switched to Opponent
                // for the other side.
                case "savageBuff":
                    {
                        yield return new WaitForSeconds(0.3f); 
                        AudioPlayer.ins.PlaySFX(soundPath, 0.3f);

                        GameObject ProjectilePtr = null;

                        GameObject savageBuffBottle = Resources.Load(particlePath) as GameObject;

                        if (savageBuffBottle != null)
                        {
                            ProjectilePtr = Instantiate(savageBuffBottle, transform, false);

                            if (!isPlayer)
                            {
                                var anim = ProjectilePtr.GetComponent<Animator>();
                                if (anim)
                                    anim.Play("Opponent");
                            }
                        }
                        break;
                    }
                // Projectile as usual, then a SummonObject built from the card ID and the targetID
                // is recorded; the summon checks above and the per-card pass below rely on it.
                case "spawnSummon":
                    {
                        AudioPlayer.ins.PlaySFX(soundPath);

                        yield return new WaitForSeconds(0.65f);

                        //Play projectile animation 
                        ActionEffect ProjectilePtr = null;

                        if (Resources.Load(particlePath) != null)
                        {
                            GameObject ProjectileInstance = Instantiate(Resources.Load(particlePath) as GameObject, transform);
                            ProjectilePtr = ProjectileInstance.GetComponent<ActionEffect>();
                        }
                        if (ProjectilePtr)
                        {
                            ProjectilePtr.StartAnimate(target);
                        }
                        Summons.Add(new SummonObject(serverCard.CardID, target.GetString("targetID")));

                        break;
                    }
                // Finds the summon named by metaData.summonCardID and does nothing if none is
                // recorded. Otherwise it works on Player's MageSetup whichever side played: it
                // shows the weapon tied to the summon, or swaps in the summon weapon with a
                // particle burst.
                case "fallBackToWeapon":
                    {
                        SummonObject cardSummoned = Summons.Find(s => s.CardID == target.GetGSData("metaData").GetString("summonCardID"));
                        if (cardSummoned == null)
                            break;

                        PlayerData player = Player;
                        if (player.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().HasWeaponBySummon(cardSummoned.CardID))
                        {
                            string fallBackToWeaponParticlePath = GameDB.ins.PFX_partnerFallback;
                            GameObject fallBackToWeaponPart = Resources.Load(fallBackToWeaponParticlePath) as GameObject;

                            if (fallBackToWeaponPart != null)
                            {
                                player.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().ShowWeaponByID(cardSummoned.ID, cardSummoned.Type);
                            }
                        }
                        else
                        {
                            player.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().UpdateSummonWeapon(cardSummoned.ID, cardSummoned.Type);
                            if (player.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().GetSidearm() != Player.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().defaultSidearm)
                                player.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().showSidearm = false;

                            string fallBackToWeaponParticlePath = GameDB.ins.PFX_partnerFallback;
                            GameObject fallBackToWeaponPart = Resources.Load(fallBackToWeaponParticlePath) as GameObject;

                            if (fallBackToWeaponPart != null)
                            {
                                string weaponBoneName = "WepRoot_R";
                                // When this client is the Opponent record, the effect goes to the
                                // left weapon root.
                                if (Opponent != null && GameSparksManager.Ins.PlayerID == Opponent.ID)
                                    weaponBoneName = "WepRoot_L";

                                var weaponBone = player.AnimationPtr.AnimatorPtr.transform.Find("ManCross_Old/Armature/Root/CharacterBone/WeaponBone/" + weaponBoneName);
                                if (weaponBone != null)
                                {
                                    //We don't want a big particle explosion when the weapon is spawning in "on top" of the worn weapon on the back, instead a more "subtle" explosion.
                                    if (player.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().defaultWeapon.name != player.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().GetWeapon().name)
                                    {
                                        Instantiate(fallBackToWeaponPart, weaponBone, false);
                                    }
                                }
                            }
                        }
                        break;
                    }
                case "attackUp":
                    {
                        yield return new WaitForSeconds(0.7f);

                        // The side is taken from targetID alone, ignoring a summon controller; the
                        // text reads +amount.
                        isPlayer = target.GetString("targetID") == GameSparksManager.Ins.PlayerID;
                        string attUPdmg = target.GetInt("amount").GetValueOrDefault(0).ToString();
                        UIInfoTextManager.ins.ShowText("+" + attUPdmg + " Damage", isPlayer ? UIInfoTextManager.InfoType.PLAYER : UIInfoTextManager.InfoType.OPPONENT, Color.yellow);
                        break;
                    }
                case "attackDown":
                    {
                        yield return new WaitForSeconds(0.7f);

                        isPlayer = target.GetString("targetID") == GameSparksManager.Ins.PlayerID;
                        // Shown negated: amount 2 reads -2 Damage.
                        string attDowndmg = (-(target.GetInt("amount").GetValueOrDefault(0))).ToString();
                        UIInfoTextManager.ins.ShowText(attDowndmg + " Damage", isPlayer ? UIInfoTextManager.InfoType.PLAYER : UIInfoTextManager.InfoType.OPPONENT, Color.yellow);
                        break;
                    }
                // Cast on Player's mage (OpponentAnim for the other side), 0.7 s, trail at x 275
                // or -275, 0.7 s, then the impact.
                case "duplicateDice":
                    {
                        string duplicateDiceSoundPath = GameDB.ins.SFX_removeDiceEffect;
                        string duplicateDiceParticlePath = GameDB.ins.PFX_diceDupTrail;
                        AudioPlayer.ins.PlaySFX(duplicateDiceSoundPath, 0.3f);

                        GameObject duplicateDiceFactory = Resources.Load(duplicateDiceParticlePath) as GameObject;
                        ImpactEffect duplicateDiceImpactFactory = Resources.Load<ImpactEffect>("Prefabs/Actions/DiceDuplicateImpact"); // impact particle

                        if (isPlayer)
                        {
                            GameObject ProjectilePtr = null;

                            GameObject diceDuplicatePart = Resources.Load("Prefabs/Actions/dice_copy_cast") as GameObject;
                            Instantiate(diceDuplicatePart, Player.AnimationPtr.MagePtr.transform, false);

                            yield return new WaitForSeconds(0.7f);

                            if (duplicateDiceFactory != null)
                            {
                                ProjectilePtr = Instantiate(duplicateDiceFactory, transform, false);
                                ProjectilePtr.transform.localPosition = new Vector3(275.0f, -15.0f, -40.0f);

                                yield return new WaitForSeconds(0.70f);

                                ImpactEffect impactEffect = Instantiate(duplicateDiceImpactFactory, ProjectilePtr.transform.parent.transform);
                                impactEffect.TargetPtr = ProjectilePtr.transform;
                                impactEffect.transform.localPosition = ProjectilePtr.transform.localPosition;
                            }
                        }
                        else if (!isPlayer)
                        {
                            GameObject ProjectilePtr = null;

                            GameObject diceDuplicatePart = Resources.Load("Prefabs/Actions/dice_copy_cast") as GameObject;
                            diceDuplicatePart = Instantiate(diceDuplicatePart, Player.AnimationPtr.MagePtr.transform, false);
                            var anim = diceDuplicatePart.GetComponent<Animator>();
                            if (anim)
                                anim.Play("OpponentAnim");

                            yield return new WaitForSeconds(0.7f);

                            if (duplicateDiceFactory != null)
                            {
                                ProjectilePtr = Instantiate(duplicateDiceFactory, transform, false);
                                ProjectilePtr.transform.localPosition = new Vector3(-275.0f, -15.0f, -40.0f);
                                var anim2 = ProjectilePtr.GetComponent<Animator>();
                                if (anim2)
                                    anim2.Play("OpponentAnim");

                                yield return new WaitForSeconds(0.70f);

                                ImpactEffect impactEffect = Instantiate(duplicateDiceImpactFactory, ProjectilePtr.transform.parent.transform);
                                impactEffect.TargetPtr = ProjectilePtr.transform;
                                impactEffect.transform.localPosition = ProjectilePtr.transform.localPosition;
                            }
                        }
                        break;
                    }
                // After the sound and 0.7 s, this client's side waits 0.7 s more, then 0.7 s
                // before the impact, 2.1 s in all. The other side spawns at once and hits after
                // 0.5 s, 1.2 s in all.
                case "reroll":
                    {
                        string rerollSoundPath = GameDB.ins.SFX_removeDiceReroll;
                        string rerollParticlePath = GameDB.ins.PFX_removeDiceRerollTrail;

                        AudioPlayer.ins.PlaySFX(rerollSoundPath, 0.3f);

                        yield return new WaitForSeconds(0.7f);

                        GameObject rerollEffect = Resources.Load(rerollParticlePath) as GameObject;
                        ImpactEffect rerollImpactEffect = Resources.Load<ImpactEffect>("Prefabs/Actions/RemoveDiceArcaneImpact");

                        if (isPlayer)
                        {
                            yield return new WaitForSeconds(0.7f);

                            if (rerollEffect != null)
                            {
                                GameObject ProjectilePtr = null;

                                ProjectilePtr = Instantiate(rerollEffect, transform, false);
                                ProjectilePtr.transform.localPosition = new Vector3(0.0f, -160.0f, 0);

                                yield return new WaitForSeconds(0.70f);

                                ImpactEffect impactEffect = Instantiate(rerollImpactEffect, ProjectilePtr.transform.parent.transform);
                                impactEffect.TargetPtr = ProjectilePtr.transform;
                                impactEffect.transform.localPosition = ProjectilePtr.transform.localPosition;
                            }
                        }
                        else if (!isPlayer)
                        {
                            GameObject ProjectilePtr = null;

                            if (rerollEffect != null)
                            {
                                ProjectilePtr = Instantiate(rerollEffect, transform, false);
                                ProjectilePtr.transform.localPosition = new Vector3(0.0f, -160.0f, 0);
                                var anim2 = ProjectilePtr.GetComponent<Animator>();
                                if (anim2)
                                    anim2.Play("Opponent");

                                yield return new WaitForSeconds(0.50f);

                                ImpactEffect impactEffect = Instantiate(rerollImpactEffect, ProjectilePtr.transform.parent.transform);
                                impactEffect.TargetPtr = ProjectilePtr.transform;
                                impactEffect.transform.localPosition = ProjectilePtr.transform.localPosition;
                            }
                        }

                        break;
                    }
                // After 0.8 s, heals the side named by targetID (clamped by HealPlayer). It then
                // spawns the particlePath effect and both forge effects on that side's model, each
                // removed after 4 s; the forge effects spawn only when both prefabs load.
                case "healPlayer":
                    {
                        yield return new WaitForSeconds(0.80f);
                        
                        bool playerHit = target.GetString("targetID") == GameSparksManager.Ins.PlayerID;

                        Debug.Log("healPlayer: " + playerHit);

                        HealPlayer(playerHit, target.GetInt("amount").GetValueOrDefault(0));

                        AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_cardHeal, 0.3f);

                        GameObject healEffect = null;

                        if (Resources.Load(particlePath) != null)
                        {
                            //Spawn healing effect
                            GameObject prefabObject = Resources.Load(particlePath) as GameObject;

                            if (prefabObject != null)
                            {
                                healEffect = Instantiate(prefabObject, playerHit ? Player.AnimationPtr.AnimatorPtr.transform : Opponent.AnimationPtr.AnimatorPtr.transform);
                                Destroy(healEffect, 4f);
                            }
                        }

                        // Forge effect
                        string forgeParticlePath = GameDB.ins.PFX_cardForge;
                        string forgeBaseRootParticlePath = GameDB.ins.PFX_cardForge_BaseRoot;

                        if (forgeParticlePath != "" || forgeBaseRootParticlePath != "")
                        {
                            GameObject forgeEffect = null;
                            GameObject forgeBaseRootEffect = null;

                            if (Resources.Load(forgeParticlePath) != null || Resources.Load(forgeBaseRootParticlePath) != null)
                            {
                                GameObject prefabObject = Resources.Load(forgeParticlePath) as GameObject;
                                GameObject forgeBaseRootPrefab = Resources.Load(forgeBaseRootParticlePath) as GameObject;

                                if (prefabObject != null && forgeBaseRootPrefab != null)
                                {
                                    forgeEffect = Instantiate(prefabObject, playerHit ? Player.AnimationPtr.AnimatorPtr.transform : Opponent.AnimationPtr.AnimatorPtr.transform);
                                    forgeBaseRootEffect = Instantiate(forgeBaseRootPrefab, playerHit ? Player.AnimationPtr.AnimatorPtr.transform : Opponent.AnimationPtr.AnimatorPtr.transform);

                                    if (forgeEffect != null && forgeBaseRootEffect != null)
                                    {
                                        Destroy(forgeEffect, 4f);
                                        Destroy(forgeBaseRootEffect, 4f);
                                    }
                                }
                            }
                        }

                        break;
                    }
                // After 0.4 s, the particlePath effect goes on the acting side's model and is
                // removed after 4 s.
                case "normakeWings":
                    yield return new WaitForSeconds(0.4f);

                    if (particlePath != "")
                    {
                        GameObject wingsEffect = null;

                        if (Resources.Load(particlePath) != null)
                        {
                            GameObject prefabObject = Resources.Load(particlePath) as GameObject;

                            if (prefabObject != null)
                            {
                                wingsEffect = Instantiate(prefabObject, isPlayer ? Player.AnimationPtr.AnimatorPtr.transform : Opponent.AnimationPtr.AnimatorPtr.transform);
                                Destroy(wingsEffect, 4f);
                            }
                        }
                    }
                    break;
                // After 3 s, the effect goes on the model of the side opposite to isPlayer.
                case "starWyghtBlessingUser":
                    AudioPlayer.ins.PlaySFX(soundPath);

                    yield return new WaitForSeconds(3f);

                    if (Resources.Load(particlePath) != null)
                    {
                        GameObject prefabObject = Resources.Load(particlePath) as GameObject;

                        if (prefabObject != null)
                        {
                            Instantiate(prefabObject, !isPlayer ? Player.AnimationPtr.AnimatorPtr.transform : Opponent.AnimationPtr.AnimatorPtr.transform);
                        }

                        if (!isPlayer)
                        {
                            var anim = prefabObject.GetComponent<Animator>();
                            if (anim)
                                anim.Play("PlayerAnim");
                        }
                        else
                        {
                            var anim = prefabObject.GetComponent<Animator>();
                            if (anim)
                                anim.Play("OpponentAnim");
                        }
                    }
                    break;
                // After 4.5 s, the effect goes on the isPlayer side's model.
                case "starWyghtBlessingTarget":

                    AudioPlayer.ins.PlaySFX(soundPath);

                    yield return new WaitForSeconds(4.5f);

                    if (Resources.Load(particlePath) != null)
                    {
                        GameObject prefabObject = Resources.Load(particlePath) as GameObject;

                        if (prefabObject != null)
                        {
                            Instantiate(prefabObject, isPlayer ? Player.AnimationPtr.AnimatorPtr.transform : Opponent.AnimationPtr.AnimatorPtr.transform);
                        }
                        if (isPlayer)
                        {
                            var anim = prefabObject.GetComponent<Animator>();
                            if (anim)
                                anim.Play("PlayerAnim");
                        }
                        else
                        {
                            var anim = prefabObject.GetComponent<Animator>();
                            if (anim)
                                anim.Play("OpponentAnim");
                        }
                    }
                    break;
                // The casting effect is placed on Player's mage for either side.
                case "dartingSwallowCaster":

                    if (isPlayer)
                    {
                        string summonSoundPath = GameDB.ins.SFX_castDartingSwallow;

                        AudioPlayer.ins.PlaySFX(summonSoundPath, 0.3f);

                        GameObject summonCasting = Resources.Load("Prefabs/Actions/summon_casting_manfolding_new_variant") as GameObject;
                        Instantiate(summonCasting, Player.AnimationPtr.MagePtr.transform, false);
                    }
                    else if (!isPlayer)
                    {
                        string summonSoundPath = GameDB.ins.SFX_castDartingSwallow;

                        AudioPlayer.ins.PlaySFX(summonSoundPath, 0.3f);

                        GameObject summonCasting = Resources.Load("Prefabs/Actions/summon_casting_manfolding_new_variant") as GameObject;
                        Instantiate(summonCasting, Player.AnimationPtr.MagePtr.transform, false);
                        var anim = summonCasting.GetComponent<Animator>();
                        if (anim)
                            anim.Play("OpponentAnim");
                    }
                    break;
                // 0.75 s, then the sound, 0.10 s, the trail at (0, -160), 0.05 s and the impact:
                // about 0.9 s in all. The other side uses the Opponent state.
                case "dartingSwallowTarget":

                    if (isPlayer)
                    {
                        yield return new WaitForSeconds(0.75f);

                        string summonSoundPath = GameDB.ins.SFX_dartingSwallow;

                        AudioPlayer.ins.PlaySFX(summonSoundPath, 0.3f);

                        GameObject summonEffect = Resources.Load("Prefabs/Actions/darting_actual_particles") as GameObject;
                        ImpactEffect dartingImpactEffect = Resources.Load<ImpactEffect>("Prefabs/Actions/DartingSwallowImpact");

                        yield return new WaitForSeconds(0.10f);

                        summonEffect = Instantiate(summonEffect, transform, false);
                        summonEffect.transform.localPosition = new Vector3(0.0f, -160.0f, 0);

                        yield return new WaitForSeconds(0.050f);

                        ImpactEffect impactEffect = Instantiate(dartingImpactEffect, summonEffect.transform.parent.transform);
                        impactEffect.TargetPtr = summonEffect.transform;
                        impactEffect.transform.localPosition = summonEffect.transform.localPosition;
                    }
                    else if (!isPlayer)
                    {
                        yield return new WaitForSeconds(0.75f);

                        string summonSoundPath = GameDB.ins.SFX_dartingSwallow;

                        AudioPlayer.ins.PlaySFX(summonSoundPath, 0.3f);

                        GameObject summonEffect = Resources.Load("Prefabs/Actions/darting_actual_particles") as GameObject;
                        ImpactEffect dartingImpactEffect = Resources.Load<ImpactEffect>("Prefabs/Actions/DartingSwallowImpact");

                        yield return new WaitForSeconds(0.10f);

                        summonEffect = Instantiate(summonEffect, transform, false);
                        summonEffect.transform.localPosition = new Vector3(0.0f, -160.0f, 0);
                        var anim2 = summonEffect.GetComponent<Animator>();
                        if (anim2)
                            anim2.Play("Opponent");

                        yield return new WaitForSeconds(0.050f);

                        ImpactEffect impactEffect = Instantiate(dartingImpactEffect, summonEffect.transform.parent.transform);
                        impactEffect.TargetPtr = summonEffect.transform;
                        impactEffect.transform.localPosition = summonEffect.transform.localPosition;
                    }
                    break;
            }
        }

        tempData = null;
        cardPlayed = null;
        targets = null;

        // Standing summon effects run after every played card, once per recorded summon, in list
        // order.
        Debug.Log("Playing summon animations");
        foreach (var summonObject in this.Summons)
        {
            if (summonObject == null)
            {
                continue;
            }

            // Each summon's side follows its controller.
            isPlayer = summonObject.ControllerID == GameSparksManager.Ins.PlayerID;

            if (summonObject.CardIDs.Contains("2WHqEqKQdfZm")) // Causality Assessment
            {
                // Damages the controlling side by a tenth of Player.MaxHealth, truncated: 45 max
                // health gives 4.
                DamagePlayer(isPlayer, (int)(Player.MaxHealth * 0.1f));
            }

            if (summonObject.CardIDs.Contains("szdbBhd2HmRe")) // Partner's Resolve
            {
                GameObject PartnersResolveSummon = Resources.Load("Prefabs/Status/GameObject_PartnersResolve") as GameObject;

                if (PartnersResolveSummon != null)
                {
                    // The status goes on the health bar of the side that does not control the
                    // summon.
                    Instantiate(PartnersResolveSummon, !isPlayer ? Player.AnimationPtr.MagePtr.transform.Find("HealthBar") : Opponent.AnimationPtr.MagePtr.transform.Find("HealthBar"), false);
                }
            }

            if (summonObject.CardIDs.Contains("zUFCfrDM0jpU")) // No Respite
            {
                string noRespiteSoundPath = GameDB.ins.SFX_removeDice;
                string noRespiteStatusPath = GameDB.ins.PFX_statusNoRespite;
                AudioPlayer.ins.PlaySFX(noRespiteSoundPath);

                yield return new WaitForSeconds(0.65f);

                GameObject noRespiteStatus = Resources.Load(noRespiteStatusPath) as GameObject;

                if (noRespiteStatus != null)
                {
                    GameObject crushOrb = Resources.Load("Prefabs/Cards/RemoveDiceTrail2") as GameObject;
                    ImpactEffect removeDiceImpact = Resources.Load<ImpactEffect>("Prefabs/Cards/RemoveDiceImpact");

                    GameObject removeDiceTrail = Instantiate(crushOrb, transform, false);

                    ImpactEffect impactEffect = Instantiate(removeDiceImpact, removeDiceTrail.transform.parent.transform);
                    impactEffect.TargetPtr = removeDiceTrail.transform;
                    impactEffect.transform.localPosition = removeDiceTrail.transform.localPosition;

                    yield return new WaitForSeconds(0.25f);

                    Instantiate(noRespiteStatus, !isPlayer ? Player.AnimationPtr.MagePtr.transform.Find("HealthBar") : Opponent.AnimationPtr.MagePtr.transform.Find("HealthBar"), false);
                }
            }

            if (summonObject.CardIDs.Contains("m1rlf5VtO3lz")) // Wicked Loyalty
            {
                string wickedLoyaltySoundPath = GameDB.ins.SFX_removeDice;
                string wickedLoyaltyStatusPath = GameDB.ins.PFX_statusRevive;

                AudioPlayer.ins.PlaySFX(wickedLoyaltySoundPath);
                yield return new WaitForSeconds(0.25f);

                GameObject wickedLoyaltyStatus = Resources.Load(wickedLoyaltyStatusPath) as GameObject;

                if (wickedLoyaltyStatus != null)
                {
                    GameObject crushOrb = Resources.Load("Prefabs/Cards/RemoveDiceTrail2") as GameObject;
                    ImpactEffect removeDiceImpact = Resources.Load<ImpactEffect>("Prefabs/Cards/RemoveDiceImpact");

                    GameObject removeDiceTrail = Instantiate(crushOrb, transform, false);

                    ImpactEffect impactEffect = Instantiate(removeDiceImpact, removeDiceTrail.transform.parent.transform);
                    impactEffect.TargetPtr = removeDiceTrail.transform;
                    impactEffect.transform.localPosition = removeDiceTrail.transform.localPosition;

                    yield return new WaitForSeconds(0.25f);

                    Instantiate(wickedLoyaltyStatus, !isPlayer ? Player.AnimationPtr.MagePtr.transform.Find("HealthBar") : Opponent.AnimationPtr.MagePtr.transform.Find("HealthBar"), false);
                }
            }

            if (summonObject.CardIDs.Contains("u3eaRJyRfbmy")) // Spare Strength
            {
                string sparStrengthSoundPath = GameDB.ins.SFX_removeDice;

                AudioPlayer.ins.PlaySFX(sparStrengthSoundPath);
                yield return new WaitForSeconds(0.25f);
            }
        }
        // Set after any played card, not only after a draw.
        drawnFirstHand = true;
    }

    /// <summary>
    /// Plays a card by its hand RefID.
    /// </summary>
    public void PlayCard(CardData card)
    {
        PlayCard(card.RefID);
    }

    /// <summary>
    /// Plays a hand card by RefID during this player's turn, with mana checked locally. A card with
    /// one of the listed actions marked RequiresAction switches to dice picking and sends PlayCard
    /// with the chosen die's RefID. Any other card sends an empty metaData at once. Hand and mana
    /// change only when the server answers with tempData.
    /// </summary>
    public void PlayCard(int refID)
    {
        if (!IsItMyTurn || !Player.CanAct)
            return;

        var data = new JSONObject();
        data.Add(GameSparksManager.Ins.AddRequestData("refID", refID));

        // refID has to be in the hand, since card is used without a null check below.
        var card = hand.Find(c => c.RefID == refID);
        var serverCard = AllCards.Find(c => c.CardID == card.CardID);

        // Example: a cost of 3 with 2 mana returns before any request is sent.
        if (Player.CurMana < card.Mana)
        {
            return;
        }

        // Action names that make the card ask for a die. RequiresAction is true for catalog
        // actions without a condition.
        var list = new List<string> { "duplicateDice", "destroyDice", "reroll", "reroll_all", "rerollMax" };

        bool needsAction = false;
        foreach (string action in list)
        {
            var tempAction = serverCard.Actions.Find(c => c.Name == action);
            if (tempAction != null && tempAction.RequiresAction)
            {
                needsAction = true;
                break;
            }
        }

        if (needsAction)
        {
            // Clicks on objects without DiceAnimation are ignored, and dice picking stays active.
            CardHandManager.ins.SwitchControlType(CardHandManager.ControlTypes.DICE, (go) =>
            {
                DiceAnimation da = go.GetComponent<DiceAnimation>();
                if (da == null)
                    return;

                DiceData diceData = Player.Rolls.Find(d => d.RefID == da.Data.RefID);
                // TEMP dice cannot be chosen; picking stays active for another click.
                if (diceData.Type == DiceData.DiceTypes.TEMP)
                    return;

                var metaData = new GSRequestData();
                metaData.AddNumber("diceRefID", da.Data.RefID);
                data.Add(GameSparksManager.Ins.AddRequestData("metaData", metaData));

                CardHandManager.ins.SwitchControlType(CardHandManager.ControlTypes.CARDS, null);
                TextActionInfo.enabled = false;
                // Control goes back to cards before the request goes out, so further clicks target
                // cards again.
                GameSparksManager.Ins.SendLogChallengeEvent("PlayCard", CurrentChallengeID, data, response =>
                {
                    if (response.ScriptData != null)
                    {
                        var tempData = response.ScriptData.GetGSData("tempData");
                        if (tempData != null)
                        {
                            var cardPlayed = tempData.GetGSData("cardPlayed");
                            // Hand and mana change only once the server answers with tempData, so
                            // a rejected play leaves the hand as it was. The lowered mana holds
                            // until the next playerStats overwrites it; a card that its PlayedCard
                            // message already took out of the hand is not charged again.
                            bool inHand = hand.Remove(hand.Find(c => c.RefID == cardPlayed.GetInt("refID").GetValueOrDefault(0)));
                            UpdateHand();
                            if (inHand)
                                Player.CurMana -= card.Mana;

                            if (OnPlayerStatsUpdated != null)
                            {
                                OnPlayerStatsUpdated();
                            }

                            var tempHand = response.ScriptData.GetGSDataList("tempHand");
                            if (tempHand != null) {
                                UpdateCards(tempHand);
                            }
                        }
                    }
                });
                // Cleared right after sending, before the answer arrives.
                OnChoseDice = null;
            });
            // While a die is being picked, card buttons are off and the action prompt shows; the
            // pick callback hides the prompt.
            ToggleCardUse(false);
            TextActionInfo.enabled = true;
        }
        else
        {
            // An empty metaData is still sent for cards that need no die.
            var metaData = new GSRequestData();
            data.Add(GameSparksManager.Ins.AddRequestData("metaData", metaData));

            GameSparksManager.Ins.SendLogChallengeEvent("PlayCard", CurrentChallengeID, data, response =>
            {
                if (response.ScriptData != null)
                {
                    var tempData = response.ScriptData.GetGSData("tempData");
                    if (tempData != null)
                    {
                        var cardPlayed = tempData.GetGSData("cardPlayed");
                        bool inHand = hand.Remove(hand.Find(c => c.RefID == cardPlayed.GetInt("refID").GetValueOrDefault(0)));
                        UpdateHand();
                        if (inHand)
                            Player.CurMana -= card.Mana;

                        if (OnPlayerStatsUpdated != null)
                        {
                            OnPlayerStatsUpdated();
                        }

                        var tempHand = response.ScriptData.GetGSDataList("tempHand");
                        if (tempHand != null) {
                            UpdateCards(tempHand);
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Enables each card button whose cost fits current mana: with 3 mana, a 3-cost card is enabled
    /// and a 4-cost card is not.
    /// </summary>
    private void CheckManaCost()
    {
        foreach (UICard tempCard in tempCards)
        {
            var btn = tempCard.GetComponent<Button>();
            btn.interactable = Player.CurMana >= tempCard.Card.Mana;
        }
    }

    /// <summary>
    /// Rebuilds the catalog from the GetAllCards answer, then requests the inventory, whose handler
    /// unlocks the menu. Each card keeps its action data, and a playDice action also expands into
    /// amount dice (1 if missing) of its size. mana is read with .Value, so a card entry without
    /// mana throws here.
    /// </summary>
    private void UpdateAllCardsList(LogEventResponse response)
    {
        AllCards.Clear();

        var cardJSON = response.ScriptData.GetGSDataList("cards");
        var equipmentJSON = response.ScriptData.GetGSDataList("equipment");

        UILoading.ins.Show(); //Just to reset the timer

        foreach (GSData js in cardJSON)
        {
            var cd = new CardData()
            {
                CanBeAquired = js.GetBoolean("canBeAquired").GetValueOrDefault(true),
                CardID = js.GetString("cardID"),
                Name = js.GetString("name"),
                Rarity = js.GetInt("rarity").GetValueOrDefault(0),
                Type = js.GetString("type"),
                Dice = new List<DiceData>(),
                RefID = js.GetInt("refID").GetValueOrDefault(-1),
                Mana = js.GetInt("mana").Value,
                Info = js.GetString("info"),
                PortraitBGName = js.GetString("portraitBG"),
                PortraitFGName = js.GetString("portraitFG")
            };

            foreach (GSData jd in js.GetGSDataList("actions"))
            {
                // RequiresAction is true when the action has no condition; PlayCard uses it to
                // decide on dice picking.
                var action = new CardData.Action()
                {
                    Data = jd,
                    RequiresAction = jd.GetGSData("condition") == null
                };

                cd.Actions.Add(action);

                if (jd.GetString("method") == "playDice")
                {
                    // Example: amount 3 adds three DiceData of the given size to the card.
                    int amount = jd.GetInt("amount").GetValueOrDefault(1);
                    for (int i = 0; i < amount; i++)
                    {
                        var d = new DiceData
                        {
                            Size = (DiceData.DiceSizes)jd.GetInt("size").GetValueOrDefault(0)
                        };
                        cd.Dice.Add(d);
                    }
                }
            }

            AllCards.Add(cd);
        }
        foreach (GSData js in equipmentJSON)
        {
            var ed = new EquipmentData()
            {
                ID = js.GetString("id"),
                Info = js.GetString("info"),
                Name = js.GetString("name"),
                SetID = js.GetString("setID"),
                Type = Helper.ConvertStringToEnum<EquipmentData.EquipmentTypes>(js.GetString("type")),
            };

            // The bound of 1 reads tier_0 only, so each equipment gets one Cards entry.
            for (int i = 0; i < 1; i++)
            {
                //Go through the tiers
                string currentTier = "tier_" + i;
                var cards = js.GetGSData("cards").GetGSDataList(currentTier);
                var cardGroups = new List<EquipmentData.CardGroup>();
                foreach (GSData cardInfo in cards)
                {
                    var cardGroup = new EquipmentData.CardGroup()
                    {
                        CardID = cardInfo.GetString("cardID"),
                        Amount = cardInfo.GetInt("amount").GetValueOrDefault(0)
                    };
                    cardGroups.Add(cardGroup);
                }
                ed.Cards.Add(currentTier, cardGroups);
            }

            AllEquipment.Add(ed);
        }

        // Chained here so the inventory is read after both catalogs are filled.
        GameSparksManager.Ins.GetInventory(GetInventory);
    }

    /// <summary>
    /// Requests a draw once per hand; it is skipped if drawnInitialHand is set or the server says
    /// this player already pulled. The answer replaces the hand, marks it drawn, plays the draw
    /// sound and opens the discard selector when requiresDiscard is true.
    /// </summary>
    private void DrawCards(int amount, bool skipTurn = false)
    {
        if (drawnInitialHand || Player.HasPulled)
            return;

        var data = new JSONObject();
        data.Add(GameSparksManager.Ins.AddRequestData("amount", amount));
        // skipTurn goes as the lowercase string "true" or "false".
        data.Add(GameSparksManager.Ins.AddRequestData("skipTurn", skipTurn.ToString().ToLower()));

        GameSparksManager.Ins.SendLogChallengeEvent("DrawCard", CurrentChallengeID, data, response =>
        {
            var tempHand = response.ScriptData.GetGSDataList("tempHand");
            UpdateCards(tempHand);
            drawnInitialHand = true;
            drawnFirstHand = true;
            AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_drawCard);
            if (response.ScriptData.ContainsKey("requiresDiscard"))
            {
                if (response.ScriptData.GetBoolean("requiresDiscard").GetValueOrDefault(false))
                {
                    UICardSelector.ins.SetData("Discard cards", true);
                    PanelManager.ins.ShowPanelKeepOthers(UICardSelector.ins.GetComponent<Panel>());
                }
            }
        });
    }

    /// <summary>
    /// Replaces the whole hand with the server's list, then notifies OnHandUpdated.
    /// </summary>
    private void UpdateCards(List<GSData> tempHand)
    {
        //Spawn cards based on hand
        hand.Clear();
        foreach (GSData card in tempHand)
        {
            // Each entry starts from the catalog card with the same cardID, passed through
            // Helper.DeepCopy. It then gets Level 1 and the server's refID (-1 when absent).
            var
                newCard = Helper.DeepCopy(AllCards.Find(c => c.CardID == card.GetString("cardID")));
            newCard.Level = 1;
            newCard.RefID = card.GetInt("refID").GetValueOrDefault(-1);
            hand.Add(newCard);
        }
        UpdateHand();
    }

    /// <summary>
    /// Re-reads the inventory; GetInventory then unlocks the menu and raises OnInventoryUpdated.
    /// </summary>
    public void RefreshInventory()
    {
        GameSparksManager.Ins.GetInventory(GetInventory);
    }

    /// <summary>
    /// Sets every card button at once, ignoring mana; CheckManaCost is the mana-aware variant.
    /// </summary>
    public void ToggleCardUse(bool canUse)
    {
        foreach (UICard tempCard in tempCards)
        {
            Button tempButton = tempCard.GetComponent<Button>();
            tempButton.interactable = canUse;
        }
    }

    /// <summary>
    /// Sets up a new match; once CurrentChallengeID is set, further start messages are ignored
    /// until the scene reloads. It sends start events, copies stats, shows a random arena, and
    /// applies both players' eyes and skin and the opponent's equipment. It then switches to battle
    /// music and starts the versus banner, which in turn starts the message queue.
    /// </summary>
    private void HandleChallengeStartedResponse(GSMessage message)
    {
        //Already started another game
        if (!string.IsNullOrEmpty(CurrentChallengeID))
        {
            return;
        }

        // A match was found, so a late not-found message no longer starts an AI search.
        GameSparksManager.Ins.OnMatchNotFound -= HandleMatchNotFound;

        if (!GameDB.ins.TutorialActive)
        {
            AdjustManager.SendEvent("bj7sv4", string.Empty);

            //First battle ever
            if (PlayerPrefs.GetInt(GameSparksManager.Ins.PlayerID + "_firstBattle", 0) == 0)
            {
                AdjustManager.SendEvent("vs7nh8", string.Empty);
                // Stored per player ID, so the first-battle event is sent once for each account on
                // this device.
                PlayerPrefs.SetInt(GameSparksManager.Ins.PlayerID + "_firstBattle", 1);
            }
        }

        UpdatePlayerStats(message.BaseData.GetGSData("challenge").GetGSData("scriptData"));

        UILoading.ins.Hide();
        MenuBG.SetActive(false);

        var challenge = message.BaseData.GetGSData("challenge");
        // From here on, ProcessActionQueue accepts this challenge's messages and HandleGameOver
        // matches against it.
        CurrentChallengeID = challenge.GetString("challengeId");
        if (Application.isEditor)
        {
            // Editor only; Substring needs an ID of at least five characters.
            TextChallengeID.text = "ChallengeID: " + CurrentChallengeID.Substring(CurrentChallengeID.Length - 5);
        }
        else
        {
            TextChallengeID.enabled = false;
        }

        var isAIGameServer = challenge.GetGSData("scriptData").GetBoolean("isAIGame");
        // A running tutorial counts as an AI match for this event.
        if ((isAIGameServer != null && isAIGameServer.Value) || Tutorial.ins.IsRunning)
        {
            AdjustManager.SendEvent("1c0epu", "Player Matched With AI");
        }
        else
        {
            AdjustManager.SendEvent("k6lz3y", "Player Matched With Player");
        }

        timePerTurn = challenge.GetGSData("scriptData").GetInt("timePerTurn").GetValueOrDefault(0);
        UITimer.ins.SetMaxTime(timePerTurn);

        if (OnPlayerStatsUpdated != null)
        {
            OnPlayerStatsUpdated();
        }

        Levels.ForEach(g => g.SetActive(false));
        // Random.Range with ints excludes the upper bound, giving 0 to Count - 1, so Levels needs
        // at least one entry.
        int rand = UnityEngine.Random.Range(0, Levels.Count);
        Levels[rand].SetActive(true);

        GameField.SetActive(true);

        var playerBodies = message.ScriptData.GetGSData("playerBodyData");
        if (playerBodies != null)
        {
            JSONObject playerBodiesData = new JSONObject(playerBodies.JSON);
            if (playerBodiesData != null)
            {
                foreach (string key in playerBodiesData.keys)
                {
                    if (key == GameSparksManager.Ins.PlayerID)
                    {
                        Player.EyeID = playerBodies.GetGSData(key).GetInt("eyeID").GetValueOrDefault(0);
                        Player.SkinID = playerBodies.GetGSData(key).GetInt("skinID").GetValueOrDefault(0);

                        //Update locally
                        var setup = Player.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>();
                        setup.UpdateEyes(Player.EyeID);
                        setup.UpdateSkin(Player.SkinID);
                    }
                    else
                    {
                        // Missing opponent looks default to 2; this client's default to 0.
                        Opponent.EyeID = playerBodies.GetGSData(key).GetInt("eyeID").GetValueOrDefault(2);
                        Opponent.SkinID = playerBodies.GetGSData(key).GetInt("skinID").GetValueOrDefault(2);

                        //Update locally
                        var setup = Opponent.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>();
                        setup.UpdateEyes(Opponent.EyeID);
                        setup.UpdateSkin(Opponent.SkinID);
                    }
                }
            }
        }

        var playerEquipment = message.ScriptData.GetGSData("playerEquipment");      //Need to make sure the opponent has their stuff.
        if (playerEquipment != null)
        {
            JSONObject playerEquipmentData = new JSONObject(playerEquipment.JSON);
            if (playerEquipmentData != null)
            {
                foreach (string key in playerEquipmentData.keys)
                {
                    if (key != GameSparksManager.Ins.PlayerID)
                    {
                        // The opponent model is reset to the default outfit before each key's
                        // items are applied.
                        Opponent.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().SetDefaultOutfit();
                        List<string> items = playerEquipment.GetStringList(key);
                        foreach (string id in items)
                        {
                            EquipmentData equipData = AllEquipment.Find(e => e.ID == id);
                            if (equipData != null)
                            {
                                // An exception from one item is swallowed, and the remaining items
                                // still apply.
                                try
                                {
                                    if (equipData.Type == EquipmentData.EquipmentTypes.PET)
                                    {
                                        Opponent.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().UpdatePet(equipData.SetID);
                                    }
                                    else
                                    {
                                        // An empty SetID falls back to set_1.
                                        EquipmentAssets assets = EquipmentDataManager.ins.GetAssets(string.IsNullOrEmpty(equipData.SetID) ? "set_1" : equipData.SetID, equipData.Type);
                                        if (assets != null)
                                        {
                                            Opponent.AnimationPtr.AnimatorPtr.GetComponent<MageSetup>().UpdatePlayer(assets);
                                        }
                                    }
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        TriggerInventoryUpdate();

        PanelManager.ins.ShowPanel("[Panel] Info");

        AudioPlayer.ins.SetMusic(GameDB.ins.MusicBattle);

        // Runs only when this client moves first: the turn marker is set, and cards are enabled
        // only in the draw part.
        if (challenge.GetString("nextPlayer") == GameSparksManager.Ins.PlayerID)
        {
            TextMyTurn.text = TurnString();
            if (challenge.GetGSData("scriptData").GetString("currentTurnPart") != "init")
            {
                if (challenge.GetGSData("scriptData").GetString("currentTurnPart") == "draw")
                {
                    ToggleCardUse(true);
                }
            }
        }

        StartCoroutine(DisplayVersusBanner());
    }

    /// <summary>
    /// Covers the field with the blackout and versus banner for 2.5 s, fades the blackout over 0.25
    /// s, then starts ProcessActionQueue. Turn messages that arrived earlier wait in actionQueue
    /// until then. Input then reopens, the match counts as running, and the back button now asks to
    /// withdraw.
    /// </summary>
    private IEnumerator DisplayVersusBanner()
    {
        ManaBar.SetActive(false);

        BlackoutImage.gameObject.SetActive(true);
        BlackoutImage.blocksRaycasts = true;

        VersusBannerPtr.gameObject.SetActive(true);
        VersusBannerPtr.UpdateData();

        yield return new WaitForSeconds(2.5f);

        LeanTween.alphaCanvas(BlackoutImage.GetComponent<CanvasGroup>(), 0f, 0.25f);
        BlackoutImage.blocksRaycasts = false;

        StartCoroutine(ProcessActionQueue());

        ManaBar.SetActive(true);

        isChallengeRunning = true;
        AndroidInputHandler.onInputBack += TriggerWithdraw;
    }

    /// <summary>
    /// Sends TurnInitialize and ignores the answer.
    /// </summary>
    private void TurnInitializeRequest()
    {
        GameSparksManager.Ins.SendLogChallengeEvent("TurnInitialize", CurrentChallengeID, null, response =>
        {
        });
    }

    /// <summary>
    /// Passes the hand list to OnHandUpdated listeners.
    /// </summary>
    public void UpdateHand()
    {
        if (OnHandUpdated != null)
        {
            OnHandUpdated(hand);
        }
    }

    /// <summary>
    /// Parses a card list from a raw JSON answer and appends it to AllCards without clearing it. It
    /// reads a level, but no actions or dice.
    /// </summary>
    private void GetAllCardsResponse(LogEventResponse response)
    {
        JSONObject jData = JSONObject.Create(response.ScriptData.JSON);

        foreach (JSONObject jCard in jData["cards"].list)
        {
            var cd = new CardData()
            {
                CardID = jCard.GetField("cardID").str,
                Name = jCard.GetField("name").str,
                Rarity = (int)jCard.GetField("rarity").n,
                Type = jCard.GetField("type").str,
                Mana = (int)jCard.GetField("mana").n,
                Info = jCard.GetField("info").str,
                Level = (int)jCard.GetField("level").n
            };
            AllCards.Add(cd);
        }
    }

    /// <summary>
    /// Reads the inventory answer. It clears cards, deck and equipment, then refills the equipment
    /// with defaults of tier 0, level 1 and not equipped. Finally it unlocks the menu, refreshes
    /// the NEW tag, hides the loading screen and raises OnInventoryUpdated.
    /// </summary>
    public void GetInventory(LogEventResponse response)
    {
        JSONObject jData = JSONObject.Create(response.ScriptData.GetGSData("inventory").JSON);

        Inventory.Cards.Clear();
        Inventory.CurrentDeck.Clear();
        Inventory.Equipment.Clear();

        foreach (JSONObject equipment in jData["equipment"].list)
        {
            var e = new InventoryData.EquipmentEntry()
            {
                id = equipment.GetField("id").str,
                tier = equipment.HasField("tier") ? (int)equipment.GetField("tier").n : 0,
                level = equipment.HasField("level") ? (int)equipment.GetField("level").n : 1,
                isEquipped = equipment.HasField("isEquipped") ? equipment.GetField("isEquipped").b : false,
                refID = (int)equipment.GetField("refID").n
            };
            Inventory.Equipment.Add(e);
        }

        //Re-enable battle button
        foreach (Button button in MenuButtons)
        {
            if (button != null)
            {
                button.interactable = true;
            }
        }

        CheckNewTag();
        UILoading.ins.Hide();

        if (OnInventoryUpdated != null)
        {
            OnInventoryUpdated();
        }
    }

    /// <summary>
    /// Copies this player's eyes and skin to the menu model before raising OnInventoryUpdated, so
    /// listeners see the current look.
    /// </summary>
    public void TriggerInventoryUpdate() {
        if (MenuMageSetup != null) {
            MenuMageSetup.EyeID = Player.EyeID;
            MenuMageSetup.SkinID = Player.SkinID;
        }

        if (OnInventoryUpdated != null)
        {
            OnInventoryUpdated();
        }
    }

    /// <summary>
    /// Asks the server for a ranked match and locks the menu; isAIGame is recorded only when the
    /// request answers. If no match is found, HandleMatchNotFound retries as an AI game.
    /// </summary>
    public void FindMatch(bool isAIGame)
    {
        GameSparksManager.Ins.OnMatchNotFound += HandleMatchNotFound;

        if (Application.isEditor && ForceAIGame)
        {
            isAIGame = true;
        }
        var data = new JSONObject();
        data.Add(GameSparksManager.Ins.AddRequestData("matchShortCode", "matchRanked"));
        data.Add(GameSparksManager.Ins.AddRequestData("isAIGame", isAIGame));

        UILoading.ins.Show(0f, UILoading.LoadingScreenTypes.LOOKING_FOR_MATCH);
        GameSparksManager.Ins.SendLogEvent("FindMatch", data, response => {
            // Stored only on answer; ShowEndScreen reads it for its AI events.
            this.isAIGame = isAIGame;
        });

        MenuButtons.ForEach(b => b.interactable = false);
    }

    /// <summary>
    /// A failed search is retried as an AI match. FindMatch subscribes again, so another not-found
    /// repeats the AI request.
    /// </summary>
    private void HandleMatchNotFound(GSMessage message)
    {
        GameSparksManager.Ins.OnMatchNotFound -= HandleMatchNotFound;
        FindMatch(true);
    }

    /// <summary>
    /// Prepares the end of the match, for the current challenge only, though the back button is
    /// detached first even for other challenges. The end sequence waits in onCheckGameOver until
    /// DamagePlayer sees zero health, so the final hit plays first. gaveUp or forceCheck runs it at
    /// once instead.
    /// </summary>
    private void HandleGameOver(bool won, GSMessage message)
    {
        AndroidInputHandler.onInputBack -= TriggerWithdraw;
        if (string.IsNullOrEmpty(CurrentChallengeID) || CurrentChallengeID != message.BaseData.GetGSData("challenge").GetString("challengeId"))
            return;
       
        if (!GameDB.ins.TutorialActive)
        {
            AdjustManager.SendEvent("qgoxqy", string.Empty);
        }

        onCheckGameOver += () =>
        {
            onCheckGameOver = null;
            // Stops the message queue and every running effect, then starts the end screen afresh.
            StopAllCoroutines();
            Player.CanAct = false;
            IsItMyTurn = false;
            CardHandManager.ins.gameObject.SetActive(false);

            if (Tutorial.ins.IsRunning)
            {
                AdjustManager.SendEvent("6rv16v", "Tutorial Battle Finished");
            }

            StartCoroutine(ShowEndScreen(won, message));
        };

        bool gaveUp = message.BaseData.GetGSData("challenge").GetGSData("scriptData").GetBoolean("gaveUp").GetValueOrDefault(false);
        bool forceCheck = message.BaseData.GetGSData("challenge").GetGSData("scriptData").GetBoolean("forceCheck").GetValueOrDefault(false);
        if (gaveUp || forceCheck)
        {
            onCheckGameOver();
        }
    }

    /// <summary>
    /// Plays the victory and defeat poses and records the battle counters. It then covers the
    /// field, plays the banner's result for 3 s and opens the reward screen with the server's
    /// rewards. When the reward queue finishes, a give-up returns through QuitGame and any other
    /// ending goes to the item game.
    /// </summary>
    private IEnumerator ShowEndScreen(bool won, GSMessage message)
    {
        bool gaveUp = message.BaseData.GetGSData("challenge").GetGSData("scriptData").GetBoolean("gaveUp").GetValueOrDefault(false);
        isChallengeRunning = false;

        if (!won)
        {
            Player.AnimationPtr.MagePtr.Play("defeat");
            Player.AnimationPtr.PlayAnimation("island_defeat");
            Opponent.AnimationPtr.MagePtr.Play("victory");

            if (isAIGame)
                AdjustManager.SendEvent("ybsbbi", "Player lost vs AI");
        }
        else
        {
            Opponent.AnimationPtr.MagePtr.Play("defeat");
            Opponent.AnimationPtr.PlayAnimation("island_defeat");
            Player.AnimationPtr.MagePtr.Play("victory");

            if (isAIGame)
                AdjustManager.SendEvent("3dexpb", "Player won vs AI");
        }

        // A give-up skips the 1.2 s pause.
        if (!gaveUp)
            yield return new WaitForSeconds(1.2f);

        // Example: a stored count of 2 becomes 3, so the next InitiateGame can show the rating
        // prompt after a win.
        PlayerPrefs.SetInt(GameSparksManager.Ins.PlayerID + "_numOfBattles", PlayerPrefs.GetInt(GameSparksManager.Ins.PlayerID + "_numOfBattles", 0) + 1);
        PlayerPrefs.SetInt(GameSparksManager.Ins.PlayerID + "_wonLastFight", won == true ? 1 : 0);

        DiceManager.ins.gameObject.SetActive(false);
        ManaBar.SetActive(false);

        BlackoutImage.gameObject.SetActive(true);
        BlackoutImage.blocksRaycasts = true;
        BlackoutImage.GetComponent<CanvasGroup>().alpha = 1f;

        VersusBannerPtr.gameObject.SetActive(true);
        VersusBannerPtr.PlayWonAnimation(won);

        yield return new WaitForSeconds(3f);

        MainMenuTop.SetActive(false);
        RewardScreen.SetActive(true);

        if (message.ScriptData != null)
        {
            // Each reward's amount defaults to 1 when missing.
            var rewards = message.ScriptData.GetGSDataList("rewards");
            if (rewards != null)
            {
                foreach (GSData c in rewards)
                {
                    var r = new RewardData()
                    {
                        Amount = c.GetInt("amount").GetValueOrDefault(1),
                        Type = Helper.ConvertStringToEnum<RewardData.RewardTypes>(c.GetString("type")),
                        Meta = c.GetGSData("meta")
                    };
                    UIRewardPanel.ins.QueueReward(r);
                }
            }
        }

        PanelManager.ins.ShowPanel("[Panel] Main");
        PanelManager.ins.GetPanel("[Panel] Info").gameObject.SetActive(false);
        GameField.SetActive(false);
        UIRewardPanel.ins.gameObject.SetActive(true);

        //Adjust the win/lose screen for our victory reward timer.
        BarXP.transform.localPosition += new Vector3(39f, -308f);
        // The shift is relative; the scene reload in QuitGame puts both bars back where they
        // started.
        BarRP.transform.localPosition += new Vector3(39f, -308f);

        if (gaveUp)
        {
            UIRewardPanel.ins.OnFinishedQueue += QuitGame;
        }
        else
        {
            UIRewardPanel.ins.OnFinishedQueue += DisplayItemGame;
        }

        UIRewardPanel.ins.DisplayRewards(won, false, won ? 2 : 1);
    }

    /// <summary>
    /// Leaves the reward screen for the item game; finishing the item game reloads the scene
    /// through QuitGame.
    /// </summary>
    public void DisplayItemGame()
    {
        UIRewardPanel.ins.OnFinishedQueue -= DisplayItemGame;
        UIItemGame.OnGameCompleted += (item) =>
        {
            QuitGame();
        };
        UIRewardPanel.ins.gameObject.SetActive(false);
        PanelManager.ins.ShowPanel("[Panel] ItemGame");
    }

    /// <summary>
    /// Sends the whole Inventory as deck. An inventory with no equipment is not sent, and the
    /// answer is ignored.
    /// </summary>
    public void SaveInventory()
    {
        if (Inventory.Equipment.Count == 0) //Prevent empty updates
            return;

        GSRequestData item_data = new GSRequestData(GSDataHelpers.ObjectToGSData(Inventory));


        JSONObject la_Data = new JSONObject();
        la_Data.Add(GameSparksManager.Ins.AddRequestData("deck", item_data));
        GameSparksManager.Ins.SendLogEvent("SaveInventory", la_Data, response =>
        {

        });
    }

    /// <summary>
    /// Besides returning the marker, it switches the turn indicators. This client's turn gives
    /// "&lt;" and Player's indicator; any other nextPlayer, including none yet, gives "&gt;" and
    /// Opponent's indicator.
    /// </summary>
    private string TurnString()
    {
        if (nextPlayer == GameSparksManager.Ins.PlayerID)
        {
            Player.AnimationPtr.TurnIndicator.SetActive(true);
            Opponent.AnimationPtr.TurnIndicator.SetActive(false);
            return "<";
        }
        else
        {
            Player.AnimationPtr.TurnIndicator.SetActive(false);
            Opponent.AnimationPtr.TurnIndicator.SetActive(true);
            return ">";
        }
    }

    /// <summary>
    /// Logs out and loads the playground scene.
    /// </summary>
    public void Logout()
    {
        GameSparksManager.Ins.Logout();
        SceneManager.LoadScene("playground");
    }

    /// <summary>
    /// The int from the UI is cast straight to AuthenticationTypes, so it has to match an enum
    /// value.
    /// </summary>
    public void Authenticate(int type)
    {
        GameSparksManager.Ins.Authenticate((GameSparksManager.AuthenticationTypes)type);
    }

    /// <summary>
    /// Loads progression and currencies into Player and GameDB, sends level and rank events, and
    /// fills missing equipment stats, metadata and upgrade costs. It then raises
    /// OnPlayerInfoUpdated, moves in the menu model, and finally sets the tutorial flag and runs
    /// Tutorial.CheckTutorial.
    /// </summary>
    public void GetPlayerInfo(bool showLoadingScreen = true)
    {
        if (showLoadingScreen) {
            UILoading.ins.Show();
        }
        GameSparksManager.Ins.SendLogEvent("GetPlayerInfo", null, response =>
        {
            GSData playerStats = response.ScriptData.GetGSData("playerStats");

            Player.AttackDamage = playerStats.GetInt("attackDamage").GetValueOrDefault(0);
            Player.Level = playerStats.GetInt("level").GetValueOrDefault(1);
            Player.CurEXP = playerStats.GetInt("curExp").GetValueOrDefault(0);
            Player.MaxEXP = playerStats.GetInt("maxExp").GetValueOrDefault(0);
            Player.TotalExp = playerStats.GetInt("totalExp").GetValueOrDefault(0);
            Player.Rank = playerStats.GetInt("rank").GetValueOrDefault(0);
            Player.MaxRP = playerStats.GetInt("maxRP").GetValueOrDefault(0);
            Player.TotalRP = playerStats.GetInt("totalRP").GetValueOrDefault(0);
            Player.MaxHealth = playerStats.GetInt("maxHealth").GetValueOrDefault(0);
            GameDB.ins.Currency1 = playerStats.GetInt("currency1").GetValueOrDefault(0);
            GameDB.ins.CraftingMat1 = playerStats.GetInt("craftingMat1").GetValueOrDefault(0);
            GameDB.ins.CraftingMat2 = playerStats.GetInt("craftingMat2").GetValueOrDefault(0);
            GameDB.ins.CraftingMat3 = playerStats.GetInt("craftingMat3").GetValueOrDefault(0);

            // Eyes and skin come from the answer's top level, not from playerStats.
            Player.EyeID = response.ScriptData.GetInt("eyeID").GetValueOrDefault(0);
            Player.SkinID = response.ScriptData.GetInt("skinID").GetValueOrDefault(0);

            //Update stat adjust
            var lastLevel = PlayerPrefs.GetInt(GameSparksManager.Ins.PlayerID + "_lastLevel", 1);
            // Example: stored lastLevel 1 and Level 4 give 4 > 1 and 9 > 2, so 4 is stored and
            // adjustLevelIDs[2] is sent. Levels skipped on the way send nothing, and level 11
            // sends nothing and leaves lastLevel as it was.
            if (Player.Level > lastLevel && adjustLevelIDs.Length > Player.Level - 2) {
                PlayerPrefs.SetInt(GameSparksManager.Ins.PlayerID + "_lastLevel", Player.Level);
                AdjustManager.SendEvent(adjustLevelIDs[Player.Level - 2], string.Empty);
            }

            var lastRank = PlayerPrefs.GetInt(GameSparksManager.Ins.PlayerID + "_lastRank", 1);
            if (Player.Rank > lastRank && adjustRankIDs.Length > Player.Rank - 2) {
                PlayerPrefs.SetInt(GameSparksManager.Ins.PlayerID + "_lastRank", Player.Rank);
                AdjustManager.SendEvent(adjustRankIDs[Player.Rank - 2], string.Empty);
            }

            GSData itemStats = response.ScriptData.GetGSData("itemStats");
            var types = System.Enum.GetValues(typeof(EquipmentData.EquipmentTypes)) as EquipmentData.EquipmentTypes[];

            for (var i = 0; i < types.Length; i++)
            {
                var type = types[i];
                // Keys are the lowercase enum names; types the answer lacks are skipped.
                var stat = itemStats.GetGSData(type.ToString().ToLower());
                if (stat == null)
                {
                    continue;
                }

                // An entry already in GameDB is kept unchanged, even if the server sends other
                // values.
                var curStat = GameDB.ins.EquipmentStats.Find(s => s.Type == type);
                if (curStat == null)
                {
                    curStat = new GameDB.EquipmentStat()
                    {
                        Type = type,
                        DamagePerLevel = stat.GetInt("damagePerLevel").GetValueOrDefault(0),
                        DamagePerTier = stat.GetInt("damagePerTier").GetValueOrDefault(0),
                        HealthPerLevel = stat.GetInt("healthPerLevel").GetValueOrDefault(0),
                        HealthPerTier = stat.GetInt("healthPerTier").GetValueOrDefault(0)
                    };
                    GameDB.ins.EquipmentStats.Add(curStat);
                }
            }

            GSData metaData = response.ScriptData.GetGSData("metadata");
            GameDB.MetaData.MaxLevel = metaData.GetInt("maxLevel").GetValueOrDefault(1);
            GameDB.MetaData.MaxEXPPerLevel = metaData.GetFloat("maxEXPPerLevel").GetValueOrDefault(1f);
            GameDB.MetaData.MaxEXPPerLevelMod = metaData.GetFloat("maxEXPPerLevelMod").GetValueOrDefault(1f);
            GameDB.MetaData.MaxRank = metaData.GetInt("maxRank").GetValueOrDefault(1);
            GameDB.MetaData.RPPerRank = metaData.GetInt("rpPerRank").GetValueOrDefault(1);
            GameDB.MetaData.TierBoosts = metaData.GetFloatList("tierBoosts");

            // Without tierBoosts, the list becomes six zeros.
            if (GameDB.MetaData.TierBoosts == null || GameDB.MetaData.TierBoosts.Count == 0)
            {
                GameDB.MetaData.TierBoosts = new List<float>();
                for (int i = 0; i < 6; i++)
                {
                    GameDB.MetaData.TierBoosts.Add(0f);
                }
            }

            // The six cost lists replace the old ones only when upgradeCosts is present; index 0
            // holds tier1.
            GSData upgradeCosts = metaData.GetGSData("upgradeCosts");
            if (upgradeCosts != null)
            {
                GameDB.ins.UpgradeCosts.Clear();
                for (int i = 0; i < 6; i++)
                {
                    var list = new List<GameDB.UpgradeCost>();
                    foreach (GSData costData in upgradeCosts.GetGSDataList("tier" + (i + 1)))
                    {
                        list.Add(new GameDB.UpgradeCost()
                        {
                            CurrencyID = costData.GetString("type"),
                            Value = costData.GetInt("amount").GetValueOrDefault(0)
                        });
                    }
                    GameDB.ins.UpgradeCosts.Add(list);
                }
            }

            if (OnPlayerInfoUpdated != null)
            {
                OnPlayerInfoUpdated();
            }

            MenuMageSetup.EyeID = Player.EyeID;
            MenuMageSetup.SkinID = Player.SkinID;

            if (MenuMage != null)
            {
                LeanTween.moveX(MenuMage, 0f, 0.5f).setEaseOutBack().setDelay(0.1f);
            }

            if (showLoadingScreen) {
                UILoading.ins.Hide();
            }

            // Set after OnPlayerInfoUpdated, so listeners at that point still see the previous
            // tutorial flag.
            GameDB.ins.TutorialActive = playerStats.GetBoolean("isTutorial").GetValueOrDefault(false);
            Tutorial.ins.CheckTutorial();
        });
    }

    /// <summary>
    /// Fetches quests and updates their UI. If the answer carries quest rewards, it shows them;
    /// when the reward queue ends, it restores the menu, refreshes the inventory and checks again.
    /// Batches of rewards thus come one after another until the server sends none.
    /// </summary>
    public void CheckQuests()
    {
        if (GameSparksManager.Ins == null) {
            return;
        }
        GameSparksManager.Ins.SendLogEvent("CheckQuests", null, response =>
        {
            if (response != null && response.ScriptData != null && !response.HasErrors)
            {
                var quests = response.ScriptData.GetGSDataList("quests");
                UIQuestManager.ins.UpdateQuests(quests);

                var rewards = response.ScriptData.GetGSDataList("questRewards");
                if (rewards != null && rewards.Count > 0)
                {
                    MainMenuTop.SetActive(false);
                    RewardScreen.SetActive(true);

                    foreach (GSData c in rewards)
                    {
                        var r = new RewardData()
                        {
                            Amount = c.GetInt("amount").GetValueOrDefault(1),
                            Type = Helper.ConvertStringToEnum<RewardData.RewardTypes>(c.GetString("type")),
                            Meta = c.GetGSData("meta")
                        };
                        UIRewardPanel.ins.QueueReward(r);
                    }

                    PanelManager.ins.ShowPanel("[Panel] Main");
                    UIRewardPanel.ins.gameObject.SetActive(true);

                    UIRewardPanel.ins.OnFinishedQueue += () =>
                    {
                        MainMenuTop.SetActive(true);
                        RewardScreen.SetActive(false);
                        UIRewardPanel.ins.gameObject.SetActive(false);

                        RefreshInventory();

                        CheckQuests();
                    };

                    UIRewardPanel.ins.DisplayRewards(true, true, 2);
                }
            }
        });
        // Runs right after the request is sent, not in its callback, so the registration made in
        // InitiateGame fires once.
        OnPlayerInfoUpdated -= CheckQuests;
    }

    /// <summary>
    /// After the server answers, forgets the local tutorial step and item, then reloads the scene.
    /// </summary>
    public void ResetTutorial()
    {
        GameSparksManager.Ins.SendLogEvent("ResetTutorial", null, response =>
        {
            PlayerPrefs.DeleteKey(GameSparksManager.Ins.PlayerID + "_TutorialStep");
            PlayerPrefs.DeleteKey(GameSparksManager.Ins.PlayerID + "_tutorialItem");
            QuitGame();
        });
    }

    /// <summary>
    /// Lets UI elements send an AdjustManager event by ID.
    /// </summary>
    public void SendAdjustEvent(string id)
    {
        AdjustManager.SendEvent(id, string.Empty);
    }

    /// <summary>
    /// Shows the NEW tag when any owned item other than a pet or cosmetic has no _itemSeen_ mark
    /// for its refID. Items missing from AllEquipment are ignored, and the search stops at the
    /// first hit.
    /// </summary>
    public void CheckNewTag()
    {
        bool hasNew = false;
        foreach (var item in Inventory.Equipment)
        {
            var itemData = AllEquipment.Find(e => e.ID == item.id);
            if (itemData != null)
            {
                if (itemData.Type != EquipmentData.EquipmentTypes.PET && itemData.Type != EquipmentData.EquipmentTypes.COSMETIC)
                {
                    int itemSeen = PlayerPrefs.GetInt(GameSparksManager.Ins.PlayerID + "_itemSeen_" + item.refID, 0);
                    if (itemSeen == 0)
                    {
                        hasNew = true;
                        break;
                    }
                }
            }
        }

        if (NewTag != null)
            NewTag.SetActive(hasNew);
    }

    /// <summary>
    /// Opens only after the equipment catalog has loaded.
    /// </summary>
    public void OpenEquipmentScreen()
    {
        if (GameDB.ins != null && AllEquipment.Count > 0)
        {
            PanelManager.ins.ShowPanel("[Panel] Equipment");
        }
    }

    /// <summary>
    /// During a match, a click in hand mode with card control opens a model's emote wheel or
    /// triggers an emote, taken from the first hit that has either. A click that hits neither
    /// closes this player's emote wheel.
    /// </summary>
    void Update()
    {
        if (isChallengeRunning)
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (CardHandManager.ins.modeType == CardHandManager.ModeTypes.HAND)
                {
                    if (CardHandManager.ins.controlType == CardHandManager.ControlTypes.CARDS)
                    {
                        RaycastHit2D[] hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector3.forward);
                        if (hits != null)
                        {
                            foreach (RaycastHit2D hit in hits)
                            {
                                if (hit.transform == null)
                                    continue;

                                AnimationController animationController = hit.transform.GetComponent<AnimationController>();
                                EmoteSelector emoteSelector = hit.transform.GetComponent<EmoteSelector>();
                                if (animationController != null)
                                {
                                    animationController.OpenEmoteWheel();
                                    return;
                                }
                                else if (emoteSelector != null)
                                {
                                    emoteSelector.ActivateEmote();
                                    return;
                                }
                            }
                        }
                        Player.AnimationPtr.CloseEmoteWheel();
                    }
                }
            }
        }
    }
}
