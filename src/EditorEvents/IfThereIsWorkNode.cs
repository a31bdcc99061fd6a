/*
 * Condition node that asks UnitWorkQueue whether there is work for the unit's role.
 */
using Gameplay;
using ni.ai.b3;
using ni.game.logic.workqueue;

namespace EditorEvents
{
    public class IfThereIsWorkNode : Node
    {
        public IfThereIsWorkNode() : base("IfThereIsWork") {}

        public override NodeResult doJob(GameEntity unit, Blackboard bb, NodeResult resultCode = NodeResult.Running)
        {
            var registry = unit.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
            // A unit without a FeatureCallbackRegistry fails here without the queue being queried.
            if (registry != null && UnitWorkQueue.isThereWork(registry.descriptor.getRole()))
            {
                return NodeResult.Success;
            }
            return NodeResult.Failure;
        }
    }
}
