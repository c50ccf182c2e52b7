using UnityEngine;

/// <summary>
/// Sits on the mage object (AnimationController.MagePtr); CharacterAnimator is the mage body's
/// animator, which plays "roll" when an emote plays.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public Animator CharacterAnimator;
}
