using System;
using UnityEngine;

namespace ni.utils.debug
{
    /// <summary>
    /// Debug overlay of the boot manager (BaseBootManager.showDebugStats): frames per second, frame time and
    /// managed memory, refreshed each time the boot manager has measured a new FPS interval.
    /// </summary>
    public class DebugStats : MonoBehaviour
    {
        private readonly GUIStyle myStyle = new GUIStyle();
        private string myText = string.Empty;
        private float myFps;

        private void Awake()
        {
            myStyle.fontSize = 14;
            myStyle.normal.textColor = Color.yellow;
            onFutureIntervalUpdated();
        }

        /// <summary>the boot manager has a new FPS value (BaseBootManager.Fps)</summary>
        public void onFutureIntervalUpdated()
        {
            myFps = ni.core.BaseBootManager.Fps;
            float frameTime = myFps > 0f ? 1000f / myFps : 0f;
            long memory = GC.GetTotalMemory(false) / (1024 * 1024);
            myText = string.Format("FPS: {0:0.0}  ({1:0.0} ms)\nMemory: {2} MB\nScreen: {3}x{4}",
                myFps, frameTime, memory, Screen.width, Screen.height);
        }

        private void OnGUI()
        {
            GUI.Label(new Rect(10f, 10f, 300f, 60f), myText, myStyle);
        }
    }
}
