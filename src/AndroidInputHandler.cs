using UnityEngine;
using TMPro;
using System;

public class AndroidInputHandler : MonoBehaviour
{
    public static event Action onInputBack;

    public static event Action onInputHome;

    /// <summary>
    /// Disabling drops all static subscribers, so listeners must subscribe again afterwards.
    /// </summary>
    void OnDisable()
    {
        onInputBack = null;
        onInputHome = null;
    }

    void Update()
    {
        //Back
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The current panel handles back before the onInputBack subscribers run.
            CloseCurrentPanel();

            if (onInputBack != null)
                onInputBack();
        }

        //Home
        if (Input.GetKeyDown(KeyCode.Home))
        {
            if (onInputHome != null)
                onInputHome();
        }
    }

    public void CloseCurrentPanel()
    {
        Panel panel = PanelManager.ins.CurrentPanel;
        // Back is ignored while the tutorial runs or when no panel is open.
        if (panel != null && !Tutorial.ins.IsRunning)
        {
            IInputHandler inputHandler = panel.GetComponent<IInputHandler>();
            if (inputHandler != null)
            {
                inputHandler.Back();
            }
        }
    }

    public static void Clear()
    {
        onInputBack = null;
        onInputHome = null;
    }
}
