/*
 * Holds the worker-base side of the work queue: it registers a worker role against a base entity,
 * plans and checks paths from that base across the level's spot graph to a target, and sends a
 * worker along such a path. Binding registers the role with UnitWorkQueue; a self-based worker
 * also gets a separate marker entity that serves as its base. findPathTo and findPath run a
 * weighted wave search, then optionally claim an interaction dot on the target and append the
 * exact target point. isPathPassable and its wrappers judge the planned path, showImpassablePath
 * draws it as timed waypoints, and processWorkRequest hands a path to a worker whose arrival
 * callback is atPlace.
 */
using System;
using System.Collections.Generic;
using App.Trees;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.ai.b3;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic.features;
using ni.game.spots;
using ni.game.units;
using ni.serialization;
using ni.utils;
using ni.utils.draw;
using ni.utils.str;
using UnityEngine;

namespace ni.game.logic.workqueue
{
    using ni.algo.graph;
	public class WorkerBaseFeature : FeatureBase
	{
		/// <summary>
		/// Orders dots by their y position, lowest first; dots with equal y compare as equal.
		/// </summary>
		private class InteractionDotsYComparer : IComparer<Dot>
		{
			public int Compare(Dot a, Dot b)
			{
				if (a.myPosition.y < b.myPosition.y)
				{
					return -1;
				}
				if (a.myPosition.y > b.myPosition.y)
				{
					return 1;
				}
				return 0;
			}
		}

		/// <summary>
		/// Blackboard key set to true on a self-based worker when it is bound, marking it as parked
		/// at its base.
		/// </summary>
		private static readonly Str str_worker_parked = Str.create("worker.parked");

		/// <summary>
		/// Pending job that clears the shown path after a delay; null when none is scheduled.
		/// </summary>
		private static Job myShowImpassablePath = null;

		/// <summary>
		/// Delayed jobs that create the waypoint markers, kept so destroyImpossiblePath can cancel
		/// the ones that have not run yet.
		/// </summary>
		private static readonly List<Job> myCreateImpassablePath = new List<Job>();

		/// <summary>
		/// Waypoint marker entities created so far, destroyed together by destroyImpossiblePath.
		/// </summary>
		private static readonly List<GameEntity> myImpossiblePath = new List<GameEntity>();

		/// <summary>
		/// Pulse tweens on the blockers of the last shown path, stopped and destroyed before the
		/// next path is highlighted.
		/// </summary>
		private static readonly List<ITween> myBlockersTweens = new List<ITween>();

		/// <summary>
		/// Once set, every waypoint drawn after it is red; it starts as true when there is no
		/// worker base and becomes true at the first blocked waypoint.
		/// </summary>
		private static bool bRedFlagForShowImpassablePath = false;

		public string myDot;

		/// <summary>
		/// Start point for path searches: the bound entity itself, or for a self-based worker the
		/// marker entity created in bind.
		/// </summary>
		public EntityHandle myWorkerBaseEntity;

		public bool mySelfBased = false;

		public bool myInvisibleAtBase = false;

		private const float DIST = 0.08f;

		/// <summary>
		/// The static buffers below are shared across calls and cleared before each use, so these
		/// methods expect to run one at a time.
		/// </summary>
		private static readonly List<Dot> myDotsResult = new List<Dot>();

		private static readonly IndexedList<Vector3> myDotsPositionsResult = new IndexedList<Vector3>(8);

		private static readonly List<Node<SpotNode>> myPathResult = new List<Node<SpotNode>>(100);

		private static readonly Str str_wrongpoint = Str.create("wrongpoint");

		private static readonly Vector4 redRGBT = new Vector4(1f, 0f, 0f, 0.75f);

		private static readonly Vector4 greenRGBT = new Vector4(0f, 1f, 0f, 0.75f);

		private static readonly Str str_waypoint = Str.create("waypoint");

		/// <summary>
		/// Turns on the rectangle drawing in atPlace; off unless changed in code.
		/// </summary>
		private static bool USE_GIZMO = false;

		private static readonly List<LineRenderer> _lineRenderers = new List<LineRenderer>();

		/// <summary>
		/// Reads the JSON keys dot, selfbased and invisibleAtBase; an absent key gives an empty
		/// string or false.
		/// </summary>
		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			myDot = json.getString("dot", "");
			mySelfBased = json.getBool("selfbased", defaultValue: false);
			myInvisibleAtBase = json.getBool("invisibleAtBase", defaultValue: false);
		}

