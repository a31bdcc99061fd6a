/*
 * Node that switches the entity's mesh animator to a sequence and always succeeds. The sequence is
 * either the fixed name or, when keyForBlackboard is set, the blackboard string stored under that
 * name. A null name or a missing blackboard string falls back to the animator's default sequence.
 */
namespace ni.ai.b3.nodes {
  using GameEntity = EditorEvents.GameEntity;

  public class SetAnimation : Node {
    private ni.utils.str.Str myAnimation;
    private bool myKeyForBlackboard;

    public SetAnimation(ni.utils.str.Str animation, bool keyForBlackboard = false) : base("SetAnimation") {
      myAnimation = animation;
      myKeyForBlackboard = keyForBlackboard;
    }

    public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running) {


      Gameplay.MeshAnimatorComponent meshAnimatorComponent = entity.getEntityComponent<Gameplay.MeshAnimatorComponent>(Gameplay.MeshAnimatorComponent.TypeId);
      if (myAnimation != null) {

        if (myKeyForBlackboard) {

          // In this mode myAnimation is the blackboard key, not the sequence name.
          string sequence = blackboard.getStringVar(myAnimation);
          if (sequence != null) {

            meshAnimatorComponent.MeshAnimator.setSequence(ni.utils.str.Str.create(sequence), ni.animation.mesh.SequenceSwitchType.Normal);
            return NodeResult.Success;
          }
        } else {
          meshAnimatorComponent.MeshAnimator.setSequence(myAnimation, ni.animation.mesh.SequenceSwitchType.Normal);
          return NodeResult.Success;
        }
      }

      meshAnimatorComponent.MeshAnimator.setSequence(meshAnimatorComponent.MeshAnimator.getDefaultSequence(), ni.animation.mesh.SequenceSwitchType.Normal);
      return NodeResult.Success;
    }
  }
}
