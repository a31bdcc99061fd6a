using UnityEngine;

namespace ni.utils
{
	/// <summary>Extension forms on Unity transforms as the UI code calls them.</summary>
	public static class TransformExtensions
	{
		/// <summary>Window x of a plain transform: its local x (Multiline).</summary>
		public static void setWindowX(this Transform transform, float x)
		{
			Vector3 position = transform.localPosition;
			position.x = x;
			transform.localPosition = position;
		}

		/// <summary>Window y of a plain transform: its local y (Multiline).</summary>
		public static void setWindowY(this Transform transform, float y)
		{
			Vector3 position = transform.localPosition;
			position.y = y;
			transform.localPosition = position;
		}

		/// <summary>Sets the rectangle's width under its current anchors (height unchanged).</summary>
		public static void SetWidth(this RectTransform rectTransform, float width)
		{
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
		}
	}
}
