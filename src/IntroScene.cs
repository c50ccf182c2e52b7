/*
 * Hides the logo in Awake and shows it with its enter animation one frame after Start begins. When
 * PrivacyConsentHandler reports acceptance, the tap prompt appears and WaitForInput waits for a
 * fresh press. It then fades WhiteoutImage to opaque white over about a quarter second and loads
 * the playground scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class IntroScene : MonoBehaviour
{
    public Image WhiteoutImage;

    public GameObject TapToContinue;
    public Animator Logo;

    public static bool ShownIntroScene = false;
	// Use this for initialization
	void Awake ()
    {
        Logo.gameObject.SetActive(false);
        TapToContinue.SetActive(false);
    }

    private void OnEnable()
    {
        PrivacyConsentHandler.OnConsentGiven += HandleConsent;
    }

    private void OnDisable()
    {
        PrivacyConsentHandler.OnConsentGiven -= HandleConsent;
    }

    private void HandleConsent(bool accepted)
    {
        if (accepted)
        {
            TapToContinue.SetActive(true);
            StartCoroutine(WaitForInput());
        }
    }

    IEnumerator Start()
    {
        yield return null;

        Logo.gameObject.SetActive(true);
        Logo.Play("logo_enter");
    }

    IEnumerator WaitForInput()
    {
        // Waits for the button to be released, so a press already held when consent arrives is not
        // taken as the tap.
        while (Input.GetMouseButton(0))
        {
            yield return null;
        }
        while (!Input.GetMouseButton(0))
        {
            yield return null;
        }

        float timer = 0;
        Color col = Color.white;
        while(timer < 1)
        {
            // Multiplying by 4 makes the fade last about 0.25 s; at 60 fps, alpha rises by roughly
            // 0.067 per frame.
            timer += Time.deltaTime * 4;
            col.a = timer;
            WhiteoutImage.color = col;
            yield return null;
        }

        // Sets alpha to exactly 1, because the last loop step can leave it slightly above 1.
        WhiteoutImage.color = Color.white;

        SceneManager.LoadScene("playground");

    }
}
