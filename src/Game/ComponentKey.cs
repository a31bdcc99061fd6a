using Application;
using ni.serialization;

namespace Game
{
    /// <summary>
    /// The base of every component of the entity system (Game2.Tweener).
    /// A component holds data only; systems and callers read and write it through its entity.
    /// An instance also serves as the "key" of its type: the world's key calls (Tweener.GetKey&lt;T&gt;()
    /// and the like) return a fresh component, and an entity lookup given such a key returns the
    /// entity's component of that type, attaching the key when the entity has none (get-or-add).
    /// </summary>
    public abstract class ComponentKey : ISerializable
    {
        private EntityHandle myOwner;

        private int myTypeId = -1;

        /// <summary>
        /// The id of this component's type (TypeRegistry).
        /// </summary>
        internal int KeyTypeId
        {
            get
            {
                if (myTypeId < 0)
                {
                    myTypeId = TypeRegistry.Get(GetType()).GetId();
                }
                return myTypeId;
            }
        }

        /// <summary>
        /// The entity this component is attached to (null while detached).
        /// </summary>
        public EntityHandle C()
        {
            return myOwner;
        }

        internal void attachTo(EntityHandle owner)
        {
            myOwner = owner;
            b();
        }

        internal void detach()
        {
            myOwner = null;
        }

        /// <summary>
        /// Called by the world when it creates the component (Tweener.createComponent and the key calls).
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Called when the component is attached to an entity; its owner (C()) is set by then.
        /// </summary>
        public virtual void b()
        {
        }

        /// <summary>
        /// Drops the references the component holds to other objects (features, events, queues);
        /// called when its entity leaves the world, before the full reset.
        /// </summary>
        public virtual void a()
        {
        }

        /// <summary>
        /// Resets the component to its initial state. The world calls it when the component is released
        /// (removed from its entity, or the entity destroyed), while C() is still its entity.
        /// Components override either A() or Reset(); this one runs Reset().
        /// </summary>
        public virtual void A()
        {
            Reset();
        }

        /// <summary>
        /// The same reset as A(), under its long name. Override one of the two; call A() or reset().
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Resets the component (runs whichever of A()/Reset() the component overrides).
        /// </summary>
        public void reset()
        {
            A();
        }

        /// <summary>
        /// Writes the component to the debug log (BaseObject.report).
        /// </summary>
        public virtual void report()
        {
            Logger logger = Game2.GetCoreLogger(LogCategories.Debug);
            if (logger == null)
            {
                return;
            }
            string text;
            try
            {
                JsonSerializer json = new JsonSerializer();
                serialize(json);
                text = json.serializeWithoutIndent();
            }
            catch (System.Exception e)
            {
                text = "<" + e.GetType().Name + ">";
            }
            logger.log("blue", "  " + GetType().Name + " = " + text);
        }

        public virtual void serialize(JsonSerializer json)
        {
        }

        public virtual void unSerialize(JsonSerializer json)
        {
        }
    }
}
