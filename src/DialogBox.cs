using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

/// <summary>
/// This class handles a universal dialog box.
/// 
/// SomeClass.DialogBox.ins.ShowDialog("title", "message", hasConfirm, hasCancel, "Ok", "Cancel", callback1, callback2);
/// </summary>
public class DialogBox : MonoBehaviour
{
    public static DialogBox ins; // singleton

    public Button ConfirmButton; // confirm button object
    public Button CancelButton; // cancel button object
    public TextMeshProUGUI TextConfirm; // text object for the top element
    public TextMeshProUGUI TextCancel; // text object for the bottom element
    public TextMeshProUGUI TextTitle; // text object for the title
    public TextMeshProUGUI TextInfo; // text object for the dialog text

    public bool IsDisplaying;

    private CanvasGroup group; // a group that contains the interactable objects. (for faster fade in/out)
    private Action confirmDelegate;
    private Action cancelDelegate;
    private Vector3 okayButtonPos;
    private Vector3 cancelButtonPos;

    /// <summary>
    /// Setup the singleton.
    /// </summary>
    private void Awake()
    {
        ins = this;
        group = GetComponent<CanvasGroup>();
        // Button positions are captured before Close() so ShowDialog can restore the confirm
        // button after centring it for a confirm-only dialog.
        okayButtonPos = ConfirmButton.transform.localPosition;
        cancelButtonPos = CancelButton.transform.localPosition;
        // Starts hidden; this also clears any back-button subscription, since Close unsubscribes
        // both handlers.
        Close();
    }

    /// <summary>
    /// Shows a new dialog box
    /// </summary>
    /// <param name="title">Title of the dialog box</param>
    /// <param name="info">Info of the dialog box</param>
    /// <param name="hasConfirm">Should we have a confirm button?</param>
    /// <param name="hasCancel">Should we have a cancel button?</param>
    /// <param name="confirmText">What text the confirm button hsuld have</param>
    /// <param name="cancelText">What text the cancel button should have</param>
    /// <param name="confirmDelegate">What callback should the confirm button reference?</param>
    /// <param name="cancelDelegate">What callback should the cancel button reference?</param>
    public void ShowDialog(string title, string info, bool hasConfirm = true, bool hasCancel = true, string confirmText = "Okay", string cancelText = "Cancel", Action confirmDelegate = null, Action cancelDelegate = null)
    {
        // The dialog is shown through CanvasGroup alpha and raycast blocking rather than
        // SetActive, so the object stays active and keeps its references.
        group.alpha = 1;
        group.interactable = true;
        group.blocksRaycasts = true;

        TextTitle.text = title;
        TextInfo.text = info;
        TextConfirm.text = confirmText;
        TextCancel.text = cancelText;
        this.confirmDelegate = confirmDelegate;
        this.cancelDelegate = cancelDelegate;

        ConfirmButton.gameObject.SetActive(hasConfirm);
        CancelButton.gameObject.SetActive(hasCancel);

        // Without a cancel button the confirm button is moved to x = 0, so it sits centred; with
        // one it goes back to the position recorded in Awake.
        if (!hasCancel)
        {
            ConfirmButton.transform.localPosition = new Vector3(0, okayButtonPos.y, okayButtonPos.z);
        }
        else
        {
            ConfirmButton.transform.localPosition = okayButtonPos;
        }

        IsDisplaying = true;

        // Back maps to Cancel when there is a cancel button, otherwise to Confirm; with neither
        // button, back does nothing to this dialog.
        if (hasCancel)
        {
            // Calling ShowDialog again without Close adds a second subscription, and one back
            // press would then invoke the handler twice.
            AndroidInputHandler.onInputBack += this.Cancel;
        }
        else if (hasConfirm)
        {
            AndroidInputHandler.onInputBack += this.Confirm;
        }
    }

    /// <summary>
    /// Closes the dialog box
    /// </summary>
    public void Close()
    {
        group.alpha = 0;
        group.interactable = false;
        group.blocksRaycasts = false;
        confirmDelegate = null;
        cancelDelegate = null;
        IsDisplaying = false;
        // Both are removed because Close does not know which handler ShowDialog added; removing
        // one that was never added has no effect.
        AndroidInputHandler.onInputBack -= this.Cancel;
        AndroidInputHandler.onInputBack -= this.Confirm;
    }

    /// <summary>
    /// Closes the dialog box with the confirm delegate
    /// </summary>
    public void Confirm()
    {
        // Close runs before the callback, so a callback that opens a new dialog keeps it.
        Action callback = confirmDelegate;
        Close();

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Closes the dialog box with the cancel delegate
    /// </summary>
    public void Cancel()
    {
        // Same order as Confirm: Close resets the state, then the callback runs.
        Action callback = cancelDelegate;
        Close();

        if (callback != null)
        {
            callback();
        }
    }
}
