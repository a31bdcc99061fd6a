using System;
using System.Collections.Generic;
using App.Trees;

namespace Game
{
    /// <summary>
    /// A system of the world (Game2.Tweener.addSystem): each world update it ticks every entity of its family.
    /// Systems run by ascending priority; systems of the same priority run in the order they were added.
    /// </summary>
    public abstract class DynamicSystem
    {
        private readonly Family myFamily;

        private readonly int myPriority;

        private readonly List<EntityHandle> myPass = new List<EntityHandle>();

        private float myDeltaTime;

        protected DynamicSystem(Family family, int priority)
        {
            if (family == null)
            {
                throw new ArgumentNullException("family");
            }
            myFamily = family;
            myPriority = priority;
        }

        internal int Priority
        {
            get { return myPriority; }
        }

        /// <summary>
        /// Called once per matching entity and update, with the update's delta time (seconds).
        /// </summary>
        protected abstract void Tick(EntityHandle entity, float deltaTime);

        /// <summary>
        /// One world update: keeps the delta time and ticks the family's entities.
        /// </summary>
        public virtual void update(float deltaTime)
        {
            myDeltaTime = deltaTime;
            processEntities(true);
        }

        /// <summary>
        /// Ticks the family's entities with the delta time of the current update, skipping entities removed
        /// meanwhile. With copyFirst the entities are copied out of the family before the first tick, so ticks
        /// may add and remove entities; without it the family's own list is walked (ticks must not change it).
        /// </summary>
        protected void processEntities(bool copyFirst)
        {
            ReadOnlyList<EntityHandle> entities = myFamily.getEntities();
            if (!copyFirst)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    EntityHandle entity = entities.GetAt(i);
                    if (entity.isAlive())
                    {
                        Tick(entity, myDeltaTime);
                    }
                }
                return;
            }
            List<EntityHandle> pass = myPass.Count == 0 ? myPass : new List<EntityHandle>();
            entities.CopyTo(pass);
            try
            {
                for (int i = 0; i < pass.Count; i++)
                {
                    EntityHandle entity = pass[i];
                    if (entity.isAlive())
                    {
                        Tick(entity, myDeltaTime);
                    }
                }
            }
            finally
            {
                pass.Clear();
            }
        }
    }
}
