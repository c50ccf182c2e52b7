/*
 * Destroys the GameObject that carries this component when Destroy is called.
 */
using UnityEngine;

public class DestroyAnimator : MonoBehaviour
{

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
