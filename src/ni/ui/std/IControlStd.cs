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
	}
}
