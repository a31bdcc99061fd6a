/*
 * Error window that destroys itself when its optional CloseButton child is clicked.
 */
using ni.game.based.ui;

namespace ni.ui
{
	public class UIErrorWindow : UIWindowBaseObject
	{
		protected override void onCreated()
		{
			base.onCreated();
			var closeButton = this.getChildByName<NIButton>("CloseButton");
			if (closeButton != null) {
				closeButton.addListener((evt) => { this.destroy(); });
			}
		}
	}
}
