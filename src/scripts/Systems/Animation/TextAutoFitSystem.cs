/*
 * Keeps a TextObjectTMP given at construction and calls its applyAlignment each time apply runs.
 */
using System;
using ni.game.based.text;

namespace Database
{
	[Serializable]
	public class TextAlignmentRecord
	{
		private TextObjectTMP text;

		public TextAlignmentRecord(TextObjectTMP text)
		{
			this.text = text;
		}

		public void apply()
		{
			text.applyAlignment();
		}
	}
}
