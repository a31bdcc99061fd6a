/*
 * Node that writes a fixed bool under a fixed name into the blackboard and always succeeds on the
 * same tick.
 */
namespace ni.ai.b3.nodes {
  using GameEntity = EditorEvents.GameEntity;
  
  public class SetBoolVar : Node {
    private ni.utils.str.Str myName;
    
    private bool myValue;
    
    public SetBoolVar(ni.utils.str.Str name, bool value) : base("SetBoolVar") {
      myName = name;
      myValue = value;
    }
    
    public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running) {
      blackboard.setBoolVar(myName, myValue);
      return NodeResult.Success;
    }
  }
}
