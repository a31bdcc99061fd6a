/*
 * Condition node that succeeds once the unit's SpotPath is inactive, as PathFollowSystem leaves it
 * at a path's end, and fails while it is active.
 */
using Gameplay;
using ni.ai.b3;

namespace EditorEvents
{
    public class IfAtPlaceNode : Node
    {
        public IfAtPlaceNode() : base("IfAtPlace") {}

        public override NodeResult doJob(GameEntity unit, Blackboard bb, NodeResult resultCode = NodeResult.Running)
        {
            if (!unit.get<SpotPath>(SpotPath.SpotPathTypeId).IsActive)
            {
                return NodeResult.Success;
            }
            return NodeResult.Failure;
        }
    }
}
