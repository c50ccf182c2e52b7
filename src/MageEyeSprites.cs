/*
 * Eye sprites for each expression, plus the tint for the selector icon.
 */
using UnityEngine;

[System.Serializable]
public class MageEyeSprites
{
    public Sprite eyesSprite;
    public Sprite eyesHurtSprite;
    public Sprite eyesAngrySprite;
    public Sprite eyesBlinkSprite;
    public Color iconTint;
}
