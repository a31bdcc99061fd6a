/*
 * Holds editor dots and path-graph spot nodes. Dot carries a dot's id, angle, owner, data and
 * position, and DotSelectedEvent and DotMovedEvent pass a Dot around. SpotNode stores a node's
 * type, layer and position and keeps a list of entities that block it. A static set holds every
 * node that currently has blockers: addBlocker adds the node to the set, and removeBlocker takes
 * it out once the node's last blocker is gone, firing SpotUnblocked. When the set becomes empty,
 * removeBlocker also fires AllSpotsUnblocked and sets the "AllSpotsUnblocked" main-logic variable
 * to 1. When an entity is attached, Position reads and writes the entity's transform; otherwise it
 * uses a local field.
 */
using ni.algo.graph;
using ni.game.based;
using ni.game.gameresources;
using ni.events;
using ni.game.gameresources.events;
using ni.utils.str;
using System.Collections.Generic;
using UnityEngine;
using Application;
using Behaviours;
using EditorEvents;
using Game;
using Gameplay;

namespace ni.game.spots
{
    public class DotSelectedEvent : AbstractEvent
    {
        public Dot dot;
        public DotSelectedEvent(Dot dot)
        {
            this.dot = dot;
        }
    }
    public class DotMovedEvent : AbstractEvent
    {
        public Dot dot;
        public DotMovedEvent(Dot dot)
        {
            this.dot = dot;
        }
    }

    public class Dot
    {
        public long myId = -1;
        public int myAngle = 270;
        public Str myData = Str.Empty;
        public Vector3 myPosition;
        public Str myOwner = Str.Empty;
        public bool myIsVisibleInEditor = true;
        public bool myIsLocalDot;
        public bool myIsLockMovingInEditor;

        public bool isDefaultPosition
        {
            get
            {
                // A dot at exactly the origin counts as not placed.
                return myPosition == Vector3.zero;
            }
        }

        /// <summary>
        /// Copies every field; the copy is a separate Dot, so changing its fields does not affect
        /// the original.
        /// </summary>
        public Dot clone()
        {
            Dot dot = new Dot();
            dot.myData = myData;
            dot.myId = myId;
            dot.myIsVisibleInEditor = myIsVisibleInEditor;
            dot.myOwner = myOwner;
            dot.myAngle = myAngle;
            dot.myPosition = myPosition;
            dot.myIsLocalDot = myIsLocalDot;
            dot.myIsLockMovingInEditor = myIsLockMovingInEditor;
            return dot;
        }
    }

    public class SpotNode
    {

        /// <summary>
        /// Shared by all nodes and holds nodes, not blockers. clearBlockers empties it but leaves
        /// each node's own blocker list as it is.
        /// </summary>
        static readonly HashSet<SpotNode> myBlockedSpots = new HashSet<SpotNode>();
        static readonly Str str_AllSpotsUnblocked = Str.create("AllSpotsUnblocked");
               
        public EntityHandle myEntity;
        private Vector3 myPosition;
        public int myType;
        public int myLayer;
        /// <summary>
        /// Passed to the spot manager when createEntity builds an entity for this node.
        /// </summary>
        public float myRadius = 0.24f;
        private static readonly ActionEvent myAllSpotsUnblocked = new ActionEvent("AllSpotsUnblocked");
        public static readonly ActionEvent mySpotUnblocked = new ActionEvent("SpotUnblocked");
        readonly List<GameEntity> myBlockers = new List<GameEntity>();
        Spot mySpot;
        readonly bool myPathTerminator;

        public SpotNode(int type, float x, float y, int layer, EntityHandle entity, bool isPathTerminator = false)
        {
            myType = type;
            myLayer = layer;
            myPathTerminator = isPathTerminator;
            myEntity = entity;
            // Links the entity's Spot back to this node so the node can be reached from the
            // component.
            if (myEntity != null)
            {
                mySpot = myEntity.get<SpotComponent>(SpotComponent.SpotComponentTypeId).Spot;
                mySpot.mySpotData = this;
            }
            // Z is derived from the layer and y, so nodes lower on screen get their depth from
            // ComputeLayerDepth. The field is set even when an entity exists, and createEntity
            // reads it later.
            myPosition = new Vector3(x, y, TransformComponent.ComputeLayerDepth(layer, y));
        }

        public Vector3 Position
        {
            get
            {
                // With an entity attached, the transform is the only source of position and the
                // local field is not updated.
                if (myEntity != null)
                {
                    return myEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition();
                }
                return myPosition;
            }
            set
            {
                if (myEntity != null)
                {
                    myEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId).SetPosition(value);
                    return;
                }
                myPosition = value;
            }
        }

        public bool isTerminator()
        {
            return myPathTerminator;
        }

        public bool isBlocked()
        {
            return myBlockers.Count > 0;
        }

        public void addBlocker(GameEntity blocker)
        {
            // Duplicates are kept in the list, so a blocker added twice must be removed twice
            // before the node is clear. The set ignores a node that is already in it.
            myBlockers.Add(blocker);
            myBlockedSpots.Add(this);
        }

        public List<GameEntity> getBlockers()
        {
            return myBlockers;
        }

        public void removeBlockers()
        {
            // Iterates backwards because removeBlocker shrinks the list during the loop.
            for (int i = myBlockers.Count - 1; i >= 0; i--)
            {
                GameEntity blocker = myBlockers[i];
                removeBlocker(blocker);
            }
        }

        public void removeBlocker(GameEntity blocker)
        {
            myBlockers.Remove(blocker);
            // SpotUnblocked fires when this node has just lost its last blocker.
            if (myBlockers.Count == 0)
            {
                myBlockedSpots.Remove(this);
                Game2.Events.fireEvent<ActionEvent>(mySpotUnblocked);
            }
            // blockersCount counts blocked nodes, so AllSpotsUnblocked fires only when no node
            // anywhere still has a blocker.
            if (blockersCount() == 0)
            {
                Game2.Events.fireEvent<ActionEvent>(myAllSpotsUnblocked);
                Game2.MainLogic.getVariable(str_AllSpotsUnblocked).setValue(1);
            }
        }

        public static int blockersCount()
        {
            return myBlockedSpots.Count;
        }

        public static void clearBlockers()
        {
            myBlockedSpots.Clear();
        }

        /// <summary>
        /// Builds the entity from the stored myPosition rather than Position and replaces any
        /// previous myEntity link.
        /// </summary>
        public void createEntity(bool isVisible)
        {
            myEntity = SpotManager._sys_createEntityForSpot(myType, myPosition.x, myPosition.y, myLayer, myRadius);
            SpotComponent component = myEntity.get<SpotComponent>(SpotComponent.SpotComponentTypeId);
            mySpot = component.Spot;
            mySpot.mySpotData = this;
            // Visibility controls both the renderer and the transform data; ApplyTransform pushes
            // the transform state through.
            component.Spot.rendererHolder.Enabled = isVisible;
            component.Spot.TransformDataComponent.IsEnabled = isVisible;
            component.Spot.TransformDataComponent.ApplyTransform();
        }
    }
}
