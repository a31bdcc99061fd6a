using ni.serialization;
using ni.utils.str;

namespace ni.game.briefings
{
	/// <summary>
	/// One frame of a Dialog (format: see Dialog). The dialog window shows the background, the left and/or right
	/// character and the line of the speaking one (the left text wins when both are given).
	/// </summary>
	public class DialogFrame
	{
		/// <summary>Mesh of the window background; empty = keep the current one.</summary>
		public Str myBackgroundRes = Str.Empty;

		/// <summary>Mesh of the left character; empty = no left character.</summary>
		public Str myLeftRes = Str.Empty;

		/// <summary>Mesh of the right character; empty = no right character.</summary>
		public Str myRightRes = Str.Empty;

		/// <summary>Line of the left character (localisation key or text; "{0}" = player name).</summary>
		public string myLeftText = string.Empty;

		/// <summary>Line of the right character.</summary>
		public string myRightText = string.Empty;

		/// <summary>Milliseconds after which the dialog goes on by itself; 0 = only on click.</summary>
		public int myTime;

		public void unSerialize(JsonSerializer serializer)
		{
			myBackgroundRes = serializer.getStr("backgroundRes", Str.Empty);
			myLeftRes = serializer.getStr("leftRes", Str.Empty);
			myRightRes = serializer.getStr("rightRes", Str.Empty);
			myLeftText = serializer.getString("leftText", string.Empty);
			myRightText = serializer.getString("rightText", string.Empty);
			myTime = serializer.getInt("time", 0);
		}
	}
}
