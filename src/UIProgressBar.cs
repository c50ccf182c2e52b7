/*
 * Drives a level bar for either experience or rank points, chosen by isRPBar. SetData snaps both
 * sliders to a value, and UpdateBar does so from GameManager's player on each OnPlayerInfoUpdated
 * raised while enabled. Add animates a gain or loss one unit at a time in a coroutine, using two
 * layered sliders. On a gain, ProgressBarBG leads and ProgressBar catches up afterwards; on a
 * loss, ProgressBar leads and ProgressBarBG follows. Filling the bar raises the player's Level or
 * Rank directly and restarts the sliders, and onFilled runs once the catch-up ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIProgressBar : MonoBehaviour
{
    public Slider ProgressBar, ProgressBarBG;
    public TextMeshProUGUI LevelText, ValueText;
    /// <summary>
    /// True makes this a rank-point bar, which uses the RP coroutine, Rank and a fixed RPPerRank
    /// width. False uses experience and Level.
    /// </summary>
    public bool isRPBar = false;

    private void OnEnable()
    {
        GameManager.OnPlayerInfoUpdated += UpdateBar;
    }

    private void OnDisable()
    {
        GameManager.OnPlayerInfoUpdated -= UpdateBar;
    }

    public void UpdateBar()
    {
        if (GameManager.ins != null)
        {
            if (isRPBar)
                SetData(GameManager.ins.Player.TotalRP, GameManager.ins.Player.MaxRP, GameManager.ins.Player.Rank);
            else
                SetData(GameManager.ins.Player.CurEXP, GameManager.ins.Player.MaxEXP, GameManager.ins.Player.Level);
        }
    }

    /// <summary>
    /// The sign of val sets the direction. Each unit of its size takes one 0.03 second step, so 50
    /// points take about 1.5 seconds before the catch-up starts.
    /// </summary>
    public void Add(float val, System.Action onFilled = null)
    {
        if (isRPBar)
            StartCoroutine(FillBar_RP(val, onFilled));
        else
            StartCoroutine(FillBar_XP(val, onFilled));
    }

    IEnumerator FillBar_RP(float val, System.Action onFilled)
    {
        // dir is +1 or -1. Mathf.Sign gives 1 for zero, and in that case the loop below does not
        // run.
        int dir = (int)Mathf.Sign(val);
        // Local copies used only for the "total / max" text. The player's TotalRP is not changed
        // here.
        int totalRP = GameManager.ins.Player.TotalRP;
        int maxRP = GameManager.ins.Player.MaxRP;

        while (val != 0)
        {
            // On a loss the front bar drops first and the back bar still shows the lost part. On a
            // gain the back bar grows ahead of the front one.
            if (dir < 0)
				ProgressBar.value += dir;
            else
                ProgressBarBG.value += dir;

            totalRP += dir;
            val -= dir;

            ValueText.text = string.Format("{0} / {1}", totalRP, maxRP);

            // While Rank is below MaxRank, filling the back bar raises Rank by one, resets both
            // bars to zero and takes maxRP from GameDB for the new rank. At MaxRank the back bar
            // is held full while the remaining val is stepped off.
            if (ProgressBarBG.value >= ProgressBarBG.maxValue)
            {
                if (GameManager.ins.Player.Rank < GameDB.MetaData.MaxRank)
                {
                    GameManager.ins.Player.Rank++;
                    LevelText.text = GameManager.ins.Player.Rank.ToString();
                    ProgressBar.value = 0;
                    maxRP = GameDB.GetRPForRank(GameManager.ins.Player.Rank);
                    ProgressBarBG.value = 0;
                }
                else
                {
                    ProgressBarBG.value = ProgressBarBG.maxValue;
                }
            }
            else
            if (ProgressBar.value <= 0 && val < 0)
            {
                if (GameManager.ins.Player.Rank > 1)
                {
                    GameManager.ins.Player.Rank--;
                    LevelText.text = GameManager.ins.Player.Rank.ToString();
                    maxRP = GameDB.GetRPForRank(GameManager.ins.Player.Rank);
                    ProgressBar.value = ProgressBar.maxValue - 1;
                    ProgressBarBG.value = ProgressBar.maxValue - 1;
                }
                else
                {
                    ProgressBarBG.value = 0;
                }
            }

            yield return new WaitForSeconds(0.03f);
        }
        // After the stepping phase, the trailing bar moves toward the leading one in faster 0.015
        // second steps.
        yield return new WaitForSeconds(0.5f);
        if (dir < 0)
        {
            // On a loss the back bar falls until it equals the front bar. On a gain the front bar
            // rises by 1 until it reaches the back bar, and the assignment after the loop makes
            // them equal.
            while (ProgressBar.value != ProgressBarBG.value)
            {
                ProgressBarBG.value += dir;
                yield return new WaitForSeconds(0.015f);
            }
            ProgressBarBG.value = ProgressBar.value;
        }
        else
        {
            while (ProgressBar.value < ProgressBarBG.value)
            {
                ProgressBar.value += 1f;
                yield return new WaitForSeconds(0.015f);
            }
            ProgressBar.value = ProgressBarBG.value;
        }

        // onFilled runs after the catch-up and before the closing half-second wait.
        if (onFilled != null)
            onFilled();

        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Follows the same two phases as FillBar_RP, but the text shows the leading slider's own value
    /// over its maximum. Only the fill branch changes Level, and a loss moves the sliders without
    /// changing it.
    /// </summary>
    IEnumerator FillBar_XP(float val, System.Action onFilled)
    {
		int dir = (int)Mathf.Sign(val);

		while (val != 0)
        {
            if (dir < 0)
            {
                ProgressBar.value += dir;
                ValueText.text = string.Format("{0} / {1}", (int)ProgressBar.value, (int)ProgressBar.maxValue);
            }
            else
            {
                ProgressBarBG.value += dir;
                ValueText.text = string.Format("{0} / {1}", (int)ProgressBarBG.value, (int)ProgressBarBG.maxValue);
            }
            val -= dir;

            if (ProgressBarBG.value >= ProgressBarBG.maxValue)
            {
                if (GameManager.ins.Player.Level < GameDB.MetaData.MaxLevel)
                {
                    GameManager.ins.Player.Level++;
                    LevelText.text = GameManager.ins.Player.Level.ToString();
                    ProgressBar.value = 0;
                    // The new level's size comes from GameDB.GetXPForLevel, and both sliders share
                    // it.
                    ProgressBar.maxValue = GameDB.GetXPForLevel(GameManager.ins.Player.Level);
                    ProgressBarBG.value = 0;
                    ProgressBarBG.maxValue = ProgressBar.maxValue;
                }
                else
                {
                    ProgressBarBG.value = ProgressBarBG.maxValue;
                }
            }

            yield return new WaitForSeconds(0.03f);
        }
        yield return new WaitForSeconds(0.5f);
        if (dir < 0)
        {
            while (ProgressBar.value != ProgressBarBG.value)
            {
                ProgressBarBG.value += dir;
                yield return new WaitForSeconds(0.015f);
            }
            ProgressBarBG.value = ProgressBar.value;
        }
        else
        {
            while (ProgressBar.value < ProgressBarBG.value)
            {
                ProgressBar.value += 1f;
                yield return new WaitForSeconds(0.015f);
            }
            ProgressBar.value = ProgressBarBG.value;
        }

        if (onFilled != null)
            onFilled();

        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Sets the labels and snaps both sliders to the same position with no animation. For the RP
    /// bar the slider width is a fixed RPPerRank and the value is the points into the current rank:
    /// with 100 per rank, 250 points at rank 3 gives 250 - 2 * 100 = 50. For that bar, max is only
    /// shown in the text.
    /// </summary>
    public void SetData(float cur, float max, int level)
    {
        if (LevelText != null)
        {
            LevelText.text = level.ToString();
        }
        if (ValueText != null)
		{
			if (isRPBar)
                ValueText.text = string.Format("{0} / {1}", (int)cur, (int)max);
			else
                ValueText.text = string.Format("{0} / {1}", (int)cur, (int)max);
		}

        if (isRPBar)
        {
            ProgressBar.maxValue = GameDB.MetaData.RPPerRank;
            ProgressBar.value = cur - (level - 1) * GameDB.MetaData.RPPerRank;
        }
        else
        {
            ProgressBar.maxValue = max;
            ProgressBar.value = cur;
        }
        // The back bar copies the front one, so later animations start with no gap between the
        // two.
        ProgressBarBG.maxValue = ProgressBar.maxValue;
        ProgressBarBG.value = ProgressBar.value;
    }
}
