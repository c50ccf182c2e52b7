// Stand-in for the game's server: matchmaking and the challenge against the AI opponent. A match is
// a run of rounds; in each round both players take one turn (the starting player alternates), then
// the higher dice total wins the round and deals damage. Every change reaches the client as a
// turn message, numbered in order.
using System;
using System.Collections.Generic;
using System.Globalization;
using GameSparks.Core;

namespace GameSparks.Api
{
    public static partial class GameServer
    {
        /// <summary>
        /// The running challenge, or null.
        /// </summary>
        static Match match;

        static partial void RegisterMatchEvents()
        {
            match = null;
            Events["FindMatch"] = r =>
            {
                // No other players here: a search for a human opponent never finds one.
                if (!BoolArg(r, "isAIGame"))
                {
                    Push(Obj("@class", ".MatchNotFoundMessage"));
                    return null;
                }
                match = new Match();
                match.Start();
                return null;
            };
            Events["WithdrawChallenge"] = r =>
            {
                Match m = RunningMatch(r.GetString("challengeID"));
                m.GameOver(m.Ai, true);
                return null;
            };
            ChallengeEvents["PlayCard"] = r => RunningMatch(r.GetString("challengeInstanceId")).PlayCard(IntArg(r, "refID") ?? -1, ObjArg(r, "metaData"));
            ChallengeEvents["EndTurn"] = r =>
            {
                Match m = RunningMatch(r.GetString("challengeInstanceId"));
                m.EndTurn(m.Human, false);
                return Obj("endTurn", true);
            };
            ChallengeEvents["DiscardCard"] = r =>
            {
                RunningMatch(r.GetString("challengeInstanceId")).Discard(ObjArg(r, "cardList"), BoolArg(r, "consumeTurn"));
                return null;
            };
        }

        static Match RunningMatch(string challengeId)
        {
            if (match == null || challengeId != match.Id)
                throw new GameServerException("challenge_not_found");
            return match;
        }

        static GSData FindCard(string cardID)
        {
            return State.GetGSDataList("cards").Find(c => c.GetString("cardID") == cardID);
        }

        /// <summary>
        /// Faces of a die "size": 0 d6, 1 d10, 2 d20.
        /// </summary>
        static int Faces(int size)
        {
            return size == 2 ? 20 : size == 1 ? 10 : 6;
        }

        /// <summary>
        /// One player of a match and their state for the round.
        /// </summary>
        class Side
        {
            public string Id, Name;
            public bool IsAI;
            public int Level, TotalRP, MaxHealth, CurHealth, MaxMana, CurMana, AttackDamage, TempRollUp, Shield, Turns;
            public bool HasPulled, TookTurn, CanAct, RequiresDiscard;
            /// <summary>
            /// The card ids of the worn items' tier_0 card groups; Pile is what is left to draw of them.
            /// </summary>
            public List<string> Deck = new List<string>(), Pile = new List<string>();
            /// <summary>
            /// {cardID, refID} of each card in hand, and {refID, result, size} of each die rolled this round.
            /// </summary>
            public List<Dictionary<string, object>> Hand = new List<Dictionary<string, object>>(), Dice = new List<Dictionary<string, object>>();

            public void AddItemCards(string equipmentID)
            {
                GSData item = State.GetGSDataList("equipment").Find(e => e.GetString("id") == equipmentID);
                if (item == null || item.GetGSData("cards") == null)
                    return;
                foreach (GSData group in item.GetGSData("cards").GetGSDataList("tier_0") ?? new List<GSData>())
                {
                    for (int i = 0; i < (group.GetInt("amount") ?? 1); i++)
                        Deck.Add(group.GetString("cardID"));
                }
            }

            public int Total()
            {
                int total = TempRollUp;
                Dice.ForEach(d => total += Convert.ToInt32(d["result"]));
                return total;
            }

