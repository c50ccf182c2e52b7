/*
 * Holds a Rect dimension for a scroll child, placed in the UnityEngine.UI namespace.
 */
namespace UnityEngine.UI
{
    public class UIScrollChildSizer : MonoBehaviour
    {
        public Rect Dimension;
    }
}
