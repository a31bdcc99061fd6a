/*
 * An action that, when its conditions hold, copies the world position of each of the entity's dots
 * into its WorkStateComponent vars. Each key is the dot name with "Position" appended. The action
 * then completes.
 */
namespace taltedex.logic.features {
    using Callbacks;
    using EditorEvents;
    using Game;
    using Gameplay;
    using ni.events;
    using ni.game.logic.actions;
    using ni.game.logic.features;
    using ni.game.spots;
    using ni.utils.str;

    public class SaveDotPositionsToBlackBoardAction : ActionBase {
        private static readonly Str str_position = Str.create("Position");
        public override ActionBase createInstance() {
            return new SaveDotPositionsToBlackBoardAction();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete) {
            base.process(feature, entity, complete);
            if (checkAllConditions(entity)) {
                var dots = entity.a<DotManager>(DotManager.TypeId);
                var blackboard = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);
                var list = dots.GetDots();
                for (int i = 0; i < list.A(); i++) {
                    // The position is read through the static DotManager lookup by entity handle
                    // and dot name. For a dot named "hand" the key built below is "handPosition".
                    var position = DotManager.GetDotPosition((EntityHandle)entity, list.b(i).myData);

                    blackboard.Vars.a(Str.create(list.b(i).myData.String + str_position.String), position);
                }
            }

            complete.Invoke();
        }
    }
}