            public Dictionary<string, object> PlayerStats()
            {
                return Obj("curHealth", CurHealth, "maxHealth", MaxHealth, "curMana", CurMana, "maxMana", MaxMana,
                    "hasPulled", HasPulled, "tookTurn", TookTurn, "attackDamage", AttackDamage, "tempRollUp", TempRollUp,
                    "requiresDiscard", RequiresDiscard, "level", Level, "totalRP", TotalRP, "name", Name,
                    "canAct", CanAct, "cardsInHand", Hand.Count);
            }
        }

        class Match
        {
            public readonly string Id;
            public readonly Side Human, Ai;

            readonly GSData rules, ai;
            readonly bool tutorial;
            int round = 1, part = 1, messageID, actionID, turnSerial, lastRef;
            string lastAction = "TurnInitialized";
            Side next, first;
            float turnEnds;
            bool over;

            /// <summary>
            /// The player from the account's stats and worn items (in a tutorial the data's
            /// tutorialDeck, dealt in order); the opponent from the data's "ai" (in a tutorial its
            /// "trainingAi"). Both get their first hand.
            /// </summary>
            public Match()
            {
                rules = State.GetGSData("match");
                tutorial = Stats.GetBoolean("isTutorial") ?? false;
                var id = new char[24];
                for (int i = 0; i < id.Length; i++)
                    id[i] = "0123456789abcdef"[Random.Next(16)];
                Id = new string(id);

                Human = new Side
                {
                    Id = PlayerId,
                    Name = State.GetString("displayName"),
                    Level = Stats.GetInt("level") ?? 1,
                    TotalRP = Stats.GetInt("totalRP") ?? 0,
                    MaxHealth = Stats.GetInt("maxHealth") ?? 1,
                    AttackDamage = Stats.GetInt("attackDamage") ?? 0
                };
                if (tutorial)
                    Human.Deck.AddRange(rules.GetStringList("tutorialDeck"));
                else
                {
                    foreach (object o in Inventory)
                    {
                        var entry = new GSData((IDictionary<string, object>)o);
                        if (entry.GetBoolean("isEquipped") ?? false)
                            Human.AddItemCards(entry.GetString("id"));
                    }
                }

                ai = State.GetGSData(tutorial ? "trainingAi" : "ai");
                GSData aiStats = ai.GetGSData("playerStats");
                Ai = new Side
                {
                    Id = ai.GetString("userId"),
                    Name = ai.GetString("displayName"),
                    IsAI = true,
                    Level = aiStats.GetInt("level") ?? 1,
                    TotalRP = aiStats.GetInt("totalRP") ?? 0,
                    MaxHealth = aiStats.GetInt("maxHealth") ?? 1,
                    AttackDamage = aiStats.GetInt("attackDamage") ?? 0
                };
                ai.GetStringList("equipment").ForEach(Ai.AddItemCards);

                foreach (Side side in new[] { Human, Ai })
                {
                    side.CurHealth = side.MaxHealth;
                    side.MaxMana = side.CurMana = Rule("manaPerRound");
                    Draw(side, Rule("handSize"));
                }
            }

            int Rule(string key)
            {
                return rules.GetInt(key) ?? 0;
            }

            Side Other(Side side)
            {
                return side == Human ? Ai : Human;
            }

            /// <summary>
            /// The challenge-started message, then the player's first turn.
            /// </summary>
            public void Start()
            {
                first = next = Human;
                var equipped = new List<object>();
                foreach (object o in Inventory)
                {
                    var entry = new GSData((IDictionary<string, object>)o);
                    if (entry.GetBoolean("isEquipped") ?? false)
                        equipped.Add(entry.GetString("id"));
                }
                Push(Obj("@class", ".ChallengeStartedMessage",
                    "challenge", Obj("challengeId", Id, "nextPlayer", Human.Id, "scriptData", Obj(
                        "playerStats", AllStats(),
                        "isAIGame", true,
                        "timePerTurn", Rule("timePerTurn"),
                        "currentTurnPart", "init")),
                    "scriptData", Obj(
                        "playerBodyData", Obj(
                            Human.Id, Obj("eyeID", State.GetInt("eyeID") ?? 0, "skinID", State.GetInt("skinID") ?? 0),
                            Ai.Id, Obj("eyeID", ai.GetInt("eyeID") ?? 2, "skinID", ai.GetInt("skinID") ?? 2)),
                        "playerEquipment", Obj(
                            Human.Id, equipped,
                            Ai.Id, Copy(ai.BaseData["equipment"])))));
                PassTurn(Human);
                StartTurn();
            }

