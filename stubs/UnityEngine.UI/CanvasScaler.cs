// Stand-in for UnityEngine.UI.CanvasScaler and GraphicRaycaster: canvas helpers; no scaling or raycasting happens.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : MonoBehaviour
    {
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : MonoBehaviour
    {
    }
}
