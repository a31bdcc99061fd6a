/*
 * Behavior-tree node that waits for the worker actions to report completion, then plays one idle
 * animation a set number of times and succeeds. Its progress lives in the entity's
 * WorkStateComponent vars, not the blackboard. The working-process var moves from the
 * actions-complete value to running and then to complete. An idle counter is raised by the
 * animator's end-of-animation hook.
 */
namespace ni.ai.b3.nodes {
  using UnityEngine;
  using GameEntity = EditorEvents.GameEntity;

  public class PlayIdleAnimation : Node {
    
    private static readonly ni.utils.str.Str str_workerAnimationRunning = ni.utils.str.Str.create("workerAnimationRunning");
    private static readonly ni.utils.str.Str str_workerAnimationComplete = ni.utils.str.Str.create("workerAnimationComplete ");
    
    /// <summary>
    /// Each role's list holds a single entry, pairing a sequence name with a number.
    /// </summary>
    private static readonly ni.game.logic.features.IdleAnimationFeature.Animation[] idleAnimationsWorker = {
        new ni.game.logic.features.IdleAnimationFeature.Animation(ni.utils.str.Str.create("work6"), 3)
      };
    private static readonly ni.game.logic.features.IdleAnimationFeature.Animation[] idleAnimationsTaltedex = {
        new ni.game.logic.features.IdleAnimationFeature.Animation(ni.utils.str.Str.create("work0"), 1)
      };
    
    public PlayIdleAnimation() : base("SetAnimation") { }

    public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running) {
 
      Gameplay.WorkStateComponent entityBlackboardComponent = entity.getEntityComponent<Gameplay.WorkStateComponent>(Gameplay.WorkStateComponent.TypeId);
      // This block runs only on the tick where the var still holds the actions-complete value. It
      // overwrites the var at once, so later ticks skip the block and only poll below.
      if (entityBlackboardComponent.Vars.getVar(ni.game.logic.SystemStrings.str_workingProcess) == DoWorkerActions.str_workerActionsComplete) {
        entityBlackboardComponent.Vars.setVar(ni.game.logic.SystemStrings.str_workingProcess, str_workerAnimationRunning);

        Gameplay.MeshAnimatorComponent meshAnimatorComponent = entity.getEntityComponent<Gameplay.MeshAnimatorComponent>(Gameplay.MeshAnimatorComponent.TypeId);
        Gameplay.AnimationComponent deltaTimeUpdaterComponent = entity.getEntityComponent<Gameplay.AnimationComponent>(Gameplay.AnimationComponent.TypeId);
        ni.utils.str.Str entityRole = entity.getEntityComponent<Gameplay.FeatureCallbackRegistry>(Gameplay.FeatureCallbackRegistry.TypeId).descriptor.getRole();
        // Stays null for any role other than worker or taltedex; in that case the error is logged,
        // but the callbacks below are still registered.
        ni.game.logic.features.IdleAnimationFeature.Animation idle = null;
        if (entityRole == ni.game.logic.SystemStrings.str_worker) {
          int randIndex = ni.utils.math.NIMathUtils.randomNormal(0, idleAnimationsWorker.Length);
          idle = idleAnimationsWorker[randIndex];
        } else if (entityRole == taltedex.TaltedexStrings.str_taltedex) {
          int randIndex = ni.utils.math.NIMathUtils.randomNormal(0, idleAnimationsTaltedex.Length);
          idle = idleAnimationsTaltedex[randIndex];
        } else {
          Debug.LogError("wrong role in node PlayIdleAnimation: " + entityRole);
        }

        // The camera change, the sequence switch and the registry update run later, inside the
        // callback passed to Finish. MarkReady is called at the end of that callback.
        deltaTimeUpdaterComponent.Finish(delegate() {

          ni.utils.EntityUtils.setCamera(entity, 6);

          meshAnimatorComponent.MeshAnimator.setSequence(idle.name, ni.animation.mesh.SequenceSwitchType.Normal);
          global::Application.Game2.GameRegistry.update("worker_happy", false, 3);
          deltaTimeUpdaterComponent.MarkReady();
        }, ni.animation.mesh.SequenceSwitchType.Normal);
        // The counter is reset before the hook is installed, so the hook's int cast finds a value
        // on its first call.
        entityBlackboardComponent.Vars.setVar(ni.game.logic.SystemStrings.str_idleCount, 0);
        meshAnimatorComponent.MeshAnimator.setEndAnimationHook(delegate() {

          int idleCount = (int) entityBlackboardComponent.Vars.getVar(ni.game.logic.SystemStrings.str_idleCount);
          idleCount++;

          // Example: with idle.idleCount at 3, the first two animation ends store 1 and 2. The
          // third end marks the process complete and removes the counter.
          if (idleCount >= idle.idleCount) {
            entityBlackboardComponent.Vars.setVar(ni.game.logic.SystemStrings.str_workingProcess, str_workerAnimationComplete);
            entityBlackboardComponent.Vars.remove(ni.game.logic.SystemStrings.str_idleCount);
          } else {
            entityBlackboardComponent.Vars.setVar(ni.game.logic.SystemStrings.str_idleCount, idleCount);
          }
        });
      }

      // A missing var also counts as done. If the node runs without the actions-complete value
      // set, it succeeds at once, and it removes the var on the way out.
      if (entityBlackboardComponent.Vars.getVar(ni.game.logic.SystemStrings.str_workingProcess) == null || entityBlackboardComponent.Vars.getVar(ni.game.logic.SystemStrings.str_workingProcess) == str_workerAnimationComplete) {
        entityBlackboardComponent.Vars.remove(ni.game.logic.SystemStrings.str_workingProcess);
        return NodeResult.Success;
      }

      // Any other value, including the running marker, keeps the node Running.
      return NodeResult.Running;
    }


  }
}
