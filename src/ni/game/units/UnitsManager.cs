/*
 * Gives entities a behaviour-tree brain and moves characters across the level's spot graph.
 * insertBrain attaches heading, spot-path and blackboard components and sets the root task;
 * setTaskToBrain swaps that task later and needs the blackboard to be present. The send methods
 * find the spot nearest a target dot and run a wave search in which blocked spots cost 10000 and
 * others cost 1. They then fill the character's SpotPath with one waypoint per path node, whose z
 * holds the node's layer, followed by the dot position, and record the target spot as the current
 * spot. One static result list is shared by every search.
 */
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using ni.game.based;
using ni.game.spots;
using ni.events;
using UnityEngine;
using System.Collections.Generic;
using ni.ai.b3;
using ni.algo.graph;
using Application;
using Behaviours;
using EditorEvents;
using Game;
using Gameplay;

namespace ni.game.units
{

    public static class UnitsManager
    {
        /// <summary>
        /// Cleared before each search and passed in as the result list, so a path must be used
        /// before the next search runs.
        /// </summary>
        static readonly List<Node<SpotNode>> myPathResult = new List<Node<SpotNode>>(100);

        public static void insertBrain(GameEntity entity, Node startBrainTask)
        {
            entity.set<SteeringHeading>(Game2.Tweener.Create<SteeringHeading>());
            entity.set<SpotPath>(Game2.Tweener.Create<SpotPath>());
            BlackboardComponent brainComponent = entity.set<BlackboardComponent>(Game2.Tweener.Create<BlackboardComponent>());
            brainComponent.Blackboard = new Blackboard(entity);
            brainComponent.Blackboard.setRootTask(startBrainTask);
        }

        public static void setTaskToBrain(GameEntity entity, Node startBrainTask)
        {
            entity.get<BlackboardComponent>(BlackboardComponent.BlackboardTypeId).Blackboard.setRootTask(startBrainTask);
        }

        /// <summary>
        /// Dead entities and entities without a transform are ignored.
        /// </summary>
        public static void placeEntityAtDot(EntityHandle entity, Str dotName, EntityHandle baseEntity, bool superposePivots = false, float offsetX = 0, float offsetY = 0, float offsetZ = 0)
        {
            if (!entity.isAlive())
            {
                return;
            }
            TransformComponent transformDataComponent = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            if (transformDataComponent == null)
            {
                return;
            }
            Vector3 dotPosition = DotManager.GetDotPosition(baseEntity, dotName);
            transformDataComponent.PosX = dotPosition.x + offsetX;
            transformDataComponent.PosY = dotPosition.y + offsetY;
            // With superposePivots false, z is lowered by 0.005. Example: dot z 2.0 with zero
            // offset gives 1.995.
            if (superposePivots)
            {
                transformDataComponent.PosZ = dotPosition.z + offsetZ;
            }
            else
            {
                transformDataComponent.PosZ = dotPosition.z - 0.005f + offsetZ;
            }
        }

