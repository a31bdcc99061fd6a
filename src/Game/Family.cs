using System;
using System.Collections.Generic;
using App.Trees;
using EditorEvents;

namespace Game
{
    /// <summary>
    /// A set of component types and the entities of the world that match it: entities having every
    /// "all" type and, when "any" types are given, at least one of them. The world keeps the entity list up
    /// to date as entities are added and removed and as components are attached and removed, and it
    /// tells the family's listeners (ISpotListener) when an entity enters or leaves the family.
    /// Families are made by the world (Tweener.All(...).get() and the other builder forms); two families
    /// with the same types are the same object.
    /// </summary>
    public sealed class Family
    {
        private readonly int[] myAll;

        private readonly int[] myAny;

        private readonly IndexedList<EntityHandle> myEntities = new IndexedList<EntityHandle>(64);

        private readonly HashSet<GameEntity> myMembers = new HashSet<GameEntity>();

        private readonly List<ISpotListener> myListeners = new List<ISpotListener>();

        internal Family(int[] all, int[] any)
        {
            myAll = all;
            myAny = any;
        }

        /// <summary>
        /// The entities of the family, in the order they entered it.
        /// </summary>
        internal ReadOnlyList<EntityHandle> getEntities()
        {
            return myEntities;
        }

        internal static string makeKey(int[] all, int[] any)
        {
            return string.Join(",", all) + "|" + string.Join(",", any);
        }

        /// <summary>
        /// Whether the entity matches, counting the component of excludedTypeId as already gone.
        /// </summary>
        internal bool matches(GameEntity entity, int excludedTypeId)
        {
            for (int i = 0; i < myAll.Length; i++)
            {
                if (myAll[i] == excludedTypeId || !entity.hasComponent(myAll[i]))
                {
                    return false;
                }
            }
            if (myAny.Length == 0)
            {
                return true;
            }
            for (int i = 0; i < myAny.Length; i++)
            {
                if (myAny[i] != excludedTypeId && entity.hasComponent(myAny[i]))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool contains(GameEntity entity)
        {
            return myMembers.Contains(entity);
        }

        internal void add(GameEntity entity)
        {
            if (myMembers.Add(entity))
            {
                myEntities.Add(entity);
                for (int i = 0; i < myListeners.Count; i++)
                {
                    myListeners[i].entityAdded(entity);
                }
            }
        }

        internal void remove(GameEntity entity)
        {
            if (myMembers.Remove(entity))
            {
                myEntities.remove(entity);
                for (int i = 0; i < myListeners.Count; i++)
                {
                    myListeners[i].entityRemoved(entity);
                }
            }
        }

        internal void addListener(ISpotListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
            if (!myListeners.Contains(listener))
            {
                myListeners.Add(listener);
            }
        }

        public override string ToString()
        {
            return "Family(" + makeKey(myAll, myAny) + ") x" + myEntities.Count();
        }
    }

    /// <summary>
    /// The types of a family being asked for (Tweener.All / A / AllOf / AnyOf / CreateFilter / CreateQuery /
    /// GetComponentMask); each of its finishing calls gives the world's family of those types.
    /// </summary>
    public sealed class FamilyBuilder
    {
        private readonly TweenSystem myWorld;

        private readonly Type[] myAll;

        private readonly Type[] myAny;

        internal FamilyBuilder(TweenSystem world, Type[] all, Type[] any)
        {
            myWorld = world;
            myAll = all ?? Type.EmptyTypes;
            myAny = any ?? Type.EmptyTypes;
        }

        private Family build()
        {
            return myWorld.getFamily(myAll, myAny);
        }

        public Family get()
        {
            return build();
        }

        /// <summary>
        /// Short name of get().
        /// </summary>
        public Family a()
        {
            return build();
        }

        public Family Build()
        {
            return build();
        }

        public Family GetKey()
        {
            return build();
        }

        public Family GetBitSet()
        {
            return build();
        }

        public Family GetEntities()
        {
            return build();
        }
    }
}
