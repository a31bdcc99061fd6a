/*
 * Runs the Olympic village level and keeps its shop-building upgrades in step with values saved in
 * Game2.Persistence. Each saved key is the current mode name, then the building's type name, then
 * a suffix. When the level loads, onLoaded builds the UI window and links the faith logic variable
 * to that window and to TaltedexLogicHelper. It also registers the worker role fabric and
 * subscribes to work-queue events, which finish upgrades or start their timers. As each entity
 * loads, onEntityLoaded either stores it as the worker base or passes it to updateUpgradeLevel.
 * That method restores the building's animation, then resumes a timed upgrade or binds the
 * descriptor for the building's current level. Resuming queues the upgrade again with its cost
 * cleared. When work starts, it puts the cost back and sets the progress from the saved remaining
 * time.
 */
using System.Collections.Generic;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Gameplay;
using J = taltedex.ui;
using N = ni.game.based;
using N_2 = ni.game.logic.workqueue;
using K = ni.animation.mesh;
using L = ni.game.units;
using M = ni.game.logic.workqueue;
using O = ni.game.logic;
using D = ni.utils.str;
using G = ni.game.gameresources.events;
using H = ni.utils;
using S = UnityEngine;
using f = taltedex;
using k = taltedex.logic;
using n = ni.events;
using x = ni.utils.calc;

namespace taltedex
{
	public class OlympicVillageLevel : ni.game.based.EELevelObject
	{
		/// <summary>
		/// Static, so it is shared by every instance; removeFog destroys it and sets it back to
		/// null.
		/// </summary>
		private static ni.game.based.BaseObject fogScreen = null;
		private static int randomIndex;
		/// <summary>
		/// Layout file that onLoaded loads into myUIWindow.
		/// </summary>
		private static readonly D.Str str_UI_path = D.Str.create("Data/Windows/olympicVillageUI");

		/// <summary>
		/// Created in onLoaded; the faith listener and the work-finished listener both call into
		/// it.
		/// </summary>
		private taltedex.ui.OlympicVillageUIWindow myUIWindow;
		/// <summary>
		/// Logic variable whose value listener copies each new value to the UI and to
		/// TaltedexLogicHelper; the destroy handler removes that listener.
		/// </summary>
		private ni.utils.calc.CalcVarBase myFaithingodsVar;

		protected override bool openPauseOnFocusLost
		{
			get
			{
				return false;
			}
		}

		public override void prepareForEditor(int xSize, int ySize)
		{
			// The editor sizes are ignored; the structure is always prepared with null.
			prepareStructure(null);
		}

		protected override void onEntityLoaded(int layer, GameEntity entity)
		{
			base.onEntityLoaded(layer, entity);
			NameComponent idc = entity.GetComponent<NameComponent>(NameComponent.TypeId);
			// While the game is paused, loaded entities get only the base handling.
			if (Game2.IsPaused())
			{
				return;
			}

			// An entity whose type matches str_herobase becomes myWorkerBase; any other entity
			// goes to updateUpgradeLevel, which ignores names that are not shop buildings.
			if (idc != null && idc.TypeName() == f.TaltedexStrings.str_herobase)
			{
				myWorkerBase = entity;
			}
			else
			{
				updateUpgradeLevel(entity);
			}

		}

		static void removeFog()
		{
			if (fogScreen != null)
			{
				fogScreen.destroy();
				fogScreen = null;
			}
		}

