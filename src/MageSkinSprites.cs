/*
 * Head and hand sprites for one skin, plus its icon tint.
 */
using UnityEngine;

[System.Serializable]
public class MageSkinSprites
{
    public Sprite headSprite;
    public Sprite handRSprite;
    public Sprite handLSprite;
    public Color iconTint;
}
