/*
 * Holds an emote animator and a ready flag SetReady restores.
 */
using UnityEngine;

public class EmoteController : MonoBehaviour {
    public Animator AnimatorPtr;
    public bool IsReady = true;

    public void SetReady() {
        IsReady = true;
    }
}
