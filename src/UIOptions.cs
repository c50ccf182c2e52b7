/*
 * Options panel for choosing which display name the player uses and for opening the privacy page.
 * On show, it ticks the toggle for the current DisplayNameIndex, remembers that index and labels
 * the toggles. Each toggle change writes the ticked index to the GameSparksManager singleton at
 * once. On hide, if the ticked index differs from the one remembered at open, it sends a
 * ChangeUserDetailsRequest with the resulting display name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using TMPro;

public class UIOptions : MonoBehaviour, IInputHandler
{
	public List<Toggle> UserNameToggles = new List<Toggle>();
	public List<TextMeshProUGUI> UserNameToggleTexts = new List<TextMeshProUGUI>();
	/// <summary>
	/// Index ticked when the panel opened. HidePanel compares against it so that no request is sent
	/// when nothing changed.
	/// </summary>
	private int displayNameIndexOnOpen;
	public GameObject PrivacyButton;

	public void ShowPanel()
	{
		// DisplayNameIndex has to be a valid index into UserNameToggles, or this line throws.
		UserNameToggles[Singleton<GameSparksManager>.Ins.DisplayNameIndex].isOn = true;
		displayNameIndexOnOpen = Singleton<GameSparksManager>.Ins.DisplayNameIndex;

		var currentState = PlayerPrefs.GetString(PrivacyConsentHandler.playerPrefKey, string.Empty);
        // Hides the privacy button when the stored consent state is NotNeeded or UnknownCountry.
        // Nothing in this class shows it again.
        if (currentState == PrivacyConsentHandler.UserConsentStates.NotNeeded.ToString() || 
			currentState == PrivacyConsentHandler.UserConsentStates.UnknownCountry.ToString())
        {
            //hide the privacy button
            PrivacyButton.SetActive(false);
        }

		for (int i=0;i<UserNameToggleTexts.Count;i++)
		{
			string text = string.Empty;
			// Labels map by position: 0 is the default name, and 1 and 2 use the names from the
			// two external login types. Any further index gets an empty label.
			switch (i)
			{
				case 0:
					text = "Default: " + "Player";
					break;
				case 1:
					text = "Facebook: " + Singleton<GameSparksManager>.Ins.GetDisplayName(GameSparksManager.AuthenticationTypes.FACEBOOK);
					break;
				case 2:
					text = "Google Play: " + Singleton<GameSparksManager>.Ins.GetDisplayName(GameSparksManager.AuthenticationTypes.GPLAY);
					break;
			}
			UserNameToggleTexts[i].text = text;
		}
	}

	public void HidePanel()
	{
		for (int i = 0; i < UserNameToggles.Count; i++)
		{
			// Only the first ticked toggle counts, and the loop returns after sending one request.
			if (UserNameToggles[i].isOn && displayNameIndexOnOpen != i)
			{
				Singleton<GameSparksManager>.Ins.DisplayNameIndex = i;

				// The reply callback is empty, so the outcome of the name change is not acted on
				// here.
				new GameSparks.Api.Requests.ChangeUserDetailsRequest().SetDisplayName(Singleton<GameSparksManager>.Ins.DisplayName).Send((response) =>
				{ });
				return;
			}
		}
	}

	/// <summary>
	/// Does not read isOn. It scans for the first ticked toggle instead.
	/// </summary>
	public void OnSelectUserName(bool isOn)
	{
		for (int i = 0; i < UserNameToggles.Count; i++)
		{
			if (UserNameToggles[i].isOn)
			{
				Singleton<GameSparksManager>.Ins.DisplayNameIndex = i;
				return;
			}
		}
	}

	public void PrivacySettings()
	{
		Application.OpenURL("http://brilaro.com/privacy");
	}

	public void Back()
	{
		PanelManager.ins.HidePanel(GetComponent<Panel>());
	}
}
