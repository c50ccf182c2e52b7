using UnityEngine;

/// <summary>
/// An impact particle that rides along with the projectile in TargetPtr. Once the projectile is
/// gone it stays where it was for LifeTime seconds, so the impact can play out, and is removed.
/// </summary>
public class ImpactEffect : MonoBehaviour
{
    public Transform TargetPtr;
    public float LifeTime = 2f;

    private bool targetLost;

    void Update()
    {
        if (targetLost)
            return;

        if (TargetPtr != null)
        {
            transform.position = TargetPtr.position;
        }
        else
        {
            targetLost = true;
            Destroy(gameObject, LifeTime);
        }
    }
}
