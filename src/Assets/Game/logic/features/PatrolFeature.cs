/*
 * Moves an entity back and forth between two spots found near the named dots "dotA" and "dotB",
 * using spot-graph paths and a path-following behaviour tree. Bind resolves the dots to their
 * nearest spots, may override the movement speed and starts the entity toward A. Two callbacks,
 * stored as the arrival action, alternate the target and can idle for waitTime first. A
 * CheckMarkEvent listener pauses the entity when a mark is added and sends it back on its route
 * when the mark is cancelled.
 */
using Callbacks;
namespace ni.game.logic.features {
	using System.Collections.Generic;
	using ni.ai.b3;
	using ni.algo.graph;
	using ni.events;
	using ni.game.based;
	using ni.serialization;
	using ni.utils.str;
	using ni.utils.math;
	using ni.animation.mesh;
	using UnityEngine;
	using ni.game.spots;
	using ni.game.logic.workqueue;
	using Application;
	using Behaviours;
	using EditorEvents;
	using Game;
	using Gameplay;

	public class PatrolFeature : FeatureBase {
		/// <summary>
		/// Keys under which the WorkStateComponent vars store spots, the listener and the idle job.
		/// </summary>
		private static readonly Str str_SpotA = Str.create("SpotA");
		private static readonly Str str_SpotB = Str.create("SpotB");
		private static readonly Str str_listenerPatrol = Str.create("listenerPatrol");
		private static readonly Str str_idleJobPatrol = Str.create("idleJobPatrol");

		/// <summary>
		/// Holds the _getFloat result; only when true does bind install a speed curve.
		/// </summary>
		private bool isSpeedChanged;
		private float mySpeed;
		private Str mySequenceRun;
		private string[] myIdleSequences;
		private int[] myIdleCamera;
		private int myWaitTime;
		private bool isRandomIdle = true;
		private bool isIgnoreBlockers = true;
		private Str myDotNameA;
		private Str myDotNameB;

		public override void loadFromJson(JsonSerializer json) {
			base.loadFromJson(json);
			isSpeedChanged = json._getFloat("speed", out mySpeed, 0);
			isRandomIdle = json.getBool("randomIdle", true);
			mySequenceRun = json.getStr("sequenceRun");

			// "sequenceIdle" holds ';'-separated entries, each optionally "name/camera". For
			// example, "wave/2;sit" gives sequences [wave, sit] and cameras [2, -1]. An empty
			// string gives one empty entry.
			myIdleSequences = json.getString("sequenceIdle", "").Split(';');
			myIdleCamera = new int[myIdleSequences.Length];
			for(int i = 0; i < myIdleSequences.Length; i++) {
				string[] split = myIdleSequences[i].Split('/');
				myIdleSequences[i] = split[0];
				// A camera of -1 means the idle entry changes no heading.
				myIdleCamera[i] = -1;
				if(split.Length == 2) {
					NIMathUtils.TryParse(split[1], out myIdleCamera[i]);
				}
			}

			myWaitTime = json.getInt("waitTime", 0);
			myDotNameA = json.getStr("dotA");
			myDotNameB = json.getStr("dotB");
			// The JSON default is false, which replaces the field's initial true whenever loading
			// runs.
			isIgnoreBlockers = json.getBool("ignoreBlockers", false);
		}

