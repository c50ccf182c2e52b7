/*
 * Fills a summon card's portrait, name and boss text from inspector fields in Start, and
 * UpdateSummon repeats the same steps.
 */
using UnityEngine;
using TMPro;

public class SummonAnimation : MonoBehaviour
{

    public Sprite portrait;
    public string summonName, bossDescription;

    public SpriteRenderer portraitRender;
    public TextMeshPro summonText, bossText;

    public MeshRenderer colorStreak;

    public Material damageMaterial, attackUpMaterial, rollUpMaterial, healMaterial, drawMaterial, manaMaterial;

    // Use this for initialization
    void Start()
    {
        if (portrait != null)
        {
            portraitRender.sprite = portrait;
        }

        // A null or empty name leaves the text mesh's existing text in place.
        if (!string.IsNullOrEmpty(summonName))
        {
            summonText.text = summonName;
        }

        // A null description becomes a single space, while an empty string is copied as it is.
        if (bossDescription == null)
        {
            bossText.text = " ";
        }
        else
        {
            bossText.text = bossDescription;
        }

        // The streak gets rollUpMaterial whatever the summon's other fields hold.
        colorStreak.material = rollUpMaterial;

    }


    void UpdateSummon() {
        if (portrait != null)
        {
            portraitRender.sprite = portrait;
        }

        if (!string.IsNullOrEmpty(summonName))
        {
            summonText.text = summonName;
        }

        if (bossDescription == null)
        {
            bossText.text = " ";
        }
        else
        {
            bossText.text = bossDescription;
        }

        colorStreak.material = rollUpMaterial;
    }
}
