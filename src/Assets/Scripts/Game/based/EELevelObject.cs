/*
 * Keeps a level's entities in per-layer ordered lists, with a second per-layer list holding only
 * the decor entities, and maintains both through add, remove, move and layer-change calls. A
 * decor's position in its list is written back as its sort order. _unSerializeImpl reads the
 * "layers" JSON, creates spots or entities, and then binds the entities it queued. onLoaded pauses
 * level logic, schedules initAfterLoading to build the spot graph, spot blockers, trigger-driven
 * tasks and click tweens, and can unpause on the first click outside any window. serialize writes
 * the layers back in list order, and the class also drives repeating level sounds and a shared
 * blinking selector over the worker base.
 */
using System;
using System.Collections.Generic;
using App.Events;
using App.Trees;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.spots;
using ni.serialization;
using ni.ui;
using ni.utils;
using ni.utils.calc;
using ni.utils.draw;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using UnityEngine.UI;

namespace ni.game.based
{
    using ni.algo.graph;
    public class EELevelObject : LevelObject
    {
        /// <summary>
        /// Static, so every level instance shares it. This class only ever sets it to false (on the
        /// first qualifying click in onLoaded), so a later level in the same run does not wait for
        /// a click unless other code sets it back.
        /// </summary>
        public static bool myWaitForFirstClick = true;
        public static float myCharacterRunSpeedCoeff = 1;
        public static float myCharacterJobSpeedCoeff = 1;
        public static float myWorkerRunSpeedCoeff = 1;
        public static float myWorkerJobSpeedCoeff = 1;

        /// <summary>
        /// getSpotTypeNames hands out this same list instance, so any change a caller makes is seen
        /// by every other caller.
        /// </summary>
        private static readonly List<ni.utils.str.Str> spotTypeNamesList = new List<ni.utils.str.Str> { Str.create("spot_blue"), Str.create("spot_yellow"), Str.create("spot_green") };
        /// <summary>
        /// Creates one empty list per configured layer. The array length is fixed when the field
        /// initialisers run, so every layer index passed to the accessors and mutators below must
        /// be in [0, GetLayersNumber()).
        /// </summary>
        private static List<GameEntity>[] initialiseLayers()
        {
            var result = new List<GameEntity>[Configuration.GetLayersNumber()];
            for (int i = 0; i < Configuration.GetLayersNumber(); i++)
            {
                result[i] = new List<GameEntity>();
            }
            return result;
        }

        /// <summary>
        /// All entities on each layer. Order within a list is the order serialize writes them and
        /// the order moveEntityUp/DownOnLayer swap.
        /// </summary>
        private readonly List<GameEntity>[] myGameObjects = initialiseLayers();
        /// <summary>
        /// The decor subset of each layer. A decor's index here, not in myGameObjects, becomes its
        /// TransformComponent sort order through refreshDecorIndexes.
        /// </summary>
        private readonly List<GameEntity>[] myDecors = initialiseLayers();
        private readonly Graph<SpotNode> myGraph = new Graph<SpotNode>();
        /// <summary>
        /// Parent object for the debug edge lines. buildGraph destroys and recreates it on every
        /// call.
        /// </summary>
        private BaseObject myTechnicalObject;
        /// <summary>
        /// Static and created lazily in addSpecialSelector. It is parked and hidden by
        /// removeSpecialSelector and not destroyed there, so later calls reuse it.
        /// </summary>
        private static MeshAnimator mySpecialSelector;
        public EntityHandle myWorkerBase;
        /// <summary>
        /// Filled from "levelTask.*" triggers in initAfterLoading. sortTasks can reorder it.
        /// </summary>
        private readonly List<Task> myTasks = new List<Task>();

        /// <summary>
        /// Set by startTasksListening and cleared by stopTasksListening, so null means no trigger
        /// subscription is active.
        /// </summary>
        private IListenerHolder myTriggerEventListenerHolder;

        public Graph<SpotNode> getSpotGraph()
        {
            return myGraph;
        }

        /// <summary>
        /// Clears the graph and refills it from SpotManager, then replaces the technical layer.
        /// When paused, it draws one line for each node-to-child link whose two spot objects are
        /// both active. Each line is shifted by -1 on z and parented to the technical layer, so
        /// destroying that layer removes every line. An empty technical layer is still created when
        /// not paused, so the next call always has an object to destroy.
        /// </summary>
        public void buildGraph()
        {
            myGraph.clear();
            SpotManager.buildGraph(myGraph);
            if (myTechnicalObject != null)
            {
                myTechnicalObject.destroy();
            }
            if (Game2.IsPaused())
            {
                myTechnicalObject = BaseObject.createObject<BaseObject>(null, true);
                myTechnicalObject.name = "Technical Layer";
                for (int i = 0; i < myGraph.getNodesCount(); i++)
                {
                    Node<SpotNode> node = myGraph.getNode(i);
                    TransformComponent entityControl1 = node.getValue().myEntity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
                    if (entityControl1.Target()._sys_gameObject.activeSelf)
                    {
                        var nodeChildren = node.getChildren();
                        for (int j = 0; j < nodeChildren.Count; j++)
                        {
                            TransformComponent entityControl2 = nodeChildren[j].getValue().myEntity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
                            if (entityControl2.Target()._sys_gameObject.activeSelf)
                            {
                                DrawUtils.createLine(entityControl1.Target()._sys_transform.position + new Vector3(0, 0, -1f), entityControl2.Target()._sys_transform.position + new Vector3(0, 0, -1f), 0.025f, 0.025f).transform.SetParent(myTechnicalObject.transform);
                            }
                        }
                    }
                }
            }
            else
            {
                myTechnicalObject = BaseObject.createObject<BaseObject>(null, true);
                myTechnicalObject.name = "Technical Layer";
            }
        }

        /// <summary>
        /// Static queue shared by all instances. createEntity pushes non-decor entities onto it
        /// when not paused, and _unSerializeImpl binds and clears it after a load.
        /// </summary>
        protected static readonly IndexedList<GameEntity> myEntitiesForBinding = new IndexedList<GameEntity>(1024);

        public List<GameEntity> getEntities(int layer)
        {
            return myGameObjects[layer];
        }
        public List<GameEntity> getDecors(int layer)
        {
            return myDecors[layer];
        }

