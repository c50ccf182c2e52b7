using UnityEngine;

public class UIGameInfoBar : MonoBehaviour
{
    private bool movedDown;

    private void OnEnable()
    {

        // Integer division would truncate to 0 here, so both sides are cast to float; e.g.
        // 1125/2436 gives about 0.46.
        float aspectRatio = (float)Screen.width / (float)Screen.height;

        //Moves the information bar down on tall screens (iPhone X and similar devices) so that it stays inside the visible area.
        if (aspectRatio < 0.49f && !movedDown)
        {
            RectTransform r = this.GetComponent<RectTransform>();
            // Shifts by 20 units the first time the bar is enabled; re-enabling it leaves the bar
            // where it is.
            r.localPosition -= new Vector3(0, 20f);
            movedDown = true;
        }
    }
}
