/*
 * Action node that sends the unit to its worker base entity and dot through UnitsManager when its
 * WorkQueueComponent has a worker feature. It reports Success either way and does not wait for
 * arrival.
 */
using Behaviours;
using ni.ai.b3;
using ni.game.units;
using ni.utils.str;

namespace EditorEvents
{
    public class ReturnToBaseNode : Node
    {
        public ReturnToBaseNode() : base("ReturnToBaseNode") {}

        public override NodeResult doJob(GameEntity unit, Blackboard bb, NodeResult resultCode = NodeResult.Running)
        {
            var wqc = unit.get<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);
            if (wqc != null && wqc.WorkerFeature != null)
            {
                UnitsManager.sendCharacterToBase(unit, wqc.WorkerFeature.myWorkerBaseEntity, Str.create(wqc.WorkerFeature.myDot));
            }
            return NodeResult.Success;
        }
    }
}
