using System;
using System.Collections.Generic;
using TMPro;

namespace ni.game.based.text
{
	/// <summary>
	/// A text alignment by name, as texts store it in their data ("alignment": the TMPro.TextAlignmentOptions
	/// name, e.g. "Left", "Center", "TopLeft"). One shared instance per name; Value is the TMP alignment and
	/// ToString() the name. MiddleLeft is the same instance as Left (TMP's "Left" is left and vertically centred).
	/// fromString gives TopLeft (TMP's default) for an empty or unknown name.
	/// </summary>
	public class NITextAlignmentOptions
	{
		private static readonly Dictionary<string, NITextAlignmentOptions> myByName = createAll();

		public static readonly NITextAlignmentOptions Left = myByName[TextAlignmentOptions.Left.ToString()];
		public static readonly NITextAlignmentOptions Center = myByName[TextAlignmentOptions.Center.ToString()];
		public static readonly NITextAlignmentOptions MiddleLeft = Left;

		private static readonly NITextAlignmentOptions myDefault = myByName[TextAlignmentOptions.TopLeft.ToString()];

		private readonly string myName;
		private readonly TextAlignmentOptions myValue;

		private NITextAlignmentOptions(string name, TextAlignmentOptions value)
		{
			myName = name;
			myValue = value;
		}

		public TextAlignmentOptions Value
		{
			get { return myValue; }
		}

		public static NITextAlignmentOptions fromString(string name)
		{
			NITextAlignmentOptions result;
			if (!string.IsNullOrEmpty(name) && myByName.TryGetValue(name, out result))
			{
				return result;
			}
			return myDefault;
		}

		public override string ToString()
		{
			return myName;
		}

		private static Dictionary<string, NITextAlignmentOptions> createAll()
		{
			Dictionary<string, NITextAlignmentOptions> all = new Dictionary<string, NITextAlignmentOptions>();
			foreach (TextAlignmentOptions value in Enum.GetValues(typeof(TextAlignmentOptions)))
			{
				string name = value.ToString();
				all[name] = new NITextAlignmentOptions(name, value);
			}
			return all;
		}
	}
}
