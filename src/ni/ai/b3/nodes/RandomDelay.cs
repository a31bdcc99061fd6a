/*
 * Node that waits for a randomized time and then succeeds. It finishes earlier if an optional
 * child node reports success.
 */
namespace ni.ai.b3.nodes {
  using GameEntity = EditorEvents.GameEntity;

  public class RandomDelay : Node {

    private int myDelay;
    private int myDiff;

    private Node myNode;

    public RandomDelay(int millisecs, int diff, Node tillSuccess = null) : base("Delay") {

      myDelay = millisecs;
      myDiff = diff;
      myNode = tillSuccess;
    }

    public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running) {


      // The child runs on every tick before the timer is checked; a Failure or Running result from
      // it is ignored.
      if (myNode != null) {

        NodeResult nodeResult = myNode.doJob(entity, blackboard, childResult);
        if (nodeResult == NodeResult.Success) {

          return NodeResult.Success;
        }
      }


      Blackboard.StackEntry stackEntry = blackboard.getCurrentNode();

      // A myFloat of 0 means no deadline has been set yet, so the first tick stores now plus the
      // random delay.
      if (stackEntry.myFloat == 0) {

        // For example, a delay of 1000 and a diff of 200 pass 800 and 1200 to randomNormal, and
        // the result is divided by 1000 to give seconds.
        float time = ni.utils.math.NIMathUtils.randomNormal(myDelay - myDiff, myDelay + myDiff) / 1000.0f;
        stackEntry.myFloat = global::Application.GameTime.GetTime(true) + time;
      }

      if (global::Application.GameTime.GetTime(true) < stackEntry.myFloat) {
        return NodeResult.Running;
      }

      return NodeResult.Success;
    }
  }
}
