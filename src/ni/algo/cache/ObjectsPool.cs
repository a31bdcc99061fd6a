using System.Collections.Generic;

namespace ni.algo.cache
{
    /// <summary>
    /// A pool of reusable objects. Objects come from the creator when the pool is empty,
    /// are prepared by the allocator when handed out, and are cleaned by the disposer when given back.
    /// At most <c>capacity</c> free objects are kept.
    /// </summary>
    public class ObjectsPool
    {
        private readonly Stack<object> freeObjects = new Stack<object>();

        private int capacity;
        private ICreator creator;
        private IAllocator allocator;
        private IDisposer disposer;

        public ObjectsPool()
        {
        }

        public ObjectsPool(int capacity, ICreator creator, IAllocator allocator, IDisposer disposer)
        {
            _init(string.Empty, capacity, creator, allocator, disposer);
        }

        protected void _init(string name, int capacity, ICreator creator, IAllocator allocator, IDisposer disposer)
        {
            this.capacity = capacity;
            this.creator = creator;
            this.allocator = allocator;
            this.disposer = disposer;
        }

        public object allocPooledObject()
        {
            object obj = null;

            lock (freeObjects)
            {
                if (freeObjects.Count > 0)
                {
                    obj = freeObjects.Pop();
                }
            }

            if (obj == null)
            {
                obj = creator.create();
            }

            if (allocator != null)
            {
                allocator.allocate(obj);
            }

            return obj;
        }

        public void dispose(object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (disposer != null)
            {
                disposer.dispose(obj);
            }

            lock (freeObjects)
            {
                if (freeObjects.Count < capacity)
                {
                    freeObjects.Push(obj);
                }
            }
        }
    }
}
