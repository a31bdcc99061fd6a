/*
 * Declares editor event payloads derived from AbstractEvent. Each one only carries its constructor
 * arguments in public fields, and the three parameterless types carry no data, so listeners tell
 * them apart by type alone.
 */
using Game;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.ui;
using ni.utils.str;

namespace EditorEvents
{
    public class NamedFlagEvent : AbstractEvent
    {
        public Str Name;
        public bool Flag;

        public NamedFlagEvent(Str name, bool flag)
        {
            Name = name;
            Flag = flag;
        }
    }


    public class MeshAnimatorSelectedEvent : AbstractEvent
    {
        public EntityHandle Context;
        public MeshAnimator Animator;


        public MeshAnimatorSelectedEvent(EntityHandle context, MeshAnimator animator)
        {
            Context = context;
            Animator = animator;
        }
    }


    public class NameEvent : AbstractEvent
    {
        /// <summary>
        /// Unlike the other payload fields, Name is readonly and cannot change after construction.
        /// </summary>
        public readonly Str Name;


        public NameEvent(Str name)
        {
            Name = name;
        }
    }


    public class ObjectSelectedEvent : AbstractEvent
    {
        /// <summary>
        /// MeshAnimatorEditorPanel listens for this event but re-reads the selection instead of
        /// reading Target.
        /// </summary>
        public BaseObject Target;


        public ObjectSelectedEvent(BaseObject target)
        {
            Target = target;
        }
    }




    public class SceneResetEvent : AbstractEvent
    {
        public SceneResetEvent()
        {
        }
    }


    public class EditorRefreshEvent : AbstractEvent
    {
        public EditorRefreshEvent()
        {
        }
    }



    public class SelectionClearedEvent : AbstractEvent
    {
        public SelectionClearedEvent()
        {
        }
    }
}
