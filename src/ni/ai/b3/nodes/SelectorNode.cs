using GameEntity = EditorEvents.GameEntity;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Ticks its children in order until one does not fail: succeeds as soon as one succeeds, fails when all have
    /// failed; while a child is Running the selector is Running and goes on from that child on the next tick.
    /// </summary>
    public class SelectorNode : Node
    {
        private readonly Node[] myChildren;

        public SelectorNode(string name, params Node[] children) : base(name)
        {
            myChildren = children;
        }

        public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running)
        {
            Blackboard.StackEntry stackEntry = blackboard.getCurrentNode();
            for (int i = stackEntry.myInt; i < myChildren.Length; i++)
            {
                NodeResult result = blackboard.runChild(myChildren[i], i);
                if (result == NodeResult.Running)
                {
                    stackEntry.myInt = i;
                    return NodeResult.Running;
                }
                if (result == NodeResult.Success)
                {
                    return NodeResult.Success;
                }
            }
            return NodeResult.Failure;
        }
    }
}
