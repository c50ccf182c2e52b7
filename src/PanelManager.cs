using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Main panel manger. Leverages between panels. 
/// </summary>
public class PanelManager : MonoBehaviour
{
    public static PanelManager ins;

    public Panel CurrentPanel { get; protected set; } // current panel to be shown
    public Panel StartPanel; // initial panel

    public List<Transform> ExtraRoots = new List<Transform>();

    private List<Panel> PanelList = new List<Panel>(); // List of all panels to cross-check
    private Panel lastPanel;

    private float animationSpeed = 3.0f;

    private void Awake()
    {
        // singleton
        ins = this;

        // add the manager itself as a default root
        ExtraRoots.Add(transform);

        // gather all panels in the root and also in extra roots
        foreach (Transform e in ExtraRoots)
        {
            foreach (Transform t in e)
            {
                Panel p = t.GetComponent<Panel>();

                if (p != null)
                {
                    PanelList.Add(p);
                }
            }
        }
    }

    private IEnumerator Start()
    {
        // Disable all panels
        foreach (Panel p in PanelList)
        {
            // Make sure all panels are actually enabled in Start (instead of forcing the client to have everything enabled)
            p.gameObject.SetActive(true);
            HidePanel(p);

        }

        // wait one frame and show start panel
        yield return null;

        if (StartPanel != null)
        {
            ShowPanel(StartPanel, false, false);
            CurrentPanel = StartPanel;
        }
    }

    /// <summary>
    /// Shows a panel using transition outwards (for example; store to main)
    /// </summary>
    /// <param name="panel">Panel to show</param>
    public void ShowPanelBackwards(string panel)
    {
        ShowPanel(panel, true, true, -1);
    }

    /// <summary>
    /// Hides a panel by name
    /// </summary>
    /// <param name="panel">Panel to hide</param>
    public void HidePanel(string panel)
    {
        foreach (Panel p in PanelList)
        {
            // The name matches either exactly or with the "[Panel] " prefix.
            if (p.name == panel || p.name == "[Panel] " + panel)
            {
                HidePanel(p);
                return;
            }
        }
    }

    /// <summary>
    /// Hides a panel
    /// </summary>
    /// <param name="panel">Panel to hide</param>
    public void HidePanel(Panel panel)
    {
        panel.ClosePanel();

        if (panel.CanClosePanel)
            CurrentPanel = lastPanel;
    }

    /// <summary>
    /// Hides a panel without changing the current panel flag
    /// </summary>
    /// <param name="panel">Panel to hide</param>
    public void HidePanelKeepCurrent(Panel panel)
    {
        panel.ClosePanel();
    }

    /// <summary>
    /// Shows a panel by keeping the other panels active
    /// </summary>
    /// <param name="panel">Panel to show</param>
    public void ShowPanelKeepOthers(string panel)
    {
        ShowPanel(panel, false, false, 1);
    }

    /// <summary>
    /// Shows a panel by keeping the other panels active
    /// </summary>
    /// <param name="panel">Panel to show</param>
    public void ShowPanelKeepOthers(Panel panel)
    {
        ShowPanel(panel, false);
    }

    /// <summary>
    /// Shows a panel by hiding other panels
    /// </summary>
    /// <param name="panel">Panel to show</param>
    public void ShowPanel(Panel panel)
    {
        ShowPanel(panel, true, false, 1);
    }

    /// <summary>
    /// Shows a panel by hiding other panels
    /// </summary>
    /// <param name="panel">Panel to show</param>
    public void ShowPanel(string panel)
    {
        ShowPanel(panel, true, false, 1);
    }

    /// <summary>
    /// Shows a panel by name
    /// </summary>
    /// <param name="panel">Panel to show</param>
    /// <param name="disableOthers">Should we disable the other panels?</param>
    /// <param name="animate">Should we apply a panel transition fade in / out animation?</param>
    /// <param name="direction">What direction should we take (for animating purposes)</param>
    public void ShowPanel(string panel, bool disableOthers, bool animate, int direction)
    {
        foreach (Panel p in PanelList)
        {
            if (p.name == panel || p.name == "[Panel] " + panel)
            {
                ShowPanel(p, disableOthers, animate, direction);
                return;
            }
        }
    }

