/*
 * Action node that sets the unit's SpotPath.IsActive to the flag given at construction, which
 * PathFollowSystem reads to move or skip the entity; it always succeeds.
 */
using Gameplay;
using ni.ai.b3;

namespace EditorEvents
{
    public class PathFollowComponent : Node
    {
        private bool isActive;

        public PathFollowComponent(bool isActive) : base("SetFollowFlag")
        {
            this.isActive = isActive;
        }

        public override NodeResult doJob(GameEntity unit, Blackboard bb, NodeResult resultCode = NodeResult.Running)
        {
            unit.get<SpotPath>(SpotPath.SpotPathTypeId).IsActive = isActive;
            return NodeResult.Success;
        }
    }
}
