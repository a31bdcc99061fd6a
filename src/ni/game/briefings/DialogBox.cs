using ni.game.based;
using ni.game.tutorial;
using ni.ui;
using ni.utils.str;

namespace ni.game.briefings
{
	/// <summary>
	/// A speech balloon opened by the manuscript function "dialogBox" (OpenDialogBox): a tutorial-style box
	/// (BaseTutorialWindow: text, distance to the target, placement) whose content is the window
	/// "Data/Windows/DialogBox" (children as in "Data/Windows/Tutorial": TooltipMainWindow, TutorialText,
	/// ClickToContinueText, optional MouseIcon). The script does not wait for a click on it (it goes on after the
	/// command's delay), so the mouse icon and the "click to continue" text are hidden.
	/// </summary>
	public class DialogBox : BaseTutorialWindow
	{
		private static readonly Str str_DialogBoxPath = Str.create("Data/Windows/DialogBox");

		protected override void onCreated()
		{
			base.onCreated();
			setShowMouseIcon(false);
		}

		protected override BaseObject getContent()
		{
			UIWindowBaseObject uiWindow = Application.Game2.Windows.createAsControl<UIWindowBaseObject>(str_DialogBoxPath.String);
			uiWindow.loadFromFile(str_DialogBoxPath);
			return uiWindow;
		}
	}
}
