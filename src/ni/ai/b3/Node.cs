using GameEntity = EditorEvents.GameEntity;

namespace ni.ai.b3
{
    /// <summary>
    /// A node of a behaviour tree. Trees are shared by every entity that runs them, so a node keeps no per-entity state:
    /// what it must remember between ticks goes into <see cref="Blackboard.getCurrentNode"/> (zeroed each time the node
    /// starts) or into the entity's components.
    /// </summary>
    public abstract class Node
    {
        private readonly string myName;

        protected Node(string name)
        {
            myName = name;
        }

        /// <summary>
        /// One tick of the node for the entity. Running: call me again next tick; Success/Failure: done.
        /// </summary>
        public abstract NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running);

        public override string ToString()
        {
            return myName;
        }
    }
}