		public override void bind(GameEntity entity) {
			base.bind(entity);
			// Without both dot names, or if either dot is not found, bind does nothing beyond the
			// base bind.
			if(Str.isNullOrEmpty(myDotNameA) || Str.isNullOrEmpty(myDotNameB)) {
				return;
			}
			Dot dotA = DotManager.GetDotByData(entity, myDotNameA);
			Dot dotB = DotManager.GetDotByData(entity, myDotNameB);
			if(dotA == null || dotB == null) {
				return;
			}
			Vector3 posA = DotManager.ComputeWorldPosition(entity, dotA, null, false);
			Vector3 posB = DotManager.ComputeWorldPosition(entity, dotB, null, false);

			EELevelObject lo = (EELevelObject)LevelObject.getLevelObject();
			SpotNode spotA = SpotManager.findNearestSpot(posA);
			SpotNode spotB = SpotManager.findNearestSpot(posB);
			// A patrol starts only if two distinct nearest spots are found.
			if(spotA != null && spotB != null && spotA != spotB) {
				TransformComponent transformDataComponent = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
				FeatureCallbackRegistry featureCallbackRegistry = entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
				WorkStateComponent blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
				MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
				SteeringHeading orientationComponent = entity.get<SteeringHeading>(SteeringHeading.SteeringHeadingTypeId);
				if(isSpeedChanged) {
					// The speed curve returns 0 while moving is disabled or the entity is accepted
					// for work, and the configured speed otherwise.
					entity.get<CurveSampler>(CurveSampler.CurveSamplerTypeId).Curve = () => {
						WorkStateComponent bb = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
						if(bb != null) {
							if(bb.Vars.get(SystemStrings.str_disableMoving) != null
							   || bb.Vars.get(SystemStrings.str_acceptedForWork) != null) {
								return 0;
							}
						}
						return mySpeed;
					};
				}

				blackboardComponent.Vars.put(str_SpotA, spotA);
				blackboardComponent.Vars.put(str_SpotB, spotB);
				SpotPath pathFollowerComponent = entity.get<SpotPath>(SpotPath.SpotPathTypeId);
				Job idleJob = null;

				// Tracks the current leg's target, so that a cancelled check mark resumes toward
				// the same spot.
				bool toA = true;
				Callback delegateA = null;
				Callback delegateB = null;

				// Runs on arrival at A: it plans the leg from A to B and starts it after an
				// optional idle wait, with delegateB as the next arrival action.
				delegateA = () => {
					toA = false;
					List<Node<SpotNode>> path = getPathToSpot(lo, spotA, spotB, isIgnoreBlockers);
					if(myWaitTime > 0) {
						setIdleSequence(orientationComponent, meshAnimatorComponent);
						idleJob = Game2.LateUpdateLoop.schedule(myWaitTime, () => {
							startPatrol(entity, path, delegateB);
						}, "idleJobPatrol", false, 0);
						blackboardComponent.Vars.put(str_idleJobPatrol, idleJob);
					} else {
						startPatrol(entity, path, delegateB);
					}
				};

				// Mirrors delegateA for arrival at B, heading back to A.
				delegateB = () => {
					toA = true;
					List<Node<SpotNode>> path = getPathToSpot(lo, spotB, spotA, isIgnoreBlockers);
					if(myWaitTime > 0) {
						setIdleSequence(orientationComponent, meshAnimatorComponent);
						idleJob = Game2.LateUpdateLoop.schedule(myWaitTime, () => {
							startPatrol(entity, path, delegateA);
						}, "idleJobPatrol", false, 0);
						blackboardComponent.Vars.put(str_idleJobPatrol, idleJob);
					} else {
						startPatrol(entity, path, delegateA);
					}
				};

				// When a mark is added, the entity shows an idle sequence and, if not moving, its
				// pending idle job is cancelled. When a mark is cancelled, it runs from its
				// nearest spot to the current target with the matching arrival callback.
				IListenerHolder checkMarkListener = Game2.Events.registerListener<CheckMarkEvent>((evt) => {
					if(evt.targetEntity == entity) {
						if(evt.isAdded) {
							setIdleSequence(orientationComponent, meshAnimatorComponent);
							if(!pathFollowerComponent.IsActive) {
								Game2.LateUpdateLoop.cancelJob(blackboardComponent.Vars.get(str_idleJobPatrol) as Job);
							}
						}

						if(evt.isCanceled) {
							setRunSequence(entity);
							SpotNode nearestSpot = SpotManager.findNearestSpot(transformDataComponent.GetPosition());
							List<Node<SpotNode>> path;
							Callback delegateForPath;
							if(toA) {
								path = getPathToSpot(lo, nearestSpot, spotA, isIgnoreBlockers);
								delegateForPath = delegateA;
							} else {
								path = getPathToSpot(lo, nearestSpot, spotB, isIgnoreBlockers);
								delegateForPath = delegateB;
							}
							startPatrol(entity, path, delegateForPath);
						}
					}
				});

				// The listener's removal is registered against this feature in the callback
				// registry.
				featureCallbackRegistry.Register(this, () => {
					if(checkMarkListener != null) {
						checkMarkListener.unlisten();
					}
				});

				// The first leg always starts from the spot nearest the current position and heads
				// toward A.
				SpotNode nSpot = SpotManager.findNearestSpot(transformDataComponent.GetPosition());
				List<Node<SpotNode>> nPath = getPathToSpot(lo, nSpot, spotA, isIgnoreBlockers);
				startPatrol(entity, nPath, delegateA);
			}
		}

		private void startPatrol(GameEntity entity, List<Node<SpotNode>> path, Callback voidDelegate) {
			sendOnPath(entity, path);
			setRunSequence(entity);
			// The arrival callback is added under actionsAtPlace after the path and run animation
			// are set.
			entity.get<WorkStateComponent>(WorkStateComponent.TypeId).Vars.add(SystemStrings.str_actionsAtPlace, voidDelegate);
		}

