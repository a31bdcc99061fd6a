/*
 * Base window for dialog frames: it wires an optional SkipButton that finishes the current dialog,
 * and it advances the dialog on left mouse clicks. setCurrentDialog runs the delegate built in
 * onCreated, which starts click listening at once or, on a dialog's first frame, after the
 * configured click delay. The destroy handler cancels that pending job and the click subscription.
 * Subclasses override the tween hooks and initialize.
 */
using ni.events;
using ni.game.based.ui;
using ni.game.briefings;
using ni.game.tutorial;

namespace ni.ui
{
	public class BaseDialogWindow : UIWindowBaseObject
	{
		public BaseDialogWindow()
		{
		}

		protected override void onCreated()
		{
			base.onCreated();
			this.mySkipButton = base.getChildByName<NIButtonMesh>("SkipButton");
			// The skip button is optional; without it, clicks still advance frames and the fog
			// screen is left as it is.
			if (this.mySkipButton != null)
			{
				this.mySkipButton.addListener(delegate(NIButtonBaseMesh btn)
				{
					if (this.currentDialog != null && !this.currentDialog.myIsFinished)
					{
						this.destroyTweens();
						this.currentDialog.finish();
					}
				});
				this.mySkipButton.myMeshAnimator.rendererHolder.setDarken(false, false);
				this.mySkipButton.myMeshAnimator.rendererHolder.updateShader();
				TutorialManager.closeFogScreen();
			}
			this.onSetCurrentDialogDelegate = delegate()
			{
				if (this.currentDialog != null)
				{
					// On frame 0, listening is deferred by the configured delay, so clicks before
					// it elapses don't advance the first frame, unless an earlier setCurrentDialog
					// call already subscribed.
					if (this.currentDialog.getCurrentFrame() == 0)
					{
						this.myStartListenClickJob = Application.Game2.UpdateLoop.Schedule(Application.Configuration.GetDialogClickDelay(), delegate()
						{
							this.startListenClick();
						}, "StartListenClickJob", false, 0);
					}
					else
					{
						this.startListenClick();
					}
				}
			};
			this.addDestroyHandler(delegate
			{
				if (this.myStartListenClickJob != null)
				{
					Application.Game2.UpdateLoop.Cancel(this.myStartListenClickJob);
				}
				if (this.myMouseClickEventListenerHolder != null)
				{
					this.myMouseClickEventListenerHolder.unlisten();
				}
			}, null);
		}

		public virtual void initialize(DialogFrame frame)
		{
		}

		public void setCurrentDialog(Dialog dialog)
		{
			this.currentDialog = dialog;
			if (this.onSetCurrentDialogDelegate != null)
			{
				this.onSetCurrentDialogDelegate();
			}
		}

		private void startListenClick()
		{
			// Subscribes only once; the handler reads currentDialog at click time, so it follows
			// later setCurrentDialog calls.
			if (this.myMouseClickEventListenerHolder == null)
			{
				this.myMouseClickEventListenerHolder = this.listenEvents<MouseClickEvent>(delegate(MouseClickEvent evt)
				{
					// Clicks are ignored while the skip button is held, so pressing it doesn't
					// also advance a frame; they are also ignored when isActiveDeeply is false or
					// the dialog can't start its next frame.
					if (evt.isLeftButtonClick && this.currentDialog != null && this.currentDialog.canStartNextFrame() && this.isActiveDeeply() && (this.mySkipButton == null || !this.mySkipButton.isPressed()))
					{
						Application.Game2.GameRegistry.PlaySound("ui/button_click", false, 8, false);
						// The dialog's pending job is cancelled before the manual step to the next
						// frame.
						this.currentDialog.cancelJob();
						this.currentDialog.startNextFrame();
					}
				});
			}
		}

		public virtual bool isAnyTweenWorking()
		{
			return false;
		}

		public virtual void destroyTweens()
		{
		}

		public virtual float getShowFrameTime()
		{
			return 0f;
		}

		protected NIButtonMesh mySkipButton;

		protected Dialog currentDialog;

		public Callbacks.Callback onSetCurrentDialogDelegate;

		private Callbacks.Job myStartListenClickJob;

		private IListenerHolder myMouseClickEventListenerHolder;
	}
}
