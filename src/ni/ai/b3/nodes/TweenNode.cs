/*
 * Node that stays Running until a fixed delay has passed and then succeeds. The deadline is kept
 * in the current stack entry's myFloat, with 0 meaning not yet set.
 */
namespace ni.ai.b3.nodes {
  using GameEntity = EditorEvents.GameEntity;

  public class TweenNode : Node {

    private readonly float myDelay;
    
    public TweenNode(int millisecs, global::Callbacks.FloatHandler operation) : base("TweenNode") {

      // Converts milliseconds to seconds, so 500 becomes 0.5.
      myDelay = millisecs / 1000f;
    }

    public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running) {

      Blackboard.StackEntry stackEntry = blackboard.getCurrentNode();

      if (stackEntry.myFloat == 0) {

        stackEntry.myFloat = global::Application.GameTime.GetTime(true) + myDelay;
      }

      // Keeps returning Running while the deadline minus now is zero or more, so the node succeeds
      // only once the deadline is strictly past.
      if (stackEntry.myFloat - global::Application.GameTime.GetTime(true) >= 0.0f) {
        return NodeResult.Running;
      }

      return NodeResult.Success;
    }
    
    

  }
}