        /// <summary>
        /// Writes each decor's list position as its sort order. For example, a list [A, B, C] gives
        /// A 0, B 1 and C 2. Callers run this after any reorder so the sort orders match the list
        /// again.
        /// </summary>
        private void refreshDecorIndexes(int layer)
        {
            var decors = myDecors[layer];
            for (int i = 0; i < decors.Count; i++)
            {
                decors[i].query<TransformComponent>(TransformComponent.TransformComponentTypeId).SortOrder(i);
            }
        }

        /// <summary>
        /// Re-syncs decor membership after an entity's decor flag has changed. Layer -1 means the
        /// entity is on no layer, so nothing is done. A newly flagged entity is appended to the
        /// decor list, which gives it the highest sort order on that layer.
        /// </summary>
        public void changeIsDecorFlag(GameEntity entity)
        {
            var entityControl = entity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
            var entityAttributes = entity.query<LayerComponent>(LayerComponent.LayerTypeId);
            var isDecorAttribute = entity.query<NameComponent>(NameComponent.TypeId);
            var layer = entityAttributes.GetLayerNumber();
            if (layer == -1)
            {
                return;
            }
            if(isDecorAttribute.IsDecor())
            {
                myDecors[layer].Add(entity);
                refreshDecorIndexes(layer);
            } else
            {
                myDecors[layer].Remove(entity);
            }
            
        }

        /// <summary>
        /// Appends the entity to the end of the layer's list and attaches its transform target to
        /// GridgroundLayer at its current position. If the LayerComponent query by type id returns
        /// null, it queries again with the key from Game2.Tweener and sets the owner. It then
        /// stores the layer number. A decor is also appended to the decor list and that layer's
        /// sort orders are refreshed. It is used by onEntityLoaded during loading and by
        /// changeEntityLayer.
        /// </summary>
        public void addEntity(int layer, EntityHandle entity)
        {
            myGameObjects[layer].Add((GameEntity)entity);
            var entityControl = entity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
            GridgroundLayer.addChild(entityControl.Target(), entityControl.GetPosition(), false);
            var entityAttributes = entity.query<LayerComponent>(LayerComponent.LayerTypeId);
            if (entityAttributes == null)
            {
                entityAttributes = entity.query<LayerComponent>(Game2.Tweener.GetKey<LayerComponent>());
                entityAttributes.owner = entityControl.Target();
            }
            entityAttributes.SetLayerNumber(layer);

            if (entity.query<NameComponent>(NameComponent.TypeId).IsDecor())
            {
                myDecors[layer].Add((GameEntity)entity);
                refreshDecorIndexes(layer);
            }
        }

        /// <summary>
        /// The layer is read from the entity's LayerComponent, so that component must still hold
        /// the entity's current layer when this runs. The entity is also removed from SpotManager.
        /// </summary>
        public void removeEntity(EntityHandle entity)
        {
            var entityAttributes = entity.query<LayerComponent>(LayerComponent.LayerTypeId);
            int layer = entityAttributes.GetLayerNumber();
            myGameObjects[layer].Remove((GameEntity)entity);
            SpotManager.removeSpot(entity);

            if (entity.query<NameComponent>(NameComponent.TypeId).IsDecor())
            {
                myDecors[layer].Remove((GameEntity)entity);
            }
        }

        /// <summary>
        /// Reads the old layer before addEntity runs, because addEntity overwrites the stored layer
        /// number. After the removal the entity is appended at the end of the new layer's lists and
        /// re-attached to GridgroundLayer.
        /// </summary>
        public void changeEntityLayer(int layer, EntityHandle entity)
        {
            var entityAttributes = entity.query<LayerComponent>(LayerComponent.LayerTypeId);
            int oldLayer = entityAttributes.GetLayerNumber();
            myGameObjects[oldLayer].Remove((GameEntity)entity);

            if (entity.query<NameComponent>(NameComponent.TypeId).IsDecor())
            {
                myDecors[oldLayer].Remove((GameEntity)entity);
            }

            addEntity(layer, entity);
        }

        /// <summary>
        /// Swaps the entity with its next neighbour. For example, [A, B, C] with A moved up gives
        /// [B, A, C]. The decor list is a subset, so the decor swap uses the entity's neighbour in
        /// that list, which can be a different entity. The early return for the last entity in
        /// myGameObjects also skips the decor step.
        /// </summary>
        public void moveEntityUpOnLayer(EntityHandle entity)
        {
            var entityAttributes = entity.query<LayerComponent>(LayerComponent.LayerTypeId);
            int layer = entityAttributes.GetLayerNumber();
            List<GameEntity> list = myGameObjects[layer];
            int indexOf = list.IndexOf((GameEntity)entity);
            if (indexOf == list.Count - 1)
            {
                return;
            }
            GameEntity value = list[indexOf + 1];
            list[indexOf + 1] = (GameEntity)entity;
            list[indexOf] = value;


            if (entity.query<NameComponent>(NameComponent.TypeId).IsDecor())
            {
                list = myDecors[layer];
                indexOf = list.IndexOf((GameEntity)entity);
                if (indexOf == list.Count - 1)
                {
                    return;
                }
                value = list[indexOf + 1];
                list[indexOf + 1] = (GameEntity)entity;
                list[indexOf] = value;
                refreshDecorIndexes(layer);
            }
        }

        /// <summary>
        /// Mirror of moveEntityUpOnLayer: swaps toward index 0, and returns early when the entity
        /// is already first in either list.
        /// </summary>
        public void moveEntityDownOnLayer(EntityHandle entity)
        {
            var entityAttributes = entity.query<LayerComponent>(LayerComponent.LayerTypeId);
            int layer = entityAttributes.GetLayerNumber();
            List<GameEntity> list = myGameObjects[layer];
            int indexOf = list.IndexOf((GameEntity)entity);
            if (indexOf == 0)
            {
                return;
            }
            GameEntity value = list[indexOf - 1];
            list[indexOf - 1] = (GameEntity)entity;
            list[indexOf] = value;

            if (entity.query<NameComponent>(NameComponent.TypeId).IsDecor())
            {
                list = myDecors[layer];
                indexOf = list.IndexOf((GameEntity)entity);
                if (indexOf == 0)
                {
                    return;
                }
                value = list[indexOf - 1];
                list[indexOf - 1] = (GameEntity)entity;
                list[indexOf] = value;
                refreshDecorIndexes(layer);
            }
        }

