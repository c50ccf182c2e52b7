/*
 * Queues floating messages and shows them one at a time. ShowText only appends to a list. A
 * coroutine started in Awake polls that list, and for each entry it instantiates the prefab under
 * this transform, places and aligns it by type, hands it the text and colour, removes the entry
 * and waits half a second before the next. The static ins points to the most recent instance to
 * run Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class UIInfoTextManager : MonoBehaviour
{
    public static UIInfoTextManager ins;
    public UIInfoText InfoTextPrefab;

    public enum InfoType 
    { 
        GENERAL, 
        PLAYER, 
        OPPONENT 
    }

    public class InfoText 
    { 
        public string Text;
        public InfoType Type;
        public Color Col; 
    }

    List<InfoText> infoTextList = new List<InfoText>();

    private void Awake()
    {
        ins = this;
        StartCoroutine(CheckText());
    }

    public void ShowText(string text, InfoType type, Color col)
    {
        infoTextList.Add(new InfoText() { Text = text, Type = type, Col = col });

    }

    IEnumerator CheckText() 
    {
        while (true)
        {
            // While the queue is empty this waits one frame at a time.
            while (infoTextList.Count <= 0)
                yield return null;

            while (infoTextList.Count > 0)
            {
                // The entry is read first and removed only after its text is shown, so messages
                // added during the wait stay queued behind it.
                InfoText textData = infoTextList[0];
                UIInfoText infoText = Instantiate(InfoTextPrefab, transform, false);
                TextMeshProUGUI infoTextMesh = infoText.GetComponent<TextMeshProUGUI>();
                float width = infoTextMesh.rectTransform.sizeDelta.x;

                switch (textData.Type)
                {
                    case InfoType.GENERAL:
                        // A general message is placed at the world origin, not by its anchors, and
                        // centred.
                        infoText.transform.position = Vector3.zero;
                        infoTextMesh.alignment = TextAlignmentOptions.Center;
                        break;

                    case InfoType.PLAYER:
                        // Anchors and pivot at 5% of the parent width keep a player message near
                        // the left edge; opponent messages mirror this at 95% with right
                        // alignment.
                        infoText.GetComponent<RectTransform>().anchorMin = new Vector2(0.05f, 0.5f);
                        infoText.GetComponent<RectTransform>().anchorMax = new Vector2(0.05f, 0.5f);
                        infoText.GetComponent<RectTransform>().pivot = new Vector2(0.05f, 0.5f);
                        infoTextMesh.alignment = TextAlignmentOptions.Left;
                        break;

                    case InfoType.OPPONENT:
                        infoText.GetComponent<RectTransform>().anchorMin = new Vector2(0.95f, 0.5f);
                        infoText.GetComponent<RectTransform>().anchorMax = new Vector2(0.95f, 0.5f);
                        infoText.GetComponent<RectTransform>().pivot = new Vector2(0.95f, 0.5f);
                        infoTextMesh.alignment = TextAlignmentOptions.Right;
                        break;
                }

                infoText.SetText(textData.Text, textData.Col);
                infoTextList.RemoveAt(0);
                // Messages appear 0.5 s apart: three queued together take a full second before the
                // last one shows.
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
