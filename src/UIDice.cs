/*
 * Button that shows one die's result, red for TEMP dice and blue for others. A click raises
 * GameManager.OnChoseDice with the die's RefID, and only the player's dice are clickable.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIDice : MonoBehaviour {

    public TextMeshProUGUI DiceText;
    public int RefID;

    private Button button;

    private void Awake()
    {
        button = GetComponent<Button>();

        button.onClick.AddListener(() => {
            // RefID is read at click time, so the value from the latest SetDice is the one sent.
            GameManager.OnChoseDice?.Invoke(RefID);
        });
    }

    public void SetDice(bool isPlayerDice, DiceData data) {
        button.interactable = isPlayerDice;
        RefID = data.RefID;
        DiceText.text = data.Result.ToString();
        DiceText.color = data.Type == DiceData.DiceTypes.TEMP ? Color.red : Color.blue;
    }
}