        /// <summary>
        /// Consumes the caller's list: it is sorted with DepthSorter and emptied from the back.
        /// Non-decor entries are simply dropped. Each decor entity is moved to index 0 of its
        /// layer's decor list. Because entities are taken last-first, the sorted order is kept at
        /// the front: a sorted list [X, Y] inserts Y and then X, which gives [X, Y, ...]. Sort
        /// orders are refreshed after each move.
        /// </summary>
        public void moveEntityBottomOnLayer(List<GameEntity> entities)
        {
            entities.Sort(TransformComponent.DepthSorter);

            while (entities.Count > 0)
            {
                GameEntity entity = entities[entities.Count - 1];
                var entityControl = entity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
                var isDecorAttribute = entity.query<NameComponent>(NameComponent.TypeId);
                var entityAttributes = entity.query<LayerComponent>(LayerComponent.LayerTypeId);
                if (!isDecorAttribute.IsDecor())
                {
                    entities.RemoveAt(entities.Count - 1);
                    continue;
                }
                int layer = entityAttributes.GetLayerNumber();
                List<GameEntity> list = myDecors[layer];
                var indexOf = entities.IndexOf(entity);
                if (indexOf != -1)
                {
                    list.Remove(entity);
                    list.Insert(0, entity);
                    entities.RemoveAt(indexOf);
                }
                refreshDecorIndexes(layer);
            }
        }

        /// <summary>
        /// Consumes the caller's list from the front after sorting with DepthSorter. Each decor
        /// entity is moved to the end of its layer's decor list, so a sorted list [X, Y] ends as
        /// [..., X, Y]. Non-decor entries are dropped.
        /// </summary>
        public void moveEntityTopOnLayer(List<GameEntity> entities)
        {
            entities.Sort(TransformComponent.DepthSorter);

            while (entities.Count > 0)
            {
                GameEntity entity = entities[0];
                var entityControl = entity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
                var isDecorAttribute = entity.query<NameComponent>(NameComponent.TypeId);
                var entityAttributes = entity.query<LayerComponent>(LayerComponent.LayerTypeId);

                if (!isDecorAttribute.IsDecor())
                {
                    entities.RemoveAt(0);
                    continue;
                }
                int layer = entityAttributes.GetLayerNumber();
                List<GameEntity> list = myDecors[layer];
                var indexOf = entities.IndexOf(entity);
                if (indexOf != -1)
                {
                    list.Remove(entity);
                    list.Add(entity);
                    entities.RemoveAt(indexOf);
                }
                refreshDecorIndexes(layer);
            }
        }

        /// <summary>
        /// Returns without change for equal or out-of-range layers. Every entity in both lists gets
        /// the other layer number, which also covers decors because they are in myGameObjects too.
        /// Then the list references are exchanged in both arrays. Decor lists move intact, so their
        /// sort orders keep their values. Positions and GridgroundLayer parents are not touched.
        /// </summary>
        public void swapLayers(int layer, int anotherLayer)
        {
            if (layer == anotherLayer || layer < 0 || anotherLayer < 0 || layer >= myGameObjects.Length || anotherLayer >= myGameObjects.Length)
            {
                return;
            }
            var list = myGameObjects[layer];
            for (int i = 0; i < list.Count; i++)
            {
                list[i].query<LayerComponent>(LayerComponent.LayerTypeId).SetLayerNumber(anotherLayer);
            }
            var list2 = myGameObjects[anotherLayer];
            for (int i = 0; i < list2.Count; i++)
            {
                list2[i].query<LayerComponent>(LayerComponent.LayerTypeId).SetLayerNumber(layer);
            }

            myGameObjects[layer] = list2;
            myGameObjects[anotherLayer] = list;

            list = myDecors[layer];
            list2 = myDecors[anotherLayer];

            myDecors[layer] = list2;
            myDecors[anotherLayer] = list;
        }

        /// <summary>
        /// Listener that initAfterLoading registers for entities with a NameComponent. Additions
        /// are ignored. On removal it unregisters the entity's name key, if one is set, and removes
        /// the entity from all labels.
        /// </summary>
        private class NamedObjects : ISpotListener
        {
            public void entityAdded(EntityHandle entity)
            {
            }

            public void entityRemoved(EntityHandle entity)
            {
                var entityNamedObject = entity.query<NameComponent>(NameComponent.TypeId);
                if (!Str.isNullOrEmpty(entityNamedObject.NameKey()))
                {
                    NameComponent.UnregisterEntity(entityNamedObject.NameKey(), (GameEntity)entity.getEntity());
                }

                LabelComponent.RemoveFromLabels((GameEntity)entity.getEntity());
            }

        }