            Dictionary<string, object> AllStats()
            {
                return Obj(Human.Id, Human.PlayerStats(), Ai.Id, Ai.PlayerStats());
            }

            List<object> HandData(Side side)
            {
                var hand = new List<object>();
                side.Hand.ForEach(c => hand.Add(Obj("cardID", c["cardID"], "refID", c["refID"])));
                return hand;
            }

            /// <summary>
            /// Takes cards from the pile, refilled from the deck when empty (shuffled, except in the
            /// tutorial). The player must discard down to maxHand; the AI drops its oldest cards.
            /// </summary>
            void Draw(Side side, int amount)
            {
                for (int i = 0; i < amount && side.Deck.Count > 0; i++)
                {
                    if (side.Pile.Count == 0)
                    {
                        side.Pile.AddRange(side.Deck);
                        if (!tutorial || side.IsAI)
                            Shuffle(side.Pile);
                    }
                    side.Hand.Add(Obj("cardID", side.Pile[0], "refID", ++lastRef));
                    side.Pile.RemoveAt(0);
                }
                if (side.IsAI && side.Hand.Count > Rule("maxHand"))
                    side.Hand.RemoveRange(0, side.Hand.Count - Rule("maxHand"));
                side.RequiresDiscard = side.Hand.Count > Rule("maxHand");
            }

            static void Shuffle(List<string> cards)
            {
                for (int i = cards.Count - 1; i > 0; i--)
                {
                    int j = Random.Next(i + 1);
                    string swap = cards[i];
                    cards[i] = cards[j];
                    cards[j] = swap;
                }
            }

            /// <summary>
            /// Gives the turn to side; its time runs from the message that gives it.
            /// </summary>
            void PassTurn(Side side)
            {
                next = side;
                side.CanAct = true;
                Other(side).CanAct = false;
                turnSerial++;
                turnEnds = UnityEngine.Time.time + Rule("timePerTurn");
            }

            /// <summary>
            /// The turn of next begins: it draws (not on its first turn, which has the first hand).
            /// The AI then plays; the player's turn ends by itself when its time and turnGrace (for
            /// the client's animations of the messages before) have passed. No time limit in the
            /// tutorial.
            /// </summary>
            void StartTurn()
            {
                Side side = next;
                if (side.Turns++ > 0)
                    Draw(side, Rule("drawPerTurn"));
                side.HasPulled = true;
                actionID++;
                lastAction = "TurnInitialized";
                Send(null, side == Human);

                if (side.IsAI)
                {
                    AiStep();
                }
                else if (!tutorial)
                {
                    int serial = turnSerial;
                    UnityEngine.Player.Schedule(() =>
                    {
                        if (match == this && !over && turnSerial == serial)
                            EndTurn(Human, true);
                    }, Rule("timePerTurn") + Rule("turnGrace"));
                }
            }

            /// <summary>
            /// After aiPause seconds the AI plays the first dice card in its hand that its mana
            /// allows and goes on the same way; with none left it ends its turn.
            /// </summary>
            void AiStep()
            {
                int serial = turnSerial;
                UnityEngine.Player.Schedule(() =>
                {
                    if (match != this || over || turnSerial != serial)
                        return;
                    foreach (Dictionary<string, object> card in Ai.Hand)
                    {
                        GSData data = FindCard((string)card["cardID"]);
                        if (data != null && (data.GetInt("mana") ?? 0) <= Ai.CurMana && !data.GetGSDataList("actions").Exists(a => a.GetString("method") != "playDice"))
                        {
                            Play(Ai, card, data, null);
                            if (!over)
                                AiStep();
                            return;
                        }
                    }
                    EndTurn(Ai, false);
                }, Rule("aiPause"));
            }

