/*
 * Shows one player's health, attack, hand size and roll total from a PlayerData. AssignPlayer
 * stores the data, subscribes UpdateStats to GameManager.OnPlayerStatsUpdated and draws once, and
 * OnDisable removes the subscription.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIPlayerStats : MonoBehaviour
{
	public Slider HealthSlider;
	public TextMeshProUGUI HealthText, StrengthText, HandSizeText, TotalRollUpText, PlayerNameText;
	private PlayerData data;

	private string fontUsed = "Picory Roll";
	private string winnerSize = "40";
	private string winnerRollUpSize = "40";
	private string loserSize = "30";
	private string loserRollUpSize = "30";
	private string rollSize = "40";
	private string rollUpSize = "40";

	void OnDisable()
    {
		GameManager.OnPlayerStatsUpdated -= UpdateStats;
	}

	/// <summary>
	/// UpdateStats is only subscribed here, so the data is stored before any stats event can read
	/// it.
	/// </summary>
	public void AssignPlayer(PlayerData data)
	{
		this.data = data;

        GameManager.OnPlayerStatsUpdated += UpdateStats;
        UpdateStats();
	}

	public void UpdateStats()
	{
		// Returns early when the slider reference is missing.
		if (HealthSlider == null)
			return;

		HealthSlider.maxValue = data.MaxHealth;
		HealthSlider.value = data.CurHealth;

		PlayerNameText.text = data.Name;
		// Shows base attack with the extra damage in green, for example 5 with +2 extra.
		StrengthText.text = string.Format("{0} (<color=green>+{1}</color>)", data.AttackDamage, data.GetExtraDamage(false));
		HandSizeText.text = data.CardsInHand.ToString();
		HealthText.text = string.Format("{0}/{1}", data.CurHealth, data.MaxHealth);

		if (data.IsWinning)
		{
            rollSize = winnerSize;
            rollUpSize = winnerRollUpSize;
			fontUsed = "Picory RollHigh";
		}
		else
		{
            rollSize = loserSize;
            rollUpSize = loserRollUpSize;
			fontUsed = "Picory Roll";
        }

        // The roll total is drawn at size 40 when the player is winning and at 30 otherwise.
        TotalRollUpText.fontSize = data.IsWinning ? 40 : 30;

		// With a temporary bonus, the base and the bonus are drawn apart, with the bonus in the
		// "Picory RollUp" font. A total of 12 with 3 temporary shows 9 followed by +3.
		if (data.TempRollUp > 0)
		{
			TotalRollUpText.text = string.Format(
			 "{0}<font=\"Picory RollUp\">+{1}</font>", 
			 data.GetTotalRolls() - data.TempRollUp,
			 data.TempRollUp);
		}
		else
			TotalRollUpText.text = string.Format("{0}", data.GetTotalRolls());

	}
}
