using System;
using System.Collections.Generic;
using Application;
using ni.ai.b3;
using ni.ai.b3.nodes;
using ni.utils.str;
using Xunit;
using GameEntity = EditorEvents.GameEntity;

namespace Tests.Logic
{
    // Trees run as the game runs a brain: new Blackboard(entity) + setRootTask (UnitsManager.insertBrain), then
    // Blackboard.update once a frame (BlackboardSystem).
    public class BehaviourTreeTests
    {
        /// <summary>
        /// Shared by every leaf of a test; tick clears it before each update.
        /// </summary>
        private readonly List<string> myLog = new List<string>();

        // A leaf that notes "name:scratch" on each tick (the scratch counts the ticks of its current run) and gives the
        // next of its results (the last one again once they are used up).
        private class Leaf : Node
        {
            private readonly string myName;
            private readonly List<string> myLog;
            private readonly NodeResult[] myResults;
            private int myTicks;

            public Leaf(string name, List<string> log, params NodeResult[] results) : base(name)
            {
                myName = name;
                myLog = log;
                myResults = results;
            }

            public override NodeResult doJob(GameEntity entity, Blackboard blackboard, NodeResult childResult = NodeResult.Running)
            {
                // The scratch is the blackboard's entry for this node in the current run; the
                // post-increment logs its value before the tick, so a fresh run logs 0.
                Blackboard.StackEntry scratch = blackboard.getCurrentNode();
                myLog.Add(myName + ":" + scratch.myInt++);
                // A leaf given no results throws on its first tick, the broken node below.
                if (myResults.Length == 0)
                {
                    throw new InvalidOperationException("leaf " + myName + " broke");
                }
                // The index is clamped: results {Running, Success} give Running, then Success on
                // every later tick. myTicks lives in the Leaf object and is never reset, unlike
                // the scratch, which belongs to the run.
                return myResults[Math.Min(myTicks++, myResults.Length - 1)];
            }
        }

        /// <summary>
        /// A lookup that answers every key with the same tree.
        /// </summary>
        private class Trees : ILookupTable
        {
            public Node myTree;

            public Node get(Str key)
            {
                return myTree;
            }
        }

        private Leaf leaf(string name, params NodeResult[] results)
        {
            return new Leaf(name, myLog, results);
        }

        private List<string> tick(Blackboard brain)
        {
            myLog.Clear();
            brain.update();
            // A copy, so the next tick's Clear does not empty what the caller holds.
            return new List<string>(myLog);
        }

        [Fact]
        public void SelectorAndSequenceTickToSuccess()
        {
            var brain = new Blackboard(null);
            Node tree = new SelectorNode("root",
                new SequenceNode("attack", leaf("see", NodeResult.Success), leaf("reach", NodeResult.Failure)),
                new SequenceNode("patrol", leaf("walk", NodeResult.Running, NodeResult.Success, NodeResult.Running), leaf("look", NodeResult.Success)),
                leaf("never", NodeResult.Success));
            brain.setRootTask(tree);

            // Attack fails at reach, so the selector moves on to patrol; walk is Running, which
            // ends the tick there.
            Assert.Equal(new List<string> { "see:0", "reach:0", "walk:0" }, tick(brain));
            // goes on from the running node, which keeps its scratch
            Assert.Equal(new List<string> { "walk:1", "look:0" }, tick(brain));
            // the tree has ended
            Assert.Empty(tick(brain));

            // given again, it starts from its beginning with fresh scratch
            brain.setRootTask(tree);
            // This run repeats the first one only because walk now gives its third result,
            // Running: a leaf's myTicks carries over between runs.
            Assert.Equal(new List<string> { "see:0", "reach:0", "walk:0" }, tick(brain));
        }

        [Fact]
        public void FailureRetryRepeatSwitchAndBrokenNode()
        {
            var failing = new Blackboard(null);
            failing.setRootTask(new SequenceNode("root",
                new UntilSuccessNode("waitDoor", leaf("door", NodeResult.Failure, NodeResult.Failure, NodeResult.Success)),
                new SelectorNode("tools", leaf("axe", NodeResult.Failure), leaf("saw", NodeResult.Failure)),
                leaf("never", NodeResult.Success)));
            // Each failure of door makes UntilSuccess retry on the next tick with fresh scratch,
            // hence door:0 each time. On the third tick door succeeds, both tools fail, the
            // sequence fails and never is not reached.
            Assert.Equal(new List<string> { "door:0" }, tick(failing));
            Assert.Equal(new List<string> { "door:0" }, tick(failing));
            Assert.Equal(new List<string> { "door:0", "axe:0", "saw:0" }, tick(failing));
            Assert.Empty(tick(failing));

            var repeating = new Blackboard(null);
            repeating.setRootTask(new RepeatNode("forever", leaf("step", NodeResult.Running, NodeResult.Success)));
            Assert.Equal(new List<string> { "step:0" }, tick(repeating));
            Assert.Equal(new List<string> { "step:1" }, tick(repeating));
            // Step succeeded on the previous tick, so Repeat starts it again with fresh scratch.
            Assert.Equal(new List<string> { "step:0" }, tick(repeating));

            // SetB3 switches the brain to another tree: the rest of this tick is dropped, the new tree runs next tick
            var trees = new Trees { myTree = leaf("other", NodeResult.Success) };
            var switching = new Blackboard(null);
            switching.setRootTask(new SequenceNode("root", leaf("first", NodeResult.Success), new SetB3(trees, Str.create("other")), leaf("never", NodeResult.Success)));
            Assert.Equal(new List<string> { "first:0" }, tick(switching));
            Assert.Equal(new List<string> { "other:0" }, tick(switching));
            Assert.Empty(tick(switching));

            // a node that throws is reported and stops its tree
            var broken = new Blackboard(null);
            broken.setRootTask(new RepeatNode("forever", leaf("broken")));
            // Cleared first, so Assert.Single counts only the exception thrown here.
            Game2.Errors.clearExceptions();
            Assert.Equal(new List<string> { "broken:0" }, tick(broken));
            // After the throw, the Repeat does not tick the leaf again.
            Assert.Empty(tick(broken));
            Assert.Single(Game2.Errors.getNewExceptions());
        }
    }
}
