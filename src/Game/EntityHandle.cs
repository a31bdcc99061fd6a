using System;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// What callers hold of an entity of the world (Game2.Tweener). Every handle is the entity itself
    /// (GameEntity derives from it), so a handle compares, hashes and casts as its entity does.
    /// Component lookups take the component type id (TypeRegistry, the components' static TypeId fields)
    /// and return the component or null. The overloads that take a ComponentKey (a key from
    /// Tweener.GetKey&lt;T&gt;() and the like) return the entity's component of the key's type and attach
    /// the key when there is none.
    /// </summary>
    public abstract class EntityHandle
    {
        /// <summary>
        /// The entity behind the handle.
        /// </summary>
        public abstract GameEntity E();

        /// <summary>
        /// False once the entity has been removed from the world (or while it is being removed).
        /// </summary>
        public abstract bool isAlive();

        /// <summary>
        /// The component of the type id, or null.
        /// </summary>
        protected abstract ComponentKey findComponent(int typeId);

        /// <summary>
        /// The entity's component of the key's type; when there is none the key itself is attached and returned.
        /// </summary>
        protected abstract ComponentKey findOrAttach(ComponentKey key);

        /// <summary>
        /// Attaches the component; a component of the same type already there is released first.
        /// </summary>
        protected abstract void attach(ComponentKey component);

        /// <summary>
        /// Releases (resets and detaches) the component of the type id, if any.
        /// </summary>
        protected abstract void removeComponent(int typeId);

        // ---- component by type id, or null ----

        public T get<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T a<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T query<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T getComponent<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T GetComponent<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T FindComponent<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T traitA<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T getProperty<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T getEntityComponent<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T GetBehaviour<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T GetComponentById<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T getObj<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        public T getCastComponent<T>(int typeId) where T : class
        {
            return findComponent(typeId) as T;
        }

        // ---- component of the key's type, attaching the key when missing ----

        public T get<T>(ComponentKey key) where T : class
        {
            return findOrAttach(key) as T;
        }

        public T a<T>(ComponentKey key) where T : class
        {
            return findOrAttach(key) as T;
        }

        public T query<T>(ComponentKey key) where T : class
        {
            return findOrAttach(key) as T;
        }

        public T getComponent<T>(ComponentKey key) where T : class
        {
            return findOrAttach(key) as T;
        }

        public T GetComponent<T>(ComponentKey key) where T : class
        {
            return findOrAttach(key) as T;
        }

        /// <summary>
        /// Attaches the key when the entity has no component of its type.
        /// </summary>
        public void initComponent(ComponentKey key)
        {
            findOrAttach(key);
        }

        // ---- adding and removing ----

        /// <summary>
        /// Attaches the component (a component of the same type already there is released first) and returns it.
        /// </summary>
        public T addComponent<T>(T component) where T : ComponentKey
        {
            attach(component);
            return component;
        }

        /// <summary>
        /// Short name of addComponent.
        /// </summary>
        public void A(ComponentKey component)
        {
            attach(component);
        }

        public void add(ComponentKey component)
        {
            attach(component);
        }

        public void AddComponent(ComponentKey component)
        {
            attach(component);
        }

        public ComponentKey addAndGet(ComponentKey component)
        {
            attach(component);
            return component;
        }

        public T set<T>(T component) where T : ComponentKey
        {
            attach(component);
            return component;
        }

        /// <summary>
        /// Removes and resets the entity's component of the type, if any.
        /// </summary>
        public void RemoveComponent(Type componentType)
        {
            removeComponent(TypeRegistry.Get(componentType).GetId());
        }

        /// <summary>
        /// Short name of RemoveComponent(Type).
        /// </summary>
        public void A(Type componentType)
        {
            removeComponent(TypeRegistry.Get(componentType).GetId());
        }

        // ---- has component ----

        public bool HasComponent(int typeId)
        {
            return findComponent(typeId) != null;
        }

        /// <summary>
        /// Short name of HasComponent(int).
        /// </summary>
        public bool A(int typeId)
        {
            return findComponent(typeId) != null;
        }

        // ---- the entity ----

        public GameEntity getEntity()
        {
            return E();
        }

        public GameEntity GetEntity()
        {
            return E();
        }

        public GameEntity GetOwner()
        {
            return E();
        }

        /// <summary>
        /// The entity object to use as a map key (the entity itself).
        /// </summary>
        public GameEntity getCachedNode()
        {
            return E();
        }

        /// <summary>
        /// The entity to keep (handles are the entities, so it is the entity itself).
        /// </summary>
        public GameEntity toWeakRef()
        {
            return E();
        }

        // ---- world ----

        /// <summary>
        /// Adds the entity to its world (the deferred "primary" call of DeferredCallQueue).
        /// </summary>
        public void F()
        {
            GameEntity entity = E();
            entity.World.registerEntity(entity);
        }

        /// <summary>
        /// Removes the entity from its world (the deferred "secondary" call of DeferredCallQueue).
        /// </summary>
        public void f()
        {
            GameEntity entity = E();
            entity.World.unregisterEntity(entity);
        }

        // ---- the level object ----

        /// <summary>
        /// The view (BaseObject) of the entity, or null.
        /// </summary>
        public BaseObject getBaseObject()
        {
            TransformComponent transform = findComponent(TransformComponent.TransformComponentTypeId) as TransformComponent;
            if (transform != null && transform.Target != null)
            {
                return transform.Target;
            }
            ObjectReferenceComponent reference = findComponent(ObjectReferenceComponent.ObjectReferenceTypeId) as ObjectReferenceComponent;
            return reference != null ? reference.Reference : null;
        }

        /// <summary>
        /// The entity of the object this one is a part of (through composite parts), or this entity.
        /// </summary>
        public GameEntity getRootEntity()
        {
            BaseObject view = getBaseObject();
            if (view == null)
            {
                return E();
            }
            BaseObject root = view;
            while (root.myIsPart && root.getParent() != null)
            {
                root = root.getParent();
            }
            GameEntity rootEntity = root != view ? root.getEntity() : null;
            return rootEntity ?? E();
        }

        /// <summary>
        /// The text key of the entity's name: its own locale name, else its descriptor's, else its name.
        /// </summary>
        public string getLocalizedName()
        {
            NameComponent name = findComponent(NameComponent.TypeId) as NameComponent;
            if (name != null && !Str.isNullOrEmpty(name.Locale))
            {
                return name.Locale.String;
            }
            GameObjectDescriptor descriptor = EntityUtils.getGameObjectDescriptor(this);
            if (descriptor != null)
            {
                return descriptor.getLocalizedName();
            }
            return name != null ? "%" + name.DisplayName + "%" : string.Empty;
        }

        /// <summary>
        /// The time in seconds of the running timer of the entity's feature of the name, or 0.
        /// </summary>
        public float getTimerTweenTimeInSeconds(Str featureName)
        {
            GameObjectDescriptor descriptor = EntityUtils.getGameObjectDescriptor(this);
            FeatureBase feature = descriptor != null ? descriptor.getFeature(featureName) : null;
            if (feature == null || !feature.hasTimerTween(E()))
            {
                return 0f;
            }
            return feature.getTime() / 1000f * feature.timerCoeff;
        }

        /// <summary>
        /// Turns the entity towards the point.
        /// </summary>
        public void rotateEntityToPoint(Vector2 point)
        {
            TransformComponent transform = findComponent(TransformComponent.TransformComponentTypeId) as TransformComponent;
            if (transform != null)
            {
                EntityUtils.setOrientation(this, point - transform.GetPosition2D());
            }
        }

        public object getObjectFromBlackboard(Str key)
        {
            return EntityUtils.getObjectFromBlackboard(this, key);
        }

        public bool isUnderConstruction()
        {
            return EntityUtils.isUnderConstruction(this);
        }
    }
}
