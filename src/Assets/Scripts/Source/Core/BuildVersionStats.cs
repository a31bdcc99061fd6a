/*
 * Draws a label reading "Build: " followed by the game's build version at the top-left of the
 * screen on every GUI pass.
 */
using UnityEngine;
using Application;

namespace ni.core
{
    public class BuildVersionStats : MonoBehaviour
    {
        /// <summary>
        /// Fixed 200 by 20 pixel area anchored at the screen origin.
        /// </summary>
        private static readonly Rect myBuildVersionRect = new Rect(0, 0, 200, 20);
        private static readonly GUIStyle myStyle = new GUIStyle()
        {
            fontSize = 12,
            normal = new GUIStyleState()
            {
                textColor = Color.white
            }
        };

        private void OnGUI()
        {
            GUI.Label(myBuildVersionRect, "Build: " + Game2.BuildVersion, myStyle);
        }
    }
}
