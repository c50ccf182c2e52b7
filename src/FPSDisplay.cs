/*
 * Caps the frame rate at 60 and draws a smoothed frames-per-second readout in a 25-pixel strip
 * along the bottom left of the screen.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour {
    float deltaTime = 0.0f;

    void Awake() {
        Application.targetFrameRate = 60;   
    }

    void Update() {
        // Moving average: each frame closes 10% of the gap to the latest unscaled frame time, so
        // time scale does not affect it.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    void OnGUI() {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, Screen.height - 25, w, 25);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = 25;
        style.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        // At 60 fps deltaTime is about 0.0167, shown as "60 fps"; the format rounds to a whole
        // number.
        string text = string.Format("{0:0.} fps", fps);
        GUI.Label(rect, text, style);
    }
}
