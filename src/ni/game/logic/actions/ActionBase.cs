/*
 * Holds the data and checks of a game action and runs lists of actions for a feature. loadFromJson
 * reads blackboard strings, an object name and a list of conditions, turning each known condition
 * type into a closure over _entityForConditions. checkAllConditions sets that field first and then
 * evaluates the block, so conditions see the entity from the latest call. addBlackboardValue
 * writes assignment strings into WorkStateComponent vars. processAllActions runs an action list
 * either all at once, or one by one with each action started from the previous action's completion
 * callback.
 */
using System;
using App.Trees;
using Application;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using SUtils = ni.utils.str;

namespace ni.game.logic.actions
{
    public class ActionBase
    {
        /// <summary>
        /// Raw assignment strings as read from JSON, in the "key=value;key=value" form that
        /// addBlackboardValue accepts; empty when the JSON key is missing.
        /// </summary>
        protected string myBlackboard = "";
        protected string myNewBlackboard = "";
        protected readonly ConditionBlock myConditionBlock = new ConditionBlock();
        
        static readonly SUtils.Str str_hasLabel = SUtils.Str.create("hasLabel");
        static readonly SUtils.Str str_BlackboardContainsKey = SUtils.Str.create("blackboardContainsKey");
        static readonly SUtils.Str str_BlackboardNotContainsKey = SUtils.Str.create("blackboardNotContainsKey");
        static readonly SUtils.Str str_collectorsEdition = SUtils.Str.create("collectorsEdition");
        static readonly SUtils.Str str_standardEdition = SUtils.Str.create("standardEdition");
        /// <summary>
        /// No-op completion passed to actions in sync mode, where processAllActions does not wait
        /// for completions.
        /// </summary>
        private static Callback emptyDelegate = () =>
        {
        };
        protected SUtils.Str myObjName;

        private SUtils.Str myType;

        private GameEntity myEntity;
        /// <summary>
        /// Entity read by every condition closure; checkAllConditions sets it just before the block
        /// is evaluated.
        /// </summary>
        private GameEntity _entityForConditions;

        public void setType(SUtils.Str actionType)
        {
            myType = actionType;
        }

        public virtual SUtils.Str getType()
        {
            return myType;
        }

        public SUtils.Str getObjName()
        {
            return myObjName;
        }

        /// <summary>
        /// Overridable factory; the base version returns a plain ActionBase with none of this
        /// instance's loaded data.
        /// </summary>
        public virtual ActionBase createInstance()
        {
            return new ActionBase();
        }

        public virtual void loadFromJson(JsonSerializer actionJson)
        {
            myBlackboard = actionJson.getString("blackboard", "");
            myNewBlackboard = actionJson.getString("newBlackboard", "");
            myObjName = actionJson.getStr("objName", SUtils.Str.Empty);

            // Each entry is matched by its type string; an entry of any other type adds no
            // condition.
            var conditions = actionJson.getArray("conditions");

            if (conditions != null)
            {
                for (int i = 0; i < conditions.size(); i++)
                {
                    var condition = conditions.getItem(i);
                    SUtils.Str type = condition.getStr("type");
                    if (type == str_hasLabel)
                    {
                        // The label is captured per entry. With no target entity this check
                        // passes.
                        SUtils.Str label = condition.getStr("label");
                        new Condition(myConditionBlock, () =>
                        {
                            return (_entityForConditions == null) || LabelComponent.HasLabel(_entityForConditions, label);
                        }).type = type;
                    }
                    else if (type == str_BlackboardContainsKey)
                    {
                        // The contains check fails when there is no target entity, while the
                        // not-contains check below passes in that case.
                        SUtils.Str key = condition.getStr("key");
                        new Condition(myConditionBlock, () =>
                        {
                            return (_entityForConditions != null) && (EntityUtils.getObjectFromBlackboard(_entityForConditions, key) != null);
                        }).type = type;
                    }
                    else if (type == str_BlackboardNotContainsKey)
                    {
                        SUtils.Str key = condition.getStr("key");
                        new Condition(myConditionBlock, () =>
                        {
                            return (_entityForConditions == null) || (EntityUtils.getObjectFromBlackboard(_entityForConditions, key) == null);
                        }).type = type;
                    }
                    else if (type == str_collectorsEdition)
                    {
                        // Edition checks ignore the entity and read the global configuration each
                        // time they are evaluated.
                        new Condition(myConditionBlock, () => 
                        {
                            return Configuration.GetCollectorsEdition();
                        }).type = type;
                    }
                    else if (type == str_standardEdition)
                    {
                        new Condition(myConditionBlock, () => 
                        {
                            return !Configuration.GetCollectorsEdition();
                        }).type = type;
                    }
                }
            }
        }

