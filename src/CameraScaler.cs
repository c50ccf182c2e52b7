/*
 * Adjusts the orthographic size once so the visible width matches a 0.75 aspect view.
 */
using UnityEngine;

public class CameraScaler : MonoBehaviour
{

    float defaultRatio = 0.75f;

    void Awake()
    {
        float ratio = ((float)Screen.width / (float)Screen.height);
        // At 1080×1920 the ratio is 0.5625, so the size grows by about 1.33.
        float scale = defaultRatio / ratio;
        GetComponent<Camera>().orthographicSize *= scale;
    }
}
