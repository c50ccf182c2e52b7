/*
 * Spawns, positions, animates and removes the on-screen dice for both sides of a match, keeping
 * one list of dice objects for the player and one for the opponent. PlayDice turns server dice
 * data into a die, records the roll with GameManager, places it in a free slot and waits for its
 * roll animation, while ReRollDice replays the roll on a die found by RefID. PlayDiceReady and
 * PlayDiceAttack move a side's dice through ready and attack, and the remove and destroy methods
 * clear dice out. List slots can hold destroyed dice, which Unity reports as null and PlayDice
 * fills again, so a die's list index fixes its screen position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

public class DiceManager : MonoBehaviour {
    /// <summary>
    /// Singleton reference set in Awake; the last DiceManager to wake is the one other classes
    /// reach.
    /// </summary>
    public static DiceManager ins;

    public List<DiceAnimation> DicePrefabs = new List<DiceAnimation>();
    public GameObject DiceExplosionPrefab, DiceImpactPrefab;

    public List<Minion> Minions = new List<Minion>();

    /// <summary>
    /// A die's index in this list decides where it is placed; entries may be destroyed dice that
    /// read as null until the slot is reused or the list is cleared.
    /// </summary>
    [SerializeField] private List<DiceAnimation> rolledPlayerDice = new List<DiceAnimation>();
    [SerializeField] private List<DiceAnimation> rolledOpponentDice = new List<DiceAnimation>();

    private void Awake() {
        ins = this;
    }

    /// <summary>
    /// Keeps only dice whose RefID appears in diceRefs: every other live die with data gets an
    /// explosion effect and is destroyed.
    /// </summary>
    public void RemoveOldDice(List<int> diceRefs, bool isPlayerDice) {
        List<DiceAnimation> tempDiceList = isPlayerDice ? rolledPlayerDice : rolledOpponentDice;
        foreach (DiceAnimation d in tempDiceList) {
            // Empty slots and dice without data are never matched against diceRefs.
            if (d == null || d.Data == null) {
                continue;
            }
            if (diceRefs.IndexOf(d.Data.RefID) == -1) {
                //Destroy Dice
                Instantiate(DiceExplosionPrefab, d.transform.position, Quaternion.identity);
                Destroy(d.gameObject);
            }
        }
        // Drops entries Unity reports as destroyed or that carry no Data, which shortens the list
        // that later slot lookups in PlayDice search.
        tempDiceList.RemoveAll(d => d == null || d.transform == null || d.Data == null);
    }

    /// <summary>
    /// Unlike RemoveOldDice, leaves the list entry in place; once the die is destroyed its slot
    /// reads as null and the next PlayDice for this side fills it.
    /// </summary>
    public void DestroyDice(int diceRefID, bool isPlayerDice) {
        List<DiceAnimation> tempDiceList = isPlayerDice ? rolledPlayerDice : rolledOpponentDice;
        DiceAnimation d = tempDiceList.Find(e => e.Data.RefID == diceRefID);
        if (d != null) {
            AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_diceSacrified);
            Instantiate(DiceExplosionPrefab, d.transform.position, Quaternion.identity);
            Destroy(d.gameObject);
        }
    }

    public IEnumerator PlayDice(GSData diceData, Action<DiceAnimation> onFinishedRolling, bool isPlayerDice) {
        // Keys missing from the server data fall back to 0 for result, size and RefID.
        DiceData dice = new DiceData {
            IsPlayerDice = isPlayerDice,
            Result = diceData.GetInt("result") ?? 0,
            Size = (DiceData.DiceSizes) (diceData.GetInt("size") ?? 0),
            RefID = diceData.GetInt("refID") ?? 0
        };

        List<DiceAnimation> tempDiceList = isPlayerDice ? rolledPlayerDice : rolledOpponentDice;

        DiceAnimation existingDice = null;

        // A RefID already on this side ends the coroutine with a warning before the roll is
        // recorded, so a duplicate neither spawns nor counts twice.
        existingDice = tempDiceList.Find(d => d.Data != null && d.Data.RefID == dice.RefID);
        if (existingDice != null) {
            Debug.LogWarning("We already have this dice");
            yield break;
        }

        if (isPlayerDice) {
            GameManager.ins.Player.Rolls.Add(dice);
        } else {
            GameManager.ins.Opponent.Rolls.Add(dice);
        }

        // Reuses the first destroyed slot if there is one, otherwise appends; the chosen index
        // also drives the layout below.
        int newDiceIndex = tempDiceList.FindIndex(d => d == null);
        bool isReplacingDice = false;

        if (newDiceIndex == -1) {
            newDiceIndex = tempDiceList.Count;
        } else {
            isReplacingDice = true;
        }

        // Dice fan out from a centre row: ring ceil(i/2) sets the distance, odd rings shift x by
        // -0.2 and even ones by +0.2, odd indices go up and even ones down. For i = 0, 1, 2, 3
        // this gives (xMod, yMod) of (0.2, 0), (-0.2, 1), (-0.2, -1), (0.2, 2).
        float xMod = Mathf.CeilToInt(newDiceIndex / 2f) % 2 != 0 ? -0.2f : 0.2f;
        float yMod = Mathf.CeilToInt(newDiceIndex / 2f) * (newDiceIndex % 2 != 0 ? 1 : -1);

        //Spawn prefab in
        Vector3 startPosition = new Vector3(((isPlayerDice ? 1f : -1f) * 1f) + xMod, 1 + (yMod * 0.5f), 0);
        // startPosition puts player dice at x = 1 and opponent dice at x = -1 plus xMod, with y =
        // 1 + yMod/2, so player index 1 gives (0.8, 1.5, 0); the 45° turn about X then tilts the
        // whole layout.
        startPosition = Quaternion.Euler(45f, 0, 0) * startPosition;

        // The prefab is the first DicePrefabs entry whose Size matches the roll; it is parented
        // under this manager, so startPosition is local to it.
        DiceAnimation dieSpawned = Instantiate(DicePrefabs.Find(d => d.Size == dice.Size), transform);
        dieSpawned.transform.localScale = Vector3.one * 1.2f;
        dieSpawned.transform.localPosition = startPosition;
        dieSpawned.IsPlayerDice = isPlayerDice;
        dieSpawned.name = "Dice " + dice.RefID;

        // The rolled event fires before the new die is stored in the list.
        GameManager.ins.TriggerOnDiceRolled(isPlayerDice);
        if (!isReplacingDice) {
            tempDiceList.Add(dieSpawned);
        } else {
            // Filling a reused slot keeps the list length and the other dice's indices unchanged.
            tempDiceList[newDiceIndex] = dieSpawned;
        }
        // The caller resumes only after the die's roll animation has run; onFinishedRolling is
        // handed on to it.
        yield return StartCoroutine(dieSpawned.RollDice(dice, onFinishedRolling));
    }

    //Look for dice that are like something we rolled recently and set it to ready
    public void PlayDiceReady(bool isPlayer) {
        // Readies each live die on that side that is not ready yet; dice already ready are left
        // alone.
        List<DiceAnimation> tempDiceList = isPlayer ? rolledPlayerDice : rolledOpponentDice;

        foreach (DiceAnimation d in tempDiceList) {
            if (d != null && d.gameObject != null && !d.IsReady) {
                d.ReadyAttack();
            }
        }
    }

    /// <summary>
    /// An attack takes about 1.9 seconds: the attacking side's dice fly at the defender's
    /// AnimationPtr, the defender's dice explode at once, the impact lands after 0.9 s and the
    /// attacking dice are removed 1 s later.
    /// </summary>
    public IEnumerator PlayDiceAttack(bool isPlayer, Action onImpact = null) {
        List<DiceAnimation> tempDiceList = isPlayer ? rolledPlayerDice : rolledOpponentDice;
        Vector3 endPos = isPlayer ? GameManager.ins.Opponent.AnimationPtr.transform.position : GameManager.ins.Player.AnimationPtr.transform.position;

        AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_startDiceAttack);
        foreach (DiceAnimation d in tempDiceList) {
            if (d != null && d.gameObject != null) {
                d.Attack(endPos);
            }
        }
        // The same variable now points at the defending side's list, which is emptied straight
        // after its dice explode.
        tempDiceList = isPlayer ? rolledOpponentDice : rolledPlayerDice;
        foreach (DiceAnimation d in tempDiceList) {
            if (d != null && d.gameObject != null) {
                Instantiate(DiceExplosionPrefab, d.transform.position, Quaternion.identity);
                Destroy(d.gameObject);
            }
        }

        tempDiceList.Clear();

        yield return new WaitForSeconds(0.9f);

        // onImpact runs right after the impact effect spawns, at the 0.9 s mark.
        Instantiate(DiceImpactPrefab, endPos, Quaternion.identity);
        if (onImpact != null) {
            onImpact();
        }

        yield return new WaitForSeconds(1f);

        // Rebinds to the attacker's list so its dice are destroyed and the list emptied after the
        // second wait.
        tempDiceList = isPlayer ? rolledPlayerDice : rolledOpponentDice;
        foreach (DiceAnimation d in tempDiceList) {
            if (d != null && d.gameObject != null) {
                Destroy(d.gameObject);
            }
        }

        tempDiceList.Clear();
    }

    /// <summary>
    /// Explodes every live die on both sides but keeps the list entries, which then read as null
    /// slots.
    /// </summary>
    public void DestroyAllDice() {
        foreach (DiceAnimation d in rolledPlayerDice) {
            if (d != null && d.gameObject != null) {
                Instantiate(DiceExplosionPrefab, d.transform.position, Quaternion.identity);
                Destroy(d.gameObject);
            }
        }
        foreach (DiceAnimation d in rolledOpponentDice) {
            if (d != null && d.gameObject != null) {
                Instantiate(DiceExplosionPrefab, d.transform.position, Quaternion.identity);
                Destroy(d.gameObject);
            }
        }
    }

    /// <summary>
    /// Returns null when no die on that side has the RefID.
    /// </summary>
    public DiceAnimation GetDice(int id, bool isPlayer) {
        if (isPlayer) {
            return rolledPlayerDice.Find(d => d.Data.RefID == id);
        }
        return rolledOpponentDice.Find(d => d.Data.RefID == id);
    }

    /// <summary>
    /// With no die matching the RefID, the coroutine ends without firing the rolled event.
    /// </summary>
    public IEnumerator ReRollDice(DiceData data, Action<DiceAnimation> onFinishedRolling, bool isPlayerDice) {
        DiceAnimation dice = null;
        if (isPlayerDice) {
            dice = rolledPlayerDice.Find(d => d.Data.RefID == data.RefID);
        } else {
            dice = rolledOpponentDice.Find(d => d.Data.RefID == data.RefID);
        }

        if (dice != null) {
            GameManager.ins.TriggerOnDiceRolled(isPlayerDice);
            yield return StartCoroutine(dice.RollDice(data, onFinishedRolling, true, true));
            // IsPlayerDice is set again only after the roll animation finishes.
            dice.IsPlayerDice = isPlayerDice;
        }
    }

    /// <summary>
    /// Unlike DestroyAllDice, removes dice without explosion effects and empties both lists.
    /// </summary>
    public void RemoveAllDice() {
        foreach (DiceAnimation d in rolledPlayerDice) {
            if (d != null && d.gameObject != null) {
                Destroy(d.gameObject);
            }
        }
        foreach (DiceAnimation d in rolledOpponentDice) {
            if (d != null && d.gameObject != null) {
                Destroy(d.gameObject);
            }
        }
        rolledPlayerDice.Clear();
        rolledOpponentDice.Clear();
    }

    /// <summary>
    /// Switches only player dice: enable plays the reroll_indicator animation state and disable
    /// returns them to rest.
    /// </summary>
    public void ToggleRerollEffect(bool enable, GameObject skippedDice) {
        foreach (DiceAnimation d in rolledPlayerDice) {
            if (d == null) {
                continue;
            }
            // While the tutorial runs and is before step 3, only dice showing a 1 get the
            // indicator; otherwise every player die does.
            if (Tutorial.ins.IsRunning && GameDB.ins.TutorialStep < 3) {
                if (d.Data.Result == 1) {
                    d.GetComponent<Animator>().Play(enable ? "reroll_indicator" : "rest");
                }
            } else {
                d.GetComponent<Animator>().Play(enable ? "reroll_indicator" : "rest");
            }
        }
    }


}