        /// <summary>
        /// The target is passed through a shared field rather than to the closures, so it stays set
        /// after the call returns.
        /// </summary>
        public bool checkAllConditions(GameEntity targetEntity)
        {
            _entityForConditions = targetEntity;
            return myConditionBlock.checkAllConditions();
        }

        /// <summary>
        /// Applies assignments separated by ';', for example "a=1;b=this", one at a time in order,
        /// so a later assignment to the same key overwrites an earlier one. forCreatedObject picks
        /// whose blackboard is written: the new entity when true, the caller otherwise.
        /// </summary>
        protected static void addBlackboardValue(EntityHandle caller, EntityHandle entity, string blackboardString, bool forCreatedObject)
        {
            string[] blackboardValues = blackboardString.Split(';');
            
            foreach (var blackboardValue in blackboardValues)
            {
                _addBlackboardValue(caller, entity, blackboardValue, forCreatedObject);
            }
        }

        private static void _addBlackboardValue(EntityHandle caller, EntityHandle newEntity, string blackboardString, bool forCreatedObject)
        {
            // Malformed parts such as an empty string or "a=b=c" give null and are skipped without
            // any error.
            var blackboard = parseBlackboard(blackboardString);
            if (blackboard != null)
            {
                WorkStateComponent blackboardComponent;
                if (forCreatedObject)
                {
                    blackboardComponent = newEntity.get<WorkStateComponent>(WorkStateComponent.TypeId);
                }
                else
                {
                    blackboardComponent = caller.get<WorkStateComponent>(WorkStateComponent.TypeId);
                }
                if (blackboardComponent != null)
                {
                    // Value forms: a "$blackboard." reference copies the named entry, so
                    // "gold=$blackboard.coins" stores the caller's coins value under gold; "this"
                    // stores the caller handle, "new" the new entity, and anything else the raw
                    // string.
                    object value;
                    if (blackboard[1].IndexOf("$blackboard.") != -1)
                    {
                        string valueKey = blackboard[1].Substring("$blackboard.".Length);
                        // The source is the caller's blackboard even when the target is the new
                        // entity.
                        value = caller.get<WorkStateComponent>(WorkStateComponent.TypeId).Vars.getValueForKey(SUtils.Str.create(valueKey));
                    }
                    else if (blackboard[1] == "this")
                    {
                        value = caller;
                    }
                    else if (blackboard[1] == "new")
                    {
                        value = newEntity;
                    }
                    else
                    {
                        value = blackboard[1];
                    }
                    blackboardComponent.Vars.setValueForKey(SUtils.Str.create(blackboard[0]), value);
                }
            }
        }

        /// <summary>
        /// Returns the key and value around a single '='; any other count of '=' yields null.
        /// </summary>
        private static string[] parseBlackboard(string blackboard)
        {
            if (!string.IsNullOrEmpty(blackboard))
            {
                string[] blackboardParts = blackboard.Split('=');
                if (blackboardParts.Length == 2)
                {
                    return blackboardParts;
                }
            }

            return null;
        }

        public virtual void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
        }

        /// <summary>
        /// Runs actions[index], and from its completion callback schedules the next index through
        /// Game2.LateUpdateLoop.run with delay 0 rather than calling it directly. complete runs
        /// after the last action. If an action never calls its callback, the chain stops there and
        /// complete is not called.
        /// </summary>
        private static void iterateActions(FeatureBase feature, IndexedList<ActionBase> actions, int index, GameEntity entity, Callback complete)
        {
            try
            {
                actions.get(index).process(feature, entity, () =>
                {
                    var next = index + 1;
                    if (next < actions.size())
                    {
                        Game2.LateUpdateLoop.run(0, () =>
                        {
                            iterateActions(feature, actions, next, entity, complete);

                        }, "iterateActions", false, 0);
                    }
                    else
                    {
                        complete();
                    }
                });

            }
            catch (Exception e)
            {
                // An exception thrown while starting this action ends the chain: the error is
                // registered, complete is called and later actions are skipped.
                Game2.Errors.registerException(e, "");
                complete();
            }
        }

        /// <summary>
        /// An empty list completes at once. Sync features start every action in order, ignore their
        /// completions, register and skip any that throw, then call complete once; other features
        /// run the chain through iterateActions.
        /// </summary>
        public static void processAllActions(FeatureBase feature, IndexedList<ActionBase> actions, GameEntity entity, Callback complete)
        {
            if (actions.size() != 0)
            {
                if (feature.Sync)
                {
                    for (int i = 0, size = actions.size(); i < size; ++i)
                    {
                        try
                        {
                            actions.get(i).process(feature, entity, emptyDelegate);
                        }
                        catch (Exception e)
                        {
                            Game2.Errors.registerException(e, "");
                        }
                    }

                    complete();
                }
                else
                {
                    iterateActions(feature, actions, 0, entity, complete);
                }
            }
            else
            {
                complete();
            }
        }
    }
}
