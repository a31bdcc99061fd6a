/*
 * Keeps the global list of spot nodes, each with an optional entity, and offers creation,
 * nearest-spot lookup, highlighting, visibility and pathfinding-graph building over it. Nodes can
 * exist as data only (createSpot), or with a Spot display object and game entity built by
 * _sys_createEntityForSpot and added by createEntityForSpot. Highlighting sets frame 3 on the
 * nearest spot and restores each spot's own type frame elsewhere, and a repeating job keeps the
 * highlight near the single selected entity. buildGraph links nodes whose radii overlap and keeps
 * types 0 and 1 apart.
 */
using System.Collections.Generic;
using App.Trees;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.game.spots;
using ni.utils;
using ni.utils.calc;
using ni.utils.debug;
using ni.utils.str;
using UnityEngine;
using Algo_Graph = ni.algo.graph.Graph<ni.game.spots.SpotNode>;
using SpotNode = ni.game.spots.SpotNode;

namespace ni.game.based
{
    public static class SpotManager
    {
        /// <summary>
        /// Cached job for showing nearest spot for selected entity
        /// </summary>
        public static Job myShowNearestSpotForSelectedEntityJob = null;
        
        private static readonly Str str_Spot = Str.create("Spot");

        // List of all spots
        private static IndexedList<SpotNode> mySpots = new IndexedList<SpotNode>(8);

        /// <summary>
        /// Global function to get list of all spots
        /// </summary>
        /// <returns>List of spots with size and indexed access</returns>
        public static ReadOnlyList<SpotNode> getSpots()
        {
            return mySpots;
        }
        
        /// <summary>
        /// Function to find nearest spot to given point
        /// </summary>
        public static int findNearestSpotIndex(Vector3 position)
        {
            int nIndex = -1;
            ReadOnlyList<SpotNode> spots = getSpots();
            
            if (spots.size() > 0)
            {
                float squareDistance = float.MaxValue;

                for (int i = 0; i < spots.size(); ++i)
                {
                    // Only spots with an entity are candidates; data-only nodes are skipped.
                    if (spots.get(i).myEntity == null)
                    {
                        continue;
                    }

                    // While paused, every visited spot is reset to its own type frame, which
                    // clears any highlight showNearestSpot set earlier.
                    if (Game2.IsPaused())
                    {
                        var node = spots.get(i);
                        var spotComponent = node.myEntity.get<SpotComponent>(SpotComponent.SpotComponentTypeId);
                        spotComponent.Spot.setFrame(spotComponent.Spot.getType());
                    }
                    
                    var spotTDComponent = spots.get(i).myEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                    Vector2 p = (Vector2) spotTDComponent.GetPosition();
                    // This is the squared distance in X and Y only, since the Vector2 cast drops
                    // z. The strict < keeps the lowest index on ties, and -1 is returned when no
                    // spot has an entity.
                    float distance = (((Vector2) position) - p).sqrMagnitude;

                    if (distance < squareDistance)
                    {
                        squareDistance = distance;
                        nIndex = i;
                    }
                }
            }

            return nIndex;
        }

        public static void showNearestSpot(Vector3 position)
        {
            int spotIndex = findNearestSpotIndex(position);

            if (spotIndex != -1)
            {
                var spotComponent = getSpots().get(spotIndex).myEntity.get<SpotComponent>(SpotComponent.SpotComponentTypeId);
                // Frame 3 is the highlight; when paused, findNearestSpotIndex has already put the
                // other spots back on their own type frames.
                spotComponent.Spot.setFrame(3);
            }
        }

        public static void removeSpot(EntityHandle entity)
        {
            SpotComponent	spotComponent = entity.get<SpotComponent>(SpotComponent.SpotComponentTypeId);
            
            // Entities without a SpotComponent are ignored; the node removed is the one the Spot's
            // mySpotData refers to.
            if (spotComponent != null)
            {
                mySpots.remove(spotComponent.Spot.mySpotData);
            }
        }
        
        public static void createSpot(int type, float x, float y, int layer, float radius = 0.24f)
        {
            // Data-only node with no entity; showSpots creates entities for such nodes later.
            var spot = new SpotNode(type, x, y, layer, null, false);
            mySpots.add(spot);
        }

