using UnityEngine;

/// <summary>
/// Handles the gameobject instance of the emote wheel.
/// </summary>
public class EmoteWheel : MonoBehaviour
{
    /// <summary>
    /// Animator reference for the wheel instance.
    /// </summary>
    public Animator AnimatorPtr;
}
