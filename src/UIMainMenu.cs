/*
 * Main menu panel: showing it turns on its decorations, starts the main music and asks GameManager
 * to check the new tag, while Back opens a quit confirmation dialog.
 */
using UnityEngine;

public class UIMainMenu : MonoBehaviour, IInputHandler
{
	public GameObject Background, IPhoneXBar, NameTag;
	/// <summary>
	/// Cleared while the quit dialog is pending and set again when that dialog is cancelled or when
	/// Back closes a dialog, so repeated Back presses open only one dialog.
	/// </summary>
	private bool canGoBack = true;

	public void ShowPanel()
	{
		Background.SetActive(true);
		IPhoneXBar.SetActive(true);
		NameTag.SetActive(true);
		AudioPlayer.ins.SetMusic(GameDB.ins.MusicMain, null);
		GameManager.ins.CheckNewTag();
	}

	public void HidePanel()
	{
		IPhoneXBar.SetActive(false);
		Background.SetActive(false);
		NameTag.SetActive(false);
	}

	public void Back()
	{
		// Back has no effect while a challenge ID is set.
		if (!string.IsNullOrEmpty(GameManager.ins.CurrentChallengeID))
			return;

		if (DialogBox.ins.IsDisplaying)
		{
			DialogBox.ins.Close();
			canGoBack = true;
		}
		else if (canGoBack)
		{
			canGoBack = false;
			Invoke("ShowExitMessage", 0.01f);
		}
	}

	void ShowExitMessage()
	{
		DialogBox.ins.ShowDialog("Quit game", "Do you want to quit the game?", true, true, "Quit", "Cancel",
		() =>
		{
			Application.Quit();
		},
		() =>
		{
			canGoBack = true;
		});
	}

}
