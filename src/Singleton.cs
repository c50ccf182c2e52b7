using UnityEngine;

/// <summary>
/// Base of the scene-wide managers. Ins is looked up on first use, so it works whatever the
/// subclass does in Awake, and it is null while no instance is in the scene.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T ins;

    public static T Ins
    {
        get
        {
            // Unity's == treats a destroyed instance as null, so a stale one is looked up again.
            if (ins == null)
            {
                ins = FindObjectOfType(typeof(T)) as T;
            }
            return ins;
        }
    }
}
