using Application;

namespace ni.manuscript.expressions.functions
{
	/// <summary>
	/// Manuscript function "waitForClick": the script stops on it until the player clicks (left button) on a later
	/// frame. {"function":"waitForClick"}
	/// isWaitingAllowed is switched off while the pointer is over a control that must not count as that click
	/// (the "hide tutorials" checkbox of the tutorial box); clicks are ignored then.
	/// </summary>
	public class WaitForClick : BaseFunctionExpression
	{
		public static bool isWaitingAllowed = true;

		private bool myIsWaiting;

		public WaitForClick() : base("waitForClick")
		{
		}

		public override IManuscriptExpression create()
		{
			return new WaitForClick();
		}

		public override bool execute(Manuscript script, float deltaTime)
		{
			// the click that may have ended the previous command does not count
			if (!myIsWaiting)
			{
				myIsWaiting = true;
				return false;
			}

			if (isWaitingAllowed && Game2.Windows.isLBClicked())
			{
				clear();
				return true;
			}

			return false;
		}

		public override void clear()
		{
			base.clear();
			myIsWaiting = false;
		}
	}
}