		private void setRunSequence(EntityHandle entity) {
			MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			if(Str.isNullOrEmpty(mySequenceRun)) {
				meshAnimatorComponent.MeshAnimator().setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
			} else {
				meshAnimatorComponent.MeshAnimator().setSequence(mySequenceRun, SequenceSwitchType.Normal);
			}
		}

		private void setIdleSequence(SteeringHeading orientationComponent, MeshAnimatorComponent meshAnimatorComponent, int idleSequenceIndex = 0) {
			// The default idle is used when no entry is configured, including the single empty
			// entry produced by an empty string.
			if(myIdleSequences.Length == 0 || (myIdleSequences.Length == 1 && string.IsNullOrEmpty(myIdleSequences[0]))) {
				meshAnimatorComponent.MeshAnimator().setSequence(SystemStrings.str_idle, SequenceSwitchType.Normal);
			} else {
				if(isRandomIdle) {
					// In random mode the passed index is replaced, and the bounds check below
					// guards the array access.
					idleSequenceIndex = NIMathUtils.randomNormal(0, myIdleSequences.Length);
				}
				if(idleSequenceIndex < myIdleSequences.Length) {
					Str targetSequence = Str.create(myIdleSequences[idleSequenceIndex]);
					if(!Str.isNullOrEmpty(targetSequence)) {
						meshAnimatorComponent.MeshAnimator().setSequence(targetSequence, SequenceSwitchType.Normal);
					}
					// A heading is set only for a non-negative camera index when an orientation
					// component exists.
					if(myIdleCamera[idleSequenceIndex] > -1 && orientationComponent != null) {
						orientationComponent.SetHeadingFromIndex(myIdleCamera[idleSequenceIndex], meshAnimatorComponent.MeshAnimator().getCamerasCount());
					}
				}
			}
		}

		private static void sendOnPath(GameEntity entity, List<Node<SpotNode>> path) {
			SpotPath pathFollowerComponent = entity.get<SpotPath>(SpotPath.SpotPathTypeId);
			// The previous route is cleared before waypoints are added, and each waypoint's z
			// holds the spot's layer.
			pathFollowerComponent.ResetSpotState();
			pathFollowerComponent.IsActive = true;

			for(int i = 0; i < path.Count; i++) {
				SpotNode spot = path[i].getValue();
				Vector2 pos = spot.Position;
				pathFollowerComponent.waypoints.Add(new Vector3(pos.x, pos.y, spot.myLayer));
				if(!spot.isTerminator()) {
					pathFollowerComponent.CurrentSpotNode(spot);
				}
			}

			BlackboardComponent pathFollowerDataComponent = entity.get<BlackboardComponent>(BlackboardComponent.BlackboardTypeId);
			// Each leg gets a fresh blackboard rooted at the pathFollowing tree.
			pathFollowerDataComponent.Blackboard = new Blackboard(entity, null);
			pathFollowerDataComponent.Blackboard.setRootTask(AIEngine.getBTree(SystemStrings.str_pathFollowing));
		}

		private static List<Node<SpotNode>> getPathToSpot(EELevelObject lo, SpotNode startSpot, SpotNode finishSpot, bool isIgnoreBlockers) {
			Graph<SpotNode> spotGraph = lo.getSpotGraph();
			// Node states are cleared before each search because the spot graph comes from the
			// level object.
			spotGraph.clearNodeStates();
			return WaveSearch<SpotNode>.findPath(spotGraph.getNode(startSpot), spotGraph.getNode(finishSpot), (spot) => {
				// Blocked spots cost 10000 instead of 1 unless blockers are ignored, so the search
				// strongly prefers unblocked routes.
				return spot.isBlocked() && isIgnoreBlockers == false ? 10000 : 1;
			}, new List<Node<SpotNode>>());
		}

		public override void unbind(GameEntity entity) {
			base.unbind(entity);
			entity.get<SpotPath>(SpotPath.SpotPathTypeId).ResetSpotState();

			WorkStateComponent blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
			// Removes the stored arrival callback and any pending idle job.
			blackboardComponent.Vars.remove(SystemStrings.str_actionsAtPlace);
			if(blackboardComponent.Vars.get(str_idleJobPatrol) != null) {
				Game2.LateUpdateLoop.cancelJob(blackboardComponent.Vars.get(str_idleJobPatrol) as Job);
				blackboardComponent.Vars.remove(str_idleJobPatrol);
			}
		}
	}
}
