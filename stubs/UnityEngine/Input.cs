// Stand-in for UnityEngine.Input: mouse, keys, axes and typed text whose state the host sets through PlayerHost; Down/Up mean "changed since the previous frame".
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private const int MouseButtons = 7;

        internal static Vector3 s_MousePosition = new Vector3(0f, 0f, 0f);
        internal static string s_PendingInputString = string.Empty;
        private static string s_InputString = string.Empty;

        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_PendingDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_PendingUp = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();

        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> s_PendingAxes = new Dictionary<string, float>();

        public static Vector3 mousePosition
        {
            get { return s_MousePosition; }
        }

        // the text typed during the last frame
        public static string inputString
        {
            get { return s_InputString; }
        }

        public static bool GetMouseButton(int button)
        {
            return s_Held.Contains(MouseKey(button));
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_Down.Contains(MouseKey(button));
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_Up.Contains(MouseKey(button));
        }

        public static bool GetKey(KeyCode key)
        {
            return s_Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Down.Contains(key);
        }

        /// <summary>
        /// An axis that was never set, or a null name, reads as 0 in this stub, whereas Unity
        /// throws an ArgumentException for an axis name that is not set up in its Input Manager.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return axisName != null && s_Axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        private static KeyCode MouseKey(int button)
        {
            if (button < 0 || button >= MouseButtons)
            {
                throw new System.ArgumentException("Invalid mouse button index.");
            }
            return KeyCode.Mouse0 + button;
        }

        internal static void SetMouseButton(int button, bool down)
        {
            SetKey(MouseKey(button), down);
        }

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (s_Held.Add(key))
                {
                    s_PendingDown.Add(key);
                }
            }
            else if (s_Held.Remove(key))
            {
                s_PendingUp.Add(key);
            }
        }

        private static bool IsDeltaAxis(string axis)
        {
            return axis == "Mouse ScrollWheel" || axis == "Mouse X" || axis == "Mouse Y";
        }

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Down.UnionWith(s_PendingDown);
            s_PendingDown.Clear();
            s_Up.Clear();
            s_Up.UnionWith(s_PendingUp);
            s_PendingUp.Clear();

            s_InputString = s_PendingInputString;
            s_PendingInputString = string.Empty;

            foreach (string axis in new List<string>(s_Axes.Keys))
            {
                if (IsDeltaAxis(axis))
                {
                    s_Axes.Remove(axis);
                }
            }
            foreach (KeyValuePair<string, float> pair in s_PendingAxes)
            {
                s_Axes[pair.Key] = pair.Value;
            }
            s_PendingAxes.Clear();
        }

        internal static void Reset()
        {
            s_MousePosition = new Vector3(0f, 0f, 0f);
            s_PendingInputString = string.Empty;
            s_InputString = string.Empty;
            s_Held.Clear();
            s_PendingDown.Clear();
            s_PendingUp.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Axes.Clear();
            s_PendingAxes.Clear();
        }
    }
}