		public override void bind(GameEntity entity)
		{
			base.bind(entity);
			UnitWorkQueue.registerWorkerRole(myRole, this);
			myWorkerBaseEntity = entity;
			// A self-based worker is its own base: it is counted as a worker of its role, given an
			// idle tree, parked, and a marker entity is created at its position to act as the
			// base.
			if (mySelfBased)
			{
				UnitWorkQueue.incWorker(myRole, entity);
				UnitsManager.insertBrain(entity, AIEngine.getBTree(SystemStrings.str_idle));
				FeatureCallbackRegistry actorFeatureComponent = entity.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
				Game2.Descriptors.getRoleTypeHandler(actorFeatureComponent.descriptor.getRoleType())(entity, myRole);
				TransformComponent transformDataComponent = entity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
				WorkStateComponent getByIdComponent = entity.getComponent<WorkStateComponent>(WorkStateComponent.TypeId);
				getByIdComponent.Vars.set(str_worker_parked, true);
				transformDataComponent.ApplyTransform();
				SteeringHeading steeringHeading = entity.getComponent<SteeringHeading>(SteeringHeading.SteeringHeadingTypeId);
				MeshAnimatorComponent meshAnimatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
				steeringHeading.SetHeadingFromIndex(meshAnimatorComponent.MeshAnimator.getCameraIndex(), meshAnimatorComponent.MeshAnimator.getCamerasCount());
				// Records camera index, position and animation sequence as the worker's starting
				// state.
				UnitWorkQueue.storeInitialCameraAndPosition(getByIdComponent, meshAnimatorComponent.MeshAnimator.getCameraIndex(), transformDataComponent.GetPosition(), meshAnimatorComponent.MeshAnimator.getCurrentSequenceIndex());
				// The marker replaces the worker as myWorkerBaseEntity, so later paths start from
				// the marker's position.
				global::ni.game.based.BaseObject baseObject = global::ni.game.based.BaseObject.createObject<global::ni.game.based.BaseObject>(null, true);
				myWorkerBaseEntity = baseObject.getEntity();
				myWorkerBaseEntity.add(Game2.Tweener.createComponent<MarkerComponent>());
				TransformComponent tdc = myWorkerBaseEntity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
				tdc.Target = baseObject;
				baseObject.name = "WORKERBASE: " + myRole;
				((EELevelObject)LevelObject.getLevelObject()).GridgroundLayer.addChild(baseObject, default(Vector3), false);
				// The marker copies the worker's X and Y now and its layer number below; Z is
				// copied in the deferred job.
				tdc.PosX = transformDataComponent.PosX;
				tdc.PosY = transformDataComponent.PosY;
				LayerComponent layerComponent = (LayerComponent)myWorkerBaseEntity.addAndGet(Game2.Tweener.createComponent<LayerComponent>());
				layerComponent.owner = meshAnimatorComponent.MeshAnimator;
				layerComponent.SetLayerNumber(entity.getComponent<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber());
				// Z is copied one late update later, and only then is the registerWorkerRole
				// action event fired, so listeners see the marker with its final Z.
				Game2.LateUpdateLoop.run(0, delegate
				{
					tdc.PosZ = transformDataComponent.PosZ;
					Game2.Events.fireEvent<global::ni.game.gameresources.events.ActionEvent>(new global::ni.game.gameresources.events.ActionEvent("registerWorkerRole"));
				}, "create worker base");
			}
			// Fired for every bind, self-based or not.
			Game2.Events.fireEvent<WorkerBaseFeatureEvent>(new WorkerBaseFeatureEvent(this));
		}

		/// <summary>
		/// Unregisters the role and clears the base entity; a marker made in bind is not destroyed
		/// here.
		/// </summary>
		public override void unbind(GameEntity entity)
		{
			base.unbind(entity);
			UnitWorkQueue.unRegisterWorkerRole(myRole, this);
			myWorkerBaseEntity = null;
		}

		/// <summary>
		/// Cancels the pending cleanup and every waypoint job not yet run, then destroys the
		/// waypoint entities still alive; calling it with nothing shown does nothing.
		/// </summary>
		private static void destroyImpossiblePath()
		{
			if (myShowImpassablePath != null)
			{
				Game2.UpdateLoop.cancel(myShowImpassablePath);
				myShowImpassablePath = null;
			}
			if (myCreateImpassablePath.Count > 0)
			{
				for (int i = 0; i < myCreateImpassablePath.Count; i++)
				{
					Job runnable = myCreateImpassablePath[i];
					Game2.UpdateLoop.cancel(runnable);
				}
				myCreateImpassablePath.Clear();
			}
			for (int j = 0; j < myImpossiblePath.Count; j++)
			{
				GameEntity entity = myImpossiblePath[j];
				if (entity.isAlive())
				{
					Game2.Tweener.destroyEntity(entity);
				}
			}
			myImpossiblePath.Clear();
		}

