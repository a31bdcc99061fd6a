/*
 * Schedules a popup's show and hide through delayed update-loop jobs and plays its entrance
 * tweens. At most one show or hide job is pending, because each queue call cancels both before
 * scheduling a new one. The window's scale is captured at construction and restored before every
 * show, so the bounce and drop tweens always start from the same size. LockUpdates stays true from
 * the start of a show until the drop tween finishes.
 */
using Application;
using Callbacks;
using Game;
using ni.game.based;
using UnityEngine;

namespace ni.ui
{
		public class PopupTiming
		{
			private int myShowTimeout;
			private int myHideTimeout;
			private ITween myShowTween1;
			private ITween myShowTween2;
			private Job myHidePopupJob;
			private Job myShowPopupJob;
			private BaseObject myWindow;
			private float scaleX;
			private float scaleY;
			private bool myLockUpdates;
			private float myShowTweenDuration;
			/// <summary>
			/// These timeouts are the defaults used when a queue call passes -1.
			/// </summary>
			public PopupTiming(BaseObject window, int showTimeout, int hideTimeout, 
				float showTweenDuration)
			{
				myWindow = window;
				scaleX = myWindow.TransformDataComponent.getScaleX();
				scaleY = myWindow.TransformDataComponent.getScaleY();
				myShowTimeout = showTimeout;
				myHideTimeout = hideTimeout;
				myShowTweenDuration = showTweenDuration;
			}

			public bool LockUpdates {
				get { return myLockUpdates; }
				set { myLockUpdates = value; }
			}

			public void queueShowPopup(Callback showFunction, Callback hideFunction, int showTimeOut, bool byTwoTweens)
			{
				cancelJobs();
				if (showFunction == null) {
					throw new ValidationException("showFunction must be not null");
				}
				if (hideFunction == null) {
					throw new ValidationException("hideFunction must be not null");
				}
				// -1 selects the constructor's show timeout; any other value, including 0, is used
				// as given.
				if (showTimeOut == -1) {
					showTimeOut = myShowTimeout;
				}
				myShowPopupJob = Game2.UpdateLoop.addJob(showTimeOut, delegate {
					// destroy here also stops tweens left over from an earlier show before the
					// window is rescaled.
					destroy();
					myLockUpdates = true;
					hideFunction();
					myWindow.transform.localScale = new Vector3(scaleX, scaleY, 1f);
					myWindow.TransformDataComponent.setScaleXY(scaleX, scaleY);
					showFunction();
					myShowTween1 = Tweens.CreateBounceTween(myWindow, false, myShowTweenDuration, byTwoTweens);
					TweenManager.playTween(myShowTween1);
					myShowTween2 = Tweens.CreateDropTween(myWindow, false, myShowTweenDuration);
					TweenManager.playTween(myShowTween2);
					myShowTween2.SetOnCompleted(delegate {
						myLockUpdates = false;
					});
				}, "ShowPopupJob", false);
			}

			public void queueHidePopup(bool forcedHide, Callback hideFunction, int hideTimeOut=-1)
			{
				cancelJobs();
				if (hideFunction == null) {
					throw new ValidationException("hideFunction must be not null");
				}
				// A forced hide runs at once and returns without scheduling anything; both pending
				// jobs were already cancelled above.
				if (forcedHide) {
					destroyTweens();
					hideFunction();
					return;
				}
				if (hideTimeOut == -1) {
					hideTimeOut = myHideTimeout;
				}
				myHidePopupJob = Game2.UpdateLoop.addJob(hideTimeOut, delegate {
					destroyTweens();
					hideFunction();
				}, "HidePopupJob", false);
			}

			/// <summary>
			/// Cancels pending jobs and tears down the show tweens; the show job itself calls this
			/// first.
			/// </summary>
			public void destroy()
			{
				cancelJobs();
				destroyTweens();
			}

			private void destroyTweens()
			{
				if (myShowTween1 != null) {
					myShowTween1.Start(false);
					myShowTween1.destroy(false);
				}
				if (myShowTween2 != null) {
					myShowTween2.Start(false);
					myShowTween2.destroy(false);
				}
			}

			private void cancelJobs()
			{
				if (myHidePopupJob != null) {
					Game2.UpdateLoop.cancelJob(myHidePopupJob);
					myHidePopupJob = null;
				}
				if (myShowPopupJob != null) {
					Game2.UpdateLoop.cancelJob(myShowPopupJob);
					myShowPopupJob = null;
				}
			}
		}
}
