/*
 * Component holding an entity's behaviour-tree Blackboard; Reset clears the reference.
 */
using EditorEvents;
using Game;

namespace Gameplay
{
    public class BlackboardComponent : ComponentKey
    {
        public static readonly int BlackboardTypeId = TypeRegistry.Get(typeof(BlackboardComponent)).GetId();

        public ni.ai.b3.Blackboard Blackboard;

        public override void Reset()
        {
            Blackboard = null;
        }
    }
}
