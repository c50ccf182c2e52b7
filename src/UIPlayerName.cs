/*
 * Keeps a world-space name label equal to the GameSparksManager display name. It refreshes on
 * Start and on each OnNameUpdated raised while enabled.
 */
using UnityEngine;
using TMPro;

public class UIPlayerName : MonoBehaviour {
	public TextMeshPro TextName;

    public void OnEnable()
    {
        GameSparksManager.OnNameUpdated += UpdateText;
    }

    public void OnDisable()
    {
        GameSparksManager.OnNameUpdated -= UpdateText;
	}

    void Start () {
		UpdateText();
	}
	
    public void UpdateText()
    {
		// Skips the update when the singleton does not exist yet.
		if (Singleton<GameSparksManager>.Ins != null)
			TextName.text = Singleton<GameSparksManager>.Ins.DisplayName;
	}
}
