/*
 * Drives a Facebook login toggle. Start labels the button from the stored useFacebook flag.
 * Authenticate asks GameSparksManager for Facebook authentication when the flag is 0, and
 * otherwise falls back to device authentication, which the label presents as logging out. Only the
 * FACEBOOK type does anything.
 */
using UnityEngine;
using TMPro;

public class UIAuthenticationButton : MonoBehaviour
{
	public GameSparksManager.AuthenticationTypes Type;
	public TextMeshProUGUI TextButton;

	public void Start()
	{
		switch (Type)
		{
			case GameSparksManager.AuthenticationTypes.FACEBOOK:
				TextButton.text = PlayerPrefs.GetInt("useFacebook", 0) != 0 ? "LOGOUT OF FACEBOOK" : "LOGIN WITH FACEBOOK";
				break;
		}
	}

	public void Authenticate()
	{
		switch (Type)
		{
			case GameSparksManager.AuthenticationTypes.FACEBOOK:
				if (PlayerPrefs.GetInt("useFacebook", 0) == 0)
				{
					Singleton<GameSparksManager>.Ins.Authenticate(GameSparksManager.AuthenticationTypes.FACEBOOK);
				}
				else
				{
					Singleton<GameSparksManager>.Ins.Authenticate(GameSparksManager.AuthenticationTypes.DEVICE);
				}
				break;
		}
	}
}
