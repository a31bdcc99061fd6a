/*
 * IMGUI helpers draw buttons, toggles and labels capped at the width their style needs for the
 * given content, so GUILayout doesn't stretch them across the row.
 */
using UnityEngine;

namespace ni.ui
{
	public class BaseGUIWindow : MonoBehaviour
	{
		public bool buttonClamped(string text, GUIStyle style)
		{
			// CalcSize measures the content with the style's font and padding, and that width
			// becomes the MaxWidth option.
			return GUILayout.Button(text, style, new GUILayoutOption[]
			{
				GUILayout.MaxWidth(style.CalcSize(new GUIContent(text)).x)
			});
		}

		public bool toggleClamped(bool state, string text, GUIStyle style)
		{
			return GUILayout.Toggle(state, text, style, new GUILayoutOption[]
			{
				GUILayout.MaxWidth(style.CalcSize(new GUIContent(text)).x)
			});
		}

		public bool toggleClamped(bool state, GUIContent content, GUIStyle style, params GUILayoutOption[] par)
		{
			return GUILayout.Toggle(state, content, style, new GUILayoutOption[]
			{
				GUILayout.MaxWidth(style.CalcSize(content).x)
			});
		}

		public void labelClamped(string text, GUIStyle style)
		{
			GUILayout.Label(text, style, new GUILayoutOption[]
			{
				GUILayout.MaxWidth(style.CalcSize(new GUIContent(text)).x)
			});
		}
	}
}
