using UnityEngine;
using System;

/// <summary>
/// Defines a UI panel to be shown and/or hidden. Mostly relays events to the panel systems and handles CanvasGroup if any
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class Panel : MonoBehaviour
{
    /// <summary>
    /// Only panels with this flag update PanelManager's current and last panel.
    /// </summary>
    public bool CanClosePanel; // can it be closed?

    [HideInInspector]
    public CanvasGroup Group;

    public event Action OnOpen;
    public event Action OnClose;

    /// <summary>
    /// Register CanvasGroup
    /// </summary>
    private void Awake()
    {
        Group = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Reset events
    /// </summary>
    private void OnDisable()
    {
        // Disabling drops all subscribers, so listeners must subscribe again after the panel is
        // re-enabled.
        OnClose = null;
        OnOpen = null;
    }

    /// <summary>
    /// Handle ClosePanel
    /// </summary>
    public void ClosePanel()
    {
        if (OnClose != null)
        {
            // OnClose and OnOpen are one-shot: they are cleared after they fire, so each
            // subscription runs at most once.
            OnClose();
        }
        OnClose = null;

        SendMessage("HidePanel", SendMessageOptions.DontRequireReceiver);
        Group.interactable = false;
        Group.blocksRaycasts = false;
        Group.alpha = 0;
    }

    /// <summary>
    /// Handle OpenPanel
    /// </summary>
    public void OpenPanel()
    {
        if (OnOpen != null)
        {
            OnOpen();
        }
        OnOpen = null;

        Group.interactable = true;
        Group.blocksRaycasts = true;
        Group.alpha = 1;
        // ShowPanel is sent after the group is visible; HidePanel in ClosePanel is sent before it
        // is hidden.
        SendMessage("ShowPanel", SendMessageOptions.DontRequireReceiver);
    }
}
