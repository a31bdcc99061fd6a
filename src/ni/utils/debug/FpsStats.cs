using UnityEngine;

namespace ni.utils.debug
{
    /// <summary>
    /// Frames-per-second counter put on the game camera (shortcut app.fps): counts the frames of each half
    /// second and shows the rate in the top right corner.
    /// </summary>
    public class FpsStats : MonoBehaviour
    {
        private const float UpdateInterval = 0.5f;

        private readonly GUIStyle myStyle = new GUIStyle();
        private float myIntervalStart;
        private int myFrames;
        private float myFps;
        private string myText = "FPS: -";

        private void Awake()
        {
            myStyle.fontSize = 16;
            myStyle.normal.textColor = Color.green;
            myIntervalStart = Time.realtimeSinceStartup;
        }

        private void Update()
        {
            myFrames++;
            float now = Time.realtimeSinceStartup;
            float elapsed = now - myIntervalStart;
            if (elapsed >= UpdateInterval)
            {
                myFps = myFrames / elapsed;
                myFrames = 0;
                myIntervalStart = now;
                myText = string.Format("FPS: {0:0.0}", myFps);
            }
        }

        private void OnGUI()
        {
            GUI.Label(new Rect(Screen.width - 110f, 10f, 100f, 24f), myText, myStyle);
        }
    }
}
