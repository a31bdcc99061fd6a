/*
 * A generic confirm/cancel window. Action_button calls the delegate set by setActionDelegate, and
 * Cancel_button closes the window by calling the closed delegate and then destroying it. Both
 * buttons are optional children, and the four setters write keys or text into named text children.
 * The action delegate does not close the window itself, so callers destroy it there when needed.
 */
using ni.game.based.text;
using ni.game.based.ui;
using UnityEngine;

namespace ni.ui
{
	public class ConfirmationWindowBase : UIWindowBaseObject
	{
		protected override void onCreated()
		{
			base.onCreated();
			this.myActionButton = base.getChildByName<NIButton>("Action_button");
			if (this.myActionButton != null)
			{
				this.myActionButton.addListener(delegate(NIButtonBase btn)
				{
					if (this.myActionDelegate != null)
					{
						this.myActionDelegate();
					}
				});
			}
			this.myCancelButton = base.getChildByName<NIButton>("Cancel_button");
			if (this.myCancelButton != null)
			{
				this.myCancelButton.addListener(delegate(NIButtonBase btn)
				{
					this.closeWindow();
				});
			}
			// Both message texts start empty, so lines that are never set show nothing.
			this.setFirstText(string.Empty);
			this.setSecondText(string.Empty);
		}

		public void setActionDelegate(Callbacks.Callback actionDelegate)
		{
			this.myActionDelegate = actionDelegate;
		}

		public void setClosedDelegate(Callbacks.Callback closedDelegate)
		{
			this.myClosedDelegate = closedDelegate;
		}

		protected void closeWindow()
		{
			// The closed delegate runs before destroy, while the window still exists.
			if (this.myClosedDelegate != null)
			{
				this.myClosedDelegate();
			}
			this.destroy();
		}

		public void setFirstText(string text)
		{
			this.setText("FirstText", text, "");
		}

		public void setSecondText(string text)
		{
			this.setText("SecondText", text, "");
		}

		public void setActionButtonText(string text)
		{
			this.setText("ActionButtonText", text, "");
		}

		public void setCancelButtonText(string text)
		{
			this.setText("CancelButtonText", text, "");
		}

		protected Callbacks.Callback myClosedDelegate;

		protected Callbacks.Callback myActionDelegate;

		protected NIButton myActionButton;

		protected NIButton myCancelButton;
	}
}
