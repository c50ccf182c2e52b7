/*
 * Shows a die's result and animates its roll and attack. Both RollDice forms turn NumberMesh to
 * RollRotations[value-1] and set the matching face texture, so values run from 1 to the list
 * lengths; the coroutine form also stores the DiceData and times the landing sounds. The callback
 * is kept until FinishedRolling fires it once, and Attack must store the target before DiceAttack
 * tweens there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiceAnimation : MonoBehaviour
{
    public GameObject NumberMesh;
    public GameObject MeshHolder;

    public MeshRenderer ShowNum;
    public DiceData.DiceSizes Size;
    public bool IsPlayerDice;

    [HideInInspector] public bool PlayedAnimation;
    [HideInInspector] public bool IsReady;

    public List<Vector3> RollRotations = new List<Vector3>();
    public List<Texture2D> NumberTextures = new List<Texture2D>();

    public float AttackTime = 0.2f;
    public float RandomRotationSpread;

    Vector3 opponentPos;

    public DiceData Data { get { return data; } }

    Action<DiceAnimation> tempCallback;
    DiceData data;

    public void RollDice(int value, Action<DiceAnimation> callback = null, bool playAnimation = true, bool isReroll = false)
    {
        tempCallback = callback;
        NumberMesh.transform.localEulerAngles = RollRotations[value - 1];
        ShowNum.material.mainTexture = NumberTextures[value - 1];

        if (playAnimation == true)
        {
            // Resetting first keeps the random yaw from piling up across rolls; the coroutine form
            // adds its yaw without this reset.
            MeshHolder.transform.localEulerAngles = Vector3.zero;
            float rng = UnityEngine.Random.Range(-RandomRotationSpread, +RandomRotationSpread);
            MeshHolder.transform.Rotate(0.0f, rng, 0.0f);

            this.gameObject.GetComponent<Animator>().Play("itemGameRoll");
        }
    }

    /// <summary>
    /// Must run through StartCoroutine, and the sounds play only when playAnimation is true.
    /// </summary>
    public IEnumerator RollDice(DiceData data, Action<DiceAnimation> callback = null, bool playAnimation = true, bool isReroll = false) {

        this.data = data;
        tempCallback = callback;

        NumberMesh.transform.localEulerAngles = RollRotations[data.Result - 1];
        ShowNum.material.mainTexture = NumberTextures[data.Result - 1];
        if (playAnimation == true)
        {
            AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_diceRolled, 0.2f);
            float rng = UnityEngine.Random.Range(-RandomRotationSpread, +RandomRotationSpread);
            MeshHolder.transform.Rotate(0.0f, rng, 0.0f);
            this.gameObject.GetComponent<Animator>().Play(isReroll == false ? "roll" : "reroll");
            if (isReroll == true)
            {
                // Sounds: ground hit at 0.46 s and landing at 0.75 s, or at 0.76 s and 1.05 s for
                // a reroll.
                yield return new WaitForSeconds(0.3f);
            }
            yield return new WaitForSeconds(0.46f);
            AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_diceHitGround, 0);
            yield return new WaitForSeconds(0.29f);
            AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_diceLand2, 0);
           
        }
    }

    public void FinishedRolling()
    {
        if (tempCallback != null)
        {
            tempCallback(this);
            // Cleared so that a second FinishedRolling call does nothing.
            tempCallback = null;
        }

    }

    public void Attack(Vector3 endPos)
    {
        opponentPos = endPos;
        // IsReady is set by ReadyAttack and is not cleared here, so later attacks keep the ready
        // variant.
        this.gameObject.GetComponent<Animator>().Play(IsReady == false ? "attack" : "attack_ready");
    }

    public void ReadyAttack()
    {
        IsReady = true;
        this.gameObject.GetComponent<Animator>().Play("ready");
    }

    public void DiceAttack()
    {
        LeanTween.move(this.gameObject, opponentPos, AttackTime).setEase(LeanTweenType.easeInBack);
    }

}
