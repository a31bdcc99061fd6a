using GameEntity = EditorEvents.GameEntity;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Waits for its child to succeed: a child that fails is tried again on the next tick.
    /// </summary>
    public class UntilSuccessNode : Node
    {
        private readonly Node myChild;

        public UntilSuccessNode(string name, Node child) : base(name)
        {
            myChild = child;
        }

        public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running)
        {
            if (blackboard.runChild(myChild, 0) == NodeResult.Success)
            {
                return NodeResult.Success;
            }
            return NodeResult.Running;
        }
    }
}
