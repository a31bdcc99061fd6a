// Stand-in for TMPro.TextMeshPro (world-space text) and TMPro.TextMeshProUGUI (canvas text): TMP_Text with their unit sizes.
using UnityEngine;

namespace TMPro
{
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        // World space: fontSize 10 makes lines about 1.2 units high.
        internal override float UnitsPerPoint
        {
            get { return 0.1f; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        // Canvas space: sizes are in canvas pixels.
        internal override float UnitsPerPoint
        {
            get { return 1f; }
        }
    }
}
