using TMPro;
using UnityEngine;

/// <summary>
/// The result label of a rolled die, placed on the die and coloured by its size. GameManager finds
/// it by Data.RefID to remove it when the die is used up.
/// </summary>
public class UIDiceInfo : MonoBehaviour
{
    public TextMeshPro TextResult;
    public Vector3 Offset = new Vector3(0, 0.5f, 0);

    public DiceData Data;

    public void SetData(DiceData data)
    {
        Data = data;

        transform.localPosition = Offset;
        TextResult.text = data.Result.ToString();
        TextResult.color = GetColor(data.Size);
    }

    public static Color GetColor(DiceData.DiceSizes size)
    {
        switch (size)
        {
            case DiceData.DiceSizes.D10:
                return Color.yellow;
            case DiceData.DiceSizes.D20:
                return Color.red;
            default:
                return Color.white;
        }
    }
}