		public override void onLoaded()
		{
			// These coefficients are static on the base class, so they are reset to 1 before
			// base.onLoaded; otherwise values left by an earlier level would carry into this one.
			ni.game.based.EELevelObject.myWorkerRunSpeedCoeff = 1f;
			ni.game.based.EELevelObject.myWorkerJobSpeedCoeff = 1f;
			ni.game.based.EELevelObject.myCharacterRunSpeedCoeff = 1f;
			ni.game.based.EELevelObject.myCharacterJobSpeedCoeff = 1f;

			base.onLoaded();

			// If paused, loading stops here: no UI, listeners or worker role fabric are set up.
			if (Game2.IsPaused())
			{
				return;
			}
			Game2.GameRegistry.PlaySound("start_playing", false, 8, false);

			removeFog();

			// Clears the first-click wait and lifts the level-logic pause before firing
			// "gameplay:started"; AchieveFoundWindow restarts its achievement queue job when it
			// receives that event.
			myWaitForFirstClick = false;
			GameTime.SetPausedByLevelLogic(false);
			Game2.Events.fireEvent<G.ActionEvent>(new G.ActionEvent("gameplay:started", null));

			myUIWindow = Game2.Windows.createAsControl<J.OlympicVillageUIWindow>("OlympicVillageUIWindow");
			myUIWindow.loadFromFile(str_UI_path);
			addChild(myUIWindow, new S.Vector3(0, 0, -400));

			if (!Game2.IsPaused())
			{
				// initialize and showUI are deferred to a zero-delay job; the null check covers
				// the case where the window field is cleared before the job runs.
				Game2.UpdateLoop.AddJob(0, new VoidCallback(() =>
					{
						if (myUIWindow != null)
						{
							myUIWindow.initialize();
							myUIWindow.showUI();
						}
					}), "ShowLevelUIJob", false, 0);
			}

			myFaithingodsVar = Game2.MainLogic.getVariable(TaltedexStrings.str_faithingods);
			// Truncates the float to an int (12.7 becomes 12) before sending it to the UI and the
			// helper; the listener id is kept so the destroy handler can remove it.
			ulong faithingodsVarListenerId = myFaithingodsVar.addValueListener(delegate (x.CalcVarBase calcVar, float oldValue, float newValue)
			{
				int val = (int)(newValue);
				myUIWindow.setFaithInGodsValue(val);
				k.TaltedexLogicHelper.setFaithInGodsAmount(val);
			});

			// Seeds the variable from the helper's stored amount and sets the UI directly as well,
			// so the window shows the starting value at once.
			int initialValue = k.TaltedexLogicHelper.getFaithInGodsAmount();

			myFaithingodsVar.setValue(initialValue);
			myUIWindow.setFaithInGodsValue(initialValue);

			// Removes the value listener when the level is destroyed, so later changes to the
			// variable no longer reach this level's window.
			addDestroyHandler(new n.HookHandler(() =>
			{
				removeSpecialSelector();
				myFaithingodsVar.removeValueListener(faithingodsVarListenerId);
			}));

			// Each worker made by this fabric gets the animator named by BalanceValues, the
			// run-to-work behaviour tree, and the run0 sequence.
			Game2.Descriptors.registerRoleFabric(O.SystemStrings.str_worker, delegate
			{
				GameEntity entity = createEntityForAnimator(BalanceValues.GetWorkerAnimatorName(), O.SystemStrings.str_run0);
				L.UnitsManager.insertBrain(entity, ni.ai.b3.AIEngine.getBTree(O.SystemStrings.str_runToWork));
				entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator().setSequence(O.SystemStrings.str_run0, K.SequenceSwitchType.Normal);
				return entity;
			});

			x.CalcVarBase workerVar = Game2.MainLogic.getVariable(O.SystemStrings.str_worker);
			// Tells the work queue how many workers exist, using the logic variable's value
			// truncated to an int.
			M.UnitWorkQueue.registerWorkersAmount(O.SystemStrings.str_worker, (int)(workerVar.getValue()));

			addSpecialSelectorToWorkerBase();

			// When work finishes on a shop building, the upgrade is completed for the current mode
			// and the UI counter goes up by one.
			listenEvents<N_2.FinishWorkOnItemEvent>(delegate(M.FinishWorkOnItemEvent evt)
			{
				NameComponent idc = evt.myEntity.GetComponent<NameComponent>(NameComponent.TypeId);
				if (idc != null)
				{
					D.Str entityName = idc.TypeName();
					if (!D.Str.isNullOrEmpty(entityName))
					{
						if (f.TaltedexBootManager.myShopBuildingNames.Contains(entityName))
						{
							f.TaltedexBootManager.finishShopBuildingUpgrade(Game2.GetCurrentModeName(), entityName);

							myUIWindow.increaseByOne();
						}
					}
				}
			});

			listenEvents<N_2.CheckMarkEvent>(delegate(M.CheckMarkEvent evt)
			{
				if (H.EntityUtils.isEntityValid(evt.targetEntity))
				{
					TransformComponent c = evt.targetEntity.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
					if (c != null)
					{
						// Clears the right-click listener on the marked entity's target.
						c.Target().setRBClickListener(null);
					}

					NameComponent idc = evt.targetEntity.GetComponent<NameComponent>(NameComponent.TypeId);
					if (idc != null)
					{
						D.Str entityName = idc.TypeName();
						if (!D.Str.isNullOrEmpty(entityName) && f.TaltedexBootManager.myShopBuildingNames.Contains(entityName))
						{
							// A missing key reads as -1, which means no timer is running. Only
							// then is a new one started: the current game time is stored as
							// _UPDATE_TIME and the next deal's myTime as _REMAINING_TIME. A timer
							// that is already running is left alone.
							if (Game2.Persistence.GetFloat(Game2.GetCurrentModeName().String + entityName.String + "_REMAINING_TIME", -1f) < 0)
							{
								O.ShopItem nsi = O.ShopManager.getShopItem(f.TaltedexBootManager.getShopBuildingNextDealName(entityName));
								Game2.Persistence.SetFloat(Game2.GetCurrentModeName().String + entityName.String + "_UPDATE_TIME", GameTime.GetTime(false));
								Game2.Persistence.SetFloat(Game2.GetCurrentModeName().String + entityName.String + "_REMAINING_TIME", nsi.myTime);
							}
						}
					}
				}
			});

			setLayerScrollable(GridgroundLayer, 25.6f, 14f);

			listenEvents<N_2.CantDoActionsEvent>(delegate
			{
				Game2.GameRegistry.PlaySound("path_blocked", false, 8, false);
			});

			// A separate CheckMarkEvent listener used only for sounds; an event with both flags
			// set plays both sounds.
			listenEvents<N_2.CheckMarkEvent>(delegate(N_2.CheckMarkEvent evt)
			{
				if (evt.isAdded)
				{
					Game2.GameRegistry.PlaySound("queue_add", false, 8, false);
				}

				if (evt.isCanceled)
				{
					Game2.GameRegistry.PlaySound("queue_remove", false, 8, false);
				}
			});
		}