        public static GameEntity createEntityForSpot(int type, float x, float y, int layer, float radius = 0.24f)
        {
            var entity = _sys_createEntityForSpot(type, x, y, layer, radius);
            
            var spot = new SpotNode(type, x, y, layer, entity, false);
            mySpots.add(spot);

            return entity;
        }
        
        /// <summary>
        /// Builds the display object and entity but adds no node to the list; createEntityForSpot
        /// does that.
        /// </summary>
        public static GameEntity _sys_createEntityForSpot(int type, float x, float y, int layer, float radius = 0.24f)
        {
            var spot = BaseObject.createObject<Spot>();
            LevelObject.getLevelObject().GridgroundLayer.addChild(spot);

            // Spots are shown and hoverable only while the game is paused: the renderer, the
            // transform component, the collider and the hover events all follow Game2.IsPaused().
            var isVisible = Game2.IsPaused();
            
            spot.rendererHolder.Enabled = isVisible;
            
            var entity = EntityUtils.createEntityWithCommonComponents(spot.getEntity());
            
            var spotComponent = entity.get<SpotComponent>(Game2.Tweener.getKey<SpotComponent>());
            spotComponent.Spot = spot;
            spot.setup(radius, Game2.IsPaused());
            spot.setType(type);
            
            var nameComponent = entity.get<NameComponent>(NameComponent.TypeId);
            nameComponent.TypeName(str_Spot);
            
            // The DotManager is reset, and any dots whose data equals the "Spot" type name are
            // removed.
            var dotManager = entity.get<DotManager>(Game2.Tweener.getKey<DotManager>());
            dotManager.Reset();
            dotManager.RemoveAllByData(nameComponent.TypeName());
            
            var transformComponent = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            transformComponent.Target(spot);
            transformComponent.PosX = x;
            transformComponent.PosY = y;
            transformComponent.IsEnabled = isVisible;

            var layerComponent = entity.get<LayerComponent>(LayerComponent.LayerTypeId);
            layerComponent.owner = spot;
            layerComponent.SetLayerNumber(layer);
            
            // The world position is set directly with z 0.001, alongside the transform component
            // values above.
            spot.transform.position = new Vector3(x , y , 0.001f);
            
            if (Game2.IsPaused())
            {
                spot.addOnHoverEnterDelegate( delegate
                {
                    Game2.Events.fireEvent<EntityHoverEnterEvent>(new EntityHoverEnterEvent(entity));
                } );
                
                spot.addOnHoverLeaveDelegate( delegate
                {
                    Game2.Events.fireEvent<EntityHoverLeaveEvent>(new EntityHoverLeaveEvent(entity));
                } );
            }

            return entity;
        }
        
        public static void clear()
        {
            mySpots.clear();
        }

        public static void buildGraph(Algo_Graph graph)
        {
            // graph.getNode(j) is read as the node for spot j, so graph indices must follow
            // mySpots indices. Each pair (i, j < i) is checked once and linked both ways.
            SpotNode.clearBlockers();
            
            // Pathfinder graph
            for (int i = 0; i < mySpots.size(); ++i)
            {
                var node = graph.addNode(mySpots.get(i));

                var nodeValue = node.getValue();
                Vector2 nodePosition = (Vector2)nodeValue.Position;
                var type = nodeValue.myType;
                float radiusI = nodeValue.myRadius;

                for (int j = 0; j < i; ++j)
                {
                    var otherNode = graph.getNode(j);
                    var otherValue = otherNode.getValue();
                    var otherType = otherValue.myType;

                    // Types 0 and 1 are never linked to each other; any other pair, including two
                    // spots of the same type, may be.
                    if (type == 0 && otherType == 1)
                    {
                       continue;
                    }

                    if (type == 1 && otherType == 0)
                    {
                        continue;
                    }

                    Vector2 otherPosition = (Vector2) otherValue.Position;
                    float distance = (nodePosition - otherPosition).magnitude;

                    // Nodes link when their circles overlap: radii 0.24 and 0.24 at distance 0.4
                    // give 0.48 > 0.4 and link, while at distance 0.5 they do not.
                    if (radiusI + otherValue.myRadius > distance)
                    {
                        node.linkBiDirection(otherNode);
                    }
                }
            }
        }

