/*
 * Plays the named animator state on demand, for trying out emotes.
 */
using UnityEngine;

public class EmoteTest : MonoBehaviour {

    public Animator emote;

    public string emoteAnimation;

    public void PlayEmote()
    {
        emote.Play(emoteAnimation);
    }

}
