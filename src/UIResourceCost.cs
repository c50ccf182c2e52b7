/*
 * Holds the icon and count label for one currency row, used by the reward and upgrade panels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIResourceCost : MonoBehaviour
{
    public Image ResourceIcon;
    public TextMeshProUGUI TextCost;
}