        public static bool isSpotsVisible()
        {
            // Spots count as visible while paused, or in play when ShowSpotsInPlayMode is on,
            // which it is by default.
            return Game2.IsPaused() || DebugConfig.getBool("ShowSpotsInPlayMode", true);
        }

        public static void unblockAllSpots()
        {
            ReadOnlyList<SpotNode> spots = getSpots();

            for (int i = 0; i < spots.size(); ++i)
            {
                spots.get(i).removeBlockers();
            }
        }

        public static void setOwnTypeToSpots()
        {
            ReadOnlyList<SpotNode> spots = getSpots();
            
            if (spots != null)
            {
                for (int i = 0; i < spots.size(); ++i)
                {
                    if (spots.get(i).myEntity != null)
                    {
                        // Restores each spot that has an entity to its own type frame, removing
                        // any highlight.
                        var spotComponent = spots.get(i).myEntity.get<SpotComponent>(SpotComponent.SpotComponentTypeId);
                        spotComponent.Spot.setFrame(spotComponent.Spot.getType());
                    }
                }
            }
            else
            {
                Debug.LogError("No spots to set type");
            }
        }

        public static void showNearestSpotForSelectedEntity()
        {
            // A running job is stopped first, so repeated calls leave only one job.
            if (myShowNearestSpotForSelectedEntityJob != null)
            {
                Game2.UpdateLoop.stop(myShowNearestSpotForSelectedEntityJob);
            }
            
            myShowNearestSpotForSelectedEntityJob = Game2.UpdateLoop.every(0, delegate
            {
                if (SelectionManager.GetCount() == 1)
                {
                    EntityHandle entity = SelectionManager.GetSingle();
                    
                    // When the single selected entity is itself a spot, nothing is highlighted.
                    SpotComponent spotComponent = entity.get<SpotComponent>(SpotComponent.SpotComponentTypeId);
                    if (spotComponent != null)
                    {
                        return;
                    }
                    
                    // The blocker dot's position is preferred when the entity has one; otherwise
                    // the dot looked up with null data is used.
                    if (DotManager.GetDotByData(entity, SystemStrings.str_blocker) != null)
                    {
                        showNearestSpot(DotManager.GetDotPosition(entity, SystemStrings.str_blocker));
                    }
                    else
                    {
                        showNearestSpot(DotManager.GetDotPosition(entity, null));
                    }
                }
            }, "ShowNearestSpotForSelectedEntityJob", false, 0);
        }
        
        public static SpotNode findNearestSpot(Vector3 position)
        {
            ReadOnlyList<SpotNode> spots  = getSpots();
            int nIndex                  = -1;

            if (spots.size() > 0)
            {
                float squareDistance = float.MaxValue;

                // Unlike findNearestSpotIndex, this includes data-only nodes. Scanning backwards
                // with a strict < makes ties go to the highest index, and an empty list returns
                // null.
                for (int i = spots.size() - 1; i >= 0; --i)
                {
                    Vector2 p = (Vector2)spots.get(i).Position;
                    float distance = (((Vector2)position) - p).sqrMagnitude;

                    if (distance < squareDistance)
                    {
                        squareDistance = distance;
                        nIndex = i;
                    }
                }
            }

            return nIndex == - 1 ? null : spots.get(nIndex);
        }

        public static void showSpots(bool isVisible)
        {
            // The setting is stored before the level check, so it holds even when no level is
            // loaded.
            DebugConfig.setBool("ShowSpotsInPlayMode", isVisible, true);
            if (LevelObject.getLevelObject() == null)
            {
                // no level (the menu): the spots left are those of the level unloaded; the choice applies to the next one
                return;
            }

            ReadOnlyList<SpotNode> spots = getSpots();

            for (int i = 0; i < spots.size(); ++i)
            {
                if (spots.get(i).myEntity == null)
                {
                    // Nodes without an entity get one now, created with the requested visibility;
                    // existing spots only toggle their renderer and transform data.
                    spots.get(i).createEntity(isVisible);
                }
                else
                {
                    SpotComponent spotComponent = spots.get(i).myEntity.get<SpotComponent>(SpotComponent.SpotComponentTypeId);
                    spotComponent.Spot.rendererHolder.Enabled = isVisible;
                    spotComponent.Spot.TransformDataComponent.IsEnabled = isVisible;
                }
            }
        }
    }
}
