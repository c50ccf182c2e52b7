/*
 * Scrolls or sways the texture offset of the object's TrailRenderer material every frame.
 */
using UnityEngine;


public class TrailTexturePanner : MonoBehaviour {

    private TrailRenderer render;

    public float scrollSpeedX;
    public float scrollSpeedY;

    public bool oscillate;
    public float oscillateAmplitude;

    private float offsetX;
    private float offsetY;


    // Use this for initialization
    void Start () {
        render = this.gameObject.GetComponent<TrailRenderer>();
    }

    // Update is called once per frame
    void Update () {
		if(oscillate == true)
        {
            // Oscillation swings within ±oscillateAmplitude/10, with the scroll speed acting as
            // the angular rate.
            offsetX = Mathf.Sin(Time.time * scrollSpeedX) / 10 * oscillateAmplitude;
            offsetY = Mathf.Sin(Time.time * scrollSpeedY) / 10 * oscillateAmplitude;
        }
        else
        {
            // Linear scrolling grows without bound: speed 1 at 5 s gives an offset of 0.5.
            offsetX = Time.time * scrollSpeedX /10;
            offsetY = Time.time * scrollSpeedY / 10;
        }

        render.material.mainTextureOffset = new Vector2(offsetX, offsetY);
	}
}
