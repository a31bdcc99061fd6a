using System;
using System.Collections.Generic;
using App.Trees;
using Application;
using ni.utils.str;
using GameEntity = EditorEvents.GameEntity;

namespace ni.ai.b3
{
    /// <summary>
    /// The brain of one entity (held by its BlackboardComponent): the behaviour tree it runs (root task), the
    /// per-node scratch of the nodes now running, and the tree's own variables. <see cref="update"/> ticks the tree
    /// once (BlackboardSystem calls it every frame). A tree that ends (Success or Failure) stays stopped until
    /// setRootTask gives a tree again; setting a root task while the tree is being ticked abandons the current
    /// tick, and the new tree starts from its beginning on the next one.
    /// </summary>
    public class Blackboard
    {
        /// <summary>
        /// Scratch of one running node: both fields are zero when the node starts, and they are kept for as long as
        /// the node returns Running.
        /// </summary>
        public class StackEntry
        {
            public float myFloat;
            public int myInt;

            internal Node myNode;
            internal int mySlot;
            internal bool myIsActive;

            internal void start(Node node, int slot)
            {
                myFloat = 0f;
                myInt = 0;
                myNode = node;
                mySlot = slot;
                myIsActive = true;
            }

            internal void stop()
            {
                myFloat = 0f;
                myInt = 0;
                myNode = null;
                myIsActive = false;
            }
        }

        /// <summary>
        /// Receives the signals the tree sends to its actor (SignalActor node).
        /// </summary>
        public delegate void SignalHandler(GameEntity entity, string signal);

        private readonly GameEntity myEntity;

        private readonly SignalHandler mySignalHandler;

        private readonly KeyValueMap<Str, object> myVars = new KeyValueMap<Str, object>();

        private readonly List<StackEntry> myStack = new List<StackEntry>();

        private Node myRootTask;

        private bool myIsFinished;

        private bool myIsTicking;

        private int myDepth = -1;

        // changes each time the root task is set: a tick that sees it change stops where it is
        private int myVersion;

        public Blackboard(GameEntity entity, SignalHandler signalHandler = null)
        {
            myEntity = entity;
            mySignalHandler = signalHandler;
        }

        /// <summary>
        /// Makes the tree the one to run; it starts from its beginning on the next tick (null: run nothing).
        /// </summary>
        public void setRootTask(Node rootTask)
        {
            myRootTask = rootTask;
            myIsFinished = false;
            myVersion++;
            for (int i = 0; i < myStack.Count; i++)
            {
                myStack[i].stop();
            }
        }

        /// <summary>
        /// The scratch of the node being ticked now (only valid inside doJob).
        /// </summary>
        public StackEntry getCurrentNode()
        {
            if (myDepth < 0)
            {
                throw new InvalidOperationException("Blackboard.getCurrentNode called outside a tick");
            }
            return myStack[myDepth];
        }

        // ---- variables ----

        public void setBoolVar(Str name, bool value)
        {
            myVars.put(name, value);
        }

        public void setStringVar(Str name, string value)
        {
            myVars.put(name, value);
        }

        /// <summary>
        /// The string variable, null when it was never set.
        /// </summary>
        public string getStringVar(Str name)
        {
            return myVars.get(name) as string;
        }

        /// <summary>
        /// Sends the signal to the actor's signal handler (given to the constructor), if any.
        /// </summary>
        public void fireSignal(string signal)
        {
            if (mySignalHandler != null)
            {
                mySignalHandler(myEntity, signal);
            }
        }

        // ---- ticking ----

        /// <summary>
        /// Ticks the tree once. An exception thrown by a node is reported and stops the tree.
        /// </summary>
        public void update()
        {
            if (myRootTask == null || myIsFinished || myIsTicking)
            {
                return;
            }
            int version = myVersion;
            myIsTicking = true;
            try
            {
                NodeResult result = runNode(myRootTask, 0, 0, NodeResult.Running);
                if (version == myVersion && result != NodeResult.Running)
                {
                    myIsFinished = true;
                }
            }
            catch (Exception e)
            {
                if (version == myVersion)
                {
                    myIsFinished = true;
                    stopFrom(0);
                }
                Game2.Errors.registerException(e, "behaviour tree " + myRootTask);
            }
            finally
            {
                myIsTicking = false;
                myDepth = -1;
            }
        }

        /// <summary>
        /// For composite nodes: ticks their child number slot, one level below the node being ticked. When the tree is
        /// replaced during the child's tick, returns Running and the caller must return at once.
        /// </summary>
        internal NodeResult runChild(Node child, int slot, NodeResult childResult = NodeResult.Running)
        {
            if (myDepth < 0)
            {
                throw new InvalidOperationException("Blackboard.runChild called outside a tick");
            }
            return runNode(child, myDepth + 1, slot, childResult);
        }

        private NodeResult runNode(Node node, int depth, int slot, NodeResult childResult)
        {
            while (myStack.Count <= depth)
            {
                myStack.Add(new StackEntry());
            }
            StackEntry entry = myStack[depth];
            if (!entry.myIsActive || entry.myNode != node || entry.mySlot != slot)
            {
                stopFrom(depth + 1);
                entry.start(node, slot);
            }

            int version = myVersion;
            int parentDepth = myDepth;
            myDepth = depth;
            NodeResult result;
            try
            {
                result = node.doJob(myEntity, this, childResult);
            }
            finally
            {
                myDepth = parentDepth;
            }

            if (version != myVersion)
            {
                return NodeResult.Running;
            }
            if (result != NodeResult.Running)
            {
                stopFrom(depth);
            }
            return result;
        }

        private void stopFrom(int depth)
        {
            for (int i = depth; i < myStack.Count; i++)
            {
                if (myStack[i].myIsActive)
                {
                    myStack[i].stop();
                }
            }
        }
    }
}
