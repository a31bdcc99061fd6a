/*
 * Shows a looping carousel of resource icons above a building's owner, one at a time, for
 * resources that some worker's job costs more of than is currently held. process wires event
 * listeners, builds a background and an icon object under the owner's mesh animator, and starts
 * the cycle. startIconsShow then schedules a show job, a hide job and a fade tween whose
 * completion restarts the cycle. Menu opening, work on an item and game pause halt the cycle
 * through the shared myIsMenuOpen and myIsUnderWork flags and cancelIconsShow; destroying the
 * animator or either created object detaches everything.
 */
using System.Collections.Generic;
using App.Events;
using Application;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.utils;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace taltedex.logic.actions
{
	public class CreateIconsCarouselAction : ActionBase
	{
		/// <summary>
		/// Position in myIconsToShow of the next icon to show; it advances after each fade-out and
		/// wraps to zero when it runs past the list.
		/// </summary>
		private int myCurrentIndex;
		private MeshAnimatorObject myIcon;
		private MeshAnimatorObject myIconBackground;
		
		/// <summary>
		/// Valid features of the entity's features menu; index-aligned with
		/// myMenuFeaturesResourceNames.
		/// </summary>
		private List<FeatureBase> myMenuFeatures;
		private List<Str> myMenuFeaturesResourceNames;

		private Job myShowJob;
		private Job myHideIconJob;
		private ITween myShowIconTween;
		private ITween myHideIconTween;

		private bool myIsMenuOpen;
		/// <summary>
		/// Set while the entity works on an item; together with myIsMenuOpen it blocks the carousel
		/// through canBeShown.
		/// </summary>
		private bool myIsUnderWork;
		
		/// <summary>
		/// Icons to cycle through, rebuilt by updateIconsToShowList each time a show job fires.
		/// </summary>
		private List<Str> myIconsToShow = new List<Str>();
		
		/// <summary>
		/// Scale applied to the icon on every show, replacing the initial myIconLocalScale.
		/// </summary>
		private Vector3 iconScale = new Vector3(0.7f, 0.7f, 1);
		
		private static readonly Str str_iconBackgroundResource = Str.create( "messagebg4" );
		private static readonly Vector3 myIconLocalPosition = new Vector3(0, 0.08f, -0.01f);
		private static readonly Vector3 myIconLocalScale = new Vector3(1, 1, 1);
		private static readonly Vector3 myIconBackgroundLocalPosition = new Vector3(0.4f, 0.8f, -400);
		
		private static readonly Str str_buildingOwner = Str.create("buildingOwner");
		
		public override ActionBase createInstance()
		{
			return new CreateIconsCarouselAction();
		}

		/// <summary>
		/// Does nothing until process has built the resource names, leaving the previous list in
		/// place.
		/// </summary>
		private void updateIconsToShowList()
		{
			if (null == myMenuFeaturesResourceNames)
				return;
			myIconsToShow.Clear();
			// Scans every entity with a mesh animator and a name component, skipping those under
			// construction, those whose owner is marked, and those without a work feature.
			var actors = Game2.Tweener.GetEntities(Game2.Tweener.CreateQuery(typeof(MeshAnimatorComponent), typeof(NameComponent)).GetKey());
			for (int i = 0; i < actors.Count(); i++)
			{
				var actor = actors.Get(i);
				if (ni.utils.EntityUtils.isUnderConstruction(actor)
				    || ni.utils.EntityUtils.isMarked((GameEntity)(object)actor.GetOwner())
				    || actor.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId) == null)
					continue;
				var workFeature = EntityUtils.getActorWorkFeature(actor);
				if (workFeature == null)
					continue;
				List<CalcVarBase> cost = workFeature.getCost();
				for (int j = 0; j < cost.Count; j++)
				{
					CalcVarBase costVar = cost[j];
					// A cost variable counts only if its name matches the resource a menu feature
					// returns; the same index then picks that feature's icon.
					int featureMenuIndex = myMenuFeaturesResourceNames.IndexOf(costVar.getName());
					if (featureMenuIndex >= 0)
					{
						Str resource = myMenuFeatures[featureMenuIndex].getIconName();
						// Adds each icon once, and only when the held amount is below the cost:
						// holding 2 of a resource that costs 5 shows its icon, holding 5 does not.
						if (!myIconsToShow.Contains(resource) &&
						    TypeConvert.asFloat(Game2.MainLogic.getVariable(costVar.getName()).getValue()) <
						    TypeConvert.asFloat(costVar.getValue()))
						{
							myIconsToShow.Add(resource);
						}
					}
				}
			}
		}

		private void createMenuFeaturesResorceNames()
		{
			// Builds one entry per menu feature so the indices stay aligned. A feature that is not
			// an ActorWorkFeature, or lacks a returned-to-base feature with a change-variables
			// action, gets Str.Empty.
			myMenuFeaturesResourceNames = new List<Str>(myMenuFeatures.Count);
			for (int i = 0; i < myMenuFeatures.Count; i++)
			{
				Str resourceName = Str.Empty;
				var actorWorkFeature = myMenuFeatures[i] as ActorWorkFeature;
				
				if (null != actorWorkFeature)
				{
					var returnFeature = actorWorkFeature.getReturnedToBaseFeature();
					if (null != returnFeature)
					{
						var changeVarAction = returnFeature.getActionByType(SystemStrings.str_changeVariables);
						if (null != changeVarAction)
							resourceName = ((ChangeVariablesAction)changeVarAction).myVariables[0].getName();
					}
				}
				myMenuFeaturesResourceNames.Add(resourceName);
			}
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			if (null != entity && entity.isAlive())
			{
				// Nothing is set up unless the entity's blackboard holds a GameEntity under
				// buildingOwner; complete is still called.
				var buildingOwner = ni.utils.EntityUtils.getObjectFromBlackboard(entity, str_buildingOwner) as GameEntity;
				if (null != buildingOwner)
				{
					var showFeaturesMenuListenerHolder = 
						Game2.Events.registerListener<FeaturesMenuEvent>(evt =>
						{
							// Events for other entities are ignored; opening the menu hides the
							// carousel and closing it restarts the cycle.
							if (evt.myEntity == entity)
							{
								myIsMenuOpen = evt.myIsShow;
								if (evt.myIsShow)
									cancelIconsShow();
								else
									startIconsShow(buildingOwner);
							}
						});
					
					var startWorkOnItemEventListenerHolder = 
						Game2.Events.registerListener<StartWorkOnItemEvent>(evt =>
						{
							if (evt.myEntity == entity)
							{
								// The flag is set before cancelling, so a fade that completes
								// afterwards sees canBeShown false and does not restart the cycle.
								myIsUnderWork = true;
								cancelIconsShow();
							}
						});

					var finishWorkOnItemEventListenerHolder =
						Game2.Events.registerListener<FinishWorkOnItemEvent>(evt =>
						{
							if (evt.myEntity == entity)
							{
								myIsUnderWork = false;
								startIconsShow(buildingOwner);
							}
						});
					
					var cancelWorkOnItemEventListenerHolder = 
						Game2.Events.registerListener<CancelWorkOnItemEvent>(evt =>
						{
							if (evt.myEntity == entity)
							{
								myIsUnderWork = false;
								startIconsShow(buildingOwner);
							}
						});

					var gameplayPauseEventListenerHolder = 
						Game2.Events.registerListener<PauseChangedEvent>(evt =>
						{
							// The pause state is read from GameTime, not from the event.
							if (GameTime.IsPaused())
							{
								cancelIconsShow();
							}
							else
							{
								startIconsShow(buildingOwner);
							}
						});
					
					// Shared by the owner's animator and both created objects, so destroying any
					// of them detaches all five listeners and cancels pending jobs.
					var destroyHandler = new HookHandler(() =>
					{
						showFeaturesMenuListenerHolder.unlisten();
						startWorkOnItemEventListenerHolder.unlisten();
						finishWorkOnItemEventListenerHolder.unlisten();
						cancelWorkOnItemEventListenerHolder.unlisten();
						gameplayPauseEventListenerHolder.unlisten();
						cancelAllJobs();
					});
					

					var meshAnimator = buildingOwner.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();
					meshAnimator.addDestroyHandler(destroyHandler);
					// The menu comes from the entity's own descriptor; with no menu, or no valid
					// features in it, no icons are created.
					var menuFeature = (FeaturesMenuFeature)entity.GetComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getFeature(SystemStrings.str_featuresMenu);

					if (null != menuFeature)
					{
						myMenuFeatures = menuFeature.getValidFeatures();
						if (myMenuFeatures.Count > 0)
						{
							createMenuFeaturesResorceNames();
							
							// The background is parented to the owner's animator and starts
							// hidden. The icon is its child, so showing, scaling and hiding the
							// background carries the icon along.
							myIconBackground = BaseObject.createObject<MeshAnimatorObject>(null);
							myIconBackground.addDestroyHandler(destroyHandler);
							
							myIconBackground.setMesh(str_iconBackgroundResource);
							myIconBackground.name = "iconBackground";
							meshAnimator.addChild(myIconBackground);
							myIconBackground.setActive(false);
							myIconBackground.transform.localPosition = myIconBackgroundLocalPosition;
							// The position is written to both the Unity transform and the
							// TransformDataComponent so the two hold the same value.
							myIconBackground.TransformDataComponent.SetPosition(myIconBackgroundLocalPosition);
							
							myIcon = BaseObject.createObject<MeshAnimatorObject>(null);
							myIcon.addDestroyHandler(destroyHandler);
							myIcon.name = "icon";
							myIconBackground.addChild(myIcon);
							myIcon.transform.localPosition = myIconLocalPosition;
							myIcon.TransformDataComponent.SetPosition(myIconLocalPosition);
							myIcon.transform.localScale = myIconLocalScale;
							myIcon.TransformDataComponent.SetScale(myIconLocalScale.x, myIconLocalScale.y);
							// Starts the first cycle; the listeners restart it after later
							// interruptions.
							startIconsShow(buildingOwner);
						}
					}
				}
			}
			complete();
		}

		private void cancelAllJobs()
		{
			// Called from the destroy handler; unlike cancelIconsShow, it does not run a pending
			// hide.
			Game2.LateUpdateLoop.CancelJob(myShowJob);
			Game2.LateUpdateLoop.CancelJob(myHideIconJob);
		}

		private void cancelIconsShow()
		{
			Game2.LateUpdateLoop.CancelJob(myShowJob);
			// A pending hide runs at once so a visible icon starts fading out instead of staying
			// shown; the job is then cancelled and forgotten.
			if (null != myHideIconJob)
			{
				myHideIconJob.Run();
				Game2.LateUpdateLoop.CancelJob(myHideIconJob);
				myHideIconJob = null;
			}
		}

		private bool canBeShown()
		{
			return !myIsMenuOpen && !myIsUnderWork;
		}
		
		private void startIconsShow(GameEntity buildingOwner)
		{
			// When blocked, nothing is scheduled; the menu, work or pause listeners call this
			// again once the block clears.
			if (!canBeShown())
				return;
			// Cancels any earlier show job so only one show is pending at a time.
			Game2.LateUpdateLoop.CancelJob(myShowJob);
			// Waits a random delay from NIMathUtils.randomNormal(5000, 7000) before showing.
			myShowJob = Game2.LateUpdateLoop.ScheduleJob( NIMathUtils.randomNormal( 5000, 7000 ), () => {
				// If the carousel is blocked when the job runs, or no icon qualifies below,
				// startIconsShow is retried after 2000.
				if (!canBeShown())
				{
					Game2.LateUpdateLoop.CancelJob(myShowJob);
					myShowJob = Game2.LateUpdateLoop.ScheduleJob( 2000, () => {
						startIconsShow(buildingOwner);
					}, "StartIconsShowJob", false, 0);
					return;
				}
				
				updateIconsToShowList();

				if (myIconsToShow.Count == 0)
				{
					Game2.LateUpdateLoop.CancelJob(myShowJob);
					myShowJob = Game2.LateUpdateLoop.ScheduleJob( 2000, () => {
						startIconsShow(buildingOwner);
					}, "StartIconsShowJob", false, 0);
					return;
				}
				// Wraps the index when the list has shrunk or the last icon was shown, e.g. index
				// 3 with 3 icons becomes 0.
				if (myCurrentIndex >= myIconsToShow.Count)
					myCurrentIndex = 0;
				
				myIcon.setMesh( myIconsToShow[myCurrentIndex]);
				myIcon.transform.localScale = iconScale;
				// Resets alpha to 1 on both objects, undoing the previous fade.
				myIcon.myMeshAnimator.rendererHolder.setHSBA(new Vector4(0, 0, 0, 1));
				myIconBackground.myMeshAnimator.rendererHolder.setHSBA(new Vector4(0, 0, 0, 1));
				myIcon.myMeshAnimator.rendererHolder.updateShader();
				myIconBackground.myMeshAnimator.rendererHolder.updateShader();
				myIconBackground.setActive(true);
				// The scale-Y show tween is created once, registered on the owner, and restarted
				// on later cycles.
				if (null == myShowIconTween)
				{
					myShowIconTween = Tweens.CreateScaleYTween(myIconBackground.transform, true, 0.5f);
					EntityUtils.addTweenToTweenComponent(buildingOwner, Str.create("showIconTween"), myShowIconTween, false);
				}
				myShowIconTween.Restart();
				TweenManager.Add(myShowIconTween);
			
				
				// After 3000 the hide job fades both icon and background linearly from alpha 1 to
				// 0 over 0.5.
				myHideIconJob = Game2.LateUpdateLoop.ScheduleJob( 3000, () => {
					if (null == myHideIconTween)
					{
						myHideIconTween = new FloatTween( 0.5f,
							1, 0,
							new EasingFunction( EaseKind.Linear ),
							value =>
							{
								float opacity = (float)value;
								myIcon.myMeshAnimator.rendererHolder.setHSBA(new Vector4(0, 0, 0, opacity));
								myIcon.myMeshAnimator.rendererHolder.updateShader();
								myIconBackground.myMeshAnimator.rendererHolder.setHSBA(new Vector4(0, 0, 0, opacity));
								myIconBackground.myMeshAnimator.rendererHolder.updateShader();
							}, true );
						EntityUtils.addTweenToTweenComponent(buildingOwner, Str.create("hideIconTween"), myHideIconTween, false);
						// When the fade ends, the background is hidden, the index advances and the
						// next cycle is started, which makes the carousel loop.
						myHideIconTween.SetOnCompleted( ()=>
						{
							myIconBackground.setActive(false);
							myCurrentIndex++;
							TweenManager.Remove(myHideIconTween);
							startIconsShow(buildingOwner);
						} );
					}
					// The fade tween is likewise built once and restarted on each hide.
					myHideIconTween.Restart();
					TweenManager.Add(myHideIconTween);
				}, "HideIconJob", false, 0 );
			}, "ShowJob", false, 0); 
		}
	}
}
