/*
 * Shows the title above the subtitle, and two seconds later removes itself from UICalloutManager's
 * lists and plays its end animation.
 */
using UnityEngine;
using TMPro;

public class UICalloutInfo : MonoBehaviour 
{
    public TextMeshProUGUI TextTitle;


    public void SetInfo(string title, string subtitle)
    {
        TextTitle.text = string.Format("{0}\n{1}", title, subtitle);

        Invoke("FadeOut", 2f);
    }

    private void FadeOut()
    {
        UICalloutManager.ins.RemoveCallout(this);
        GetComponent<Animator>().Play("callout_end");
    }
}
