/*
 * Keeps the world's registered entities and its component families in step. Entities come from
 * createEntity, get components while Created, and join through registerEntity, which enters them
 * into every matching family at once. While an entity is Registered, GameEntity.attach and
 * removeComponent call onComponentAdded and onComponentRemoving, so family membership follows each
 * change. getFamily builds a family on first request from the entities already present and returns
 * the same one for the same type ids afterwards. unregisterEntity takes an entity out of its
 * families and the list, fires EntityChangedEvent, then releases its components and marks it
 * Removed.
 */
using System;
using System.Collections.Generic;
using Application;
using Game;
using Gameplay;

namespace EditorEvents
{
    /// <summary>
    /// The entity store behind Game2.Tweener: the entities in the world and the families kept up to date.
    /// The constructor takes the expected numbers of entities and of components; the first sizes the entity
    /// store (components live on their entities).
    /// </summary>
    public class EntityTweenSystem : TweenSystem
    {
        /// <summary>
        /// Registered entities in no fixed order, since a removal moves the last entry into the
        /// gap.
        /// </summary>
        private readonly List<GameEntity> myEntities;

        /// <summary>
        /// Position of each registered entity in myEntities; registerEntity and removeFromList keep
        /// it equal to the list index.
        /// </summary>
        private readonly Dictionary<GameEntity, int> myEntityIndexes;

        /// <summary>
        /// Families keyed by their sorted type ids, so a repeated request returns the same Family.
        /// </summary>
        private readonly Dictionary<string, Family> myFamiliesByKey = new Dictionary<string, Family>();

        /// <summary>
        /// The same families as a list, walked on every component change and every removal.
        /// </summary>
        private readonly List<Family> myFamilies = new List<Family>();

        /// <summary>
        /// Scratch buffer shared by onComponentAdded and onComponentRemoving to collect families
        /// before any is changed.
        /// </summary>
        private readonly List<Family> myChanged = new List<Family>();

        /// <summary>
        /// Last id handed out; ids start at 1 and are not reused within this world.
        /// </summary>
        private int myLastEntityId;

        public EntityTweenSystem(int entityCapacity, int componentCapacity)
        {
            // Math.Max keeps a negative count from reaching the List and Dictionary constructors,
            // which reject it with ArgumentOutOfRangeException.
            myEntities = new List<GameEntity>(Math.Max(0, entityCapacity));
            myEntityIndexes = new Dictionary<GameEntity, int>(Math.Max(0, entityCapacity));
        }

        /// <summary>
        /// A new entity, not yet in the world, with its NameComponent: every entity has a name (views set it
        /// as they are built, ApplyTransform and the logs read it).
        /// </summary>
        public override GameEntity createEntity()
        {
            // Incrementing before use makes the first entity Entity#1.
            myLastEntityId++;
            GameEntity entity = new GameEntity(this, myLastEntityId);
            // Attached while the entity is still Created, so no family hears of it; registerEntity
            // catches up later.
            entity.addComponent(createComponent<NameComponent>());
            return entity;
        }

        public override void registerEntity(GameEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (entity.World != this)
            {
                throw new InvalidOperationException(entity + " belongs to another world");
            }
            // Registering an already Registered entity is a no-op; only Removing or Removed
            // entities throw.
            if (entity.state != GameEntity.State.Created)
            {
                if (entity.state == GameEntity.State.Registered)
                {
                    return;
                }
                throw new InvalidOperationException("Cannot add the removed " + entity + " to the world");
            }
            entity.state = GameEntity.State.Registered;
            // The index is recorded before the add, so it equals the new element's position.
            myEntityIndexes.Add(entity, myEntities.Count);
            myEntities.Add(entity);
            // Components attached before registration never reached the families, so this one pass
            // enters every family the entity matches.
            onComponentAdded(entity);
        }

