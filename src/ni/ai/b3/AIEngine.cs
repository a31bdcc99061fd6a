using App.Trees;
using EditorEvents;
using ni.ai.b3.nodes;
using ni.game.logic;
using ni.utils.str;
using UnityEngine;

namespace ni.ai.b3
{
    /// <summary>
    /// The behaviour trees of the game, by name. A tree is built on first request and then shared by every entity
    /// that runs it (nodes keep their per-entity state in the entity's Blackboard). Trees switch to one another by
    /// name (SetB3).
    ///
    /// pathFollowing: wait until the SpotPath is no longer active (arrived), then call Vars["actionsAtPlace"]; ends.
    /// idle (worker parked at base): forever, when the role has work, ask for it; GetWork gives the worker runToWork.
    /// runToWork: wait until at the work place or the work is cancelled; cancelled: stop and go to runToBase;
    ///   else do the work, the worker actions, the idle animation, take the "on finish" sequence, then take the next
    ///   work at once if there is some, else runToBase.
    /// runToBase: walk back to the base, taking work on the way if some comes; at the base park and go to idle.
    /// emptyBrain: does nothing (ends at once).
    /// </summary>
    public static class AIEngine
    {
        private class TreeTable : ILookupTable
        {
            public Node get(Str key)
            {
                return getBTree(key);
            }
        }

        private static readonly KeyValueMap<Str, Node> myTrees = new KeyValueMap<Str, Node>();

        private static readonly ILookupTable myLookupTable = new TreeTable();

        /// <summary>
        /// The tree of that name, or null (with an error logged) when there is no such tree.
        /// </summary>
        public static Node getBTree(Str name)
        {
            if (Str.isNullOrEmpty(name))
            {
                return null;
            }
            Node tree = myTrees.get(name);
            if (tree == null)
            {
                tree = createBTree(name);
                if (tree == null)
                {
                    Debug.LogError("AIEngine: no behaviour tree named " + name);
                    return null;
                }
                myTrees.put(name, tree);
            }
            return tree;
        }

        private static Node createBTree(Str name)
        {
            if (name == SystemStrings.str_pathFollowing)
            {
                return new SequenceNode(name.String,
                    new UntilSuccessNode("WaitAtPlace", new IfAtPlaceNode()),
                    new ActionsAtPlaceNode());
            }
            if (name == SystemStrings.str_idle)
            {
                return new RepeatNode(name.String, takeWork());
            }
            if (name == SystemStrings.str_runToWork)
            {
                return new SequenceNode(name.String,
                    new UntilSuccessNode("WaitAtWorkPlace", new SelectorNode("AtPlaceOrCancelled",
                        new IfAtPlaceNode(),
                        new IfWorkCancelledNode())),
                    new SetBoolVar(SystemStrings.str_IsRunningToWork, false),
                    new SelectorNode("WorkOrGoBack",
                        new SequenceNode("Cancelled",
                            new IfWorkCancelledNode(),
                            new PathFollowComponent(false),
                            new SetB3(myLookupTable, SystemStrings.str_runToBase)),
                        new SequenceNode("Work",
                            new UnitWorkNode(),
                            new DoWorkerActions(),
                            new PlayIdleAnimation(),
                            new SetAnimation(SystemStrings.str_actorSequenceOnFinish, true),
                            new SelectorNode("NextWorkOrGoBack",
                                takeWork(),
                                new SetB3(myLookupTable, SystemStrings.str_runToBase)))));
            }
            if (name == SystemStrings.str_runToBase)
            {
                return new SequenceNode(name.String,
                    new ReturnToBaseNode(),
                    new UntilSuccessNode("WaitAtBase", new SelectorNode("WorkOrAtBase",
                        takeWork(),
                        new IfAtPlaceNode())),
                    new ParkAtBaseNode(),
                    new SetB3(myLookupTable, SystemStrings.str_idle));
            }
            if (name == SystemStrings.str_emptyBrain)
            {
                return new SequenceNode(name.String);
            }
            return null;
        }

        // succeeds when the worker got work (GetWork then gives the worker the runToWork tree)
        private static Node takeWork()
        {
            return new SequenceNode("TakeWork", new IfThereIsWorkNode(), new GetWorkNode());
        }
    }
}
