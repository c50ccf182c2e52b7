/*
 * Text label that shows one currency amount from GameDB and refreshes whenever GameDB raises
 * OnCurrencyUpdated. When the shown value changes, the optional icon jumps to 1.5 times its size
 * and eases back over 0.25 seconds.
 */
using TMPro;
using UnityEngine;

public class UICurrencyLabel : MonoBehaviour
{   
    public GameObject Icon;

    public GameDB.CurrencyTypes CurrencyType;

    private TextMeshProUGUI currencyLabel;
    private Vector3 defaultScale;

    private void Awake()
    {
        currencyLabel = GetComponent<TextMeshProUGUI>();

        if (Icon != null)
        {
            // Read once, so every pop returns to the starting size and not to a scale caught
            // mid-tween.
            defaultScale = Icon.transform.localScale;
        }
    }

    private void OnEnable()
    {
        GameDB.OnCurrencyUpdated += UpdateText;
        // Refreshes at once, because updates raised while the label was disabled were not
        // received.
        UpdateText();
    }

    private void OnDisable()
    {
        GameDB.OnCurrencyUpdated -= UpdateText;
    }

    private void UpdateText()
    {
        if(GameDB.ins != null)
        {
            if(Icon != null)
            {
                // The pop plays only when the new amount differs from the text already shown.
                if(currencyLabel.text != GameDB.ins.GetCurrency(CurrencyType).ToString())
                {
                    // Stops any running tween so that a quick second change restarts the pop
                    // cleanly.
                    LeanTween.cancel(Icon);
                    Icon.transform.localScale = defaultScale * 1.5f;

                    LeanTween.scale(Icon, defaultScale, 0.25f).setEaseOutBack();
                }
            }
            currencyLabel.text = GameDB.ins.GetCurrency(CurrencyType).ToString();
        }        
    }
}
