using UnityEngine;

/// <summary>
/// Handles quitting accross the game when using the generic Android back button (or ESCAPE on desktop). 
/// </summary>
public class QuitGameHandler : MonoBehaviour
{
    public bool MatchPanel; // should we try to match the gameObject with the current panel?

    private void OnEnable()
    {
        AndroidInputHandler.onInputBack += this.HandleQuit;
    }

    private void OnDisable()
    {
        AndroidInputHandler.onInputBack -= this.HandleQuit;
    }

    private void HandleQuit()
    {
        // we need to match the panels
        if (MatchPanel && PanelManager.ins.CurrentPanel != GetComponent<Panel>())
        {
            return;
        }

        // dialog box is showing, close it instead of the gameObject
        if (DialogBox.ins.IsDisplaying)
        {
            DialogBox.ins.Close();
            return;
        }
        else
        {
            // Cancel passes null, so cancelling simply closes the dialog.
            DialogBox.ins.ShowDialog("Quit game", "Do you want to quit the game?", true, true, "Quit", "Cancel", () => {
                Application.Quit();
            }, null);
        }
    }
}
