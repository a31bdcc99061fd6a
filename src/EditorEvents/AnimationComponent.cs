/*
 * Behaviour-tree condition node that succeeds while the unit's WorkQueueComponent reports IsQueued
 * and fails otherwise, changing no state.
 */
using Behaviours;
using ni.ai.b3;

namespace EditorEvents
{
    public class IfWorkCancelledNode : Node
    {
        public IfWorkCancelledNode() : base("IfWorkCancelled") {}

        public override NodeResult doJob(GameEntity unit, Blackboard bb, NodeResult resultCode = NodeResult.Running)
        {
            if (unit.get<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId).IsQueued)
            {
                return NodeResult.Success;
            }
            return NodeResult.Failure;
        }
    }
}
