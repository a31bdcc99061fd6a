/*
 * Behaviour-tree node that tries to get new work for a unit from UnitWorkQueue, keyed by the
 * unit's role. It refuses a unit whose current event gives its role the bag result while it is not
 * queued. It then limits requests per role through a static map, and only then frees the worker
 * and asks the queue to accept work.
 */
using App.Trees;
using Application;
using Behaviours;
using Gameplay;
using ni.ai.b3;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.utils.str;

namespace EditorEvents
{
    public class GetWorkNode : Node
    {
        private const float REQUEST_INTERVAL = 0.25f;

        /// <summary>
        /// Static and keyed by role, so every unit of one role shares a single request window
        /// across all GetWorkNode instances.
        /// </summary>
        private static KeyValueMap<Str, float> lastRequestTimes = new KeyValueMap<Str, float>();

        public GetWorkNode() : base("GetWork") {}

        public override NodeResult doJob(GameEntity unit, Blackboard bb, NodeResult resultCode = NodeResult.Running)
        {
            var wqc = unit.get<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);
            Str role = unit.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getRole();
            // The bag result is compared by reference with SystemStrings.str_bagResult.
            if (wqc.AddEntityEvent != null && !wqc.IsQueued && (object) wqc.AddEntityEvent.getActorData(role, 0).myResult == (object) SystemStrings.str_bagResult)
            {
                return NodeResult.Failure;
            }

            Str workRole = unit.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getRole();
            float now = GameTime.ScaledTime();
            float lastRequestTime = lastRequestTimes.get(workRole);
            // Example: last request for this role at 10.0 and now 10.1 gives 0.1, under 0.25, so
            // the node fails without touching the queue.
            if (now - lastRequestTime < REQUEST_INTERVAL)
            {
                return NodeResult.Failure;
            }
            // The time is stored before acceptWork, so a failed attempt still blocks the role for
            // the interval.
            lastRequestTimes.set(workRole, now);

            UnitWorkQueue.freeWorker(workRole, unit);
            if (UnitWorkQueue.acceptWork(workRole, unit))
            {
                return NodeResult.Success;
            }
            return NodeResult.Failure;
        }
    }
}
