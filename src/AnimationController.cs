/*
 * Drives a character's emotes and the emote wheel. Each EmoteSelector's OnActivate feeds
 * PlayEmote, which plays the emote plus a "roll" on the mage's PlayerController animator, reports
 * local emotes through GameSparksManager, closes the wheel and starts a cooldown. canPlayEmote
 * blocks OpenEmoteWheel until WaitForEmote sees Emote.IsReady again and the delay has passed.
 * isWheelOpen holds the wheel state, and selector colliders are enabled only while the wheel is
 * open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimationController : MonoBehaviour {

    public Animator AnimatorPtr;
    public Animator MagePtr;

    public EmoteWheel Wheel;

    public GameObject TurnIndicator;

    private bool isWheelOpen = false;

    private bool canPlayEmote = true;

    public EmoteController Emote;

    public List<EmoteSelector> EmoteSelectors = new List<EmoteSelector>();

    private float delay = 0f;
    /// <summary>
    /// Added to delay after each finished emote, so with 0.5 the cooldowns run 0, 0.5, then 1.0
    /// seconds.
    /// </summary>
    private float extraDelayPerEmote = 0f;

    void Start()
    {
        if(Wheel != null)
        { 
            Wheel.gameObject.SetActive(false);
        }

        if(EmoteSelectors.Count > 0)
        {
            // Each selector's id goes to PlayEmote with isRemote left false, so picks from the
            // wheel are reported.
            EmoteSelectors.ForEach(o => o.OnActivate += id => PlayEmote(id));
        }

    }

    public void PlayAnimation(string animString)
    {
        AnimatorPtr.Play(animString);
    }

    public void PlayEmote(string emote, bool isRemote = false)
    {
        canPlayEmote = false;
        Emote.IsReady = false;
        Emote.AnimatorPtr.Play(emote);
        MagePtr.GetComponent<PlayerController>().CharacterAnimator.Play("roll");


        // Remote emotes are only replayed here, so only local ones are sent as a SendEmote log
        // event with the current challenge ID.
        if (!isRemote)
        {


            JSONObject data = new JSONObject();
            data.Add(Singleton<GameSparksManager>.Ins.AddRequestData("emoteID", emote));
            data.Add(Singleton<GameSparksManager>.Ins.AddRequestData("challengeID", GameManager.ins.CurrentChallengeID));
            Singleton<GameSparksManager>.Ins.SendLogEvent("SendEmote", data, null);
        }

        if (Wheel != null)
        {

            CloseEmoteWheel();

            // WaitForEmote is what sets canPlayEmote back to true, and it is started only when
            // Wheel is set.
            StartCoroutine(WaitForEmote()); ;
        }
    }

    IEnumerator WaitForEmote()
    {
        while (!Emote.IsReady)
        {
            yield return null;
        }
        yield return new WaitForSeconds(delay);
        canPlayEmote = true;
        delay +=(extraDelayPerEmote);
    }

    public void OpenEmoteWheel()
    {
        if (!canPlayEmote)
        {
            return;
        }

        if (!isWheelOpen)
        {
            isWheelOpen = true;
            Wheel.gameObject.SetActive(true);
            Wheel.AnimatorPtr.Play("wheel_open");
            PlayerPrefs.SetInt(Singleton<GameSparksManager>.Ins.PlayerID + "_hasUsedEmote", 1);
            GameManager.ins.EmoteWheel.SetActive(false);
            for (int i = 0; i < EmoteSelectors.Count; ++i)
            {
                EmoteSelectors[i].GetComponent<BoxCollider2D>().enabled = true;
            }
        }
        else
        {
            CloseEmoteWheel();
        }
    }

    public void CloseEmoteWheel()
    {
        if (isWheelOpen)
        {
            isWheelOpen = false;

            for(int i = 0; i < EmoteSelectors.Count; ++i)
            {
                EmoteSelectors[i].GetComponent<BoxCollider2D>().enabled = false;
            }
            Wheel.gameObject.SetActive(false);
        }
    }


}