        /// <summary>
        /// Runs from the zero-delay UpdateLoop task scheduled in onLoaded, after _unSerializeImpl
        /// has created the spots and entities. Steps in order: rebuild the spot graph, register the
        /// name listener, block spots for spot-blocker entities, update up positions, rebuild tasks
        /// and weather listeners from triggers, subscribe the click tween handler, and give each
        /// animated entity one update call.
        /// </summary>
        private void initAfterLoading()
        {
            buildGraph();
            var entities = Game2.Tweener.GetEntities(Game2.Tweener.AnyOf(new Type[] { typeof(FeatureCallbackRegistry) }).Build());
            Game2.Tweener.AddListener(Game2.Tweener.AllOf(new Type[] { typeof(NameComponent) }).Build(), new NamedObjects());

            for (int i = 0; i < entities.count(); i++)
            {
                GameEntity entityLink = (GameEntity)entities.get(i).getEntity();
                FeatureCallbackRegistry blocker = entityLink.query<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
                // Only entities whose descriptor is present and reports isSpotBlocker mark spots
                // as blocked.
                if (blocker.descriptor != null && blocker.descriptor.isSpotBlocker())
                {
                    blockSpotsForEntity(entityLink);
                }
            }

            updateUpPositions();

            // Cleared first so that running this again does not duplicate tasks.
            myTasks.Clear();
            var triggers = getTriggers();
            if (triggers != null)
            {
                for (int i = 0; i < triggers.Count; i++)
                {
                    // Expects actions of the form "prefix.name". For example, "levelTask.a"
                    // creates a Task initialised with "a", and "weather.stop" adds a listener.
                    // Actions with one part or with more than two parts are ignored.
                    string[] action = triggers[i].getAction().Split('.');
                    if (action.Length == 2)
                    {
                        if (action[0] == "levelTask")
                        {
                            Task task = new Task();
                            task.init(action[1], triggers[i]);
                            myTasks.Add(task);
                        }
                        else if (action[0] == "weather")
                        {
                            // Copied to a local because a C# for-loop variable is shared across
                            // iterations. Without the copy, the delegates would read triggers[i]
                            // with the final value of i.
                            Trigger trigger = triggers[i];
                            if (action[1] == "stop")
                            {
                                // Fires only when a TriggerEvent carries exactly this trigger's
                                // action string and that event's condition check passes.
                                listenEvents<TriggerEvent>(delegate (TriggerEvent evt)
                                {
                                    if (evt.TRIGGER_ACTION == trigger.getAction() && evt.TRIGGER_CONDITION.check())
                                    {
                                        stopWeather();
                                    }
                                });
                            }
                            else if (action[1] == "stopLightning")
                            {
                                listenEvents<TriggerEvent>(delegate (TriggerEvent evt)
                                {
                                    if (evt.TRIGGER_ACTION == trigger.getAction() && evt.TRIGGER_CONDITION.check())
                                    {
                                        stopLightning();
                                    }
                                });
                            }
                        }
                    }
                }
            }

            // The click response is deferred to LateUpdateLoop with zero delay. The entity's
            // "click" tween is reused when it exists. Otherwise a new entity tween is created and
            // stored under that name, so later clicks reuse it. The tween is restarted and handed
            // to the global TweenManager. Entities without a Behaviours.TweenManager component are
            // ignored.
            listenEvents<EntityClickEvent>(delegate (EntityClickEvent evt)
            {
                Game2.LateUpdateLoop.AddTask(0, new VoidCallback(delegate
                {
                    Behaviours.TweenManager entityActions = evt.myEntity.query<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
                    if (entityActions != null)
                    {
                        ITween actionTimeline = entityActions.FindTween(SystemStrings.str_click);
                        if (actionTimeline != null)
                        {
                            actionTimeline.Start(false);
                        }
                        else
                        {
                            actionTimeline = Tweens.CreateEntityTween((EntityHandle)evt.myEntity, true);
                            entityActions.AddTween(SystemStrings.str_click, actionTimeline);
                        }

                        actionTimeline.Restart();
                        Application.TweenManager.AddTween(actionTimeline);
                    }
                }), "EntityClickEvent", false, 0);
            });

            // Each entity with an AnimationComponent gets one update(0, 1) call at the end of
            // initialisation.
            var animated = Game2.Tweener.GetEntities(Game2.Tweener.AnyOf(new Type[] { typeof(AnimationComponent) }).Build());
            for (int i = 0; i < animated.count(); i++)
            {
                animated.get(i).query<AnimationComponent>(AnimationComponent.TypeId).update(0, 1);
            }
        }

        /// <summary>
        /// Collects the entity's dots tagged as blockers and blocks the spot nearest to each dot's
        /// world position. Spots this entity already blocks are skipped and not listed. With no
        /// blocker dots, the single spot nearest to the entity's dot position is used and always
        /// listed. Positions with no nearest spot are skipped. The resulting list replaces the
        /// str_blockedSpot variable in the entity's WorkStateComponent, even when it is empty.
        /// </summary>
        public void blockSpotsForEntity(GameEntity entity)
        {
            var dotManager = entity.query<DotManager>(DotManager.TypeId);
            var foundMounts = new IndexedList<Dot>(8);
            var blockedSpots = new IndexedList<SpotNode>(8);
            dotManager.CollectByData(SystemStrings.str_blocker, foundMounts);
            if (foundMounts.count() > 0)
            {
                for (int i = 0; i < foundMounts.count(); i++)
                {
                    ni.game.spots.SpotNode spot = SpotManager.findNearestSpot(DotManager.ComputeWorldPosition((EntityHandle)entity, foundMounts.get(i), null, false));
                    if (spot != null && !spot.getBlockers().Contains(entity))
                    {
                        blockedSpots.push(spot);
                        if (!spot.getBlockers().Contains(entity))
                        {
                            spot.addBlocker(entity);
                        }
                    }
                }
            }
            else
            {
                ni.game.spots.SpotNode spot = SpotManager.findNearestSpot(DotManager.GetDotPosition((EntityHandle)entity, null));
                if (spot != null)
                {
                    blockedSpots.push(spot);
                    if (!spot.getBlockers().Contains(entity))
                    {
                        spot.addBlocker(entity);
                    }
                }
            }

            var workState = entity.query<WorkStateComponent>(WorkStateComponent.TypeId);
            workState.Vars.set(SystemStrings.str_blockedSpot, blockedSpots);
        }

