using UnityEngine;

public class UIGameInfoBar : MonoBehaviour
{
    private void OnEnable()
    {

        // Integer division would truncate to 0 here, so both sides are cast to float; e.g.
        // 1125/2436 gives about 0.46.
        float aspectRatio = (float)Screen.width / (float)Screen.height;

        //Moves the information bar down on tall screens (iPhone X and similar devices) so that it stays inside the visible area.
        if (aspectRatio < 0.49f)
        {
            RectTransform r = this.GetComponent<RectTransform>();
            // Shifts by 20 units each time the bar is enabled, so re-enabling it moves the bar
            // down again.
            r.localPosition -= new Vector3(0, 20f);
        }
    }
}
