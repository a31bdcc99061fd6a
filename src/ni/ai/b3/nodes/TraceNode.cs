/*
 * Node that writes its fixed message to the Unity log through Debug.Log and then always succeeds,
 * touching neither the entity nor the blackboard.
 */
namespace ni.ai.b3.nodes {
    using UnityEngine;
    using GameEntity = EditorEvents.GameEntity;

    public class TraceNode : Node {

        private readonly string myText;

        public TraceNode(string message) : base("TraceNode") {

            myText = message;
        }

        public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running) {

            Debug.Log(myText);
            return NodeResult.Success;
        }



    }
}
