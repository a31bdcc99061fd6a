using UnityEngine;

namespace ni.ui.std
{
	/// <summary>
	/// A uGUI control of the debug panels (ButtonStd, TextStd, PanelStd, ...): its object, its RectTransform,
	/// and the layout calls every control forwards to UIHelper. Positions and sizes are in canvas pixels.
	/// </summary>
	public interface IControlStd
	{
		GameObject getGameObject();

		RectTransform getRectTransform();

		/// <summary>Anchored position and size (sizeDelta) of the control.</summary>
		void setRectTransform(Vector2 position, Vector2 size);

		/// <summary>Insets from the anchor rectangle: offsetMin = min, offsetMax = -max (for stretched controls).</summary>
		void setRectTransformOffsets(Vector2 offsetMin, Vector2 offsetMax);

		void setAlignment(AlignmentStd alignment);

		void setPivot(Vector2 pivot);

		/// <summary>Puts the control's object under this control's object.</summary>
		void addChild(IControlStd control);
	}
}
