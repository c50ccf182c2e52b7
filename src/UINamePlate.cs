/*
 * Holds the rank, name and total RP labels of one leaderboard row.
 */
using UnityEngine;
using TMPro;

public class UINamePlate : MonoBehaviour
{
	public TextMeshProUGUI TextRank;
	public TextMeshProUGUI TextName;
	public TextMeshProUGUI TextTotalRP;
}
