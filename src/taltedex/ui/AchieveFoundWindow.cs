/*
 * Popup that shows one achievement at a time from AchieveManager's show queue. createShowJob adds
 * a 2500 ms late-update job. The job shows the next queued achievement only when no window is
 * open, the game is not paused and no tutorial is active, and it removes itself once the queue is
 * empty. showAchieve opens the fog screen, stops manuscript execution, pauses level logic and
 * schedules an automatic cancel. cancelShow undoes all of these. Action events control the job:
 * "gameplay:started" rebuilds it, "showAchieveWindow" creates it if missing, and "levelCompleted"
 * cancels the popup on the next update.
 */
using UnityEngine;
using Application;
using App.Events;
using Callbacks;
using q = ni.game.achievements;

namespace taltedex.ui
{
	public class AchieveFoundWindow : ni.ui.UIWindowBaseObject
	{
		/// <summary>
		/// Static, so it is shared by all instances; it blocks the queue job from showing a second
		/// achievement and makes cancelShow act only once.
		/// </summary>
		private static bool isWindowShown;
		private ni.game.based.MeshAnimatorObject myAchieveIcon;
		private ni.game.based.text.TextObjectTMP myAchieveName;
		private ni.game.based.text.TextObjectTMP myAchieveDescription;
		private string myCollectedString;
		public Vector3 myPositionOffset = Vector3.zero;

		private ITween myTween1;
		private ITween myTween2;

		private static Job myCancelShowAchieveTooltipJob;
		/// <summary>
		/// Static and checked for null in createShowJob, so at most one queue job exists at a time.
		/// </summary>
		static Job myShowQueueJob;
		ni.events.IListenerHolder myActionEventListenerHolder;

		protected override void onCreated()
		{
			base.onCreated();
			myAchieveName = getChildByName<ni.game.based.text.TextObjectTMP>("AchieveName");
			myAchieveDescription = getChildByName<ni.game.based.text.TextObjectTMP>("AchieveDescription");
			myAchieveIcon = getChildByName<ni.game.based.MeshAnimatorObject>("AchieveIcon");

			getChildByName<ni.game.based.ui.NIButtonMesh>("OkButton").addListener(delegate
			{
				cancelShow();
			});

			myActionEventListenerHolder = Game2.Events.registerListener<ni.game.gameresources.events.ActionEvent>(delegate(ni.game.gameresources.events.ActionEvent evt)
			{
				switch (evt.ACTION)
				{
					case "gameplay:started":
						destroyShowJob();
						createShowJob();
						break;
					case "showAchieveWindow":
						createShowJob();
						break;
					case "levelCompleted":
						// The cancel is deferred to a zero-delay job instead of running inside the
						// event callback.
						Game2.UpdateLoop.AddJob(0, new VoidCallback(() =>
						{
							cancelShow();
						}), "CancelShowAchieveFoundWindowJob", false, 0);
						break;
				}
			});

			addDestroyHandler(new ni.events.HookHandler(() =>
			{
				if (myTween1 != null)
				{
					myTween1.destroy();
				}

				if (myTween2 != null)
				{
					myTween2.destroy();
				}

				// Unsubscribes from action events and removes the queue job when the window is
				// destroyed.
				myActionEventListenerHolder.unlisten();

				destroyShowJob();
			}));
		}

		void createShowJob()
		{
			if (myShowQueueJob == null)
			{
				myShowQueueJob = Game2.LateUpdateLoop.AddJob(2500, new VoidCallback(() =>
					{
						if (isWindowShown == false && GameTime.IsPaused() == false && ni.game.tutorial.TutorialManager.isTutorialActive() == false)
						{
							if (q.AchieveManager.isShowQueueEmpty())
							{
								destroyShowJob();
							}
							else
							{
								showAchieve(q.AchieveManager.getAchieveToShow());
							}
						}
					}), "ShowAchievesQueueJob", true, 0);
			}
		}