            /// <summary>
            /// Refused outside the player's turn, for a card not in hand, when mana is short, or when
            /// a dice-picking card names no die of the player's round (metaData.diceRefID). The
            /// answer carries the card and the hand after it, except for a card that attacks: the
            /// client takes that one out of its hand itself when the PlayedCard message plays it.
            /// </summary>
            public Dictionary<string, object> PlayCard(int refID, GSData metaData)
            {
                if (next != Human || !Human.CanAct)
                    throw new GameServerException("not_your_turn");
                Dictionary<string, object> card = Human.Hand.Find(c => Convert.ToInt32(c["refID"]) == refID);
                if (card == null)
                    throw new GameServerException("card_not_in_hand");
                GSData data = FindCard((string)card["cardID"]);
                if (Human.CurMana < (data.GetInt("mana") ?? 0))
                    throw new GameServerException("not_enough_mana");
                if (data.GetGSDataList("actions").Exists(a => PicksDie(a.GetString("method"))) && PickedDie(Human, metaData) == null)
                    throw new GameServerException("dice_not_found");

                List<Dictionary<string, object>> targets = Play(Human, card, data, metaData);
                if (targets.Exists(t => (string)t["targetMethod"] == "attackPlayer"))
                    return null;
                return Obj("tempData", Obj("cardPlayed", Obj("cardID", card["cardID"], "refID", card["refID"])),
                    "tempHand", HandData(Human));
            }

            static bool PicksDie(string method)
            {
                return method == "duplicateDice" || method == "destroyDice" || method == "reroll" || method == "rerollMax";
            }

            static Dictionary<string, object> PickedDie(Side side, GSData metaData)
            {
                int? refID = metaData != null ? metaData.GetInt("diceRefID") : null;
                return side.Dice.Find(d => Convert.ToInt32(d["refID"]) == refID);
            }

            Dictionary<string, object> NewDie(int size, int result)
            {
                return Obj("refID", ++lastRef, "result", result, "size", size);
            }

            /// <summary>
            /// Spends the card and applies its actions; the PlayedCard message's targetMap has one
            /// entry per action (dice actions of one kind share one). A health at 0 ends the match.
            /// </summary>
            List<Dictionary<string, object>> Play(Side side, Dictionary<string, object> card, GSData data, GSData metaData)
            {
                side.CurMana -= data.GetInt("mana") ?? 0;
                side.Hand.Remove(card);
                side.RequiresDiscard = side.Hand.Count > Rule("maxHand");

                var targets = new List<Dictionary<string, object>>();
                foreach (GSData action in data.GetGSDataList("actions"))
                    Act(side, action, metaData, targets);

                actionID++;
                lastAction = "PlayedCard";
                if (Human.CurHealth <= 0 || Ai.CurHealth <= 0)
                    GameOver(Human.CurHealth > 0 ? Human : Ai, false);
                Send(Obj("cardPlayed", Obj("cardID", card["cardID"], "refID", card["refID"]), "targetMap", targets), side == Human);
                return targets;
            }

