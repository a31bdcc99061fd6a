using System;
using System.Collections.Generic;
using App.Trees;
using EditorEvents;

namespace Game
{
    /// <summary>
    /// The world of the entity system (the type of Game2.Tweener; the game makes an EntityTweenSystem).
    /// It creates entities and components, keeps the entities added to it, the families asked for and
    /// their entity lists, and runs its systems each update (Game2.Tick) by priority.
    /// Several call names stand for the same operation; the short ones are noted on each member.
    /// </summary>
    public abstract class TweenSystem
    {
        private readonly List<DynamicSystem> mySystems = new List<DynamicSystem>();

        // ---- the store (EntityTweenSystem) ----

        /// <summary>
        /// A new entity, not yet in the world (it already has its NameComponent).
        /// </summary>
        public abstract GameEntity createEntity();

        /// <summary>
        /// Adds the entity to the world: it joins the families it matches.
        /// </summary>
        public abstract void registerEntity(GameEntity entity);

        /// <summary>
        /// Removes the entity from the world for good: it leaves its families (their listeners are told),
        /// EntityChangedEvent is fired while its components are still attached, then every component is
        /// released (reset and detached) and the entity is dead (isAlive() false). Removing a removed entity
        /// does nothing.
        /// </summary>
        public abstract void unregisterEntity(EntityHandle entity);

        /// <summary>
        /// The world's family of the types (made on first demand, filled with the matching entities).
        /// </summary>
        internal abstract Family getFamily(Type[] all, Type[] any);

        internal abstract void onComponentAdded(GameEntity entity);

        internal abstract void onComponentRemoving(GameEntity entity, int typeId);

        // ---- entities ----

        /// <summary>
        /// Short name of registerEntity.
        /// </summary>
        public void A(GameEntity entity)
        {
            registerEntity(entity);
        }

        public void destroyEntity(EntityHandle entity)
        {
            unregisterEntity(entity);
        }

        /// <summary>
        /// Short name of unregisterEntity / destroyEntity.
        /// </summary>
        public void a(EntityHandle entity)
        {
            unregisterEntity(entity);
        }

        // ---- components and keys ----

        /// <summary>
        /// A new, detached component.
        /// </summary>
        public T createComponent<T>() where T : ComponentKey, new()
        {
            T component = new T();
            component.Initialize();
            return component;
        }

        public T Create<T>() where T : ComponentKey, new()
        {
            return createComponent<T>();
        }

        /// <summary>
        /// Short name of createComponent.
        /// </summary>
        public T B<T>() where T : ComponentKey, new()
        {
            return createComponent<T>();
        }

        /// <summary>
        /// The key of the component type for a get-or-add lookup (entity.get&lt;T&gt;(key)): a new component
        /// that the lookup attaches when the entity has no component of the type.
        /// </summary>
        public T GetKey<T>() where T : ComponentKey, new()
        {
            return createComponent<T>();
        }

        public T getKey<T>() where T : ComponentKey, new()
        {
            return createComponent<T>();
        }

        public T GetComponentKey<T>() where T : ComponentKey, new()
        {
            return createComponent<T>();
        }

        public T getComponentKey<T>() where T : ComponentKey, new()
        {
            return createComponent<T>();
        }

        // ---- families ----

        /// <summary>
        /// The family of entities having all the types.
        /// </summary>
        public FamilyBuilder All(params Type[] types)
        {
            return new FamilyBuilder(this, types, null);
        }

        /// <summary>
        /// Short name of All.
        /// </summary>
        public FamilyBuilder A(params Type[] types)
        {
            return new FamilyBuilder(this, types, null);
        }

        public FamilyBuilder AllOf(Type[] types)
        {
            return new FamilyBuilder(this, types, null);
        }

        public FamilyBuilder CreateFilter(Type[] types)
        {
            return new FamilyBuilder(this, types, null);
        }

        public FamilyBuilder CreateQuery(params Type[] types)
        {
            return new FamilyBuilder(this, types, null);
        }

        public FamilyBuilder GetComponentMask(Type[] types)
        {
            return new FamilyBuilder(this, types, null);
        }

        /// <summary>
        /// The family of entities having at least one of the types.
        /// </summary>
        public FamilyBuilder AnyOf(Type[] types)
        {
            return new FamilyBuilder(this, null, types);
        }

        /// <summary>
        /// The family's entities (a live view: it follows the world's changes).
        /// </summary>
        public ReadOnlyList<EntityHandle> GetEntities(Family family)
        {
            return family.getEntities();
        }

        public ReadOnlyList<EntityHandle> ToHandles(Family family)
        {
            return family.getEntities();
        }

        /// <summary>
        /// Short name of GetEntities.
        /// </summary>
        public ReadOnlyList<EntityHandle> a(Family family)
        {
            return family.getEntities();
        }

        /// <summary>
        /// Tells the listener of every entity entering or leaving the family from now on.
        /// </summary>
        public void AddListener(Family family, ISpotListener listener)
        {
            family.addListener(listener);
        }

        // ---- systems ----

        /// <summary>
        /// Adds the system; it runs after the systems of lower or equal priority added before it.
        /// </summary>
        public void addSystem(DynamicSystem system)
        {
            if (system == null)
            {
                throw new ArgumentNullException("system");
            }
            if (mySystems.Contains(system))
            {
                return;
            }
            int index = mySystems.Count;
            while (index > 0 && mySystems[index - 1].Priority > system.Priority)
            {
                index--;
            }
            mySystems.Insert(index, system);
        }

        /// <summary>
        /// Runs every system once, by priority, with the delta time (seconds).
        /// </summary>
        public void update(float deltaTime)
        {
            for (int i = 0; i < mySystems.Count; i++)
            {
                mySystems[i].update(deltaTime);
            }
        }
    }
}
