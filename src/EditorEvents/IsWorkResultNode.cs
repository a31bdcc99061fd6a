/*
 * Condition node built with one result string; it succeeds when the unit's current work event
 * assigns that result to the first actor data entry of the unit's role.
 */
using Behaviours;
using Gameplay;
using ni.ai.b3;
using ni.utils.str;

namespace EditorEvents
{
    public class IsWorkResultNode : Node
    {
        private Str result;

        public IsWorkResultNode(Str result) : base("IsWorkResult")
        {
            this.result = result;
        }

        public override NodeResult doJob(GameEntity unit, Blackboard bb, NodeResult resultCode = NodeResult.Running)
        {
            var wqc = unit.get<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);
            Str role = unit.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getRole();
            // The comparison is by reference, so the result must be the same Str instance stored
            // in the actor data; an equal but separate string fails, and so does a unit with no
            // event.
            if (wqc.AddEntityEvent != null && (object) wqc.AddEntityEvent.getActorData(role, 0).myResult == (object) result)
            {
                return NodeResult.Success;
            }
            return NodeResult.Failure;
        }
    }
}