        /// <summary>
        /// Base loading runs first. The click listener is subscribed before level logic is paused,
        /// and initAfterLoading is only scheduled here, so it runs on a later UpdateLoop tick and
        /// not inside this call.
        /// </summary>
        public override void onLoaded()
        {
            base.onLoaded();
            // Declared and set to null before the assignment so the delegate can refer to its own
            // holder and unsubscribe itself.
            IListenerHolder mouseClickEventHolder = null;
            mouseClickEventHolder = listenEvents<MouseClickEvent>(delegate
            {
                if (!Game2.Windows.isWindowAccessibleForEvents(this))
                {
                    return;
                }
                // Clicks on objects that belong to any window are ignored. The loop walks parent
                // windows up to the outermost one, and parentParentWindow stays null only when the
                // hit object has no parent window. Clicks on empty space or on objects outside
                // windows go on to the unpause check.
                var top = Game2.Windows.getTopCollision();
                var collider = top.collider;
                if (collider != null)
                {
                    var baseObject = Game2.Windows.getRegisteredCollider(collider);
                    if (baseObject != null)
                    {
                        var parentWindow = baseObject.getParentWindow();
                        UIWindowBaseObject parentParentWindow = null;
                        while (parentWindow != null)
                        {
                            parentParentWindow = parentWindow;
                            parentWindow = parentWindow.getParentWindow();
                        }
                        if (parentParentWindow != null)
                        {
                            return;
                        }
                    }
                }

                // If isPauseListenerAlive is false, the listener stays subscribed and the flag
                // stays true, so a later click can still unpause. On success, level logic is
                // unpaused through an UpdateLoop task with a delay of 100.
                if (myWaitForFirstClick && isPauseListenerAlive())
                {
                    mouseClickEventHolder.unlisten();
                    myWaitForFirstClick = false;
                    Game2.UpdateLoop.AddTask(100, new VoidCallback(delegate
                    {
                        GameTime.SetPausedByLevelLogic(false);
                    }), "unpause", false, 0);
                }
            });
            // Level logic stays paused from here until the first qualifying click.
            GameTime.SetPausedByLevelLogic(true);
            Game2.UpdateLoop.AddTask(0, new VoidCallback(delegate
            {
                initAfterLoading();
            }), "initAfterLoading", false, 0);
            // The LayerChangedEvent sync is only subscribed when not paused. In the paused state
            // these events do not update the lists.
            if (!Game2.IsPaused())
            {
                // Layer -1 stands for "no layer" on either side of the change. The entity is
                // appended to the new layer's lists, and for a decor the sort orders on both the
                // old and the new layer are refreshed.
                listenEvents<LayerChangedEvent>(delegate (LayerChangedEvent evt)
                {
                    GameEntity entity = evt.Entity.getEntity();
                    if (evt.PreviousLayer != -1)
                    {
                        myGameObjects[evt.PreviousLayer].Remove(entity);
                    }
                    if (evt.NewLayer != -1)
                    {
                        myGameObjects[evt.NewLayer].Add(entity);
                    }
                    if (entity.query<NameComponent>(NameComponent.TypeId).IsDecor())
                    {
                        if (evt.PreviousLayer != -1)
                        {
                            myDecors[evt.PreviousLayer].Remove(entity);
                        }
                        if (evt.NewLayer != -1)
                        {
                            myDecors[evt.NewLayer].Add(entity);
                        }
                        if (evt.PreviousLayer != -1)
                        {
                            refreshDecorIndexes(evt.PreviousLayer);
                        }
                        if (evt.NewLayer != -1)
                        {
                            refreshDecorIndexes(evt.NewLayer);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// For each entity that has both MeshAnimatorComponent and NameComponent and has a
        /// transform target, passes its layer and Y position to updateUpPartsPosition. Entities
        /// missing a LayerComponent are skipped.
        /// </summary>
        private void updateUpPositions()
        {
            var entities = Game2.Tweener.GetEntities(Game2.Tweener.AllOf(new Type[] { typeof(MeshAnimatorComponent), typeof(NameComponent) }).Build());
            for (int i = 0; i < entities.count(); i++)
            {
                GameEntity entity = (GameEntity)entities.get(i).getEntity();
                var entityControl = entity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
                if (entityControl != null && entityControl.Target() != null)
                {
                    var entityAttributes = entity.query<LayerComponent>(LayerComponent.LayerTypeId);
                    if (entityAttributes != null)
                    {
                        entityControl.Target().updateUpPartsPosition(entityAttributes.GetLayerNumber(), entityControl.PosY);
                    }
                }
            }
        }

        /// <summary>
        /// For each configured repeating sound, counts the entities with its role, or failing that
        /// with its label. If neither is configured it logs and skips. A count of 0 also skips the
        /// sound. A positive targetValue replaces the count as the threshold. A job that plays the
        /// sound is scheduled with a delay from NIMathUtils.randomNormal. It is removed once the
        /// level variable reaches the threshold. For example, with 3 labelled entities and
        /// targetValue 0, the job is removed when the variable's int value reaches 3; with
        /// targetValue 5 it is removed at 5.
        /// </summary>
        protected void addRepeatingSounds()
        {
            var repeatingSounds = Game2.GetBootManager().getGameDataModel().getRepeatingLevelSounds();
            for (int i = 0; i < repeatingSounds.Count; i++)
            {
                var levelSound = repeatingSounds[i];
                List<GameEntity> soundEntities;
                int targetValueForVariable;
                if (!Str.isNullOrEmpty(levelSound.myObjectRole))
                {
                    soundEntities = Game2.Descriptors.getEntitiesWithRole(levelSound.myObjectRole);
                    targetValueForVariable = soundEntities.Count;
                }
                else if (!Str.isNullOrEmpty(levelSound.myGridgroundLabel))
                {
                    soundEntities = LabelComponent.GetEntitiesForLabel(levelSound.myGridgroundLabel);
                    targetValueForVariable = soundEntities.Count;
                }
                else
                {
                    var trace = Game2.GetWindowLogger(LogCategories.Debug);
                    if (trace != null)
                    {
                        trace.Log("red", "Не указана role или label для звука");
                    }
                    continue;
                }
                if (targetValueForVariable == 0)
                {
                    continue;
                }
                if (levelSound.targetValue > 0)
                {
                    targetValueForVariable = levelSound.targetValue;
                }
                if (targetValueForVariable <= 0)
                {
                    continue;
                }
                Job soundJob = Game2.LateUpdateLoop.AddTask(NIMathUtils.randomNormal(levelSound.repeatingTimeSigma, levelSound.repeatingTimeMaxDelta), new VoidCallback(delegate
                {
                    Game2.GameRegistry.playSoundFromAudioSet(levelSound.myAudioPath.String, false, 0);
                }), "soundOnLvl", true, 0);
                CalcVarBase variable = Game2.MainLogic.getVariable(levelSound.levelNumberVar);
                ulong valueListener = variable.addValueListener(delegate (CalcVarBase calcVar, float oldValue, float newValue)
                {
                    if (TypeConvert.asInt(newValue) >= targetValueForVariable)
                    {
                        Game2.LateUpdateLoop.RemoveTask(soundJob);
                    }
                });
                // The value listener is only removed when this level object is destroyed, not when
                // the job stops.
                addDestroyHandler(new HookHandler(delegate
                {
                    variable.removeValueListener(valueListener);
                }));
            }
        }

        /// <summary>
        /// Hook for subclasses called for each entity loaded from JSON. The default puts the entity
        /// on its layer.
        /// </summary>
        protected virtual void onEntityLoaded(int layer, GameEntity entity)
        {
            addEntity(layer, entity);
        }

        /// <summary>
        /// Base data is read first. SpotManager is then cleared so spots from an earlier load do
        /// not remain. Layer i of the JSON maps to list index i, so the file must not hold more
        /// layers than GetLayersNumber().
        /// </summary>
        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            base._unSerializeImpl(serializer, callOnCreate);
            SpotManager.clear();
            var decorIndex = 0;
            JsonSerializer.Array layersArray = serializer.getArray("layers");
            if (layersArray != null)
            {
                for (int i = 0; i < layersArray.size(); i++)
                {
                    var objects = layersArray.getItem(i).getArray("objects");
                    for (int j = 0; j < objects.size(); j++)
                    {
                        var objSerializer = objects.getItem(j);
                        GameEntity entity;

                        bool isPaused = Game2.IsPaused();
                        Str entityType = objSerializer.getStr("type");
                        // When not paused, spot records become SpotManager spots only and get no
                        // entity in the layer lists. When paused, they go through createEntity
                        // like other objects.
                        if (!isPaused && entityType == SystemStrings.str_spot)
                        {
                            float x = objSerializer.getFloat("x", 0);
                            float y = objSerializer.getFloat("y", 0);
                            SpotManager.createSpot(objSerializer.getInt("t", 0), x, y, i, 0.24f);
                        }
                        else
                        {
                            entity = createEntity(objSerializer, i);
                            // createEntity returns null for unrecognised types, and those records
                            // are skipped.
                            if (entity == null)
                                continue;
                            
                            if (entity.query<NameComponent>(NameComponent.TypeId).IsDecor())
                            {
                                // Each decor gets its own depth: PosZ = -PixelsPerUnit * (i + 1) -
                                // decorIndex * 0.0001. decorIndex counts across all layers and is
                                // not reset per layer. For example, the first and second decors on
                                // layer 0 get -PixelsPerUnit and -PixelsPerUnit - 0.0001.
                                entity.query<TransformComponent>(TransformComponent.TransformComponentTypeId).PosZ = -TransformComponent.PixelsPerUnit * (i + 1) - decorIndex * 0.0001f;
                                decorIndex++;
                            }

                            onEntityLoaded(i, entity);
                        }
                    }
                }
            }

            // Binding runs only after every layer has been created. The static queue is then
            // cleared so the next load starts empty.
            for (int i = 0; i < myEntitiesForBinding.count(); i++)
            {
                Game2.Descriptors.bindEntity(myEntitiesForBinding.get(i), null, false);
            }
            myEntitiesForBinding.clearList();

            // Trigger task listening is stopped when this level object is destroyed.
            addDestroyHandler(new HookHandler(delegate
            {
                stopTasksListening();
            }));
        }

        /// <summary>
        /// There is no range check, so index must be in [0, getTasksCount()).
        /// </summary>
        public Task getTask(int index)
        {
            return myTasks[index];
        }

        public int getTaskIndex(Task task)
        {
            return myTasks.IndexOf(task);
        }

        public int getTasksCount()
        {
            return myTasks.Count;
        }

        /// <summary>
        /// Makes a single pass per call, swapping a complete task with an incomplete one just after
        /// it. A complete task can keep moving right within the pass: [C, I, I] becomes [I, I, C].
        /// Two complete tasks in front are only partly moved: [C, C, I] becomes [C, I, C] after one
        /// call, so repeated calls may be needed.
        /// </summary>
        public void sortTasks()
        {
            if (myTasks.Count > 1)
            {
                for (int i = 0; i < myTasks.Count - 1; i++)
                {
                    Task task = myTasks[i];
                    if (task.isComplete() && !myTasks[i + 1].isComplete())
                    {
                        myTasks[i] = myTasks[i + 1];
                        myTasks[i + 1] = task;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces myTriggerEventListenerHolder with the new subscription.
        /// </summary>
        public void startTasksListening()
        {
            myTriggerEventListenerHolder = listenEvents<TriggerEvent>(OnTriggerEvent);
        }

        /// <summary>
        /// Nulls the holder after unlistening, so repeated calls and the destroy handler are no-ops
        /// once stopped.
        /// </summary>
        public void stopTasksListening()
        {
            if (myTriggerEventListenerHolder != null)
            {
                myTriggerEventListenerHolder.unlisten();
                myTriggerEventListenerHolder = null;
            }
        }

        /// <summary>
        /// Reacts only to two-part actions with the prefix "levelTask", and only when tasks exist.
        /// </summary>
        private void OnTriggerEvent(TriggerEvent evt)
        {
            string[] action = evt.TRIGGER_ACTION.Split('.');
            if (action.Length == 2 && action[0] == "levelTask" && myTasks.Count > 0)
            {
                for (int i = 0; i < myTasks.Count; i++)
                {
                    Task task = myTasks[i];
                    if (!task.isComplete())
                        break;
                }
            }
        }

        /// <summary>
        /// Base data is written first, then one "objects" array per configured layer, including
        /// empty ones. The array index then matches the layer index that _unSerializeImpl reads.
        /// Each entity's layer number is reset to the index of the list it sits in before it is
        /// serialised, so the saved layer always matches its list.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            JsonSerializer.Array layersArray = serializer.addArray("layers", null);
            for (int i = 0; i < myGameObjects.Length; i++)
            {
                JsonSerializer item = layersArray.addItem();
                List<GameEntity> gameObjects = myGameObjects[i];
                var serializerObjects = item.addArray("objects", null);

                for (int j = 0; j < gameObjects.Count; j++)
                {
                    var serializerObject = serializerObjects.addItem();
                    GameEntity entity = gameObjects[j];
                    entity.query<LayerComponent>(LayerComponent.LayerTypeId).SetLayerNumber(i);
                    EntityUtils.serialize(entity, serializerObject);
                }
            }
        }

        /// <summary>
        /// Registers for updates before the base onCreated runs.
        /// </summary>
        protected override void onCreated()
        {
            registerForUpdates();
            base.onCreated();
        }


        /// <summary>
        /// Maps an extra-level number to its position among the extra levels, and returns every
        /// other number unchanged. For example, with 30 levels and 5 extra levels: 32 gives 2, 30
        /// gives 30, and 36 gives 36.
        /// </summary>
        public static int getLevelTitle(int levelNum)
        {
            if (levelNum > Configuration.GetLevelsNumber() && levelNum <= Configuration.GetLevelsNumber() + Configuration.GetExtraLevelsNumber())
            {
                levelNum -= Configuration.GetLevelsNumber();
                return levelNum;
            }
            return levelNum;
        }

        public static List<Str> getSpotTypeNames()
        {
            return spotTypeNamesList;
        }

        /// <summary>
        /// Builds an entity around an animator created from the named resource. Without a
        /// serializer the defaults are camera 6, layer -1, fps 0 (current sequence fps kept), alpha
        /// with collider on, enabled at runtime, animation running and no tiling. With a
        /// serializer, a missing "camera" gives 0 instead of 6 and missing tiling scales give 1. A
        /// requested sequence that fails validation falls back to the default sequence, and a null
        /// or empty name uses the default directly.
        /// </summary>
        public static GameEntity createEntityForAnimator(Str meshAnimatorObjectName, Str sequenceName = null, JsonSerializer serializer = null, SequenceSwitchType sequenceSwitchType = SequenceSwitchType.Normal)
        {
            BaseObject animatorBaseObject = AnimatorRegistry.createFromResource(meshAnimatorObjectName, true, false, false);
            var entity = EntityUtils.createEntityWithCommonComponents(animatorBaseObject.getEntity());

            var entityName = Str.Empty;
            int cameraIndex = 6;
            int currentSequenceFps = 0;
            int layerIndex = -1;
            var useAlphaWithCollider = true;
            var enableEntityAtRuntime = true;
            var stopAnimationAtFirstFrame = false;
            var useTiling = false;
            float tilingScaleX = 0f;
            float tilingScaleY = 0f;

            if (serializer != null)
            {
                entityName = serializer.getStr("name.locale");
                layerIndex = serializer.getInt("layerNumber", -1);
                currentSequenceFps = serializer.getInt("fps", 0);
                cameraIndex = serializer.getInt("camera", 0);
                useAlphaWithCollider = serializer.getBool("useAlphaWithCollider", true);
                enableEntityAtRuntime = serializer.getBool("enableAtRuntime", true);
                stopAnimationAtFirstFrame = serializer.getBool("stopAnimation", false);
                useTiling = serializer.getBool("useTiling", false);
                tilingScaleX = serializer.getFloat("tilingScaleX", 1f);
                tilingScaleY = serializer.getFloat("tilingScaleY", 1f);
            }

            TransformComponent entityControl = entity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
            entityControl.Target(animatorBaseObject);

            entityControl.IsEnabled = true;
            entity.query<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId).IsAttached = true;

            NameComponent nameComponent = entity.query<NameComponent>(NameComponent.TypeId);
            nameComponent.TypeName(meshAnimatorObjectName);
            nameComponent.Locale(entityName);

            LayerComponent attributes = entity.query<LayerComponent>(LayerComponent.LayerTypeId);
            attributes.owner = animatorBaseObject;
            attributes.SetLayerNumber(layerIndex);

            // Resets the dots and removes those whose data equals the entity's type name.
            DotManager mountPoints = entity.query<DotManager>(Game2.Tweener.GetKey<DotManager>());
            mountPoints.Reset();
            mountPoints.RemoveAllByData(nameComponent.TypeName());
            entity.query<FlagComponent>(FlagComponent.FlagTypeId).IsFlagged = true;

            animatorBaseObject._sys_transform.position = new Vector3(0, 0, 0.001f);

            MeshAnimatorComponent meshAnimatorControl = entity.query<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            if (meshAnimatorControl != null)
            {
                if (!Str.isNullOrEmpty(sequenceName))
                {
                    try
                    {
                        meshAnimatorControl.MeshAnimator().setSequence(sequenceName, sequenceSwitchType);
                    }
                    catch (ValidationException)
                    {
                        meshAnimatorControl.MeshAnimator().setSequence(meshAnimatorControl.MeshAnimator().getDefaultSequence(), sequenceSwitchType);
                    }
                }
                else
                {
                    meshAnimatorControl.MeshAnimator().setSequence(meshAnimatorControl.MeshAnimator().getDefaultSequence(), sequenceSwitchType);
                }
                meshAnimatorControl.MeshAnimator().setCameraIndex(cameraIndex);
                if (currentSequenceFps > 0)
                {
                    meshAnimatorControl.MeshAnimator().setCurrentSequenceFPS(currentSequenceFps);
                }
            }

            if (animatorBaseObject.rendererHolder != null)
            {
                animatorBaseObject.rendererHolder.useAlphaWithCollider = useAlphaWithCollider;
            }

            var animationComponent = entity.query<AnimationComponent>(AnimationComponent.TypeId);
            if (animationComponent != null)
            {
                animationComponent.EnableAtRuntime(enableEntityAtRuntime);
                // While paused the object is always enabled. Otherwise it follows enableAtRuntime.
                // When stopAnimation is set the animation is finished instead of marked ready.
                animatorBaseObject.setEnabled(Game2.IsPaused() ? true : enableEntityAtRuntime);
                animationComponent.StopAnimation(stopAnimationAtFirstFrame);
                if (stopAnimationAtFirstFrame)
                {
                    animationComponent.Finish(null, SequenceSwitchType.Normal);
                }
                else
                {
                    animationComponent.MarkReady();
                }
            }

            // Scale and angles come from the per-name transform data and are applied before tiling
            // and hover setup.
            TransformData transformData = TransformComponent.GetOrCreateTransformData(meshAnimatorObjectName);
            float scaleX = transformData.ScaleX;
            float scaleY = transformData.ScaleY;
            entityControl.SetScaleX(scaleX);
            entityControl.SetScaleY(scaleY);
            entityControl.SetAngle(transformData.Angle);
            entityControl.SetXzAngle(transformData.XzAngle);
            entityControl.ApplyTransform();

            if (useTiling)
            {
                animatorBaseObject.rendererHolder.tiling(tilingScaleX, tilingScaleY);
                animatorBaseObject.rendererHolder.updateShader();
            }

            // Hover enter and leave write this entity into the static EntityContext selection
            // fields.
            animatorBaseObject.addOnHoverEnterDelegate(delegate {
                EntityContext.ourSelectedEntity = entity;
            });

            animatorBaseObject.addOnHoverLeaveDelegate(delegate {
                EntityContext.ourPreviouslySelectedEntity = entity;
            });

            LabelComponent.ApplyScaleFromSelector(entity);
            return entity;
        }

        /// <summary>
        /// Mesh, spline and spine animator records go through createEntityForAnimator with a forced
        /// sequence switch. Spot records become SpotManager spot entities, with depth computed from
        /// the layer and Y. Any other type returns null. X and Y are written after
        /// EntityUtils.unSerialize, so the values read through getFloatRounded2 take precedence
        /// over any position set during unserialising. Non-decor records are queued for binding
        /// only when not paused.
        /// </summary>
        public static GameEntity createEntity(JsonSerializer entityJson, int layer)
        {
            var entityType = entityJson.getStr("type");
            GameEntity entity = null;
            if (entityType == SystemStrings.str_meshAnimator || entityType == SystemStrings.str_splineAnimator ||
                entityType == SystemStrings.str_spineAnimator)
            {
                entity = createEntityForAnimator(entityJson.getStr("name"), entityJson.getStr("sequenceName"), entityJson, SequenceSwitchType.Force);
                MeshAnimatorComponent meshAnimatorComponent = entity.query<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
                if (meshAnimatorComponent != null)
                {
                    meshAnimatorComponent.switchType = SequenceSwitchType.Force;
                }
            }
            else if (entityType == SystemStrings.str_spot)
            {
                float x = entityJson.getFloat("x", 0);
                float y = entityJson.getFloat("y", 0);
                entity = SpotManager.createEntityForSpot(entityJson.getInt("t", 0), x, y, layer, 0.24f);
                TransformComponent entityControl = entity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
                entityControl.PosX = x;
                entityControl.PosY = y;
                entityControl.PosZ = TransformComponent.ComputeLayerDepth(layer, y);
            }

            if (entity != null)
            {
                EntityUtils.unSerialize(entity, entityJson);
                TransformComponent entityControl = entity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
                entityControl.PosX = entityJson.getFloatRounded2("x", 0);
                entityControl.PosY = entityJson.getFloatRounded2("y", 0);
                if (!Game2.IsPaused() && !entityJson.getBool("isDecor", false))
                {
                    myEntitiesForBinding.push(entity);
                }
            }
            return entity;
        }

        public virtual bool upgradeAllBuildings()
        {
            return false;
        }

        /// <summary>
        /// Fade sequence for the selector. It is created on first use in
        /// addSpecialSelectorToWorkerBase and then reused through Restart.
        /// </summary>
        private ITween mySpecialSelectorTween;
        /// <summary>
        /// Stops the fade, parks the shared selector for reuse, marks it detached, stops its
        /// animation and hides it. It is also the completion callback of the fade sequence. A
        /// missing component is logged and skipped, not treated as an error.
        /// </summary>
        protected void removeSpecialSelector()
        {
            Application.TweenManager.RemoveTween(mySpecialSelectorTween);
            if (mySpecialSelector != null)
            {
                Game2.ParkObject(mySpecialSelector);
                ObjectReferenceComponent referenceComponent = mySpecialSelector.getEntity().query<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId);
                if (referenceComponent != null)
                {
                    referenceComponent.IsAttached = false;
                }
                else
                {
                    Game2.GetWindowLogger(LogCategories.Error)?.Log("red", "Missing UpdaterComponent for SpecialSelector");
                }
                AnimationComponent animationComponent = mySpecialSelector.getEntity().query<AnimationComponent>(AnimationComponent.TypeId);
                if (animationComponent != null)
                {
                    animationComponent.IsPlaying(false);
                }
                else
                {
                    Game2.GetWindowLogger(LogCategories.Error)?.Log("red", "Missing DeltaTimeUpdaterComponent for SpecialSelector");
                }
                mySpecialSelector.setActive(false);
            }
        }

        /// <summary>
        /// Does nothing when myWorkerBase is null. Otherwise, after a LateUpdateLoop delay of 500,
        /// it places the selector on the worker base and plays fade-in 1, hold 2, fade-out 1. When
        /// the sequence completes, removeSpecialSelector hides the selector again.
        /// </summary>
        protected void addSpecialSelectorToWorkerBase()
        {
            if (myWorkerBase != null)
            {
                Game2.LateUpdateLoop.AddTask(500, new VoidCallback(delegate
                {
                    addSpecialSelector(myWorkerBase);
                    if (mySpecialSelectorTween == null)
                    {
                        mySpecialSelectorTween = new TweenSequence(new ITween[]
                        {
                            Tweens.CreateAlphaTween((IAlphable)mySpecialSelector.rendererHolder, true, 0f, 1f, 1f, new EasingFunction(Easing3.EaseIn)),
                            new Delay(2f, 0f, null, null, true),
                            Tweens.CreateAlphaTween((IAlphable)mySpecialSelector.rendererHolder, true, 1f, 0f, 1f, new EasingFunction(Easing3.EaseOut)),
                        }, true);
                        mySpecialSelectorTween.SetOnCompleted(new TweenCallback(delegate
                        {
                            removeSpecialSelector();
                        }));
                    }

                    mySpecialSelectorTween.Restart();
                    Application.TweenManager.AddTween(mySpecialSelectorTween);
                }), "workbase blinking", false, 0);
            }
        }

        /// <summary>
        /// Removes any running fade first so it does not keep driving the repositioned selector.
        /// The selector is created once and shared through the static field. Its destroy handler
        /// refers to the tween field of the instance that created it. The selector is attached to
        /// GridgroundLayer at the target's X and Y with Z + 0.1, shown at full alpha, marked
        /// attached and set playing.
        /// </summary>
        private void addSpecialSelector(EntityHandle targetEntity)
        {
            Application.TweenManager.RemoveTween(mySpecialSelectorTween);
            if (mySpecialSelector == null)
            {
                mySpecialSelector = (MeshAnimator)AnimatorRegistry.createFromResource(SystemStrings.str_effectsphere1rotate, true, false, false);
                mySpecialSelector.setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
                mySpecialSelector.transform.localScale = new Vector3(1.1f, 0.55f, 1);
                mySpecialSelector.addDestroyHandler(new HookHandler
                (
                    delegate
                {
                    if (mySpecialSelectorTween != null)
                    {
                        mySpecialSelectorTween.destroy(false);
                    }
                }
                )
                );
            }
            var animationComponent = mySpecialSelector.getEntity().query<AnimationComponent>(AnimationComponent.TypeId);
            animationComponent.MarkReady();
            GridgroundLayer.addChild(mySpecialSelector, default(Vector3), false);
            var entityControl = targetEntity.query<TransformComponent>(TransformComponent.TransformComponentTypeId);
            mySpecialSelector.transform.localPosition = new Vector3(entityControl.PosX, entityControl.PosY, entityControl.PosZ + 0.1f);
            mySpecialSelector.rendererHolder.setAlpha(1f);
            mySpecialSelector.rendererHolder.updateShader();
            mySpecialSelector.setActive(true);
            mySpecialSelector.getEntity().query<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId).IsAttached = true;
            animationComponent.IsPlaying(true);
        }
    }
}