            /// <summary>
            /// playDice rolls amount dice of size: for attackPlayer and spawnSummon they join the
            /// caster's roll, healPlayer heals their total, defendPlayer shields it off this round's
            /// damage, dealDamage hits the opponent with it. attackUp and attackDown change attack by
            /// amount, rollup adds amount to the roll. duplicateDice, destroyDice, reroll and rerollMax
            /// work on the picked die ("dice" names the die removed, diceData the dice added).
            /// </summary>
            void Act(Side side, GSData action, GSData metaData, List<Dictionary<string, object>> targets)
            {
                string method = action.GetString("method");
                string targetMethod = action.GetString("targetMethod") ?? method;
                int amount = action.GetInt("amount") ?? 1;
                Side opponent = Other(side), target = side;
                var added = new List<Dictionary<string, object>>();
                int removed = 0;

                switch (method)
                {
                    case "playDice":
                        int size = action.GetInt("size") ?? 0;
                        int total = 0;
                        for (int i = 0; i < amount; i++)
                        {
                            added.Add(NewDie(size, Random.Next(Faces(size)) + 1));
                            total += Convert.ToInt32(added[i]["result"]);
                        }
                        amount = total;
                        if (targetMethod == "healPlayer")
                            side.CurHealth = Math.Min(side.MaxHealth, side.CurHealth + total);
                        else if (targetMethod == "defendPlayer")
                            side.Shield += total;
                        else if (targetMethod == "dealDamage")
                            opponent.CurHealth = Math.Max(0, opponent.CurHealth - total);
                        else
                            side.Dice.AddRange(added);
                        break;
                    case "attackUp":
                        side.AttackDamage += amount;
                        break;
                    case "attackDown":
                        opponent.AttackDamage = Math.Max(0, opponent.AttackDamage - amount);
                        target = opponent;
                        break;
                    case "rollup":
                        side.TempRollUp += amount;
                        break;
                    default:
                        Dictionary<string, object> die = PickedDie(side, metaData);
                        if (die == null || !PicksDie(method))
                            return;
                        int dieSize = Convert.ToInt32(die["size"]);
                        if (method != "duplicateDice")
                        {
                            side.Dice.Remove(die);
                            removed = Convert.ToInt32(die["refID"]);
                        }
                        if (method == "duplicateDice")
                            added.Add(NewDie(dieSize, Convert.ToInt32(die["result"])));
                        else if (method == "reroll")
                            added.Add(NewDie(dieSize, Random.Next(Faces(dieSize)) + 1));
                        else if (method == "rerollMax")
                            added.Add(NewDie(dieSize, Faces(dieSize)));
                        side.Dice.AddRange(added);
                        amount = added.Count;
                        break;
                }

                Dictionary<string, object> entry = method == "playDice"
                    ? targets.Find(t => (string)t["targetMethod"] == targetMethod && (string)t["targetID"] == target.Id)
                    : null;
                if (entry != null)
                {
                    entry["amount"] = Convert.ToInt32(entry["amount"]) + amount;
                    ((List<object>)entry["diceData"]).AddRange(added);
                    return;
                }
                entry = Obj("targetID", target.Id, "method", "playDice", "targetMethod", targetMethod, "amount", amount,
                    "diceData", new List<object>(added));
                if (targetMethod == "dice" || targetMethod == "defendPlayer")
                    entry["dice"] = Obj("refID", removed);
                targets.Add(entry);
            }

            /// <summary>
            /// Ends side's turn. After the first turn of a round the other player's turn follows;
            /// after the second the round is decided: the higher total (dice plus tempRollUp) wins,
            /// a tie is "none", and the loser takes the difference plus the winner's attack, less
            /// their shield. Then the next round, begun by the other player than the last one.
            /// </summary>
            public void EndTurn(Side side, bool timedOut)
            {
                if (next != side)
                    throw new GameServerException("not_your_turn");
                side.CanAct = false;
                side.TookTurn = true;
                actionID++;
                lastAction = "EndedTurn";

                if (!Other(side).TookTurn)
                {
                    part = 2;
                    PassTurn(Other(side));
                    Send(Obj(), false, timedOut);
                    StartTurn();
                    return;
                }

                int humanTotal = Human.Total(), aiTotal = Ai.Total();
                Side winner = humanTotal > aiTotal ? Human : aiTotal > humanTotal ? Ai : null;
                int damage = 0;
                if (winner != null)
                {
                    Side loser = Other(winner);
                    damage = Math.Max(0, winner.Total() - loser.Total() + winner.AttackDamage - loser.Shield);
                    loser.CurHealth = Math.Max(0, loser.CurHealth - damage);
                }
                Dictionary<string, object> result = Obj("winner", winner != null ? winner.Id : "none", "damageDealt", damage);

                if (Human.CurHealth <= 0 || Ai.CurHealth <= 0)
                {
                    GameOver(winner, false);
                    Send(result, false, timedOut);
                    return;
                }

                round++;
                part = 1;
                first = Other(first);
                foreach (Side s in new[] { Human, Ai })
                {
                    s.Dice.Clear();
                    s.TempRollUp = s.Shield = 0;
                    s.TookTurn = s.HasPulled = false;
                    s.CurMana = s.MaxMana;
                }
                PassTurn(first);
                Send(result, false, timedOut);
                StartTurn();
            }

