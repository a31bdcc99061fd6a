/*
 * A variant whose buttons are mesh buttons: it looks up the same Action_button and Cancel_button
 * names as NIButtonMesh, after the base class has tried them as NIButton. It wires them to the
 * shared action delegate and closeWindow, then clears both texts again.
 */
using ni.game.based.ui;

namespace ni.ui
{
	public class ConfirmationWindowMesh : ConfirmationWindowBase
	{
		protected override void onCreated()
		{
			base.onCreated();
			this.myActionButtonMesh = base.getChildByName<NIButtonMesh>("Action_button");
			if (this.myActionButtonMesh != null)
			{
				this.myActionButtonMesh.addListener(delegate(NIButtonBaseMesh btn)
				{
					if (this.myActionDelegate != null)
					{
						this.myActionDelegate();
					}
				});
			}
			this.myCancelButtonMesh = base.getChildByName<NIButtonMesh>("Cancel_button");
			if (this.myCancelButtonMesh != null)
			{
				this.myCancelButtonMesh.addListener(delegate(NIButtonBaseMesh btn)
				{
					this.closeWindow();
				});
			}
			this.setFirstText(string.Empty);
			this.setSecondText(string.Empty);
		}

		protected NIButtonMesh myActionButtonMesh;

		protected NIButtonMesh myCancelButtonMesh;
	}
}
