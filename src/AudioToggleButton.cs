/*
 * Keeps a UI Toggle in step with the shared AudioPlayer's music or SFX setting, flips that setting
 * when the toggle changes, and shows the result as "Music ON/OFF" or "SFX ON/OFF".
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AudioToggleButton : MonoBehaviour
{
	public TextMeshProUGUI StatusText;
	public AudioPlayer.AUDIO_TYPES AudioType;

	private Toggle toggle;

	private void Awake()
	{
		toggle = GetComponent<Toggle>();
	}

	// Use this for initialization
	void Start ()
	{
		if (AudioPlayer.ins != null)
		{
			if (AudioType == AudioPlayer.AUDIO_TYPES.MUSIC)
				toggle.isOn = AudioPlayer.ins.IsMusicEnabled;
			else
				toggle.isOn = AudioPlayer.ins.IsSFXEnabled;
		}
		// The saved state is applied to isOn before ToggleAudio is attached, so restoring it
		// cannot flip the player's setting.
		toggle.onValueChanged.RemoveAllListeners();
		toggle.onValueChanged.AddListener(ToggleAudio);

		UpdateLabel();
	}

	/// <summary>
	/// The isOn argument is ignored: the player's own setting is flipped, and the label then reads
	/// that setting back.
	/// </summary>
	private void ToggleAudio(bool isOn)
	{
		if (AudioType == AudioPlayer.AUDIO_TYPES.MUSIC)
			AudioPlayer.ins.ToggleMusic();
		else
			AudioPlayer.ins.ToggleSFX();

		UpdateLabel();
	}

	private void UpdateLabel()
	{
		if (AudioPlayer.ins == null)
			return;

		if (AudioType == AudioPlayer.AUDIO_TYPES.MUSIC)
			StatusText.text = string.Format("Music {0}", (AudioPlayer.ins.IsMusicEnabled ? "ON" : "OFF"));
		else
			StatusText.text = string.Format("SFX {0}", (AudioPlayer.ins.IsSFXEnabled ? "ON" : "OFF"));
	}
}
