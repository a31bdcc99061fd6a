/*
 * Node that replaces the blackboard's root task with the tree found under a name in the lookup
 * table, then succeeds. The Guard call receives the looked-up node and a message naming the tree.
 */
namespace ni.ai.b3.nodes {
  using GameEntity = EditorEvents.GameEntity;

  public class SetB3 : Node {

    private ILookupTable myTable;

    private ni.utils.str.Str myB3Name;

    public SetB3(ILookupTable table, ni.utils.str.Str b3Name) : base("SetB3") {
      myTable = table;

      myB3Name = b3Name;
    }

    public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running) {

      Node node = myTable.get(myB3Name);

      ni.utils.debug.Guard.NullLocalVariable(node, "Cannot find B3: " + myB3Name);
      blackboard.setRootTask(node);

      return NodeResult.Success;
    }


  }
}
