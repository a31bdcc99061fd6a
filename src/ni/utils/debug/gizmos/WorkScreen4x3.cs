using ni.utils.draw;
using UnityEngine;

namespace ni.utils.debug.gizmos
{
    /// <summary>
    /// Level editor overlay (added to the editor window): outlines the centred 4:3 part of the screen, the work
    /// area that a 4:3 display shows, so that the level can be laid out for the narrowest screens.
    /// </summary>
    public class WorkScreen4x3 : MonoBehaviour
    {
        private static readonly Color FrameColor = new Color(1f, 0.85f, 0.2f, 0.8f);

        private void OnGUI()
        {
            float width = Mathf.Min(Screen.width, Screen.height * 4f / 3f);
            float height = width * 3f / 4f;
            Rect frame = new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height);
            DrawUtils.drawScreenRectBorder(frame, 2, FrameColor);
        }
    }
}
