/*
 * Action node that passes the unit to UnitWorkQueue.parkWorkerAtBase and reports Success in the
 * same tick.
 */
using ni.ai.b3;
using ni.game.logic.workqueue;

namespace EditorEvents
{
    public class ParkAtBaseNode : Node
    {
        public ParkAtBaseNode() : base("ParkAtBaseNode") {}

        public override NodeResult doJob(GameEntity unit, Blackboard bb, NodeResult resultCode = NodeResult.Running)
        {
            UnitWorkQueue.parkWorkerAtBase(unit);
            return NodeResult.Success;
        }
    }
}
