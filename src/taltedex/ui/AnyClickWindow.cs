/*
 * Text window with a blinking "click to continue" label that destroys itself on the next mouse
 * click. Its destroy handler stops the tween, calls myClosedDelegate and removes the click
 * listener.
 */
using Application;
using App.Events;
using Callbacks;

namespace taltedex.ui
{
	public class AnyClickWindow : ni.ui.UIWindowBase
	{
		/// <summary>
		/// Called from the destroy handler, so it runs however the window comes to be destroyed.
		/// </summary>
		public Callback myClosedDelegate;
		private ni.game.based.text.TextObjectTMP myClickToContinueText;
		private ni.game.based.text.TextObjectTMP myText;
		private ITween myClickToContinueTextTween;
		private ni.events.IListenerHolder myClickEventListener;

		private const int clickListenerDelayInMilliseconds = 100;

		protected override void onCreated()
		{
			base.onCreated();
			myText = getChildByName<ni.game.based.text.TextObjectTMP>("TutorialText");
			myClickToContinueText = getChildByName<ni.game.based.text.TextObjectTMP>("ClickToContinueText");

			myClickToContinueTextTween = new TweenSequence(
				Tweens.CreateSwitchTween(myClickToContinueText, false, 1f, 0f, 1f, null), false).ContinueWith(true);
			TweenManager.AddTween(myClickToContinueTextTween);

			// Listening starts only after 100 ms, so clicks within that first interval do not
			// close the window.
			Game2.UpdateLoop.AddJob(clickListenerDelayInMilliseconds, new VoidCallback(() =>
				{
					myClickEventListener = this.listenEvents<ni.ui.MouseClickEvent>(new ni.events.EventCallback<ni.ui.MouseClickEvent>((ni.ui.MouseClickEvent evt) =>
					{
						this.destroy();
					}));
				}), "ClickEventListenerDelayJob", false, 0);

			addDestroyHandler(new ni.events.HookHandler(() =>
			{
					if (myClickToContinueTextTween != null)
					{
						TweenManager.RemoveTween(myClickToContinueTextTween);
						myClickToContinueTextTween.destroy();
					}

					if (myClosedDelegate != null)
					{
						myClosedDelegate();
					}

					if (myClickEventListener != null)
					{
						myClickEventListener.unlisten();
					}
				}));
		}

		public void setText(string text)
		{
			if (myText != null)
			{
				myText.setText(text);
			}
		}
	}
}
