/*
 * An action that registers a factory for worker actors of a configured role and sets the worker
 * amount for that role in UnitWorkQueue. The factory creates an animated entity in its run
 * sequence and gives it a runToWork behaviour tree. The amount comes from a main-logic variable
 * named after the role when one exists, otherwise from the JSON actorCount, which defaults to 20.
 */
namespace taltedex.logic.features {
    using Application;
    using Callbacks;
    using EditorEvents;
    using Gameplay;
    using ni.ai.b3;
    using ni.game.based;
    using ni.game.logic;
    using ni.game.logic.actions;
    using ni.game.logic.features;
    using ni.game.logic.workqueue;
    using ni.game.units;
    using ni.serialization;
    using ni.utils;
    using ni.utils.str;

    using ni.manuscript;
    using ni.animation.mesh;

    public class CreateBaseOfWorker : ActionBase {
        private Str myActorRole = Str.Empty;
        private int myActorCount;

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);
            myActorRole = json.getStr("actorRole");
            myActorCount = json.getInt("actorCount", 20);
        }

        public override ActionBase createInstance() {
            return new CreateBaseOfWorker();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete) {
            base.process(feature, entity, complete);

            // The factory is registered on every process call; the lambda itself runs only when
            // Game2.Descriptors invokes the factory for this role.
            Game2.Descriptors.registerRoleFabric(myActorRole, () => {
                GameEntity newActor = EELevelObject.createEntityForAnimator(myActorRole, SystemStrings.str_run0, null, SequenceSwitchType.Normal);
                UnitsManager.insertBrain(newActor, AIEngine.getBTree(SystemStrings.str_runToWork));
                newActor.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator().setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
                return newActor;
            });

            // A logic variable whose name equals the role takes priority over actorCount; its
            // value is cast to int.
            var actorStr = Game2.MainLogic.tryGetVariable(myActorRole);
            if (actorStr != null) {
                UnitWorkQueue.registerWorkersAmount(myActorRole, (int)actorStr.getValue());
            }
            else {
                UnitWorkQueue.registerWorkersAmount(myActorRole, myActorCount);
            }

            complete.Invoke();
        }
    }
}
