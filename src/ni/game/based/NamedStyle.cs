using System;

namespace ni.game.based
{
	/// <summary>
	/// A string field whose value is one entry of a named list (the editor shows it as a drop-down of that list):
	/// "TextAlignmentEnum" (text alignments), "FontStyleEnum" (font style presets), "MeshAnimatorsNameEnum"
	/// (animator resources). The selected value is read and written under the names the callers use:
	/// Value, String and A are the same string.
	/// </summary>
	[Serializable]
	public class NamedStyle
	{
		private string myValue = string.Empty;

		public NamedStyle(string listName)
		{
		}

		public string Value
		{
			get { return myValue; }
			set { myValue = value ?? string.Empty; }
		}

		public string String
		{
			get { return myValue; }
			set { myValue = value ?? string.Empty; }
		}

		public string A
		{
			get { return myValue; }
			set { myValue = value ?? string.Empty; }
		}
	}
}
