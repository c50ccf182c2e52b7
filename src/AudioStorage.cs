/*
 * Static holder for shared button sound clips, registered in Awake.
 */
using UnityEngine;

public class AudioStorage : MonoBehaviour {

    public static AudioStorage ins;

    public AudioClip ButtonPress, ButtonFail;

    private void Awake()
    {
        ins = this;
    }
}