		/// <summary>
		/// For shop buildings only, sets the animation for the saved level and then either resumes
		/// or binds that level.
		/// </summary>
		public void updateUpgradeLevel(GameEntity entity)
		{
			NameComponent idc = entity.GetComponent<NameComponent>(NameComponent.TypeId);
			if (idc != null)
			{
				D.Str entityName = idc.TypeName();
				if (!D.Str.isNullOrEmpty(entityName))
				{
					if (f.TaltedexBootManager.myShopBuildingNames.Contains(entityName))
					{
						int upgradeLevel = f.TaltedexBootManager.getShopBuildingLevel(entityName);
						setBuildingSequence(entity, upgradeLevel);
						float remainingTime = Game2.Persistence.GetFloat(Game2.GetCurrentModeName().String + entityName.String + "_REMAINING_TIME", -1f);
						// A saved remaining time of 0 or more means an upgrade is in progress, so
						// 0 counts as resumable; the -1 default falls through to a plain bind.
						if (remainingTime >= 0f)
						{
							resumeBuildingUpgrade(entity, entityName, upgradeLevel, remainingTime);
						}
						else
						{
							setBuildingLevel(entity, upgradeLevel);
						}
					}
				}
			}
		}

		//restart after exit
		void resumeBuildingUpgrade(GameEntity entity, D.Str entityName, int upgradeLevel, float remainingTime)
		{
			// Acts only when the descriptor named "<name>_<level>" has an actor work feature in
			// its menu; the real work waits until the entity is bound.
			if (H.EntityUtils.getFirstActorWorkFeatureInMenu(Game2.Descriptors.getDescriptor(ni.utils.str.Str.create(entityName.String + "_" + upgradeLevel))) != null)
			{
				BindDelegate onBindDelegate = null;
				onBindDelegate = H.EntityUtils.addOnBindDelegate(entity, delegate(O.GameObjectDescriptor god)
				{
					ni.game.logic.features.ActorWorkFeature uf = H.EntityUtils.getFirstActorWorkFeatureInMenu(god);
					if (uf != null)
					{
						// Copies the cost list and clears it, so the upgrade is queued again
						// without charging it; the copy is put back once work starts.
						List<x.CalcVarBase> gr = new List<x.CalcVarBase>(uf.getCost());
						uf.clearCost();

						n.IListenerHolder workerRunningToEntityListener = null;
						// While waiting, any worker that runs to this entity is moved straight to
						// its workplace.
						workerRunningToEntityListener = Game2.Events.registerListener<N_2.WorkerRunningToEntity>(delegate(N_2.WorkerRunningToEntity evt)
						{
							if (evt.myTarget == entity)
							{
								moveWorkerToWorkplace(evt);
							}
						});

						n.IListenerHolder startWorkOnItemEventListener = null;
						// On the first work start for this entity: both listeners are dropped, the
						// cost and bind delegate are restored or removed, and saved progress is
						// applied.
						startWorkOnItemEventListener = Game2.Events.registerListener<N_2.StartWorkOnItemEvent>(delegate(N_2.StartWorkOnItemEvent evt)
						{
							if (evt.myEntity == entity)
							{
								if (workerRunningToEntityListener != null)
								{
									workerRunningToEntityListener.unlisten();
									workerRunningToEntityListener = null;
								}

								if (startWorkOnItemEventListener != null)
								{
									startWorkOnItemEventListener.unlisten();
									startWorkOnItemEventListener = null;
								}

								uf.setCost(gr);
								H.EntityUtils.removeOnBindDelegate(entity, onBindDelegate);

								WorkStateComponent workState = evt.myEntity.GetComponent<WorkStateComponent>(WorkStateComponent.TypeId);
								// Progress is the elapsed share of the deal's time; for example,
								// 30 remaining of 120 gives 1 − 0.25 = 0.75.
								float progress = 1 - (remainingTime / ni.game.logic.ShopManager.getShopItem(TaltedexBootManager.getShopBuildingNextDealName(entityName)).myTime);
								workState.Vars.Set(ni.game.logic.SystemStrings.str_workPercentage, progress);
							}
						});

						// The queue event is fired from a zero-delay job instead of inside the
						// bind callback.
						Game2.UpdateLoop.AddJob(0, new VoidCallback(delegate
							{
								ni.game.logic.workqueue.AddEntityToQueueEvent addEntityToQueueEvent = new ni.game.logic.workqueue.AddEntityToQueueEvent(uf, entity);
								Game2.Events.fireEvent<ni.game.logic.workqueue.AddEntityToQueueEvent>(addEntityToQueueEvent);
							}), "DoActionsJob", false, 0);
					}
				});
			}
		}

