/*
 * Raises OnActivate with this EmoteID when ActivateEmote runs, if anyone subscribed.
 */
using UnityEngine;

public class EmoteSelector : MonoBehaviour {
    public string EmoteID;

    public event System.Action<string> OnActivate;

    void OnDisable() {
    }

    public void ActivateEmote() {
        if (OnActivate != null) {
            OnActivate(EmoteID);
        }
    }
}
