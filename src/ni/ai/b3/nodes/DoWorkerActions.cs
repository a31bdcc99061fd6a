using Behaviours;
using Gameplay;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.utils.str;
using GameEntity = EditorEvents.GameEntity;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// After a worker has finished an actor work: runs the work's actions for the worker ("workCompletedWorker" of
    /// the worker's role, if any) and, once they are done, sets the worker's Vars[workingProcess] to
    /// <see cref="str_workerActionsComplete"/> (which PlayIdleAnimation waits for). Running until then.
    /// Succeeds at once, leaving workingProcess alone, when the worker's job is not an actor work.
    /// </summary>
    public class DoWorkerActions : Node
    {
        public static readonly Str str_workerActionsComplete = Str.create("workerActionsComplete");

        public DoWorkerActions() : base("DoWorkerActions") { }

        public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running)
        {
            WorkStateComponent workerState = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            Blackboard.StackEntry stackEntry = blackboard.getCurrentNode();

            if (stackEntry.myInt == 0)
            {
                stackEntry.myInt = 1;

                WorkQueueComponent wqc = entity.get<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);
                AddEntityToQueueEvent work = wqc == null ? null : wqc.AddEntityEvent;
                if (work == null || !work.myIsActorWorkFeature || work.myActorWorkFeature == null)
                {
                    return NodeResult.Success;
                }

                Str role = entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getRole();
                FeatureBase workerFeature = work.myActorWorkFeature.getWorkCompletedWorkerFeature(role);
                if (workerFeature == null)
                {
                    workerState.Vars.set(SystemStrings.str_workingProcess, str_workerActionsComplete);
                }
                else
                {
                    workerFeature.doActions(entity, delegate
                    {
                        workerState.Vars.set(SystemStrings.str_workingProcess, str_workerActionsComplete);
                    });
                }
            }

            if (ReferenceEquals(workerState.Vars.get(SystemStrings.str_workingProcess), str_workerActionsComplete))
            {
                return NodeResult.Success;
            }
            return NodeResult.Running;
        }
    }
}
