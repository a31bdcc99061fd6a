/*
 * Holds one entity's components, at most one per type id, and moves the entity through its life
 * states. Each component is stored twice: in an array indexed by type id for lookup, and in a list
 * that keeps attach order for reading and release. attach and removeComponent tell the owning
 * world about a change only while the entity is Registered; before that, registerEntity does the
 * family update in one pass. When the world removes the entity it calls releaseAllComponents, and
 * a Removed entity accepts no more components.
 */
using System;
using App.Trees;
using Game;

namespace EditorEvents
{
    /// <summary>
    /// An entity of the world (Game2.Tweener): an id and a set of components, at most one per component type.
    /// It is created by Tweener.createEntity(), gets its components, is added to the world
    /// (registerEntity / A) and is later removed from it (unregisterEntity / destroyEntity / a), after which
    /// it is dead for good: entities are never reused, so a kept reference can always ask isAlive().
    /// </summary>
    public class GameEntity : EntityHandle
    {
        /// <summary>
        /// Moves forward only, from Created through Registered and Removing to Removed; isAlive is
        /// true for the first two.
        /// </summary>
        internal enum State
        {
            Created,
            Registered,
            Removing,
            Removed
        }

        private readonly TweenSystem myWorld;

        private readonly int myId;

        /// <summary>
        /// One slot per type id, null when absent; attach grows it when a larger id arrives.
        /// </summary>
        private ComponentKey[] myComponentsByType;

        /// <summary>
        /// Attach order, returned by getComponents and walked backwards by releaseAllComponents.
        /// </summary>
        private readonly IndexedList<ComponentKey> myComponents = new IndexedList<ComponentKey>(8);

        internal State state = State.Created;

        internal GameEntity(TweenSystem world, int id)
        {
            myWorld = world;
            myId = id;
            // Sized to at least 16 or the number of types registered so far, so those ids fit
            // without growing.
            myComponentsByType = new ComponentKey[Math.Max(16, TypeRegistry.Count)];
        }

        internal TweenSystem World
        {
            get { return myWorld; }
        }

        public override GameEntity E()
        {
            return this;
        }

        public override bool isAlive()
        {
            return state == State.Created || state == State.Registered;
        }

        protected override ComponentKey findComponent(int typeId)
        {
            // Negative or out-of-range ids give null instead of throwing, so an id beyond the
            // array simply means no component.
            return typeId >= 0 && typeId < myComponentsByType.Length ? myComponentsByType[typeId] : null;
        }

        protected override ComponentKey findOrAttach(ComponentKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // Get-or-add: an existing component of the key's type is returned, and the key is left
            // unattached.
            ComponentKey existing = findComponent(key.KeyTypeId);
            if (existing != null)
            {
                return existing;
            }
            attach(key);
            return key;
        }

        internal bool hasComponent(int typeId)
        {
            return findComponent(typeId) != null;
        }

        protected override void attach(ComponentKey component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            EntityHandle owner = component.C();
            // Attaching a component to its own entity again does nothing.
            if (owner == this)
            {
                return;
            }
            if (owner != null)
            {
                throw new InvalidOperationException(component.GetType().Name + " is already attached to " + owner);
            }
            // Created, Registered and Removing entities all accept components; one attached during
            // Removing, for example by an EntityChangedEvent listener, is still released, since
            // releaseAllComponents runs after the event.
            if (state == State.Removed)
            {
                throw new InvalidOperationException("Cannot add " + component.GetType().Name + " to the removed " + this);
            }
            int typeId = component.KeyTypeId;
            // A second component of the same type replaces the first, which is removed and
            // released, so families see the type leave and then come back.
            if (findComponent(typeId) != null)
            {
                removeComponent(typeId);
            }
            if (typeId >= myComponentsByType.Length)
            {
                // Grows to the larger of typeId + 1 and double the length: from 16, id 20 gives 32
                // and id 40 gives 41.
                ComponentKey[] grown = new ComponentKey[Math.Max(typeId + 1, myComponentsByType.Length * 2)];
                Array.Copy(myComponentsByType, grown, myComponentsByType.Length);
                myComponentsByType = grown;
            }
            myComponentsByType[typeId] = component;
            myComponents.Add(component);
            // attachTo sets the owner before the world is told, so families already see the
            // component attached.
            component.attachTo(this);
            if (state == State.Registered)
            {
                myWorld.onComponentAdded(this);
            }
        }

        // ---- removing ----

        protected override void removeComponent(int typeId)
        {
            ComponentKey component = findComponent(typeId);
            if (component == null)
            {
                return;
            }
            // The world is told before the slot is cleared, while the component can still be
            // found.
            if (state == State.Registered)
            {
                myWorld.onComponentRemoving(this, typeId);
            }
            myComponentsByType[typeId] = null;
            myComponents.remove(component);
            releaseComponent(component);
        }

        private static void releaseComponent(ComponentKey component)
        {
            try
            {
                // If a() throws, A() is skipped, but detach in the finally still clears the owner.
                component.a();
                component.A();
            }
            finally
            {
                component.detach();
            }
        }

        /// <summary>
        /// Releases every component (the world calls it when the entity has left it).
        /// </summary>
        internal void releaseAllComponents()
        {
            Exception first = null;
            // Walks backwards, so the last attached component is released first; an exception does
            // not stop the others, and only the first one is rethrown after both stores are
            // cleared.
            for (int i = myComponents.Count() - 1; i >= 0; i--)
            {
                ComponentKey component = myComponents.GetAt(i);
                try
                {
                    releaseComponent(component);
                }
                catch (Exception e)
                {
                    if (first == null)
                    {
                        first = e;
                    }
                }
            }
            myComponents.clear();
            Array.Clear(myComponentsByType, 0, myComponentsByType.Length);
            if (first != null)
            {
                throw first;
            }
        }

        // ---- reading ----

        /// <summary>
        /// The entity's components, in the order they were attached.
        /// </summary>
        public ReadOnlyList<ComponentKey> getComponents()
        {
            // Returns the live list, so later attaches and removals show through it.
            return myComponents;
        }

        public override string ToString()
        {
            // This text appears in the exception messages of the world and of attach.
            return "Entity#" + myId;
        }
    }
}
