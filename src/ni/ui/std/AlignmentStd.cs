namespace ni.ui.std
{
	/// <summary>
	/// The anchor presets of a RectTransform in its parent (as in the Unity inspector): vertical part
	/// Top / Middle / Bottom / Stretch, horizontal part Left / Center / Right / Stretch. UIHelper.setAlignment sets the anchors.
	/// </summary>
	public enum AlignmentStd
	{
		TopLeft,
		TopCenter,
		TopRight,
		TopStretch,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		MiddleStretch,
		BottomLeft,
		BottomCenter,
		BottomRight,
		BottomStretch,
		StretchLeft,
		StretchCenter,
		StretchRight,
		StretchStretch
	}
}
