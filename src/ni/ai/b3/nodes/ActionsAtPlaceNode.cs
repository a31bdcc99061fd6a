using Callbacks;
using Gameplay;
using ni.game.logic;
using GameEntity = EditorEvents.GameEntity;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Calls the Callback the entity's owner left in the entity's blackboard (WorkStateComponent.Vars) under
    /// "actionsAtPlace" — what to do once the entity has arrived (PatrolFeature: walk the next leg; BirdsHolder: hide
    /// the bird).
    /// </summary>
    public class ActionsAtPlaceNode : Node
    {
        public ActionsAtPlaceNode() : base("ActionsAtPlace") { }

        public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running)
        {
            WorkStateComponent workState = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
            Callback actionsAtPlace = workState == null ? null : workState.Vars.get(SystemStrings.str_actionsAtPlace) as Callback;
            if (actionsAtPlace != null)
            {
                actionsAtPlace();
            }
            return NodeResult.Success;
        }
    }
}
