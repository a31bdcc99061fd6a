/*
 * Node that fires a fixed signal string through the blackboard and always returns Success on the
 * same tick.
 */
namespace ni.ai.b3.nodes {
  using GameEntity = EditorEvents.GameEntity;
  
  public class SignalActor : Node {
    
    private string mySignal;
    
    public SignalActor(string signal) : base("SignalActor") {
      mySignal = signal;
    }

    public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running) {

      blackboard.fireSignal(mySignal);
      return NodeResult.Success;
    }
    
  }
}
