/*
 * Shows one floating message and then removes it. SetText colours and fills the TextMeshPro
 * component and starts FadeOut, which nudges the object up 2 units, waits 1.25 s, moves it 50
 * units up over 1 s, and destroys it a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIInfoText : MonoBehaviour
{
    TextMeshProUGUI textMesh;

    public void SetText(string text)
    {
        SetText(text, Color.white);
    }
 
    public void SetText(string text, Color col)
    {
        // The component is looked up here, so FadeOut, which reads textMesh, must be started only
        // from SetText.
        textMesh = GetComponent<TextMeshProUGUI>();
        textMesh.color = col;
        textMesh.text = text;

        StartCoroutine(FadeOut());
    }

    IEnumerator FadeOut()
    {
        Color col = textMesh.color;

        LeanTween.move(this.gameObject, transform.position + new Vector3(0, 2), 0.35f).setEaseOutElastic().setEaseSpring();
        yield return new WaitForSeconds(1.25f); 
        LeanTween.move(this.gameObject, transform.position + new Vector3(0, 50), 1f);
        yield return new WaitForSeconds(1.0f); 
        Destroy(gameObject);
    }
}
