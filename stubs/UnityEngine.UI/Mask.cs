// Stand-in for UnityEngine.UI.Mask and RectMask2D: clipping markers; nothing is clipped since nothing is drawn.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Mask : MonoBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : MonoBehaviour
    {
    }
}