		void setBuildingLevel(GameEntity entity, int upgradeLevel)
		{
			D.Str entityName = entity.GetComponent<NameComponent>(NameComponent.TypeId).TypeName();
			D.Str getDescription;
			// Non-collector builds bind "<name>_<level>_se" instead of "<name>_<level>"; for
			// example, "shop_2" becomes "shop_2_se".
			if (Configuration.GetCollectorsEdition())
			{
				getDescription = ni.utils.str.Str.create(entityName.String + "_" + upgradeLevel);
			}
			else
			{
				getDescription = ni.utils.str.Str.create(entityName.String + "_" + upgradeLevel + "_se");
			}

			Game2.Descriptors.bindEntity(entity, getDescription);
			// Stores the entity in the base class's myEntitiesForBinding list.
			myEntitiesForBinding.Add(entity);
		}

		void setBuildingSequence(GameEntity entity, int upgradeLevel)
		{
			MeshAnimatorComponent sc = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			// Levels 1 to 4 force work1 to work4; any other level leaves the current sequence in
			// place.
			switch (upgradeLevel)
			{
				case 1:
					sc.MeshAnimator().setSequence(O.SystemStrings.str_work1, K.SequenceSwitchType.Force);
					break;
				case 2:
					sc.MeshAnimator().setSequence(O.SystemStrings.str_work2, K.SequenceSwitchType.Force);
					break;
				case 3:
					sc.MeshAnimator().setSequence(O.SystemStrings.str_work3, K.SequenceSwitchType.Force);
					break;
				case 4:
					sc.MeshAnimator().setSequence(O.SystemStrings.str_work4, K.SequenceSwitchType.Force);
					break;
			}
		}

		static void moveWorkerToWorkplace(N_2.WorkerRunningToEntity evt)
		{
			SpotPath wsc = evt.myWorker.GetComponent<SpotPath>(SpotPath.SpotPathTypeId);
			if (wsc != null)
			{
				TransformComponent ec = evt.myWorker.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
				int pathNodesCount = wsc.waypoints.Count;
				// Puts the worker on its last waypoint and sets the path index to match, so it
				// arrives at once; a worker with no path or no transform, or an empty path, is
				// left where it is.
				if (ec != null && pathNodesCount > 0)
				{
					ec.SetPosition(wsc.waypoints[pathNodesCount - 1]);
					wsc.Index = pathNodesCount - 1;
				}
			}
		}

		protected override void onUpdateEvent()
		{
			base.onUpdateEvent();
			// Every update, re-positions the level info popup while it is active.
			if (TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup != null)
			{
				if (TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.isActiveDeeply())
				{
					TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.reposition(false);
				}
			}
		}
	}
}