        public override void unregisterEntity(EntityHandle handle)
        {
            if (handle == null)
            {
                return;
            }
            GameEntity entity = handle.E();
            // Entities of another world and ones already leaving are ignored, so a nested call
            // from an EntityChangedEvent listener does not run the removal twice.
            if (entity.World != this || entity.state == GameEntity.State.Removing || entity.state == GameEntity.State.Removed)
            {
                return;
            }
            // A Created entity was never in the list or any family; it still fires the event and
            // has its components released.
            bool wasRegistered = entity.state == GameEntity.State.Registered;
            entity.state = GameEntity.State.Removing;
            try
            {
                if (wasRegistered)
                {
                    for (int i = 0; i < myFamilies.Count; i++)
                    {
                        myFamilies[i].remove(entity);
                    }
                    removeFromList(entity);
                }
                // Fired after the entity has left its families but while its components are still
                // attached, so listeners can read them.
                Game2.Events.fireEvent(new EntityChangedEvent(entity));
            }
            finally
            {
                // Release runs even if a listener throws, and the inner finally marks the entity
                // Removed even if a release throws; the exception still propagates.
                try
                {
                    entity.releaseAllComponents();
                }
                finally
                {
                    entity.state = GameEntity.State.Removed;
                }
            }
        }

        /// <summary>
        /// Removes in constant time by moving the last entity into the freed slot: with [A, B, C]
        /// and A at 0, C moves to 0, its index becomes 0, and the list ends as [C, B].
        /// </summary>
        private void removeFromList(GameEntity entity)
        {
            int index;
            if (!myEntityIndexes.TryGetValue(entity, out index))
            {
                return;
            }
            myEntityIndexes.Remove(entity);
            int last = myEntities.Count - 1;
            if (index != last)
            {
                GameEntity moved = myEntities[last];
                myEntities[index] = moved;
                myEntityIndexes[moved] = index;
            }
            myEntities.RemoveAt(last);
        }

        internal override Family getFamily(Type[] all, Type[] any)
        {
            // Ids are sorted and deduplicated, so the same types given in any order or repeated
            // produce the same key and the same family.
            int[] allIds = toIds(all);
            int[] anyIds = toIds(any);
            string key = Family.makeKey(allIds, anyIds);
            Family family;
            if (!myFamiliesByKey.TryGetValue(key, out family))
            {
                family = new Family(allIds, anyIds);
                myFamiliesByKey.Add(key, family);
                myFamilies.Add(family);
                // A new family is filled once from the entities present; after that the component
                // hooks and unregisterEntity keep it current.
                for (int i = 0; i < myEntities.Count; i++)
                {
                    if (family.matches(myEntities[i], -1))
                    {
                        family.add(myEntities[i]);
                    }
                }
            }
            return family;
        }

        private static int[] toIds(Type[] types)
        {
            // SortedSet drops duplicates and orders ascending: ids 7, 3, 7 become [3, 7].
            SortedSet<int> ids = new SortedSet<int>();
            for (int i = 0; i < types.Length; i++)
            {
                if (types[i] == null)
                {
                    throw new ArgumentNullException("types[" + i + "]");
                }
                ids.Add(TypeRegistry.Get(types[i]).GetId());
            }
            int[] result = new int[ids.Count];
            ids.CopyTo(result);
            return result;
        }

        internal override void onComponentAdded(GameEntity entity)
        {
            // The families are collected first and changed afterwards; copying to an array and
            // clearing the shared buffer before any add means a nested call that reuses the buffer
            // cannot disturb this loop.
            myChanged.Clear();
            for (int i = 0; i < myFamilies.Count; i++)
            {
                Family family = myFamilies[i];
                // Only families the entity is not yet in and now matches are entered; -1 is the
                // value used when no component is leaving.
                if (!family.contains(entity) && family.matches(entity, -1))
                {
                    myChanged.Add(family);
                }
            }
            Family[] entered = myChanged.ToArray();
            myChanged.Clear();
            for (int i = 0; i < entered.Length; i++)
            {
                entered[i].add(entity);
            }
        }

        internal override void onComponentRemoving(GameEntity entity, int typeId)
        {
            myChanged.Clear();
            for (int i = 0; i < myFamilies.Count; i++)
            {
                Family family = myFamilies[i];
                // The leaving component is still attached here, because GameEntity.removeComponent
                // calls this before clearing its slot, so its typeId goes to matches to judge the
                // entity without it.
                if (family.contains(entity) && !family.matches(entity, typeId))
                {
                    myChanged.Add(family);
                }
            }
            Family[] left = myChanged.ToArray();
            myChanged.Clear();
            for (int i = 0; i < left.Length; i++)
            {
                left[i].remove(entity);
            }
        }
    }
}
