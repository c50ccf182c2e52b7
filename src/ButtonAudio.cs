/*
 * Plays the shared button-press sound on pointer down, but only while the Button on this object is
 * interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonAudio : MonoBehaviour, IPointerDownHandler
{
	Button button;

	void Awake ()
	{
		button = GetComponent<Button>();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (button != null && button.interactable)
			AudioPlayer.ins.PlaySFX(GameDB.ins.SFX_buttonPressed);
	}
}