		/// <summary>
		/// Returns null when no role is given and the target has no actor work feature or no
		/// actors; otherwise the role defaults to the target's first actor role.
		/// </summary>
		public static List<Node<SpotNode>> findPathTo(EntityHandle itemToWorkOn, out WorkerBaseFeature workerBaseFeature, Str workerRole = null, bool searchPathToDot = true, bool checkPathOnly = false)
		{
			workerBaseFeature = null;
			if (workerRole == null)
			{
				ActorWorkFeature actorWorkFeature = EntityUtils.getActorWorkFeature(itemToWorkOn);
				if (actorWorkFeature == null)
				{
					return null;
				}
				if (actorWorkFeature.getTotalActorsCount() == 0)
				{
					return null;
				}
				workerRole = actorWorkFeature.getActorRoles()[0];
			}
			List<Node<SpotNode>> result = null;
			List<WorkerBaseFeature> workerBases = UnitWorkQueue.getWorkerBases(workerRole);
			// Uses the first registered base of the role; workerBaseFeature is set only on this
			// branch.
			if (workerBases != null && workerBases.Count > 0)
			{
				workerBaseFeature = workerBases[0];
				result = findPath(workerBaseFeature.myWorkerBaseEntity, itemToWorkOn, null, searchPathToDot, checkPathOnly);
			}
			else
			{
				// With no registered base, the path starts from the first entity found with any of
				// the descriptor's base roles; workerBaseFeature stays null, which callers treat
				// as not passable or draw all red.
				GameObjectDescriptor descriptor = Game2.Descriptors.getDescriptor(workerRole);
				if (descriptor != null && descriptor.getBaseRole() != null)
				{
					foreach (Str baseRole in descriptor.getBaseRole())
					{
						List<GameEntity> entitiesWithRole = Game2.Descriptors.getEntitiesWithRole(baseRole);
						if (entitiesWithRole.Count > 0)
						{
							result = findPath(entitiesWithRole[0], itemToWorkOn, null, searchPathToDot, checkPathOnly);
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns false and clears any shown path when the path is null, or when there is a base
		/// and the path is passable; otherwise highlights blockers, schedules the waypoints and
		/// returns true.
		/// </summary>
		public static bool showImpassablePath(List<Node<SpotNode>> path, WorkerBaseFeature workerBaseFeature)
		{
			List<GameEntity> blockers = null;
			if (path == null || (workerBaseFeature != null && isPathPassable(path, out blockers)))
			{
				destroyImpossiblePath();
				return false;
			}
			destroyImpossiblePath();
			// Tweens from the previous call are started with false and destroyed before new
			// blockers are highlighted.
			for (int i = 0; i < myBlockersTweens.Count; i++)
			{
				ITween tween = myBlockersTweens[i];
				tween.Start(false);
				tween.destroy(false);
			}
			myBlockersTweens.Clear();
			if (blockers != null)
			{
				for (int j = 0; j < blockers.Count; j++)
				{
					GameEntity itemToHighligh = blockers[j];
					// An existing pulse tween on the blocker is reused; one is created and stored
					// only when absent.
					ITween tweenFromTweenComponent = EntityUtils.getTweenFromTweenComponent(itemToHighligh, Tweens.PulseScaleKey);
					if (tweenFromTweenComponent == null)
					{
						tweenFromTweenComponent = Tweens.createTweenToHighlightItem(itemToHighligh, true);
						EntityUtils.addTweenToTweenComponent(itemToHighligh, Tweens.PulseScaleKey, tweenFromTweenComponent, false);
					}
					tweenFromTweenComponent.Restart();
					global::Application.TweenManager.registerTween(tweenFromTweenComponent);
					myBlockersTweens.Add(tweenFromTweenComponent);
				}
			}
			bRedFlagForShowImpassablePath = workerBaseFeature == null;
			// The delayed jobs read this copy, so later changes to the caller's list do not affect
			// them.
			List<Node<SpotNode>> pathCopy = new List<Node<SpotNode>>(path);
			for (int k = 0; k < pathCopy.Count; k++)
			{
				// Waypoint k is scheduled with a delay of 5 times k, so markers appear one after
				// another along the path.
				createWayPoint(pathCopy, k);
			}
			// The whole display is cleared after a delay of 1000, unless a later call clears it
			// first.
			myShowImpassablePath = Game2.UpdateLoop.run(1000, delegate
			{
				myShowImpassablePath = null;
				destroyImpossiblePath();
			}, "destroy path");
			return true;
		}

		/// <summary>
		/// Returns the index of the closest dot by squared distance in x and y only, or -1 for an
		/// empty list, with minSqrMagnitude left at float.MaxValue.
		/// </summary>
		private static int getNearestDot(IndexedList<Vector3> interactionDots, Vector3 point, out float minSqrMagnitude)
		{
			int result = -1;
			minSqrMagnitude = float.MaxValue;
			for (int i = 0; i < interactionDots.size(); i++)
			{
				Vector2 vector = new Vector2(point.x - interactionDots.getItem(i).x, point.y - interactionDots.getItem(i).y);
				if (vector.sqrMagnitude < minSqrMagnitude)
				{
					minSqrMagnitude = vector.sqrMagnitude;
					result = i;
				}
			}
			return result;
		}

		/// <summary>
		/// Walks the path and stops at the first node whose nearest dot is closer than the next
		/// node; the path is cut after that node and that dot's index returned. Example: node at
		/// (0,0), next node at (1,0) gives a squared step of 1, a dot at (0.5,0) gives 0.25, so the
		/// path ends there.
		/// </summary>
		private static int cutPathToInteractionDots(List<Node<SpotNode>> path, IndexedList<Vector3> interactionDots)
		{
			for (int i = 0; i < path.Count - 1; i++)
			{
				Node<SpotNode> node = path[i];
				Node<SpotNode> node2 = path[i + 1];
				Vector2 vector = node.getValue().Position;
				Vector2 vector2 = (Vector2)node2.getValue().Position - vector;
				int nearestDot = getNearestDot(interactionDots, vector, out var minSqrMagnitude);
				if (vector2.sqrMagnitude > minSqrMagnitude)
				{
					for (int num = path.Count - 1; num > i; num--)
					{
						path.RemoveAt(num);
					}
					return nearestDot;
				}
			}
			// No cut happened, so the dot nearest the last node is chosen; the path needs at least
			// one node here.
			Node<SpotNode> node3 = path[path.Count - 1];
			return getNearestDot(interactionDots, node3.getValue().Position, out var _);
		}

		/// <summary>
		/// A blocked spot costs 10000 instead of 1, so the search goes around blockers when it can
		/// but still returns a path through them, which isPathPassable can then judge.
		/// </summary>
		private static int costPathDelegate(SpotNode spot)
		{
			if (!spot.isBlocked())
			{
				return 1;
			}
			return 10000;
		}

		/// <summary>
		/// Plans from the spot nearest to from to the spot nearest to the target point; returns
		/// null when either entity is null, the target has no transform, or the graph has fewer
		/// than two nodes.
		/// </summary>
		public static List<Node<SpotNode>> findPath(EntityHandle from, EntityHandle to, Str interactionDotName = null, bool searchPathToDot = true, bool checkPathOnly = false)
		{
			if (from == null || to == null)
			{
				return null;
			}
			SpotNode spotNode = global::ni.game.based.SpotManager.findNearestSpot(from.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition());
			TransformComponent transformDataComponent = to.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			if (transformDataComponent == null)
			{
				return null;
			}
			Vector3 vector;
			// With searchPathToDot the goal is the target's interaction dot, otherwise the
			// target's 2D position.
			Dot interactionDot = DotManager.GetDotByData(to, SystemStrings.str_interaction);
			if (searchPathToDot && interactionDot != null)
			{
				vector = DotManager.ComputeWorldPosition(to, interactionDot, transformDataComponent, false);
			}
			else
			{
				vector = transformDataComponent.GetPosition2D();
			}
			SpotNode nearestSpot = global::ni.game.based.SpotManager.findNearestSpot(vector);
			// Z holds a layer: the goal spot's layer, or the target's layer when no spot is found.
			vector.z = nearestSpot?.myLayer ?? to.getComponent<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber();
			Graph<SpotNode> spotGraph = ((EELevelObject)LevelObject.getLevelObject()).getSpotGraph();
			// Node states are cleared before each search.
			spotGraph.clearNodeStates();
			if (spotGraph.getNodesCount() < 2)
			{
				return null;
			}
			myPathResult.Clear();
			List<Node<SpotNode>> result = WaveSearch<SpotNode>.findPath(spotGraph.getNode(spotNode), spotGraph.getNode(nearestSpot), costPathDelegate, myPathResult);
			if (result != null)
			{
				// With a dot name, one free dot of that name is chosen and claimed so that another
				// worker is sent to a different dot.
				if (!Str.isNullOrEmpty(interactionDotName))
				{
					myDotsResult.Clear();
					DotManager getByIdComponent = to.getComponent<DotManager>(DotManager.TypeId);
					getByIdComponent.CollectDots(myDotsResult);
					// Keeps dots whose data equals the name or contains the interaction string.
					for (int num = myDotsResult.Count - 1; num >= 0; num--)
					{
						if (!(myDotsResult[num].myData == interactionDotName) && !myDotsResult[num].myData.String.Contains(SystemStrings.str_interaction.String))
						{
							myDotsResult.RemoveAt(num);
						}
					}
					// Each kept dot is replaced by its clone and the clone's z is raised by 0.0001
					// per index, giving every dot a different z.
					for (int num2 = myDotsResult.Count - 1; num2 >= 0; num2--)
					{
						Dot item = myDotsResult[num2].clone();
						myDotsResult.RemoveAt(num2);
						myDotsResult.Insert(num2, item);
						Vector3 myPosition = item.myPosition;
						item.myPosition = new Vector3(myPosition.x, myPosition.y, myPosition.z + (float)num2 * 0.0001f);
					}
					// Removes dots whose id is already in the manager, which are claimed, and dots
					// whose data is not exactly the name.
					for (int num3 = myDotsResult.Count - 1; num3 >= 0; num3--)
					{
						Dot dot = myDotsResult[num3];
						if (getByIdComponent.ContainsId(dot.myId) || dot.myData != interactionDotName)
						{
							myDotsResult.RemoveAt(num3);
						}
					}
					if (myDotsResult.Count > 0)
					{
						myDotsPositionsResult.clear();
						for (int i = 0; i < myDotsResult.Count; i++)
						{
							myDotsPositionsResult.add(DotManager.ComputeWorldPosition(to, myDotsResult[i], transformDataComponent, false));
						}
						// The path is shortened to end near the chosen dot, the dot's id is added
						// so later calls skip it, and the goal moves to that dot.
						int index = cutPathToInteractionDots(result, myDotsPositionsResult);
						getByIdComponent.AddId(myDotsResult[index].myId);
						vector = myDotsPositionsResult.getItem(index);
					}
				}
				// A check-only call returns the graph path without the appended target node.
				if (checkPathOnly)
				{
					return result;
				}
				// A node with id -1 on the goal spot's layer is appended, holding the exact target
				// point.
				SpotNode t = new SpotNode(-1, 0f, 0f, nearestSpot.myLayer, null, true);
				// When the last graph node has an entity, z is first set to the goal spot's layer,
				// overriding the z taken from a claimed dot.
				if (result[result.Count - 1].getValue().myEntity == null)
				{
					t.Position = vector;
				}
				else
				{
					vector.z = t.myLayer;
					t.Position = vector;
				}
				result.Add(new Node<SpotNode>(t));
			}
			return result;
		}

		/// <summary>
		/// Schedules one waypoint marker with a delay of 5 times its index and keeps the job so it
		/// can be cancelled.
		/// </summary>
		private static void createWayPoint(List<Node<SpotNode>> path, int index)
		{
			Job item = Game2.UpdateLoop.run(5 * index, delegate
			{
				_createWayPoint(path, index);
			}, "show waypoints");
			myCreateImpassablePath.Add(item);
		}

		private static void _createWayPoint(List<Node<SpotNode>> path, int index)
		{
			GameEntity entity = EELevelObject.createEntityForAnimator(str_wrongpoint, SystemStrings.str_idle0, null, SequenceSwitchType.Normal);
			global::ni.game.based.BaseObject baseObject = entity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target;
			Vector3 position = path[index].getValue().Position;
			// Red when the flag is already set or this node is blocked; setting the flag makes
			// every later marker red too.
			if (bRedFlagForShowImpassablePath || path[index].getValue().isBlocked())
			{
				baseObject.rendererHolder.setRGBT(redRGBT);
				bRedFlagForShowImpassablePath = true;
			}
			else
			{
				baseObject.rendererHolder.setRGBT(greenRGBT);
			}
			baseObject.rendererHolder.updateShader();
			myImpossiblePath.Add(entity);
			((EELevelObject)LevelObject.getLevelObject()).GridgroundLayer.addChild(baseObject, position, false);
			// The value passed to the flicker tween: for paths longer than five nodes, the first
			// 60 percent get 0.4 and the rest rise toward 1. Example: 10 nodes give a cut at 6,
			// index 3 gets 0.4, index 8 gets 0.4 + 2 × 0.15 = 0.7, index 9 gets 0.85.
			float num = 1f;
			if (path.Count > 5)
			{
				int num2 = (int)((float)path.Count * 0.6f);
				if (num2 > index)
				{
					num = 0.4f;
				}
				else
				{
					int num3 = path.Count - num2;
					num = 0.4f + (float)(index - num2) * (0.6f / (float)num3);
				}
			}
			global::Behaviours.TweenManager effectsComponent = entity.getComponent<global::Behaviours.TweenManager>(global::Behaviours.TweenManager.TweenManagerTypeId);
			if (effectsComponent != null)
			{
				ITween tween = Tweens.createTweenToShowFlicker(entity, 0.2f, num, true, true);
				if (tween != null)
				{
					global::Application.TweenManager.registerTween(tween);
					effectsComponent.AddTween(str_waypoint, tween);
				}
			}
		}

		/// <summary>
		/// Null is not passable; with no blocked node a path is passable, with two or more it is
		/// not.
		/// </summary>
		public static bool isPathPassable(List<Node<SpotNode>> path, out List<GameEntity> blockers)
		{
			blockers = null;
			if (path == null)
			{
				return false;
			}
			int num = 0;
			for (int i = 0; i < path.Count; i++)
			{
				Node<SpotNode> node = path[i];
				if (!node.getValue().isBlocked())
				{
					continue;
				}
				if (blockers == null)
				{
					// Blockers come from the first blocked node only.
					blockers = node.getValue().getBlockers();
				}
				num++;
				if (num > 1)
				{
					return false;
				}
			}
			// With exactly one blocked node the path passes only if that node is the goal: the
			// last node, or the one before it when the last is a terminator. Example: A, B
			// blocked, C fails; A, B, C blocked passes.
			if (num == 1)
			{
				SpotNode spotNode = path[path.Count - 1].getValue();
				if (spotNode.isTerminator())
				{
					// Reads the node before a terminator, so a path ending in a terminator has at
					// least two nodes here.
					SpotNode spotNode2 = path[path.Count - 2].getValue();
					bool num2 = spotNode2.isBlocked();
					if (num2 && blockers == null)
					{
						blockers = spotNode2.getBlockers();
					}
					return num2;
				}
				return spotNode.isBlocked();
			}
			return true;
		}

		/// <summary>
		/// False when the role has no workers; true at once for roles that ignore spots, with no
		/// path search.
		/// </summary>
		public static bool isPathForActorPassable(EntityHandle targetEntity, Str actorRole, bool searchPathToDot = true)
		{
			if (UnitWorkQueue.getTotalWorkersCount(actorRole) < 1)
			{
				return false;
			}
			GameObjectDescriptor descriptor = Game2.Descriptors.getDescriptor(actorRole);
			if (descriptor != null && descriptor.isIgnoreSpots())
			{
				return true;
			}
			List<GameEntity> blockers = null;
			WorkerBaseFeature workerBaseFeature = null;
			List<Node<SpotNode>> list = findPathTo(targetEntity, out workerBaseFeature, actorRole, searchPathToDot, checkPathOnly: true);
			if (list == null || workerBaseFeature == null || !isPathPassable(list, out blockers))
			{
				// A path blocked only by the target itself still counts as passable.
				if (blockers != null && blockers.Count == 1 && blockers[0] == targetEntity)
				{
					return true;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// A target without actor roles is checked for the generic worker role; otherwise every
		/// role must pass, and the first failing one returns false.
		/// </summary>
		public static bool isAllRequiredPathsPassable(EntityHandle targetEntity, ActorWorkFeature actorWorkFeature)
		{
			List<Str> actorRoles = actorWorkFeature.getActorRoles();
			if (actorRoles.Count == 0)
			{
				List<GameEntity> blockers = null;
				WorkerBaseFeature workerBaseFeature = null;
				List<Node<SpotNode>> list = findPathTo(targetEntity, out workerBaseFeature, SystemStrings.str_worker, searchPathToDot: true, checkPathOnly: true);
				if (list == null || workerBaseFeature == null || !isPathPassable(list, out blockers))
				{
					if (blockers != null && blockers.Count == 1 && blockers[0] == targetEntity)
					{
						return true;
					}
					return false;
				}
				return true;
			}
			for (int i = 0; i < actorRoles.Count; i++)
			{
				if (!isPathForActorPassable(targetEntity, actorRoles[i], actorWorkFeature.searchPathToDot))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Same test, discarding the blocker list.
		/// </summary>
		public static bool isPathPassable(List<Node<SpotNode>> path)
		{
			List<GameEntity> blockers = null;
			return isPathPassable(path, out blockers);
		}

		/// <summary>
		/// Sets the worker on the run-to-work tree and hands it the path; always returns true.
		/// </summary>
		public bool processWorkRequest(AddEntityToQueueEvent evt, List<Node<SpotNode>> path, EntityHandle worker)
		{
			BlackboardComponent getByIdComponent = worker.getComponent<BlackboardComponent>(BlackboardComponent.BlackboardTypeId);
			getByIdComponent.Blackboard.setRootTask(AIEngine.getBTree(SystemStrings.str_runToWork));
			MeshAnimator meshAnimator = worker.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator;
			FeatureCallbackRegistry actorFeatureComponent = worker.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			Str role = actorFeatureComponent.descriptor.getRole();
			// Uses the event's run sequence for the worker's role when it is set, otherwise the
			// default run sequence.
			if (Str.isNullOrEmpty(evt.getActorData(role, 0).myActorRunSequence))
			{
				meshAnimator.setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
			}
			else
			{
				meshAnimator.setSequence(evt.getActorData(role, 0).myActorRunSequence, SequenceSwitchType.Normal);
			}
			SpotPath pathFollowerComponent = worker.getComponent<SpotPath>(SpotPath.SpotPathTypeId);
			pathFollowerComponent.ResetSpotState();
			pathFollowerComponent.IsActive = true;
			meshAnimator.setActive(true);
			// The path follower calls atPlace on the worker's target to decide when it has
			// arrived.
			pathFollowerComponent.Link = () => atPlace(worker, pathFollowerComponent, evt.myEntity);
			// Workers that ignore spots get one waypoint at the target's dot; others get one
			// waypoint per path node, with its layer as z.
			if (actorFeatureComponent.descriptor != null && actorFeatureComponent.descriptor.isIgnoreSpots())
			{
				Vector3 dotPosition = DotManager.GetDotPosition(evt.myEntity, null);
				dotPosition.z = evt.myEntity.getComponent<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber();
				pathFollowerComponent.waypoints.Add(dotPosition);
			}
			else
			{
				foreach (Node<SpotNode> item in path)
				{
					SpotNode value = item.getValue();
					Vector2 position = value.Position;
					pathFollowerComponent.waypoints.Add(new Vector3(position.x, position.y, value.myLayer));
					// CurrentSpotNode ends as the last node in the path that is not a terminator.
					if (!value.isTerminator())
					{
						pathFollowerComponent.CurrentSpotNode = value;
					}
				}
			}
			// Links the worker to this base and the event, marked as not queued; the queue is the
			// target's feature registry.
			WorkQueueComponent actorWorkFeatureComponent = worker.getComponent<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);
			actorWorkFeatureComponent.AddEntityEvent = evt;
			actorWorkFeatureComponent.WorkerFeature = this;
			actorWorkFeatureComponent.IsQueued = false;
			actorWorkFeatureComponent.Queue = evt.myEntity.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			getByIdComponent.Blackboard.setBoolVar(SystemStrings.str_IsRunningToWork, true);
			Game2.Events.fireEvent<WorkerRunningToEntity>(new WorkerRunningToEntity(worker, role, evt.myEntity));
			return true;
		}

		/// <summary>
		/// False with zero position and empty bounds when the target's descriptor has a workerBase
		/// feature of this type; otherwise the target's dot position and empty bounds.
		/// </summary>
		private static bool getTargetForUnitWithoutBase(EntityHandle target, out Vector2 targetPosition, out Bounds boundsTarget)
		{
			if (target.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getFeature(SystemStrings.str_workerBase) is WorkerBaseFeature)
			{
				targetPosition = new Vector2(0f, 0f);
				boundsTarget = new Bounds(Vector3.zero, Vector3.zero);
				return false;
			}
			targetPosition = DotManager.GetDotPosition(target, null);
			boundsTarget = new Bounds();
			return true;
		}

		/// <summary>
		/// Arrival test used by the path follower; a target that is no longer alive gives false
		/// before the null checks run.
		/// </summary>
		public static bool atPlace(EntityHandle worker, SpotPath pfcWorker, EntityHandle target)
		{
			if (!target.isAlive())
			{
				return false;
			}
			if (worker == null)
			{
				throw new ValidationException("worker cannot be null");
			}
			if (pfcWorker == null)
			{
				throw new ValidationException("pfcWorker cannot be null");
			}
			if (target == null)
			{
				throw new ValidationException("target cannot be null");
			}
			// More than 7 waypoints remaining means not there yet, without any geometry check.
			if (pfcWorker.waypoints.Count - pfcWorker.Index > 7)
			{
				return false;
			}
			// Targets with an interaction dot never report arrival here.
			if (DotManager.GetDotByData(target, SystemStrings.str_interaction) != null)
			{
				return false;
			}
			TransformComponent getByIdComponent = worker.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			if (getByIdComponent == null)
			{
				throw new StateException("tdcWorker cannot be null");
			}
			Vector2 dotPosition = DotManager.GetDotPosition(worker, null);
			TransformComponent getByIdComponent2 = target.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			if (getByIdComponent2 == null)
			{
				throw new StateException("tdcTarget cannot be null");
			}
			global::ni.game.based.BaseObject baseObject = getByIdComponent2.Target;
			if ((UnityEngine.Object)baseObject == (UnityEngine.Object)null)
			{
				throw new StateException("maTarget cannot be null");
			}
			// When the target's bounds meet the worker's, the worker is set to its 2D position
			// minus nearestPoint and counts as arrived.
			if (baseObject.areBoundsIntersects(getByIdComponent.Target, out var isColliderInCache, out Vector2 nearestPoint))
			{
				Vector2 vector = getByIdComponent.GetPosition2D() - nearestPoint;
				getByIdComponent.SetPositionXY(vector.x, vector.y);
				getByIdComponent.ApplyTransform();
				return true;
			}
			// A cached collider that did not intersect means not arrived, without the box test.
			if (isColliderInCache)
			{
				return false;
			}
			// Targets with a worker base use their dot position and frame AABB; others get empty
			// bounds, so the box is a 0.16 square around their dot.
			if (!getTargetForUnitWithoutBase(target, out var targetPosition, out var boundsTarget))
			{
				targetPosition = DotManager.GetDotPosition(target, Str.Empty);
				boundsTarget = baseObject.calculateFrameAABB();
			}
			// The box is the target bounds moved to the target position and widened by 0.08 on
			// every side. Example: position (2,3), bounds min (-0.5,0) max (0.5,1) give x 1.42 to
			// 2.58 and y 2.92 to 4.08.
			float num = targetPosition.x + boundsTarget.min.x - 0.08f;
			float num2 = targetPosition.x + boundsTarget.max.x + 0.08f;
			float num3 = targetPosition.y + boundsTarget.min.y - 0.08f;
			float num4 = targetPosition.y + boundsTarget.max.y + 0.08f;
			if (USE_GIZMO)
			{
				drawGizmos(num, num3, num4, num2, dotPosition);
			}
			// Arrived when the worker's dot lies inside the box, edges included.
			if (dotPosition.x >= num && dotPosition.x <= num2 && dotPosition.y >= num3 && dotPosition.y <= num4)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Debug drawing: removes the previous lines, then draws the box in red and a short yellow
		/// diagonal at the worker's position.
		/// </summary>
		private static void drawGizmos(float minX, float minY, float maxY, float maxX, Vector2 workerPosition2)
		{
			// Old lines are destroyed first so only the last box is shown.
			for (int i = 0; i < _lineRenderers.Count; i++)
			{
				global::ni.game.based.BaseObject.destroy(_lineRenderers[i]);
			}
			_lineRenderers.Clear();
			float num = 0.02f;
			Vector3 v = new Vector3(minX, minY, 0f);
			Vector3 v2 = new Vector3(minX, maxY, 0f);
			Vector3 v3 = new Vector3(maxX, maxY, 0f);
			Vector3 v4 = new Vector3(maxX, minY, 0f);
			LineRenderer lineRenderer = DrawUtils.createLine(v, v2, num, num);
			lineRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
			lineRenderer.sharedMaterial.color = Color.red;
			_lineRenderers.Add(lineRenderer);
			LineRenderer lineRenderer2 = DrawUtils.createLine(v2, v3, num, num);
			lineRenderer2.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
			lineRenderer2.sharedMaterial.color = Color.red;
			_lineRenderers.Add(lineRenderer2);
			LineRenderer lineRenderer3 = DrawUtils.createLine(v3, v4, num, num);
			lineRenderer3.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
			lineRenderer3.sharedMaterial.color = Color.red;
			_lineRenderers.Add(lineRenderer3);
			LineRenderer lineRenderer4 = DrawUtils.createLine(v4, v, num, num);
			lineRenderer4.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
			lineRenderer4.sharedMaterial.color = Color.red;
			_lineRenderers.Add(lineRenderer4);
			// Marks the worker with a yellow stroke 0.02 long on each axis.
			Vector3 p = new Vector3(workerPosition2.x - 0.01f, workerPosition2.y - 0.01f, 0f);
			Vector3 p2 = new Vector3(workerPosition2.x + 0.01f, workerPosition2.y + 0.01f, 0f);
			LineRenderer lineRenderer5 = DrawUtils.createLine(p, p2, 0.05f, 0.05f);
			lineRenderer5.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
			lineRenderer5.sharedMaterial.color = Color.yellow;
			_lineRenderers.Add(lineRenderer5);
		}
	}
}