    /// <summary>
    /// Show a panel
    /// </summary>
    /// <param name="panel">Panel to show</param>
    /// <param name="disableOthers">Should we disable the other panels?</param>
    /// <param name="animate">Should we apply a panel transition fade in / out animation?</param>
    /// <param name="direction">What direction should we take (for animating purposes)</param>
    public void ShowPanel(Panel panel, bool disableOthers = true, bool animate = false, int direction = 1)
    {
        // if this panel can be closed, then update the last visited panel value and the current panel value
        if (panel.CanClosePanel)
        {
            // Runs before the hide loop, so CurrentPanel already points at the new panel when the
            // loop runs and the old panel does not match the fade-out test.
            lastPanel = CurrentPanel;
            CurrentPanel = panel;
        }

        // disable other panels?
        if (disableOthers)
        {
            foreach (Panel p in PanelList)
            {
                if (p != panel)
                {
                    // disable all panels but this one. show the fade out effect if the panel is the current panel
                    if (animate && CurrentPanel == p)
                    {
                        // The outgoing panel slides the opposite way, so a forward move pushes the
                        // old panel to the left.
                        StartCoroutine(FadeOutPanel(p.GetComponent<RectTransform>(), direction * -1));
                    }
                    else
                    {
                        HidePanelKeepCurrent(p);
                    }
                    // send the hide message as well.
                    p.SendMessage("HidePanel", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // if we animated the panel, we need to use the fade animation to show
        if (animate)
        {
            panel.OpenPanel();
            StartCoroutine(FadeInPanel(panel.GetComponent<RectTransform>(), direction));
        }
        else
        {
            panel.OpenPanel();
        }
    }

    /// <summary>
    /// Show the last visited panel
    /// </summary>
    public void ShowLastPanel(bool animate = false)
    {
        // lastPanel is null until a closable panel has been shown over another one.
        if (lastPanel != null)
            ShowPanel(lastPanel, true, animate, -1);
    }

    /// <summary>
    /// Show a panel with a fade in animation
    /// </summary>
    /// <param name="panel">Panel.</param>
    /// <param name="dir">Direction.</param>
    private IEnumerator FadeInPanel(RectTransform panel, int dir = 1)
    {
        float timer = 0.0f;
        // The panel starts one width to the side (dir 1 is right, -1 is left) and reaches 0 after
        // about a third of a second at speed 3.
        Vector3 startPos = new Vector3(panel.rect.width * dir, 0.0f, 0.0f);

        panel.localPosition = startPos;

        while (timer < 1.0)
        {

            timer += Time.deltaTime * animationSpeed;

            // The panel is set straight to timer's position each frame, without a final snap, so
            // it ends where the last step put it.
            panel.localPosition = Vector3.Lerp(startPos, Vector3.zero, timer);
            yield return null;
        }
    }

    /// <summary>
    /// Hide the panel with a fade out animation
    /// </summary>
    /// <param name="panel">Panel</param>
    /// <param name="dir">Direction</param>
    private IEnumerator FadeOutPanel(RectTransform panel, int dir = -1)
    {
        float timer = 0.0f;
        Vector3 endPos = new Vector3(panel.rect.width * dir, 0.0f, 0.0f);

        panel.localPosition = Vector3.zero;

        while (timer < 1.0)
        {
            timer += Time.deltaTime * animationSpeed;

            panel.localPosition = Vector3.Lerp(Vector3.zero, endPos, timer);
            yield return null;
        }
    }

    /// <summary>
    /// Returns a panel by name
    /// </summary>
    /// <returns>The panel.</returns>
    /// <param name="name">Name (FindsClosest).</param>
    public Panel GetPanel(string name)
    {
        // Substring match: the first panel in list order whose name contains the text is returned.
        return PanelList.Find(p => p.name.Contains(name));
    }
}
