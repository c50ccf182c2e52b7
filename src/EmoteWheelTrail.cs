using UnityEngine;

/// <summary>
/// Trail animation for the emote player
/// </summary>
public class EmoteWheelTrail : MonoBehaviour
{
    public Transform origin;
    public Transform icon;

    public float posFraction = 0.0f;

    private void Update()
    {
        // posFraction 0 places this on origin and 1 on icon; 0.5 puts it halfway, re-evaluated
        // every frame.
        transform.position = Vector3.Lerp(origin.position, icon.position, posFraction);
    }
}
