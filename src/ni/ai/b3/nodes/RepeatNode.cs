using GameEntity = EditorEvents.GameEntity;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Runs its child over and over (a child that ends starts again on the next tick); never ends by itself.
    /// </summary>
    public class RepeatNode : Node
    {
        private readonly Node myChild;

        public RepeatNode(string name, Node child) : base(name)
        {
            myChild = child;
        }

        public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running)
        {
            blackboard.runChild(myChild, 0);
            return NodeResult.Running;
        }
    }
}
