/*
 * Draws the player's mana as a row of blip objects plus a "current/max" label, redrawn on each
 * GameManager.OnPlayerStatsUpdated raised while the bar is enabled. In one-blip mode, a single lit
 * blip is created once. Otherwise, blips are added until there is one per point of MaxMana, each
 * is lit when its index is below CurMana, and the row is centred.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class UIManaBar : MonoBehaviour
{
	public static UIManaBar ins;
	public UIManaBlip ManaBlipPrefab;
	public bool OnlyUseOneBlip;
	public TextMeshProUGUI ManaText;
	private List<UIManaBlip> manaBlips = new List<UIManaBlip>();

	void Awake()
	{
		ins = this;
		ManaText.enabled = false;
	}

	void OnEnable()
	{
		GameManager.OnPlayerStatsUpdated += HandlePlayerStats;
	}

	void OnDisable()
	{
		GameManager.OnPlayerStatsUpdated -= HandlePlayerStats;
	}

	private void HandlePlayerStats()
	{
		if (OnlyUseOneBlip)
		{
			if (manaBlips.Count < 1)
			{
				UIManaBlip e = Instantiate(ManaBlipPrefab, transform);
				e.transform.localPosition = new Vector2(0, 0);
				e.Blip.SetActive(true);
				manaBlips.Add(e);
			}
		}
		else
		{
			// Blips are only ever added here, so after MaxMana falls the earlier number of blips
			// stays in the row.
			while (GameManager.ins.Player.MaxMana > manaBlips.Count)
			{
				UIManaBlip e = Instantiate(ManaBlipPrefab, transform);
				manaBlips.Add(e);
			}

			float blipSpacing = 20f;
			for (int i = 0; i < manaBlips.Count; i++)
			{
				UIManaBlip e = manaBlips[i];
				e.Blip.SetActive(GameManager.ins.Player.CurMana > i);
				// Centres the row on the parent: with 4 blips and a spacing of 20, the x positions
				// are -40 + 10 = -30, then -10, 10 and 30.
				e.transform.localPosition = new Vector2((manaBlips.Count / 2f * -blipSpacing) + (i * blipSpacing) + (blipSpacing / 2), 1);
			}
			// Places the label 20 units left of the row's left edge, for example at x = -60 for 4
			// blips.
			ManaText.transform.localPosition = new Vector2((manaBlips.Count / 2f * -blipSpacing) - 20, -10);
		}
		ManaText.text = string.Format("{0}/{1}", GameManager.ins.Player.CurMana, GameManager.ins.Player.MaxMana);
		// The label stays hidden from Awake until the first stats update has filled it.
		ManaText.enabled = true;
	}
}
