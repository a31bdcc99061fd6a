using System;
using System.Collections.Generic;
using System.Text;
using App.Trees;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.spots;
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace ni.utils
{
    /// <summary>
    /// Helpers over the game's entities (Game2.Tweener): the common components of a level object,
    /// saving and loading an entity, its blackboard (WorkStateComponent.Vars), its named tweens
    /// (Behaviours.TweenManager), its descriptor and features, its orientation, checkmark and darkening.
    /// </summary>
    public static class EntityUtils
    {
        /// <summary>
        /// Orders entities by their position: the farther ones (greater y) first, then from left to right.
        /// </summary>
        public class TransformPositionComparer : IComparer<GameEntity>
        {
            public int Compare(GameEntity first, GameEntity second)
            {
                TransformComponent firstTransform = first.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                TransformComponent secondTransform = second.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                int result = secondTransform.PosY.CompareTo(firstTransform.PosY);
                if (result != 0)
                {
                    return result;
                }
                return firstTransform.PosX.CompareTo(secondTransform.PosX);
            }
        }

        // ---- creation, validity ----

        /// <summary>
        /// Gives the entity (a new one when none is given; it is not added to the world then) the components
        /// every level object has: transform, renderer colour settings, tweens, name, layer, flag, dots and
        /// blackboard. Components it already has are kept. Returns the entity.
        /// </summary>
        public static GameEntity createEntityWithCommonComponents(GameEntity entity = null)
        {
            if (entity == null)
            {
                entity = Game2.Tweener.createEntity();
            }
            entity.initComponent(Game2.Tweener.GetKey<TransformComponent>());
            entity.initComponent(Game2.Tweener.GetKey<RendererColorSettings>());
            entity.initComponent(Game2.Tweener.GetKey<Behaviours.TweenManager>());
            entity.initComponent(Game2.Tweener.GetKey<NameComponent>());
            entity.initComponent(Game2.Tweener.GetKey<LayerComponent>());
            entity.initComponent(Game2.Tweener.GetKey<FlagComponent>());
            entity.initComponent(Game2.Tweener.GetKey<DotManager>());
            entity.initComponent(Game2.Tweener.GetKey<WorkStateComponent>());
            entity.initComponent(Game2.Tweener.GetKey<LabelComponent>());
            return entity;
        }

        /// <summary>
        /// A new level object made from the entity's saved data, on the entity's layer (not yet added to the level).
        /// </summary>
        public static GameEntity cloneEntity(GameEntity source)
        {
            JsonSerializer json = new JsonSerializer();
            serialize(source, json);
            LayerComponent layer = source.a<LayerComponent>(LayerComponent.LayerTypeId);
            return EELevelObject.createEntity(json, layer != null ? layer.GetLayerNumber() : -1);
        }

        /// <summary>
        /// True for an entity that exists and has not been removed from the world.
        /// </summary>
        public static bool isEntityValid(EntityHandle entity)
        {
            return entity != null && entity.isAlive();
        }

        /// <summary>
        /// Removes a level object from the level and from the world, after playing the given sequence of its
        /// mesh animator when it has one.
        /// </summary>
        public static void destroyGameplayEntity(GameEntity entity, string animation = null)
        {
            if (!isEntityValid(entity))
            {
                return;
            }
            if (!string.IsNullOrEmpty(animation))
            {
                MeshAnimatorComponent animatorComponent = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
                MeshAnimator animator = animatorComponent != null ? animatorComponent.MeshAnimator : null;
                Str sequenceName = Str.create(animation);
                if (animator != null && animator.getSequence(sequenceName) != null)
                {
                    animator.setSequence(sequenceName, SequenceSwitchType.Force);
                    animator.setEndAnimationHook(delegate
                    {
                        if (entity.isAlive())
                        {
                            removeFromLevelAndWorld(entity);
                        }
                    });
                    return;
                }
            }
            removeFromLevelAndWorld(entity);
        }

        private static void removeFromLevelAndWorld(GameEntity entity)
        {
            EELevelObject level = LevelObject.getLevelObject() as EELevelObject;
            LayerComponent layer = entity.a<LayerComponent>(LayerComponent.LayerTypeId);
            if (level != null && layer != null && layer.GetLayerNumber() >= 0)
            {
                level.removeEntity(entity);
            }
            Game2.Tweener.destroyEntity(entity);
        }

        // ---- construction, marks, clicks, visibility ----

        public static bool isUnderConstruction(EntityHandle entity)
        {
            return getObjectFromBlackboard(entity, SystemStrings.str_EntityUnderConstruction) != null;
        }

        public static void setUnderConstruction(EntityHandle entity, bool value)
        {
            if (value)
            {
                setBlackboardValue(entity, SystemStrings.str_EntityUnderConstruction, SystemStrings.str_EntityUnderConstruction);
            }
            else
            {
                removeBlackboardEntry(entity, SystemStrings.str_EntityUnderConstruction);
            }
        }

        /// <summary>
        /// True while the entity carries a checkmark (it is queued for work).
        /// </summary>
        public static bool isMarked(EntityHandle entity)
        {
            return getObjectFromBlackboard(entity, SystemStrings.str_checkmark) != null;
        }

        /// <summary>
        /// Clicks on the entity no longer open its features menu.
        /// </summary>
        public static void disableClickActions(EntityHandle entity)
        {
            setBlackboardValue(entity, SystemStrings.str_clickActionsDisabled, SystemStrings.str_clickActionsDisabled);
        }

        public static void enableClickActions(EntityHandle entity)
        {
            removeBlackboardEntry(entity, SystemStrings.str_clickActionsDisabled);
        }

        /// <summary>
        /// Shows or hides the entity's view and tells the listeners (EntityShowHideEvent).
        /// </summary>
        public static void showEntity(bool show, EntityHandle entity)
        {
            if (!isEntityValid(entity))
            {
                return;
            }
            BaseObject view = getView(entity);
            if (view != null)
            {
                view.setActive(show);
            }
            Game2.Events.fireEvent(new EntityShowHideEvent(entity, show));
        }

        /// <summary>
        /// Puts a checkmark (the "checkmark" animator) over the entity, at its "checkmark" dot or else at its
        /// selector dot or its position, and returns the checkmark's entity. An entity has one checkmark at most.
        /// </summary>
        public static GameEntity addCheckmark(GameEntity target)
        {
            if (!isEntityValid(target))
            {
                return null;
            }
            GameEntity existing = getObjectFromBlackboard(target, SystemStrings.str_checkmark) as GameEntity;
            if (isEntityValid(existing))
            {
                return existing;
            }
            EELevelObject level = LevelObject.getLevelObject() as EELevelObject;
            TransformComponent targetTransform = target.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            if (level == null || targetTransform == null)
            {
                return null;
            }
            MeshAnimator view = MeshAnimatorPool.popMeshAnimator(SystemStrings.str_checkmark, false);
            if (view == null)
            {
                return null;
            }
            view.setSequence(view.getDefaultSequence());
            level.GridgroundLayer.addChild(view);
            GameEntity checkmark = view.getEntity();

            Dot dot = DotManager.GetDotByData(target, SystemStrings.str_checkmark);
            if (dot == null)
            {
                dot = DotManager.FindSelectorDot(target);
            }
            Vector3 position = dot != null ? DotManager.ComputeWorldPosition(target, dot, targetTransform, false) : targetTransform.GetPosition();
            float scale = Configuration.GetCheckMarkScale() > 0 ? Configuration.GetCheckMarkScale() : 1f;

            TransformComponent transform = checkmark.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            transform.SetScale(scale, scale);
            transform.PosX = position.x;
            transform.PosY = position.y;
            transform.PosZ = targetTransform.PosZ - 1f;
            transform.UseLocalPosition = true;
            transform.ApplyTransform();

            setBlackboardValue(target, SystemStrings.str_checkmark, checkmark);
            return checkmark;
        }

        /// <summary>
        /// Takes the target's checkmark away (the given one, or else the one addCheckmark put on it).
        /// </summary>
        public static void destroyCheckmark(GameEntity target, GameEntity checkmark)
        {
            GameEntity own = target != null ? getObjectFromBlackboard(target, SystemStrings.str_checkmark) as GameEntity : null;
            if (checkmark == null)
            {
                checkmark = own;
            }
            if (target != null && (own == null || own == checkmark))
            {
                removeBlackboardEntry(target, SystemStrings.str_checkmark);
            }
            if (!isEntityValid(checkmark))
            {
                return;
            }
            MeshAnimatorComponent animatorComponent = checkmark.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            MeshAnimator view = animatorComponent != null ? animatorComponent.MeshAnimator : null;
            if (view != null && view.isAlive())
            {
                MeshAnimatorPool.pushMeshAnimator(view.getName(), view);
            }
        }

        // ---- blackboard (WorkStateComponent.Vars) ----

        public static object getObjectFromBlackboard(EntityHandle entity, Str key)
        {
            if (entity == null)
            {
                return null;
            }
            WorkStateComponent workState = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            return workState != null ? workState.Vars.get(key) : null;
        }

        public static void setBlackboardValue(EntityHandle entity, Str key, object value)
        {
            entity.get<WorkStateComponent>(Game2.Tweener.GetKey<WorkStateComponent>()).Vars.set(key, value);
        }

        public static void removeBlackboardEntry(EntityHandle entity, Str key)
        {
            if (entity == null)
            {
                return;
            }
            WorkStateComponent workState = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            if (workState != null)
            {
                workState.Vars.remove(key);
            }
        }

        // ---- named tweens (Behaviours.TweenManager) ----

        /// <summary>
        /// Keeps the tween under the key in the entity's tweens (a tween already there under the key is
        /// finished and destroyed); with restart the tween is restarted.
        /// </summary>
        public static void addTweenToTweenComponent(EntityHandle entity, Str key, ITween tween, bool restart = false)
        {
            entity.get<Behaviours.TweenManager>(Game2.Tweener.GetKey<Behaviours.TweenManager>()).AddTween(key, tween);
            if (restart)
            {
                tween.Restart();
            }
        }

        public static ITween getTweenFromTweenComponent(EntityHandle entity, Str key)
        {
            Behaviours.TweenManager tweens = entity != null ? entity.get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId) : null;
            return tweens != null ? tweens.FindTween(key) : null;
        }

        public static void destroyTweenFromTweenComponent(EntityHandle entity, Str key)
        {
            Behaviours.TweenManager tweens = entity != null ? entity.get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId) : null;
            if (tweens != null)
            {
                tweens.destroyTween(key);
            }
        }

        /// <summary>
        /// Finishes and destroys every tween of the entity.
        /// </summary>
        public static void destroyAllTweensFromTweenComponent(EntityHandle entity)
        {
            Behaviours.TweenManager tweens = entity != null ? entity.get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId) : null;
            if (tweens != null)
            {
                tweens.A();
            }
        }

        // ---- descriptor and features ----

        /// <summary>
        /// The descriptor bound to the entity, or null.
        /// </summary>
        public static GameObjectDescriptor getGameObjectDescriptor(EntityHandle entity)
        {
            FeatureCallbackRegistry registry = entity != null ? entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId) : null;
            return registry != null ? registry.descriptor : null;
        }

        /// <summary>
        /// The descriptor registered for the entity's binding key (animator, sequence and name), bound or not.
        /// </summary>
        public static GameObjectDescriptor getGameObjectDescriptorByKey(EntityHandle entity)
        {
            return entity != null ? Game2.Descriptors.getGameObjectDescriptor(entity.E()) : null;
        }

        public static Str getRole(EntityHandle entity)
        {
            GameObjectDescriptor descriptor = getGameObjectDescriptor(entity);
            return descriptor != null ? descriptor.getRole() : null;
        }

        /// <summary>
        /// The entity's own "actorWork" feature, or else the first ActorWorkFeature of its features menu.
        /// </summary>
        public static ActorWorkFeature getActorWorkFeature(EntityHandle entity)
        {
            GameObjectDescriptor descriptor = getGameObjectDescriptor(entity);
            if (descriptor == null)
            {
                return null;
            }
            ActorWorkFeature own = descriptor.getFeature(SystemStrings.str_actorWork) as ActorWorkFeature;
            return own ?? getFirstActorWorkFeatureInMenu(descriptor);
        }

        public static ActorWorkFeature getFirstActorWorkFeatureInMenu(GameObjectDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return null;
            }
            FeaturesMenuFeature menu = descriptor.getFeature(SystemStrings.str_featuresMenu) as FeaturesMenuFeature;
            if (menu == null)
            {
                return null;
            }
            IndexedList<FeatureBase> features = menu.getFeaturesInMenu();
            for (int i = 0; i < features.Count(); i++)
            {
                ActorWorkFeature feature = features.GetAt(i) as ActorWorkFeature;
                if (feature != null)
                {
                    return feature;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the delegate each time a descriptor is bound to the entity; returns the delegate.
        /// </summary>
        public static BindDelegate addOnBindDelegate(EntityHandle entity, BindDelegate onBind)
        {
            FeatureCallbackRegistry registry = entity.get<FeatureCallbackRegistry>(Game2.Tweener.GetKey<FeatureCallbackRegistry>());
            registry.listener += onBind;
            return onBind;
        }

        public static void removeOnBindDelegate(EntityHandle entity, BindDelegate onBind)
        {
            FeatureCallbackRegistry registry = entity != null ? entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId) : null;
            if (registry != null)
            {
                registry.listener -= onBind;
            }
        }

        // ---- orientation and position ----

        /// <summary>
        /// The centre of the entity's view bounds, in the entity's coordinates (those of its transform).
        /// </summary>
        public static Vector2 getPositionByBounds(EntityHandle entity)
        {
            TransformComponent transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            if (transform == null)
            {
                return Vector2.zero;
            }
            BaseObject view = transform.Target;
            if (view == null)
            {
                return transform.GetPosition2D();
            }
            Vector3 center = view.calculateMaxAABB().center;
            float x = transform.PosX + transform.GetScaleX() * center.x;
            float y = transform.PosY + transform.GetScaleY() * center.y;
            float radians = transform.GetAngle() * Mathf.Deg2Rad;
            float cos = Mathf.Cos(radians);
            float sin = Mathf.Sin(radians);
            return new Vector2(
                transform.PosX + (x - transform.PosX) * cos - (y - transform.PosY) * sin,
                transform.PosY + (x - transform.PosX) * sin + (y - transform.PosY) * cos);
        }

        /// <summary>
        /// Turns the entity to the direction: its heading (radians counterclockwise from +x, in [0, 2pi)),
        /// when it has one, and its mesh animator camera (camera i faces i * 2pi / cameras).
        /// </summary>
        public static void setOrientation(EntityHandle entity, Vector2 direction)
        {
            if (entity == null || direction == Vector2.zero)
            {
                return;
            }
            float heading = Mathf.Atan2(direction.y, direction.x);
            if (heading < 0f)
            {
                heading += Mathf.PI * 2f;
            }
            SteeringHeading steering = entity.a<SteeringHeading>(SteeringHeading.SteeringHeadingTypeId);
            if (steering != null)
            {
                steering.SetHeading(heading);
            }
            MeshAnimatorComponent animatorComponent = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            MeshAnimator animator = animatorComponent != null ? animatorComponent.MeshAnimator : null;
            if (animator != null && animator.getCamerasCount() > 0)
            {
                animator.setCameraIndex(SteeringHeading.HeadingToSectorIndex(heading, animator.getCamerasCount()));
            }
        }

        /// <summary>
        /// Shows the entity's mesh animator from the camera (view direction); a heading it has is turned the same way.
        /// </summary>
        public static void setCamera(EntityHandle entity, int cameraIndex)
        {
            MeshAnimatorComponent animatorComponent = entity != null ? entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId) : null;
            MeshAnimator animator = animatorComponent != null ? animatorComponent.MeshAnimator : null;
            if (animator == null)
            {
                return;
            }
            int camerasCount = animator.getCamerasCount();
            if (camerasCount > 0)
            {
                cameraIndex = ((cameraIndex % camerasCount) + camerasCount) % camerasCount;
                SteeringHeading steering = entity.a<SteeringHeading>(SteeringHeading.SteeringHeadingTypeId);
                if (steering != null)
                {
                    steering.SetHeadingFromIndex(cameraIndex, camerasCount);
                }
            }
            animator.setCameraIndex(cameraIndex);
        }

        /// <summary>
        /// Turns a worker and its work target for the work: the worker to the given camera, or else towards the
        /// target (its rotateActorToTargetDot, or the centre of its bounds); and, when asked, the target towards
        /// the worker (its rotateTargetToActorDot, or its position).
        /// </summary>
        public static void processRotation(GameEntity actor, GameEntity target, int orientationCamera, bool rotateTargetToActor, Str rotateActorToTargetDot, Str rotateTargetToActorDot)
        {
            if (!isEntityValid(actor) || !isEntityValid(target))
            {
                return;
            }
            Vector2 actorPosition = position2D(actor);
            Vector2 targetPosition = position2D(target);
            if (orientationCamera >= 0)
            {
                setCamera(actor, orientationCamera);
            }
            else
            {
                Vector2 targetPoint = Str.isNullOrEmpty(rotateActorToTargetDot) ? getPositionByBounds(target) : (Vector2)DotManager.GetDotPosition(target, rotateActorToTargetDot);
                setOrientation(actor, targetPoint - actorPosition);
            }
            if (rotateTargetToActor)
            {
                Vector2 actorPoint = Str.isNullOrEmpty(rotateTargetToActorDot) ? actorPosition : (Vector2)DotManager.GetDotPosition(actor, rotateTargetToActorDot);
                setOrientation(target, actorPoint - targetPosition);
            }
        }

        private static Vector2 position2D(EntityHandle entity)
        {
            TransformComponent transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            return transform != null ? transform.GetPosition2D() : Vector2.zero;
        }

        private static BaseObject getView(EntityHandle entity)
        {
            TransformComponent transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            if (transform != null && transform.Target != null)
            {
                return transform.Target;
            }
            ObjectReferenceComponent reference = entity.a<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId);
            return reference != null ? reference.Reference : null;
        }

        // ---- darkening (tutorial) ----

        /// <summary>
        /// The entities of the world that have renderer colour settings (a new list each time).
        /// </summary>
        public static List<GameEntity> EntitiesWithRendererComponent
        {
            get
            {
                ReadOnlyList<EntityHandle> handles = Game2.Tweener.GetEntities(Game2.Tweener.All(typeof(RendererColorSettings)).get());
                List<GameEntity> result = new List<GameEntity>(handles.Count());
                for (int i = 0; i < handles.Count(); i++)
                {
                    result.Add(handles.GetAt(i).E());
                }
                return result;
            }
        }

        /// <summary>
        /// Takes the tutorial darkening off the entity's renderer.
        /// </summary>
        public static void removeDarken(EntityHandle entity)
        {
            RendererColorSettings settings = entity != null ? entity.get<RendererColorSettings>(RendererColorSettings.RendererColorSettingsTypeId) : null;
            RendererHolder renderer = settings != null ? settings.Renderer : null;
            if (renderer == null)
            {
                return;
            }
            renderer.setDarken(false, false);
            renderer.updateShader();
        }

        // ---- saving and loading ----

        /// <summary>
        /// Writes the entity's components into the object (the entity's record in a level file). The name and
        /// the animator or spot come first, since the transform reads the name written before it.
        /// </summary>
        public static void serialize(GameEntity entity, JsonSerializer json)
        {
            List<ComponentKey> components = orderedComponents(entity);
            for (int i = 0; i < components.Count; i++)
            {
                components[i].serialize(json);
            }
        }

        /// <summary>
        /// Reads the entity's components from its record in a level file.
        /// </summary>
        public static void unSerialize(GameEntity entity, JsonSerializer json)
        {
            List<ComponentKey> components = orderedComponents(entity);
            for (int i = 0; i < components.Count; i++)
            {
                components[i].unSerialize(json);
            }
        }

        private static List<ComponentKey> orderedComponents(GameEntity entity)
        {
            List<ComponentKey> first = new List<ComponentKey>();
            List<ComponentKey> rest = new List<ComponentKey>();
            ReadOnlyList<ComponentKey> components = entity.getComponents();
            for (int i = 0; i < components.Count(); i++)
            {
                ComponentKey component = components.GetAt(i);
                if (component is NameComponent)
                {
                    first.Insert(0, component);
                }
                else if (component is MeshAnimatorComponent || component is SplineAnimatorComponent || component is SpineAnimatorComponent || component is SpotComponent)
                {
                    first.Add(component);
                }
                else
                {
                    rest.Add(component);
                }
            }
            first.AddRange(rest);
            return first;
        }

        // ---- text ----

        /// <summary>
        /// A short description of the entity for logs: its id, name key and type.
        /// </summary>
        public static string getEntityNameForLog(EntityHandle entity)
        {
            if (entity == null)
            {
                return "null";
            }
            NameComponent name = entity.get<NameComponent>(NameComponent.TypeId);
            string text = entity.E().ToString();
            if (name != null)
            {
                if (!Str.isNullOrEmpty(name.NameKey))
                {
                    text += " '" + name.NameKey.String + "'";
                }
                if (!Str.isNullOrEmpty(name.DisplayName))
                {
                    text += " (" + name.DisplayName.String + ")";
                }
            }
            if (!entity.isAlive())
            {
                text += " [removed]";
            }
            return text;
        }

        /// <summary>
        /// The editor's hover text for the entity: name, key, animator sequence, layer, position and scale.
        /// </summary>
        public static string getEntityInfo(GameEntity entity)
        {
            if (entity == null)
            {
                return string.Empty;
            }
            StringBuilder text = new StringBuilder();
            NameComponent name = entity.a<NameComponent>(NameComponent.TypeId);
            if (name != null)
            {
                text.Append("name: ").Append(name.DisplayName).Append('\n');
                if (!Str.isNullOrEmpty(name.NameKey))
                {
                    text.Append("key: ").Append(name.NameKey).Append('\n');
                }
                if (name.IsDecor)
                {
                    text.Append("decor\n");
                }
            }
            MeshAnimatorComponent animatorComponent = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            if (animatorComponent != null && animatorComponent.MeshAnimator != null)
            {
                text.Append("sequence: ").Append(animatorComponent.MeshAnimator.getCurrentSequenceName(false)).Append('\n');
                text.Append("camera: ").Append(animatorComponent.MeshAnimator.getCameraIndex()).Append('\n');
            }
            LayerComponent layer = entity.a<LayerComponent>(LayerComponent.LayerTypeId);
            if (layer != null)
            {
                text.Append("layer: ").Append(layer.GetLayerNumber()).Append('\n');
            }
            TransformComponent transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            if (transform != null)
            {
                text.Append("x: ").Append(transform.PosX.ToString("0.##")).Append(", y: ").Append(transform.PosY.ToString("0.##")).Append('\n');
                text.Append("scale: ").Append(transform.GetScaleX().ToString("0.##")).Append(" x ").Append(transform.GetScaleY().ToString("0.##"));
            }
            return text.ToString().TrimEnd('\n');
        }
    }
}
