using GameEntity = EditorEvents.GameEntity;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Ticks its children in order: fails as soon as one fails, succeeds when all have succeeded; while a child is
    /// Running the sequence is Running and goes on from that child on the next tick.
    /// </summary>
    public class SequenceNode : Node
    {
        private readonly Node[] myChildren;

        public SequenceNode(string name, params Node[] children) : base(name)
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
                if (result == NodeResult.Failure)
                {
                    return NodeResult.Failure;
                }
            }
            return NodeResult.Success;
        }
    }
}
