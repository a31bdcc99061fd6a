/*
 * Component holding a per-entity map from Str keys to any value, which the work nodes use for
 * progress, sequences and process state; Reset empties it.
 */
using App.Trees;
using EditorEvents;
using Game;
using ni.utils.str;

namespace Gameplay
{
    public class WorkStateComponent : ComponentKey
    {
        public static readonly int TypeId = TypeRegistry.Get(typeof(WorkStateComponent)).GetId();

        public readonly KeyValueMap<Str, object> Vars = new KeyValueMap<Str, object>();

        public override void Reset()
        {
            Vars.clear();
        }
    }
}
