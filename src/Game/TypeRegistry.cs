using System;
using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// Gives every component type a sequential id (0, 1, 2...) the first time the type is asked for.
    /// Components keep their id in a static field (TypeRegistry.A(typeof(X)).A()); entities index their
    /// components by it, and families and the world's component keys resolve their types through it.
    /// </summary>
    public static class TypeRegistry
    {
        /// <summary>
        /// The registration of one component type.
        /// </summary>
        public sealed class Entry
        {
            private readonly Type myType;
            private readonly int myId;

            internal Entry(Type type, int id)
            {
                myType = type;
                myId = id;
            }

            /// <summary>The id of the type.</summary>
            public int GetId()
            {
                return myId;
            }

            /// <summary>The id of the type (short name).</summary>
            public int A()
            {
                return myId;
            }

            public override string ToString()
            {
                return myType.Name + "#" + myId;
            }
        }

        private static readonly object myLock = new object();
        private static readonly Dictionary<Type, Entry> myEntries = new Dictionary<Type, Entry>();

        /// <summary>
        /// The entry of the type, registering it with the next id when it is new.
        /// </summary>
        public static Entry Get(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            lock (myLock)
            {
                Entry entry;
                if (!myEntries.TryGetValue(type, out entry))
                {
                    entry = new Entry(type, myEntries.Count);
                    myEntries.Add(type, entry);
                }
                return entry;
            }
        }

        /// <summary>
        /// Short name of Get(Type).
        /// </summary>
        public static Entry A(Type type)
        {
            return Get(type);
        }

        /// <summary>
        /// How many types have an id so far.
        /// </summary>
        public static int Count
        {
            get
            {
                lock (myLock)
                {
                    return myEntries.Count;
                }
            }
        }
    }
}
