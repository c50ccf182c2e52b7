using UnityEngine;

public class ConsentPopup : MonoBehaviour
{

    public GameObject contentHolder1;
    public GameObject contentHolder2;

    /// <summary>
    /// The popup always opens on the first page.
    /// </summary>
    public void Show(bool enableCloseButton)
    {
        gameObject.SetActive(true);
        ShowContent1();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void ShowContent1()
    {
        contentHolder1.SetActive(true);
        contentHolder2.SetActive(false);
    }

    void ShowContent2()
    {
        contentHolder1.SetActive(false);
        contentHolder2.SetActive(true);
    }

    /// <summary>
    /// The state is saved before ConsentReceived because ConsentReceived reads the saved state to
    /// choose the bool it raises.
    /// </summary>
    public void YesButtonPressed()
    {
        PrivacyConsentHandler.instance.SaveUserConsentState(PrivacyConsentHandler.UserConsentStates.ConsentGivenYes);
        PrivacyConsentHandler.instance.ConsentReceived();
        Hide();
    }

    /// <summary>
    /// Nothing is saved here. A refusal is stored only by Agree on the second page.
    /// </summary>
    public void NoButtonPressed()
    {
        ShowContent2();
    }

    public void AgreeButtonPressed()
    {
        // Saving ConsentGivenNo makes ConsentReceived raise false.
        PrivacyConsentHandler.instance.SaveUserConsentState(PrivacyConsentHandler.UserConsentStates.ConsentGivenNo);
        PrivacyConsentHandler.instance.ConsentReceived();
        Hide();
    }

    /// <summary>
    /// This returns to the first page without saving.
    /// </summary>
    public void BackButtonPressed()
    {
        ShowContent1();
    }

    public void PrivacyPolicyURLButtonPressed()
    {
        Application.OpenURL("http://privacy.example/privacy");
    }

    public void CloseButtonPressed()
    {
        Hide();
    }
}