		void destroyShowJob()
		{
			Game2.LateUpdateLoop.RemoveJob(myShowQueueJob);
			myShowQueueJob = null;
		}

		protected override void onShow()
		{
			// The window starts at scale 0.6 and slightly lowered. The tweens then grow it past
			// full size to 1.06 and settle it at 1, while sliding it up to myPositionOffset.
			transform.localScale = new Vector3(0.6f, 0.6f, transform.localScale.z);
			TransformUtils.MoveObject(transform, -0.3f);

			// Both tweens are built on the first show and reused through Restart afterwards.
			if (myTween1 == null)
			{
				ITween[] tween1Array = new ITween[2]
				{
				new FloatTween(0.5f, 0.6f, 1.06f, new EasingFunction(Ease.SineOut), new TweenValueHandler(delegate(object value)
				{
					float scale = (float)value;
					transform.localScale = new Vector3(scale, scale, transform.localScale.z);
				}), false),

				new FloatTween(0.1f, 1.06f, 1f, new EasingFunction(Easing.SineInOut), new TweenValueHandler(delegate(object value)
				{
					float scale = (float)value;
					transform.localScale = new Vector3(scale, scale, transform.localScale.z);
				}), false)
				};
				myTween1 = new TweenSequence(tween1Array, false);
			}
			myTween1.Restart();
			TweenManager.AddTween(myTween1);

			if (myTween2 == null)
			{
				myTween2 = new FloatTween(0.5f, -0.3f, 0f, null, new TweenValueHandler(delegate(object value)
				{
					transform.localPosition = new Vector3(myPositionOffset.x,
														  myPositionOffset.y + (float)value,
														  myPositionOffset.z
														  );
				}), false);
			}

			myTween2.Restart();
			TweenManager.AddTween(myTween2);
		}

		protected override void onHide()
		{
			// Hiding only takes the tweens out of the manager; they are destroyed in the destroy
			// handler.
			if (myTween1 != null)
			{
				TweenManager.RemoveTween(myTween1);
			}

			if (myTween2 != null)
			{
				TweenManager.RemoveTween(myTween2);
			}
		}

		public void showAchieve(q.Achieve achieve)
		{
			ni.game.tutorial.TutorialManager.openFogScreen();
			ni.manuscript.ManuscriptEngine.allowExecution(false);
			GameTime.SetPausedByLevelLogic(true);

			myAchieveName.setText(achieve.getNameKey());
			myAchieveDescription.setText(achieve.getDescriptionKey());

			if (myAchieveIcon != null)
			{
				myAchieveIcon.setMesh(achieve.getIcon());
			}

			Game2.GameRegistry.PlaySound("achiev_recieved", false, 8, false);

			showNow();

			isWindowShown = true;

			// Replaces any earlier auto-cancel job, so only the newest timer can close the window.
			if (myCancelShowAchieveTooltipJob != null)
			{
				Game2.UpdateLoop.RemoveJob(myCancelShowAchieveTooltipJob);
			}
			myCancelShowAchieveTooltipJob = Game2.UpdateLoop.AddJob(BalanceValues.GetAchieveTooltipShowTime(), new VoidCallback(() =>
			{
				cancelShow();
			}), "CancelShowAchieveTooltipJob", false, 0);
		}

		public void cancelShow()
		{
			// The guard lets the OK button, the timer and levelCompleted all call this safely;
			// only the first call reverses the pauses.
			if (isWindowShown)
			{
				ni.game.tutorial.TutorialManager.closeFogScreen();

				if (myCancelShowAchieveTooltipJob != null)
				{
					Game2.UpdateLoop.RemoveJob(myCancelShowAchieveTooltipJob);
					myCancelShowAchieveTooltipJob = null;
				}

				hideNow();
				isWindowShown = false;
				GameTime.SetPausedByLevelLogic(false);
				ni.manuscript.ManuscriptEngine.allowExecution(true);
			}
		}
	}
}
