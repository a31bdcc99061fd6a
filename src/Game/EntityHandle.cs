using System;
using App.Trees;
using EditorEvents;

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
    }
}