        public static void sendCharacterToBase (EntityHandle character, EntityHandle target, Str targetDot)
        {
            EELevelObject levelObject = (EELevelObject) LevelObject.getLevelObject();
            Vector3 targetDotPosition = DotManager.GetDotPosition(target, targetDot);
            SpotNode targetSpot = SpotManager.findNearestSpot(targetDotPosition);
            // The z is replaced by the target's layer number after the nearest-spot lookup, so the
            // final waypoint stores a layer in z like the node waypoints.
            targetDotPosition.z = target.get<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber();
            TransformComponent characterTransform = character.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            SpotPath characterTarget = character.get<SpotPath>(SpotPath.SpotPathTypeId);
            FeatureCallbackRegistry movementComponent = character.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
            // Characters without a descriptor, or with one that ignores spots, get a single
            // waypoint straight to the dot.
            if ( movementComponent != null && movementComponent.descriptor != null && 
                !movementComponent.descriptor.isIgnoreSpots() )
            {
                SpotNode startSpot = characterTarget.CurrentSpotNode();
                Graph<SpotNode> spotGraph = levelObject.getSpotGraph();
                // Node states are cleared before each search.
                spotGraph.clearNodeStates();
                myPathResult.Clear();
                spotGraph.getNode(startSpot);
                List<Node<SpotNode>> path = WaveSearch<SpotNode>.findPath(
                    spotGraph.getNode(startSpot), 
                    spotGraph.getNode(targetSpot), 
                    (spot) =>{ return spot.isBlocked() ? 10000 : 1;},
                    myPathResult);
                //Find closest
                float minDistance = float.MaxValue;
                Node<SpotNode> startNode = spotGraph.getNode(startSpot);
                for (int i=0; i<path.Count; i++)
                {
                    Node<SpotNode> spot = path[i];
                    Vector2 p = spot.getValue().Position;
                    Vector2 pos = characterTransform.GetPosition2D();
                    float distance = (p - pos).sqrMagnitude;
                    if (distance < minDistance)
                    {
                        startNode = spot;
                        minDistance = distance;
                    }
                }
                spotGraph.clearNodeStates();
                myPathResult.Clear();
                path = WaveSearch<SpotNode>.findPath(startNode, spotGraph.getNode(targetSpot), (spot) => { return spot.isBlocked() ? 10000 : 1; }, myPathResult);
                // Resets the previous route before adding the new waypoints.
                characterTarget.ResetSpotState();
                characterTarget.IsActive = true;
                for (int i=0; i<path.Count; i++)
                {
                    Node<SpotNode> node = path[i];
                    Vector2 p = node.getValue().Position;
                    characterTarget.waypoints.Add(new Vector3(p.x, p.y, node.getValue().myLayer)); 
                }
                characterTarget.waypoints.Add(targetDotPosition);
            }
            else
            {
                characterTarget.ResetSpotState();
                characterTarget.IsActive = true;
                characterTarget.waypoints.Add(targetDotPosition);
            }
            // Both branches record the target spot as current and fire SendCharacterToBaseEvent.
            characterTarget.CurrentSpotNode(targetSpot);
            Game2.Events.fireEvent<SendCharacterToBaseEvent>(new SendCharacterToBaseEvent(character, target));
        }

        /// <summary>
        /// When a Dot object is given, its world position is computed and dotName is not used.
        /// Unlike sendCharacterToBase, the start spot is the one nearest the character's position,
        /// there is no descriptor check and no nearest-node pass, and no event is fired.
        /// </summary>
        public static void sendCharacterToFollowTarget(EntityHandle character, EntityHandle target, Str dotName, Dot dot = null)
        {
            Vector3 targetDotPosition;
            if (dot != null)
            {
                targetDotPosition = DotManager.ComputeWorldPosition(target, dot, null, false);
            }
            else
            {
                targetDotPosition = DotManager.GetDotPosition(target, dotName);
            }
            SpotNode targetSpot = SpotManager.findNearestSpot(targetDotPosition);
            // The final waypoint's z is set to the target spot's layer.
            targetDotPosition.z = targetSpot.myLayer;
            TransformComponent characterTransform = character.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            Vector3 from = characterTransform.GetPosition();
            SpotNode startSpotNode = SpotManager.findNearestSpot(from);
            Graph<SpotNode> spotGraph = ((EELevelObject)LevelObject.getLevelObject()).getSpotGraph();
            spotGraph.clearNodeStates();
            myPathResult.Clear();
            List<Node<SpotNode>> path = WaveSearch<SpotNode>.findPath(
                spotGraph.getNode(startSpotNode),
                spotGraph.getNode(targetSpot),
                (spot) => { return spot.isBlocked() ? 10000 : 1; }, myPathResult);
            SpotPath characterTarget = character.get<SpotPath>(SpotPath.SpotPathTypeId);
            characterTarget.ResetSpotState();
            characterTarget.IsActive = true;
            for (int i = 0; i < path.Count; i++)
            {
                Node<SpotNode> node = path[i];
                Vector2 p = node.getValue().Position;
                characterTarget.waypoints.Add(new Vector3(p.x, p.y, node.getValue().myLayer));
            }
            characterTarget.waypoints.Add(targetDotPosition);
            characterTarget.CurrentSpotNode(targetSpot);
        }
    }

    /// <summary>
    /// Fired after a character's route to a base has been set, carrying the character and its
    /// target.
    /// </summary>
    public class SendCharacterToBaseEvent: AbstractEvent
    {
        public readonly EntityHandle myEntity;
        public readonly EntityHandle myTarget;

        public SendCharacterToBaseEvent(EntityHandle entity, EntityHandle target)
        {
            myEntity = entity;
            myTarget = target;
        }
    }
}
