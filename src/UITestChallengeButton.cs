/*
 * Labels a challenge button as "name | status" and stores the challenge ID it was given.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

#pragma warning disable 0649

public class UITestChallengeButton : MonoBehaviour
{
    public TextMeshProUGUI TextLabel;

    private string challengeID;

    public void SetData(string name, string status, string challengeID)
    {
        this.challengeID = challengeID;
        TextLabel.text = string.Format("{0} | {1}", name, status);
    }
}