            /// <summary>
            /// Takes the listed cards (cardList.cards, refIDs) out of the player's hand; the
            /// required discard (consumeTurn) has to leave no more than maxHand.
            /// </summary>
            public void Discard(GSData cardList, bool consumeTurn)
            {
                List<int> refIDs = cardList != null ? cardList.GetIntList("cards") : null;
                if (refIDs == null)
                    throw new GameServerException("no_cards");
                var cards = new List<Dictionary<string, object>>();
                foreach (int refID in refIDs)
                {
                    Dictionary<string, object> card = Human.Hand.Find(c => Convert.ToInt32(c["refID"]) == refID);
                    if (card == null || cards.Contains(card))
                        throw new GameServerException("card_not_in_hand");
                    cards.Add(card);
                }
                if (consumeTurn && Human.Hand.Count - cards.Count > Rule("maxHand"))
                    throw new GameServerException("discard_more");
                cards.ForEach(c => Human.Hand.Remove(c));
                Human.RequiresDiscard = Human.Hand.Count > Rule("maxHand");
                Send(null, true);
            }

            /// <summary>
            /// Ends the match: the account gets the data's winRewards or loseRewards (a rank point
            /// loss no more than the player has) and a win counts for the quests. The won or lost
            /// message goes out before the turn message with the last hit, so the client waits for
            /// that hit before its end screen; gaveUp shows it at once.
            /// </summary>
            public void GameOver(Side winner, bool gaveUp)
            {
                over = true;
                Human.CanAct = Ai.CanAct = false;
                if (match == this)
                    match = null;

                bool won = winner == Human;
                var rewards = new List<GSData>();
                foreach (GSData reward in rules.GetGSDataList(won ? "winRewards" : "loseRewards"))
                {
                    var copy = new GSData((Dictionary<string, object>)Copy(reward));
                    if (copy.GetString("type") == "rp" && (copy.GetInt("amount") ?? 0) < 0)
                        Set(copy, "amount", -(long)Math.Min(-copy.GetInt("amount").Value, Stats.GetInt("totalRP") ?? 0));
                    rewards.Add(copy);
                }
                List<object> granted = Grant(rewards);
                if (won)
                    Progress("WinMatch");

                Push(Obj("@class", won ? ".ChallengeWonMessage" : ".ChallengeLostMessage",
                    "challenge", Obj("challengeId", Id, "scriptData", Obj("gaveUp", gaveUp)),
                    "scriptData", Obj("rewards", granted)));
            }

            /// <summary>
            /// A turn message with the match as it is now; lastActionID and lastAction stay those
            /// of the last action (a discard only updates the stats and the hand).
            /// </summary>
            void Send(Dictionary<string, object> tempData, bool withHand, bool timedOut = false)
            {
                Dictionary<string, object> scriptData = Obj("lastActionID", actionID, "lastAction", lastAction,
                    "round", round, "part", part, "currentTurnPart", "draw",
                    "turnTime", (int)Math.Round(Math.Max(0f, turnEnds - UnityEngine.Time.time)));
                if (timedOut)
                    scriptData["timedOut"] = true;
                if (tempData != null)
                    scriptData["tempData"] = tempData;
                scriptData["playerStats"] = AllStats();

                Dictionary<string, object> messageData = Obj("messageID", ++messageID,
                    "timestamp", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                if (withHand)
                    messageData["tempHand"] = HandData(Human);

                Push(Obj("@class", ".ChallengeTurnTakenMessage",
                    "challenge", Obj("challengeId", Id, "nextPlayer", over ? "" : next.Id, "scriptData", scriptData),
                    "scriptData", messageData));
            }
        }
    }
}
