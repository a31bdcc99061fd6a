/*
 * Runs a data-driven game feature: loadFromJson reads its name, indicator, description, costs and
 * action list, and bind later reads the "conditions" array and wires one trigger per condition
 * (click, hover, timer, path check, profile check and others) onto the entity. The Condition
 * objects built in one bind call share a ConditionBlock, and a trigger that fires runs doActions
 * only after checkAllConditions on that block. Each trigger also passes an undo callback to the
 * FeatureCallbackRegistry via Register, keyed by this feature, which unbind hands back through
 * InvokeFor. Timer tweens and progress bars are kept in the entity's WorkStateComponent Vars under
 * keys derived from the feature id, so loadFromJson has to run before bind and the timer methods.
 */
using System.Collections.Generic;
using App.Events;
using App.Trees;
using Application;
using Behaviours;
using TweenManager = Application.TweenManager;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.actions;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.serialization;
using ni.ui;
using ni.utils;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.game.logic.features
{
    using ni.algo.graph;
   public class FeatureBase
   {
      /// <summary>
      /// Each new instance takes the current counter value and then increments it, so ids follow
      /// creation order: the first feature built gets 0, the next 1. The id keys this feature's
      /// timer in the per-entity timer map and forms its progress bar key.
      /// </summary>
      protected readonly int myId = _idGenerator++;
      /// <summary>
      /// Static, so the counter is shared by FeatureBase and every subclass instance.
      /// </summary>
      protected static int _idGenerator = 0;

      public int id => myId;

      /// <summary>
      /// Vars key for the map from feature id to TimerTween that addTimer, removeTimer and
      /// getTimerTweenForFeature use.
      /// </summary>
      private static readonly Str str_feature_timerTween = Str.create("feature_timerTween");
      /// <summary>
      /// Vars key for the callback that detaches hover progress bar delegates. Unlike
      /// myStrWorkProgressBar it has no id suffix, so it is the same key for every feature on an
      /// entity.
      /// </summary>
      private static readonly Str str_removeProgressBarDelegate = Str.create("removeProgressBarDelegate");

      /// <summary>
      /// Kept after loading because bind and getTime read the "conditions" array from it again.
      /// </summary>
      protected JsonSerializer myFeatureJson;
      
      /// <summary>
      /// Becomes "workProgressBar" plus the id in loadFromJson, for example "workProgressBar5" for
      /// id 5. This is the Vars key under which createProgressBar stores this feature's bar.
      /// </summary>
      protected Str myStrWorkProgressBar = Str.Empty;
      
      protected Str myRole;
      private Str myName;
      private bool mySync;

      public bool Sync => mySync;

      /// <summary>
      /// Holds the actions that doActions runs. loadFromJson passes each parsed entry of "actions"
      /// to it in array order, and the constructor argument 8 is the initial capacity.
      /// </summary>
      protected readonly IndexedList<ActionBase> myActions = new IndexedList<ActionBase>(8);
      /// <summary>
      /// Parsed default cost, one CalcVarFloat per name=value pair. getCost may return a filtered
      /// list in its place, but the filter never changes this list.
      /// </summary>
      private readonly List<CalcVarBase> myCost = new List<CalcVarBase>();
      /// <summary>
      /// Checked by isEnoughSpecialValues, which canDoActions calls. spendCost and refundCost go
      /// through getCost and leave these values alone.
      /// </summary>
      private readonly List<CalcVarBase> mySpecialCost = new List<CalcVarBase>();
      /// <summary>
      /// Indicator resource name. In getIndicatorMA the red and green names select a sequence of
      /// the default indicator resource instead of loading a resource by this name.
      /// </summary>
      public Str myIndicator;
      /// <summary>
      /// Defaults to str_default. getIndicatorMA overwrites it with str_notUpdated for red and
      /// green, and setupIndicator then skips the periodic highlight updates.
      /// </summary>
      protected Str myIndicatorType;
      /// <summary>
      /// Passed to LogicHelper.checkSwitchVar. setSwitchVar can replace it after loading.
      /// </summary>
      private Str mySwitchVar;
      private Str myRepeatsVar;
      private Str myButtonBlockedDescription;
      /// <summary>
      /// Name of a level string that, when it is not the Str.Empty instance, bind uses through
      /// updateCostFromVar to override the cost from JSON.
      /// </summary>
      protected Str myCostVarName = Str.Empty;
      private Str myDefaultDescription = Str.Empty;
      /// <summary>
      /// Level string name that bind uses, through updateDescriptionFromVar, to replace the
      /// description.
      /// </summary>
      private Str myDescriptionVar = Str.Empty;
      /// <summary>
      /// Raw "cost" string. updateCostFromVar parses it again when the level string is empty.
      /// </summary>
      protected Str myDefaultCostStr = Str.Empty;
      /// <summary>
      /// Current description. It starts as the JSON description and can be replaced by
      /// setDescription or updateDescriptionFromVar.
      /// </summary>
      private Str myDescription;
      protected Str mySpecialCostStr = Str.Empty;
      private Str mySpecialDescription;
      private string myPresentationName;
      private Str myIconName;

      #region Timer
      /// <summary>
      /// Set from the timer condition's "repeat" flag. The timer completion callback reads it to
      /// decide whether to remove the timer and its progress bar.
      /// </summary>
      private bool myTimerRepeatable;
      /// <summary>
      /// Set from "progressBarCondition". setupTimerProgressBar matches it against the always and
      /// hover values, and any other value creates no bar.
      /// </summary>
      protected Str myTimerProgressBarCondition = Str.Empty;
      /// <summary>
      /// Timer duration. getTimeFromCondition fills it, and getTime returns it when it is nonzero.
      /// </summary>
      private float myTime;
      /// <summary>
      /// Spread from "deltaTime". When it is nonzero, getTimeForTimerTween picks a random duration
      /// around myTime.
      /// </summary>
      private int myDeltaTime;
      /// <summary>
      /// Passed to each new TimerTween when it is created, so changing it later leaves a running
      /// tween unaffected.
      /// </summary>
      protected float myTimerCoeff = 1f;
      /// <summary>
      /// Set when the condition's time string begins with "$". getTime then reads this variable on
      /// every call instead of using the cached value.
      /// </summary>
      private Str myTimeVarName;

      public float timerCoeff
      {
         get { return myTimerCoeff; }
         set { myTimerCoeff = value; }
      }

      public float time
      {
         get { return myTime; }
         set { myTime = value; }
      }
      #endregion

      /// <summary>
      /// Built as the feature name plus ".unbinded". At the end of bind it is passed to Vars.b, and
      /// the unbind callbacks pass it together with str_unbinded to Vars.A.
      /// </summary>
      protected Str myUnbindKey;

      private int myMinLevel;

      /// <summary>
      /// Receives the result of the click condition block's check. The value it returns decides
      /// whether the click runs doActions.
      /// </summary>
      public delegate bool FeatureHookDelegate(EntityHandle entity, FeatureBase feature, bool allConditionsCheckState);
      /// <summary>
      /// Static, so one hook applies to the clicks of every feature. When it is set, its result
      /// replaces checkAllConditions in processClickCondition.
      /// </summary>
      public static FeatureHookDelegate myClickConditionHook;

      private bool myRepeatableInMenu;

      public delegate List<CalcVarBase> CostFilterDelegate(List<CalcVarBase> baseCost);
      /// <summary>
      /// When set, getCost returns its result instead of myCost. That result is what canDoActions,
      /// spendCost and refundCost use, while isEnoughSpecialValues is not filtered.
      /// </summary>
      public CostFilterDelegate myCostFilterDelegate;

      /// <summary>
      /// Neither myActions nor the cost lists are cleared first, so calling this twice appends a
      /// second copy of the actions and costs. A cost entry whose split on '=' gives fewer than two
      /// parts throws when nameVal[1] is indexed.
      /// </summary>
      public virtual void loadFromJson(JsonSerializer featureJson)
      {
         // Set before anything else, so timers created later by this feature find their progress
         // bar key.
         myStrWorkProgressBar = Str.create("workProgressBar" + myId);
         
         myFeatureJson = featureJson;
         myName = myFeatureJson.getStr("name");
         // Depends on myName, which is assigned on the line above.
         myUnbindKey = Str.create(getName() + ".unbinded");
         myIndicator = myFeatureJson.getStr("indicator");
         myIndicatorType = myFeatureJson.getStr("indicatorType", SystemStrings.str_default);
         myDefaultDescription = myFeatureJson.getStr("description");
         myPresentationName = myFeatureJson.getString("presentationName", "");
         myRole = myFeatureJson.getStr("role");
         myIconName = myFeatureJson.getStr("iconName");
         mySwitchVar = myFeatureJson.getStr("switchvar");
         myRepeatsVar = myFeatureJson.getStr("repeatsvar");
         myButtonBlockedDescription = myFeatureJson.getStr("buttonBlockedDescription");
         myMinLevel = myFeatureJson.getInt("minLevel", 0);
         myRepeatableInMenu = myFeatureJson.getBool("repeatableInMenu", false);

         mySync = myFeatureJson.getBool("sync", false);

         // "actions" is optional. When the array is absent the feature loads with no actions.
         JsonSerializer.Array actionsJson = myFeatureJson.getArray("actions");
         if (actionsJson != null)
         {
            int actionsSize = actionsJson.size();
            for (int i = 0; i < actionsSize; i++)
            {
               JsonSerializer actionJson = actionsJson.getItem(i);
               myActions.b(ActionFabric.loadFromJson(actionJson));
            }
         }

         mySpecialDescription = myFeatureJson.getStr("specialDescription");

         myDescriptionVar = myFeatureJson.getStr("descriptionVar");
         myCostVarName = myFeatureJson.getStr("costVar");

         myDefaultCostStr = myFeatureJson.getStr("cost");
         mySpecialCostStr = myFeatureJson.getStr("specialCost");

         // An empty description leaves myDescription as it was, which is null on a fresh instance.
         if (!Str.isNullOrEmpty(myDefaultDescription))
         {
            myDescription = myDefaultDescription;
         }

         // Format is name=value pairs separated by ';'. For example "wood=10;gold=2.5" gives two
         // CalcVarFloat entries: wood 10 and gold 2.5.
         if (!Str.isNullOrEmpty(myDefaultCostStr))
         {
            foreach (Str cost in myDefaultCostStr.split(';'))
            {
               Str[] nameVal = cost.split('=');
               myCost.Add(new CalcVarFloat(nameVal[0], NIMathUtils.ParseToFloat(nameVal[1].ToString()), 
                   0.0f, ""));
            }
         }

         // Same name=value format as the default cost, collected into mySpecialCost.
         if (!Str.isNullOrEmpty(mySpecialCostStr))
         {
            foreach (Str cost in mySpecialCostStr.split(';'))
            {
               Str[] nameVal = cost.split('=');
               mySpecialCost.Add(new CalcVarFloat(nameVal[0], NIMathUtils.ParseToFloat(nameVal[1].ToString()), 
                   0.0f, ""));
            }
         }
      }

      /// <summary>
      /// Returns true for a null or empty string. It returns false when a ';'-separated piece is
      /// empty, when that piece splits on splitter into fewer than two parts, or when the part
      /// before the splitter contains '+' or '='. For example "wood=5" with '=' passes and "wood"
      /// fails. The outer separator is fixed at ';' and only the inner one is a parameter.
      /// </summary>
      private bool isValidJson(Str strFromJson, char splitter)
      {
         if (!Str.isNullOrEmpty(strFromJson))
         {
            foreach (Str cost in strFromJson.split(';'))
            {
               if (Str.isNullOrEmpty(cost))
               {
                  return false;
               }

               Str[] nameVal = cost.split(splitter);
               if (nameVal.Length < 2 || nameVal[0].ToString().Contains("+") || nameVal[0].ToString().Contains("="))
               {
                  return false;
               }
            }
         }

         return true;
      }

      public int getMinLevel()
      {
         return myMinLevel;
      }

      public bool checkSwitchVar()
      {
         return LogicHelper.checkSwitchVar(mySwitchVar);
      }

      public bool checkRepeatsVar()
      {
         return LogicHelper.checkRepeatsVar(myRepeatsVar);
      }

      public Str getSwitchVar()
      {
         return mySwitchVar;
      }

      public void setSwitchVar(Str newValue)
      {
         mySwitchVar = newValue;
      }

      public Str getButtonBlockedDescription()
      {
         return myButtonBlockedDescription;
      }

      public string getIndicator()
      {
         return myIndicator.String;
      }

      public Str getIndicatorType()
      {
         return myIndicatorType;
      }

      public Str getDescription()
      {
         return myDescription;
      }

      public Str getSpecialDescription()
      {
         return mySpecialDescription;
      }

      public void setDescription(Str description)
      {
         myDescription = description;
      }
      public void setDescription(string description)
      {
         myDescription = Str.create(description);
      }

      public string getPresentationName()
      {
         return myPresentationName;
      }

      public Str getIconName()
      {
         return myIconName;
      }

      public void setTimerCoeff(float coeff)
      {
         myTimerCoeff = coeff;
      }

      public Str getName()
      {
         return myName;
      }

      /// <summary>
      /// Метод для получения времени из json
      /// </summary>
      public float getTime()
      {
         if (!Str.isNullOrEmpty(myTimeVarName))
         {
            return TypeConvert.asFloat(Game2.MainLogic.getVariable(myTimeVarName).getValue());
         }
         if (myTime != 0.0f)
         {
            return myTime;
         }

         // size() is called without a null check, so reaching this scan requires the JSON to
         // contain a "conditions" array.
         JsonSerializer.Array conditionsJson = myFeatureJson.getArray("conditions");
         int conditionsSize = conditionsJson.size();
         for (int i = 0; i < conditionsSize; i++)
         {
            JsonSerializer condition = conditionsJson.getItem(i);
            // Condition types are compared by reference, so the Str returned by getStr has to be
            // the same instance as SystemStrings.str_timer.
            if (ReferenceEquals(condition.getStr("type"), SystemStrings.str_timer))
            {
               var value = condition.getString("time", "");
               // For example "$buildTime" reads the main logic variable buildTime.
               if (value.StartsWith("$"))
               {
                  return TypeConvert.asFloat(Game2.MainLogic.getVariable(Str.create(value.Substring(1))).getValue());
               }
               
               var customTime = condition.getStr("customTime");
               if (!Str.isNullOrEmpty(customTime))
               {
                  Str strValue = LevelObject.getLevelObject().getLevelString(customTime);
                  if (strValue != Str.Empty)
                  {
                     return TypeConvert.asFloat(strValue.ToString());
                  }
               }
               else
               {
                  return condition.getFloat("time", 0f);
               }
            }
         }
         return 0.0f;
      }

      /// <summary>
      /// Without a filter the caller receives myCost itself, so changes the caller makes to that
      /// list change this feature's cost.
      /// </summary>
      public List<CalcVarBase> getCost()
      {
         if (myCostFilterDelegate != null)
         {
            return myCostFilterDelegate(myCost);
         }

         return myCost;
      }
      
      public void clearCost()
      {
         myCost.Clear();
      }

      /// <summary>
      /// Copies into the existing list, so references obtained earlier from getCost see the new
      /// contents. Passing the list that getCost returned with no filter set leaves the cost empty,
      /// because the list is cleared before the copy.
      /// </summary>
      public void setCost(List<CalcVarBase> newCost)
      {
         myCost.Clear();
         myCost.AddRange(newCost);
      }

      public List<CalcVarBase> getSpecialCost()
      {
         return mySpecialCost;
      }

      /// <summary>
      /// Returns the first action whose type is the same Str instance as actionType, or null when
      /// none matches.
      /// </summary>
      public ActionBase getActionByType(Str actionType)
      {
         int arraySize = myActions.A();
         for (int i = 0; i < arraySize; i++)
         {
            if (ReferenceEquals(myActions.b(i).getType(), actionType))
            {
               return myActions.b(i);
            }
         }
         
         return null;
      }
      
      /// <summary>
      /// Builds a new list on every call, with the matching actions in their stored order. The list
      /// is empty when nothing matches.
      /// </summary>
      public virtual List<ActionBase> getActionsByType(Str actionType)
      {
         List<ActionBase> finedActions = new List<ActionBase>();
         int arraySize = myActions.A();
         for (int i = 0; i < arraySize; i++)
         {
            if (ReferenceEquals(myActions.b(i).getType(), actionType))
            {
               finedActions.Add(myActions.b(i));
            }
         }

         return finedActions;
      }
      
      /// <summary>
      /// Fails as soon as one cost variable's current value is below the required amount, and
      /// equality is enough to pass. For example, with cost wood=10 a wood value of 7 returns false
      /// and 10 continues to the special cost check.
      /// </summary>
      public virtual bool canDoActions(EntityHandle entity = null)
      {
         List<CalcVarBase> localCost = getCost();
         int costsCount = localCost.Count;

         for (int i = 0; i < costsCount; i++)
         {
            CalcVarBase costVar = localCost[i];
            if (TypeConvert.asFloat(Game2.MainLogic.getVariable(costVar.getName()).getValue()) < TypeConvert.asFloat(costVar.getValue()))
            {
               return false;
            }
         }

         return isEnoughSpecialValues();
      }

      /// <summary>
      /// Same comparison over mySpecialCost with no filter applied. An empty special cost passes.
      /// </summary>
      public bool isEnoughSpecialValues()
      {
         int costsCount = mySpecialCost.Count;
         for (int i = 0; i < costsCount; i++)
         {
            CalcVarBase costVar = mySpecialCost[i];
            if (TypeConvert.asFloat(Game2.MainLogic.getVariable(costVar.getName()).getValue()) < TypeConvert.asFloat(costVar.getValue()))
            {
               return false;
            }
         }

         return true;
      }
      
      /// <summary>
      /// With an ActorWorkFeature that has no actors, it searches for a path from a str_worker
      /// role. Otherwise it checks each actor role and the first failing role decides the result. A
      /// missing or impassable path still counts as reachable when the one and only blocker is the
      /// entity itself. Without an ActorWorkFeature it returns true.
      /// </summary>
      protected bool checkPath(GameEntity entity)
      {
         var actorWork =
            (ActorWorkFeature)entity.a<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getFeature(SystemStrings.str_actorWork);
         WorkerBaseFeature worker;
         List<GameEntity> blockers = null;
         if (actorWork != null && actorWork.getTotalActorsCount() == 0)
         {
            List<Node<SpotNode>> path = WorkerBaseFeature.findPathTo(entity, out worker, SystemStrings.str_worker,
               true, true);
            if (path == null || worker == null || !WorkerBaseFeature.isPathPassable(path, out blockers))
            {
               return blockers != null && blockers.Count == 1 && ReferenceEquals(blockers[0], entity);
            }

            return true;
         }

         if (actorWork != null)
         {
            List<Str> roles = actorWork.getActorRoles();
            int count = roles.Count;

            for (int i = 0; i < count; i++)
            {
               List<Node<SpotNode>> path = WorkerBaseFeature.findPathTo(entity, out worker, roles[i], true, true);
               if (path == null || worker == null || !WorkerBaseFeature.isPathPassable(path, out blockers))
               {
                  return blockers != null && blockers.Count == 1 && ReferenceEquals(blockers[0], entity);
               }
            }
         }

         return true;
      }

      /// <summary>
      /// Does nothing once the animator is no longer alive. Without a delegate, the highlight is on
      /// when the work state has a non-null str_acceptedForWork entry or canDoActions passes,
      /// because &amp;&amp; binds tighter than ||.
      /// </summary>
      protected void updateHighlight(GameEntity entity, MeshAnimator animator, Str trueSequence, Str falseSequence, BoolDelegate conditionDelegate = null)
      {
         if (!animator.isAlive())
         {
            return;
         }

         bool highlighted;
         if (conditionDelegate == null)
         {
            WorkStateComponent workState = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);
            highlighted = workState != null && workState.Vars.B(SystemStrings.str_acceptedForWork) != null || canDoActions();
         }
         else
         {
            highlighted = conditionDelegate();
         }

         animator.setSequence(highlighted ? trueSequence : falseSequence,
            SequenceSwitchType.Normal);
      }

      /// <returns> true - еcли можем выполнить и потратить ресы, false - ресов для выполнения не хватает </returns>
      public bool canDoActionsAndSpend()
      {
         if (canDoActions())
         {
            spendCost();
            return true;
         }

         return false;
      }

      /// <summary>
      /// Decrements each cost variable without checking first, so callers run canDoActions before
      /// it, as canDoActionsAndSpend does.
      /// </summary>
      public void spendCost()
      {
         List<CalcVarBase> localCost = getCost();
         int costsCount = localCost.Count;
         
         for (int i = 0; i < costsCount; i++)
         {
            CalcVarBase costVar = localCost[i];
            Game2.MainLogic.getVariable(costVar.getName()).dec(
               TypeConvert.asFloat(costVar.getValue()));
         }
      }

      /// <summary>
      /// Increments by the cost that getCost returns at refund time. If the filter or the cost
      /// changed since spending, the amount refunded differs from the amount spent.
      /// </summary>
      public void refundCost()
      {
         List<CalcVarBase> localCost = getCost();
         int costsCount = localCost.Count;

         for (int i = 0; i < costsCount; i++)
         {
            CalcVarBase costVar = localCost[i];
            Game2.MainLogic.getVariable(costVar.getName()).inc(
                TypeConvert.asFloat(costVar.getValue()));
         }
      }

      /// <summary>
      /// A null callback is replaced with an empty one so processAllActions always gets a callable
      /// completion. DoActionsEvent is fired after processAllActions returns.
      /// </summary>
      public virtual void doActions(GameEntity entity, Callback completed = null)
      {
         if (completed == null)
         {
            completed = () => {};
         }

         ActionBase.processAllActions(this, myActions, entity,
             completed);

         Game2.Events.fireEvent(new DoActionsEvent(this, myActions, entity));
      }

      public bool hasActions()
      {
         return !myActions.B();
      }

      /// <summary>
      /// Applies the level overrides for cost, description and changeVariables actions before
      /// wiring the indicator and conditions, so those see the level values. Conditions are
      /// processed in array order. An autorun condition runs doActions in the middle of the loop,
      /// before later conditions are wired.
      /// </summary>
      public virtual void bind(GameEntity entity)
      {
         FeatureCallbackRegistry entityComponent = entity.a<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);

         // Compared by reference to the Str.Empty instance, so the override runs for any other
         // value that getStr returned.
         if (!ReferenceEquals(myCostVarName, Str.Empty))
         {
            updateCostFromVar();
         }
         
         if (!ReferenceEquals(myDescriptionVar, Str.Empty))
         {
            updateDescriptionFromVar();
         }

         updateChangeVariableActionsFromVar();
         
         if (!Str.isNullOrEmpty(myIndicator))
         {
            setupIndicator(entity, entityComponent, myIndicator);
         }

         // Used below without a null check, including at the end of bind, so the entity has to
         // carry a WorkStateComponent.
         WorkStateComponent entityBlackboardComponent = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);

         JsonSerializer.Array conditionsJson = myFeatureJson.getArray("conditions");
         if (conditionsJson != null)
         {
            // One block for the whole feature. When a trigger calls checkAllConditions, the check
            // covers the conditions created here for this bind, such as isEnoughResources and
            // checkProfile, and not only the trigger's own condition.
            ConditionBlock conditionBlock = new ConditionBlock();

            int conditionsSize = conditionsJson.size();
            for (int i = 0; i < conditionsSize; i++)
            {
               JsonSerializer condition = conditionsJson.getItem(i);

               var conditionType = condition.getStr("type");

               if (ReferenceEquals(conditionType, SystemStrings.str_blackboard))
               {
                  // A true result stops the loop, so later conditions are not wired. Triggers
                  // already set up for earlier conditions stay registered.
                  if (processBlackboardCondition(condition, entityBlackboardComponent))
                  {
                     break;
                  }
               }
               else
               {
                  if (ReferenceEquals(conditionType, SystemStrings.str_isEnoughResources))
                  {
                     processIsEnoughResourcesCondition(conditionBlock, conditionType);
                  }
                  else
                  {
                     if (ReferenceEquals(conditionType, SystemStrings.str_checkPath))
                     {
                        processCheckPathCondition(entity, condition, conditionBlock, conditionType, entityComponent, entityBlackboardComponent);
                     }
                     else
                     {
                        if (ReferenceEquals(conditionType, SystemStrings.str_click))
                        {
                           processClickCondition(entity, conditionBlock, conditionType, entityComponent, entityBlackboardComponent);
                        }
                        else
                        {
                           if (ReferenceEquals(conditionType, SystemStrings.str_hoverEnter) || ReferenceEquals(conditionType, SystemStrings.str_hoverEnterOnce))
                           {
                              processHoverEnterCondition(entity, conditionBlock, conditionType, entityComponent, entityBlackboardComponent);
                           }
                           else
                           {
                              if (ReferenceEquals(conditionType, SystemStrings.str_hoverLeave))
                              {
                                 processHoverLeaveCondition(entity, conditionBlock, conditionType, entityComponent, entityBlackboardComponent);
                              }
                              else
                              {
                                 if (ReferenceEquals(conditionType, SystemStrings.str_timer))
                                 {
                                    processTimerCondition(entity, conditionBlock, conditionType, condition, entityBlackboardComponent, entityComponent);
                                 }
                                 else
                                 {
                                    if (ReferenceEquals(conditionType, SystemStrings.str_checkProfile))
                                    {
                                       processCheckProfileCondition(condition, conditionBlock, conditionType);
                                    }
                                    else
                                    {
                                       if (ReferenceEquals(conditionType, SystemStrings.str_extraModeAvailable))
                                       {
                                          processExtraModeAvailableCondition(condition, conditionBlock, conditionType);
                                       }
                                       else
                                       {
                                          // Runs the actions at once during bind, without checking
                                          // the block.
                                          if (ReferenceEquals(conditionType, SystemStrings.str_autorun))
                                          {
                                             doActions(entity);
                                          }
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
         
         // Runs after every condition has been processed, including when the blackboard check
         // stopped the loop early.
         entityBlackboardComponent.Vars.b(myUnbindKey);
         Game2.Events.fireEvent(new BindFeatureEvent(entity, this));
      }

      /// <summary>
      /// The variable name and comparison are evaluated each time the block is checked, not at
      /// bind. With gameModePrefix the current mode name is prepended, so mode "hard" with
      /// "levelsWon" reads "hardlevelsWon". Game2.Persistence.a(name) is compared with value by
      /// &gt;=, or by &lt; when revert is set; with value 3, a reading of 3 passes normally and
      /// fails when reverted.
      /// </summary>
      private static void processCheckProfileCondition(JsonSerializer condition, ConditionBlock conditionBlock, Str conditionType)
      {
         var gameModePrefix = condition.getBool("gameModePrefix", false);
         Str variable = condition.getStr("variable");
         var value = condition.getInt("value", 0);
         bool isRevert = condition.getBool("revert", false);
         Condition cond = new Condition(conditionBlock,
             () =>
             {
                Str name;
                if (gameModePrefix)
                {
                   name = Str.create(Game2.GetCurrentModeName().String + variable.String);
                }
                else
                {
                   name = variable;
                }
                
                if (!isRevert)
                {
                   return Game2.Persistence.a(name.String) >= value;
                }
                return Game2.Persistence.a(name.String) < value;
             });
         cond.type = conditionType;
      }

      /// <summary>
      /// Passes when LogicHelper.isExtraModeAvailable equals "value". The default true requires
      /// availability, and false requires its absence.
      /// </summary>
      private static void processExtraModeAvailableCondition(JsonSerializer condition, ConditionBlock conditionBlock, Str conditionType)
      {
         var value = condition.getBool("value", true);
         Condition cond = new Condition(conditionBlock,
             () =>
             {
                return LogicHelper.isExtraModeAvailable() == value;
             });
         cond.type = conditionType;
      }

      /// <summary>
      /// A "$" prefix stores the variable name so getTime follows the variable later, and also
      /// caches its current value. A customTime with a non-empty level string is parsed. Otherwise,
      /// including when that level string is empty, the numeric "time" is used, defaulting to 0.
      /// </summary>
      private void getTimeFromCondition(JsonSerializer condition)
      {
         var value = condition.getString("time", "");
         if (value.StartsWith("$"))
         {
            myTimeVarName = Str.create(value.Substring(1));
            myTime = TypeConvert.asFloat(Game2.MainLogic.getVariable(myTimeVarName).getValue());
            return;
         }
         
         var customTime = condition.getStr("customTime");
         if (!Str.isNullOrEmpty(customTime))
         {
            Str strValue = LevelObject.getLevelObject().getLevelString(customTime);
            if (strValue != Str.Empty)
            {
               myTime = NIMathUtils.ParseToFloat(strValue.ToString());
            }
            else
            {
               myTime = condition.getFloat("time", 0f);
            }
         }
         else
         {
            myTime = condition.getFloat("time", 0f);
         }
      }

      /// <summary>
      /// The timer fields are per feature, so a second timer condition in the same JSON overwrites
      /// the repeat flag, progress bar mode, time and delta set by the first. Checkpoints run their
      /// own actions with an empty completion and are not gated by the block. At the end, doActions
      /// runs only if the block check passes.
      /// </summary>
      private void processTimerCondition(GameEntity entity, ConditionBlock conditionBlock, Str conditionType, JsonSerializer condition, WorkStateComponent blackboardComponent, FeatureCallbackRegistry gameObjectDescriptorComponent)
      {
         Condition cond = new Condition(conditionBlock, null);
         cond.type = conditionType;

         myTimerRepeatable = condition.getBool("repeat", false);
         myTimerProgressBarCondition = condition.getStr("progressBarCondition");
         getTimeFromCondition(condition);
         myDeltaTime = condition.getInt("deltaTime", 0);

         SortedDictionary<float, Callback> timerCheckpoints = new SortedDictionary<float, Callback>();
         JsonSerializer.Array checkpoints = condition.getArray("checkpoints");
         if (checkpoints != null)
         {
            int checkpointsSize = checkpoints.size();
            for (int i = 0; i < checkpointsSize; i++)
            {
               JsonSerializer chc = checkpoints.getItem(i);

               IndexedList<ActionBase> chActions = new IndexedList<ActionBase>(8);

               float currentPoint = chc.getFloat("value", 0f);

               JsonSerializer.Array actions = chc.getArray("actions");
               if (actions != null)
               {
                  int actionsSize = actions.size();
                  for (int j = 0; j < actionsSize; j++)
                  {
                     JsonSerializer action = actions.getItem(j);

                     chActions.b(ActionFabric.loadFromJson(action));
                  }
               }

               // SortedDictionary.Add throws ArgumentException on a duplicate key, so two
               // checkpoints with the same "value" stop bind here.
               timerCheckpoints.Add(currentPoint, () => {
                  ActionBase.processAllActions(this, chActions, entity, () => {}
                  );
               });
            }
         }

         createTimerTween(entity, myTimerRepeatable, timerCheckpoints,
             () => {
                if (cond.checkAllConditions())
                {
                   doActions(entity);
                }

                // A repeatable timer keeps its map entry and progress bar. A one-shot timer
                // removes both after completing, whether or not the actions ran.
                if (!myTimerRepeatable)
                {
                   removeTimer(blackboardComponent,
                      myId, myStrWorkProgressBar);
                }
             });

         gameObjectDescriptorComponent.Register(this, () =>
         {
            blackboardComponent.Vars.A(myUnbindKey, SystemStrings.str_unbinded);
            cancelTimerTween(entity);
         });
      }

      /// <summary>
      /// addCollider(null) is called so the mesh can report hover. The condition check and
      /// doActions run inside the callback passed to Game2.UpdateLoop.A, not directly in the hover
      /// callback.
      /// </summary>
      private void processHoverLeaveCondition(GameEntity entity, ConditionBlock conditionBlock, Str conditionType, FeatureCallbackRegistry gameObjectDescriptorComponent, WorkStateComponent blackboardComponent)
      {
         MeshAnimatorComponent entityViewComponent = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
         BaseObject meshAnimator = entityViewComponent.MeshAnimator();

         meshAnimator.addCollider(null);

         Condition cond = new Condition(conditionBlock, null);
         cond.type = conditionType;

         Callback hoverDelegate = () => {
            Game2.UpdateLoop.A(0, () =>
            {
               if (cond.checkAllConditions())
               {
                  doActions(entity);
               }
            }, "actions", false, 0);
         };

         meshAnimator.addOnHoverLeaveDelegate(hoverDelegate);

         gameObjectDescriptorComponent.Register(this, () =>
         {
            blackboardComponent.Vars.A(myUnbindKey, SystemStrings.str_unbinded);
            meshAnimator.removeOnHoverLeaveDelegate(hoverDelegate);
         });
      }

      /// <summary>
      /// The hoverDelegate variable is declared before the lambda is assigned so the lambda can
      /// refer to itself. C# requires the variable to be definitely assigned before it is captured.
      /// </summary>
      private void processHoverEnterCondition(GameEntity entity, ConditionBlock conditionBlock, Str conditionType, FeatureCallbackRegistry gameObjectDescriptorComponent, WorkStateComponent blackboardComponent)
      {
         MeshAnimatorComponent entityViewComponent = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);

         BaseObject meshAnimator = entityViewComponent.MeshAnimator();
         meshAnimator.addCollider(null);

         Condition cond = new Condition(conditionBlock, null);
         cond.type = conditionType;

         Callback hoverDelegate = null;
         hoverDelegate = () => {
            // Fired on every hover enter, before and regardless of the condition check.
            Game2.Events.fireEvent(new ActionEvent("hoverEnterCondition:" + meshAnimator.getName()));
            Game2.UpdateLoop.A(0, () =>
            {
               if (cond.checkAllConditions())
               {
                  doActions(entity);
               }
            }, "actions", false, 0);
         
            // For hoverEnterOnce the delegate detaches itself after the first enter, and the
            // unbind callback tries to remove it again.
            if (ReferenceEquals(conditionType, SystemStrings.str_hoverEnterOnce))
            {
               meshAnimator.removeOnHoverEnterDelegate(hoverDelegate);
            }
         };

         meshAnimator.addOnHoverEnterDelegate(hoverDelegate);

         gameObjectDescriptorComponent.Register(this, () =>
         {
            blackboardComponent.Vars.A(myUnbindKey, SystemStrings.str_unbinded);
            meshAnimator.removeOnHoverEnterDelegate(hoverDelegate);
         });
      }

      /// <summary>
      /// On a left click it logs, checks the block and lets myClickConditionHook override the
      /// result before running doActions. The unbind callback also removes the collider, clears the
      /// right-click listener and sets IsAttached on the entity's ObjectReferenceComponent.
      /// </summary>
      private void processClickCondition(GameEntity entity, ConditionBlock conditionBlock,
         Str conditionType, FeatureCallbackRegistry gameObjectDescriptorComponent,
         WorkStateComponent blackboardComponent)
      {
         MeshAnimatorComponent entityViewComponent = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
         MeshAnimator meshAnimator = entityViewComponent.MeshAnimator();

         meshAnimator.addCollider(null);

         Condition cond = new Condition(conditionBlock, null);
         cond.type = conditionType;

         Callback leftButtonClickListenerHolder = () => {
            Game2.GetCoreLogger(LogCategories.Player)?.A("blue", "feature click "+getName() +" : " + GetType() +" - " +meshAnimator.name
                                          +" sequence "+ meshAnimator.getSequenceName(meshAnimator.getCurrentSequenceIndex()));

            bool allConditionsCheckState = cond.checkAllConditions();
            var conditionAccepted = allConditionsCheckState;
            if (myClickConditionHook != null)
            {
               conditionAccepted = myClickConditionHook(entity, this, allConditionsCheckState);
            }

            if (conditionAccepted)
            {
               doActions(entity);
            }
         };

         meshAnimator.addLBClickListener(leftButtonClickListenerHolder);

         gameObjectDescriptorComponent.Register(this, () =>
         {
            blackboardComponent.Vars.A(myUnbindKey, SystemStrings.str_unbinded);
            meshAnimator.removeCollider();
            meshAnimator.removeLBClickListener(leftButtonClickListenerHolder);
            meshAnimator.setRBClickListener(null);

            ObjectReferenceComponent clickBlockerComponent = entity.a<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId);
            clickBlockerComponent.IsAttached = true;
         });
      }

      
      /// <summary>
      /// The condition passes when the first entity with targetRole has a passable path to this
      /// entity. Three sources call executeCheckPath: ActionEvents named "SpotUnblocked" or
      /// "gameplay:started", any EntityBindActionEvent, and the job from Game2.LateUpdateLoop.A.
      /// The holders are captured as variables, so the lambdas see values assigned after they were
      /// created.
      /// </summary>
      private void processCheckPathCondition(GameEntity entity, JsonSerializer condition, ConditionBlock conditionBlock, Str conditionType, FeatureCallbackRegistry gameObjectDescriptorComponent, WorkStateComponent blackboardComponent)
      {
         Str targetRole = condition.getStr("targetRole");

         Condition cond = new Condition(conditionBlock,
             () =>
             {
                List<GameEntity> targets = Game2.Descriptors.getEntitiesWithRole(targetRole);
                // With no entity in the role the condition fails. Only targets[0] is tried when
                // there are several.
                if (targets != null && targets.Count != 0)
                {
                   List<Node<SpotNode>> path = WorkerBaseFeature.findPath(targets[0], entity, null, true, false);
                   if (WorkerBaseFeature.isPathPassable(path))
                   {
                      return true;
                   }
                }

                return false;
             });
         cond.type = conditionType;

         IListenerHolder holderActionEvent = null;
         IListenerHolder holderBindEvent = null;

         holderActionEvent = Game2.Events.registerListener<ActionEvent>((evt)=>{
            if (evt.ACTION == "SpotUnblocked" || evt.ACTION == "gameplay:started")
            {
               // After a success both captured holders are null here, so later action events
               // return false before doActions.
               if (executeCheckPath(entity, cond, holderActionEvent, holderBindEvent))
               {
                  holderActionEvent = null;
                  holderBindEvent = null;
               }
            }
         });
         
         holderBindEvent = Game2.Events.registerListener<EntityBindActionEvent>((evt)=>{
            if (executeCheckPath(entity, cond, holderActionEvent, holderBindEvent))
            {
               holderBindEvent = null;
               holderBindEvent = null;
            }
         });

         // The job's callback reuses the same guard. After a success holderBindEvent is null, so
         // executeCheckPath returns false and doActions does not run again.
         Job functionJob = Game2.LateUpdateLoop.A(0, ()=>
         {
            if (executeCheckPath(entity, cond, holderActionEvent, holderBindEvent))
            {
               holderBindEvent = null;
               holderBindEvent = null;
            }
         }, "checkPath", false, 0);
         
         gameObjectDescriptorComponent.Register(this, () =>
         {
            blackboardComponent.Vars.A(myUnbindKey, SystemStrings.str_unbinded);
            holderActionEvent?.unlisten();
            holderBindEvent?.unlisten();
            Game2.LateUpdateLoop.A(functionJob);
         });
      }

      /// <summary>
      /// Returns false without acting while either holder is null. This covers a call made before
      /// both registrations have finished and any call after a success has cleared a holder. On
      /// success it unlistens both holders first, then runs doActions once.
      /// </summary>
      private bool executeCheckPath(GameEntity entity, Condition cond, IListenerHolder holderActionEvent, IListenerHolder holderBindEvent)
      {
         if (cond.checkAllConditions())
         {
            if (holderActionEvent != null)
            {
               holderActionEvent.unlisten();
            }
            else
            {
               return false;
            }

            if (holderBindEvent != null)
            {
               holderBindEvent.unlisten();
            }
            else
            {
               return false;
            }

            doActions(entity);
            return true;
         }

         return false;
      }

      /// <summary>
      /// Calls canDoActions without an entity, so the condition reflects the filtered cost and the
      /// special cost.
      /// </summary>
      private void processIsEnoughResourcesCondition(ConditionBlock conditionBlock, Str conditionType)
      {
         Condition cond = new Condition(conditionBlock,
             () =>
             {
                if (canDoActions())
                {
                   return true;
                }

                return false;
             });
         cond.type = conditionType;
      }

      /// <summary>
      /// Returns true when the blackboard value fails the configured relation, and bind then stops
      /// processing conditions. Without op the entry must equal "value": with var "state" and value
      /// "busy", a stored "idle" returns true. With op "!=", equality returns true. The as-cast
      /// turns a non-string entry into null.
      /// </summary>
      private static bool processBlackboardCondition(JsonSerializer condition, WorkStateComponent blackboardComponent)
      {
         Str varName = condition.getStr("var");
         string blackboardValue = blackboardComponent.Vars.B(varName) as string;
         if (condition.getString("op", "") == "!=")
         {
            if (blackboardValue == condition.getString("value", ""))
            {
               return true;
            }
         }
         else
         {
            if (blackboardValue != condition.getString("value", ""))
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Red and green both load str_indicatorDefaultName and differ only in showing str_idle0 or
      /// str_idle1. They also set myIndicatorType to str_notUpdated, which stops later highlight
      /// updates. Any other name is loaded as a resource and starts on str_idle0.
      /// </summary>
      private MeshAnimator getIndicatorMA(Str name)
      {
         if (name == SystemStrings.str_red)
         {
            MeshAnimator anim = (MeshAnimator)AnimatorRegistry.createFromResource(
                SystemStrings.str_indicatorDefaultName, true, false, false);
            anim.setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
            myIndicatorType = SystemStrings.str_notUpdated;
            return anim;
         }

         if (name == SystemStrings.str_green)
         {
            MeshAnimator anim = (MeshAnimator)AnimatorRegistry.createFromResource(SystemStrings.str_indicatorDefaultName, true, false, false);
            anim.setSequence(SystemStrings.str_idle1, SequenceSwitchType.Normal);
            myIndicatorType = SystemStrings.str_notUpdated;
            return anim;
         }

         MeshAnimator a = (MeshAnimator)AnimatorRegistry.createFromResource(name, true, false,
            false);
         a.setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
         return a;
      }

      /// <summary>
      /// Types other than decor and notUpdated get highlight updates from an ActionEvent listener
      /// and from a job passed to Game2.LateUpdateLoop.A. The repair type only checks resources,
      /// while other types also need checkPath. The help type runs a repeating tween sequence on
      /// the indicator. The unbind callback detaches the part and destroys the indicator later
      /// through a job, if it is still alive.
      /// </summary>
      public void setupIndicator(GameEntity entity, FeatureCallbackRegistry gameObjectDescriptorComponent, Str indicatorName)
      {
         MeshAnimator ind = getIndicatorMA(indicatorName);
         TransformComponent entityViewPart = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
         BaseObject meshAnimator = entityViewPart.Target();
         meshAnimator.addPart(SystemStrings.str_indicator, ind, Vector3.zero, PartTypeEnum.indicator, true);

         IListenerHolder indicatorListener = null;
         Job updateIndicatorJob = null;
         if (!ReferenceEquals(myIndicatorType, SystemStrings.str_decor) && !ReferenceEquals(myIndicatorType, SystemStrings.str_notUpdated))
         {
            BoolDelegate condition = null;
            if (ReferenceEquals(myIndicatorType, SystemStrings.str_repair))
            {
               condition = () => canDoActions(entity);
            }
            else
            {
               condition = () => canDoActions(entity) && checkPath(entity);
            }

            indicatorListener = Game2.Events.registerListener<ActionEvent>((evt)=>
            {
               if (evt.ACTION.Equals("SpotUnblocked") || evt.ACTION.Equals("registerWorkerRole"))
               {
                  updateHighlight(entity, ind,  SystemStrings.str_idle1, SystemStrings.str_idle0, condition);
               }
            });
            updateIndicatorJob = Game2.LateUpdateLoop.A(250, ()=>
            {
               updateHighlight(entity, ind, SystemStrings.str_idle1, SystemStrings.str_idle0, condition);
            }, "updateBuildingIndicator", true, 0);
         }

         ITween showAndHideIndicatorTween = null;
         if (ReferenceEquals(myIndicatorType, SystemStrings.str_help))
         {
            ind.setAlpha(0.0f);

            // Random.value lies in [0, 1], so each delay is between 1 and 4. A value of 0.5 gives
            // 2.5.
            float delayShow = 1 + Random.value * 3;
            float delayHide = 1 + Random.value * 3;
            
            showAndHideIndicatorTween = new TweenSequence(new ITween[] {
               new FloatTween(delayHide, 0.0f, 1.0f, null, (value) => { }, false),
               Tweens.A(ind, true, 0.0f, 1.0f, 0.5f, null),
               new FloatTween(delayShow, 0.0f, 1.0f, null, (value) => { }, false),
               Tweens.A(ind, true, 1.0f, 0.0f, 0.5f, null)
            }, false).ContinueWith(true);
            
            TweenManager.A(showAndHideIndicatorTween);
         }
         
         gameObjectDescriptorComponent.Register(this, () =>
         {
            if (indicatorListener != null)
            {
               indicatorListener.unlisten();
            }

            if (showAndHideIndicatorTween != null)
            {
               TweenManager.a(showAndHideIndicatorTween);
            }

            Game2.LateUpdateLoop.A(updateIndicatorJob);

            meshAnimator.removePart(ind);
            Game2.LateUpdateLoop.A(0, ()=>
            {
               if (ind.isAlive())
               {
                  ind.destroy();
               }
            }, "destroy indicator", false, 0);
         });
      }

      /// <summary>
      /// A non-empty level string replaces the cost. Otherwise the JSON "cost" is parsed again.
      /// When both are empty, myCost keeps its current contents, including anything set through
      /// setCost.
      /// </summary>
      public void updateCostFromVar()
      {
         Str strValue = LevelObject.getLevelObject().getLevelString(myCostVarName);
         if (strValue != Str.Empty)
         {
            myCost.Clear();

            foreach (Str cost in strValue.split(';'))
            {
               Str[] nameVal = cost.split('=');
               myCost.Add(new CalcVarFloat(nameVal[0], NIMathUtils.ParseToFloat(nameVal[1].ToString()),  0.0f, ""));
            }
            
            return;
         }

         if (myDefaultCostStr != Str.Empty)
         {
            myCost.Clear();
            foreach (Str cost in myDefaultCostStr.split(';'))
            {
               Str[] nameVal = cost.split('=');
               myCost.Add(new CalcVarFloat(nameVal[0], NIMathUtils.ParseToFloat(nameVal[1].ToString()), 0.0f, ""));
            }
         }
      }
      
      /// <summary>
      /// Falls back to the JSON description when the level string is empty, which undoes an earlier
      /// setDescription.
      /// </summary>
      public void updateDescriptionFromVar()
      {
         Str strValue = LevelObject.getLevelObject().getLevelString(myDescriptionVar);
         if (strValue != Str.Empty)
         {
            myDescription = strValue;
            return;
         }

         myDescription = myDefaultDescription;
      }
      
      public void updateChangeVariableActionsFromVar()
      {
         List<ActionBase> changeVariablesActions = getActionsByType(SystemStrings.str_changeVariables);
         int changeVariablesCount = changeVariablesActions.Count;

         for (int i = 0; i < changeVariablesCount; i++)
         {
            // The cast assumes each action of type str_changeVariables is a ChangeVariablesAction.
            // Any other type there throws InvalidCastException.
            ChangeVariablesAction changeVariable = (ChangeVariablesAction)changeVariablesActions[i];
            if (changeVariable.hasCustomVariable())
            {
               changeVariable.setCustomVariables(LevelObject.getLevelObject());
            }
         }
      }

      /// <summary>
      /// The always mode creates a fully opaque bar. The hover mode creates a transparent bar whose
      /// hover enter and leave callbacks swap show and hide tweens. Any other mode value creates no
      /// bar, so later removeProgressBar calls find nothing.
      /// </summary>
      protected void setupTimerProgressBar(GameEntity entity, Str timerCondition)
      {
         TransformComponent entityViewComponent = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
         FeatureCallbackRegistry entityComponent = entity.a<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
         WorkStateComponent blackboardComponent = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);

         if (timerCondition.Equals(SystemStrings.str_timerProgressBarAlways))
         {
            createProgressBar(entity, blackboardComponent,
               myStrWorkProgressBar).setAlpha(1.0f);
            return;
         }

         if (timerCondition.Equals(SystemStrings.str_timerProgressBarHover))
         {
            ProgressBarControl progressBar = createProgressBar(entity,
               blackboardComponent, myStrWorkProgressBar);
            progressBar.setAlpha(0.0f);

            BaseObject meshAnimator = entityViewComponent.Target();
            meshAnimator.addCollider(null);

            Callback hoverEnterDelegate = () =>
            {
               Game2.UpdateLoop.A(0, ()=>
               {
                  EntityUtils.destroyTweenFromTweenComponent(progressBar.getEntity(),
                     SystemStrings.str_tweenHideProgressBar);
                  TweenManager.A(setupShowProgressBarTween(progressBar));
               }, "show PBar", false, 0);
            };
            meshAnimator.addOnHoverEnterDelegate(hoverEnterDelegate);

            Callback hoverLeaveDelegate = () =>
            {
               Game2.UpdateLoop.A(0, ()=>
               {
                  EntityUtils.destroyTweenFromTweenComponent(progressBar.getEntity(), SystemStrings.str_tweenShowProgressBar);
                  TweenManager.A(setupHideProgressBarTween(progressBar));
               }, "hide PBar", false, 0);
            };
            meshAnimator.addOnHoverLeaveDelegate(hoverLeaveDelegate);

            // Stored in Vars so removeProgressBar can detach the hover delegates when the timer
            // ends, and also registered to run on unbind.
            Callback removeProgressBarDelegate = () =>
            {
               EntityUtils.destroyTweenFromTweenComponent(progressBar.getEntity(), SystemStrings.str_tweenHideProgressBar);
               EntityUtils.destroyTweenFromTweenComponent(progressBar.getEntity(), SystemStrings.str_tweenShowProgressBar);
               meshAnimator.removeOnHoverEnterDelegate(hoverEnterDelegate);
               meshAnimator.removeOnHoverLeaveDelegate(hoverLeaveDelegate);
            };
            blackboardComponent.Vars.A(str_removeProgressBarDelegate, removeProgressBarDelegate);

            entityComponent.Register(this, () =>
            {
               if (blackboardComponent.Vars.B(str_removeProgressBarDelegate) != null)
               {
                  ((Callback)blackboardComponent.Vars.B(str_removeProgressBarDelegate))();
                  blackboardComponent.Vars.b(str_removeProgressBarDelegate);
               }
            });

            // Runs the enter callback directly when the cursor is already over the object, because
            // no enter event would arrive to show the bar.
            if (meshAnimator.isMouseHoveredDeeply())
            {
               hoverEnterDelegate();
            }
         }
      }

      /// <summary>
      /// Reuses a tween already stored on the bar's entity when the lookup finds one. Otherwise it
      /// builds a 0.3 FloatTween from the current alpha to 1. The start alpha is fixed when the
      /// tween is built, so a reused tween restarts from that older value.
      /// </summary>
      private ITween setupShowProgressBarTween(ProgressBarControl progressBar)
      {
         ITween tween = EntityUtils.getTweenFromTweenComponent(progressBar.getEntity(), SystemStrings.str_tweenHideProgressBar);

         if (tween == null)
         {
            tween = new FloatTween(0.3f, progressBar.getAlpha(), 1.0f, EaseKind.A, (object value) => {
            progressBar.setAlpha((float)value);
         }, true);
         EntityUtils.addTweenToTweenComponent(progressBar.getEntity(), SystemStrings.str_tweenShowProgressBar,
            tween, true);
         }

         TweenManager.a(tween);
         tween.Restart();
         return tween;
      }

      /// <summary>
      /// Mirrors the show tween, using a 0.3 FloatTween from the alpha at build time to 0.
      /// </summary>
      private ITween setupHideProgressBarTween(ProgressBarControl progressBar)
      {
         ITween tween = EntityUtils.getTweenFromTweenComponent(progressBar.getEntity(), SystemStrings.str_tweenHideProgressBar);

         if (tween == null)
         {
            tween = new FloatTween(0.3f, progressBar.getAlpha(), 0.0f, EaseKind.a, (object value) => {
            progressBar.setAlpha((float)value);
         }, true);
      
         EntityUtils.addTweenToTweenComponent(progressBar.getEntity(), SystemStrings.str_tweenHideProgressBar,
            tween, true);
         }

         TweenManager.a(tween);
         tween.Restart();

         return tween;
      }

      /// <summary>
      /// Does nothing when this key holds no ProgressBarControl. Otherwise it deactivates the bar,
      /// returns it to the pool and runs the shared hover cleanup callback if one is stored.
      /// </summary>
      private static void removeProgressBar(WorkStateComponent blackboardComponent, Str strWorkProgressBar)
      {
         ProgressBarControl progressBar = blackboardComponent.Vars.B(strWorkProgressBar) as ProgressBarControl;
         if (progressBar != null)
         {
            progressBar.setActive(false);
            ProgressBarControl.pushToPool(progressBar);

            blackboardComponent.Vars.b(strWorkProgressBar);

            if (blackboardComponent.Vars.B(str_removeProgressBarDelegate) != null)
            {
               ((Callback)blackboardComponent.Vars.B(str_removeProgressBarDelegate))();
               blackboardComponent.Vars.b(str_removeProgressBarDelegate);
            }
         }
      }

      /// <summary>
      /// Called by the TimerTween update callback with its progress value. It does nothing when no
      /// bar was created.
      /// </summary>
      protected static void updateProgressBar(WorkStateComponent blackboardComponent, float currentWorkPercentage, Str strWorkProgressBar)
      {
         ProgressBarControl progressBar = blackboardComponent.Vars.B(strWorkProgressBar) as ProgressBarControl;
         if (progressBar != null)
         {
            progressBar.setValue(currentWorkPercentage, false);
         }
      }

      /// <summary>
      /// The bar comes from a pool and is stored under progressBarId for later updates and removal.
      /// The transform is applied before attaching so PosZ is current. The child's z offset is
      /// PROGRESSBAR_Z minus PosZ, so adding PosZ back gives PROGRESSBAR_Z.
      /// </summary>
      private static ProgressBarControl createProgressBar(GameEntity entity,
         WorkStateComponent blackboardComponent, Str progressBarId)
      {
         ProgressBarControl progressBar = ProgressBarControl.getFromPool(SystemStrings.str_unitWorkProgressBarControl);

         progressBar.setActive(true);
         blackboardComponent.Vars.A(progressBarId, progressBar);

         TransformComponent entityViewComponent = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
         entityViewComponent.ApplyTransform();
         entityViewComponent.Target().addChild(progressBar,
             new Vector3(0f, 0f, ProgressBarControl.PROGRESSBAR_Z - entityViewComponent.PosZ), false);
         return progressBar;
      }

      #region timerTween

      public bool isTimerRepeatable()
      {
         return myTimerRepeatable;
      }

      public bool hasTimerTween(GameEntity entity)
      {
         TimerTween timerJob = getTimerTweenForFeature(entity.a<WorkStateComponent>(WorkStateComponent.TypeId), myId);
         return timerJob != null;
      }

      /// <summary>
      /// myTime is truncated before the range is built. With myTime 10.7 and delta 2, randomNormal
      /// gets the bounds 8 and 12.
      /// </summary>
      public float getTimeForTimerTween()
      {
         if (myDeltaTime != 0)
         {
            return NIMathUtils.randomNormal((int)myTime - myDeltaTime,
                (int)myTime + myDeltaTime);
         }

         return myTime;
      }

      /// <summary>
      /// The duration is taken once, so a random spread is fixed for this TimerTween object. The
      /// timer is started and stored under myId before the progress bar is set up.
      /// </summary>
      protected void createTimerTween(GameEntity entity, bool isRepeatable, SortedDictionary<float, Callback> timerCheckpoints, Callback tweenCompletedDelegate)
      {
         WorkStateComponent blackboardComponent = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);

         TimerTween timerJob = new TimerTween(getTimeForTimerTween(), (value) => { updateProgressBar(blackboardComponent, value, myStrWorkProgressBar); },
            tweenCompletedDelegate, isRepeatable, myTimerCoeff, timerCheckpoints);
         timerJob.start();
         addTimer(blackboardComponent, myId, timerJob);
         setupTimerProgressBar(entity, myTimerProgressBarCondition);
      }

      /// <summary>
      /// Nothing happens when the entity has no timer for this feature. Otherwise the timer is
      /// stopped, and its map entry and this feature's progress bar are removed.
      /// </summary>
      public void cancelTimerTween(GameEntity entity)
      {
         WorkStateComponent blackboardComponent = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);
         TimerTween timerJob = getTimerTweenForFeature(blackboardComponent, myId);
         if (timerJob != null)
         {
            timerJob.stop();
            removeTimer(blackboardComponent, myId, myStrWorkProgressBar);
         }
      }
      /// <summary>
      /// Lets callers cancel the timer of another feature id. With the default null key,
      /// removeTimer leaves any progress bar in place.
      /// </summary>
      public void cancelTimerTween(WorkStateComponent blackboardComponent, int id, Str strWorkProgressBar = null)
      {
         TimerTween timerJob = getTimerTweenForFeature(blackboardComponent, id);
         if (timerJob != null)
         {
            timerJob.stop();
            removeTimer(blackboardComponent, id, strWorkProgressBar);
         }
      }

      /// <summary>
      /// Restarts the same TimerTween object, so a randomized duration is not rolled again. A
      /// one-shot timer that already completed has been removed, so nothing restarts in that case.
      /// </summary>
      public void restartTimerTween(GameEntity entity)
      {
         WorkStateComponent blackboardComponent = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);
         TimerTween timerJob = getTimerTweenForFeature(blackboardComponent, myId);

         if (timerJob != null)
         {
            cancelTimerTween(entity);
            timerJob.start();
            addTimer(blackboardComponent, myId, timerJob);
            setupTimerProgressBar(entity, myTimerProgressBarCondition);
         }
      }

      #endregion

      /// <summary>
      /// Passes this feature to InvokeFor on the registry that received the Register calls made
      /// during bind and the setup methods.
      /// </summary>
      public virtual void unbind(GameEntity entity)
      {
         FeatureCallbackRegistry gameObjectDescriptorComponent = entity.a<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
         gameObjectDescriptorComponent.InvokeFor(this);
      }

      /// <summary>
      /// The map is created on first use and is shared by all features of the entity, keyed by
      /// feature id.
      /// </summary>
      protected void addTimer(WorkStateComponent blackboardComponent, int id, TimerTween job)
      {
         KeyValueMap<int, TimerTween> timers = blackboardComponent.Vars.B(str_feature_timerTween) as KeyValueMap<int, TimerTween>;
         if (timers == null)
         {
            timers = new KeyValueMap<int, TimerTween>();
            blackboardComponent.Vars.A(str_feature_timerTween, timers);
         }

         timers.A(id, job);
      }

      /// <summary>
      /// Removes the progress bar first when a key is given, then the map entry. When the map's
      /// Count is 0 afterwards, its key is passed to Vars.b.
      /// </summary>
      protected static void removeTimer(WorkStateComponent blackboardComponent, int id, Str strWorkProgressBar)
      {
         if (!Str.isNullOrEmpty(strWorkProgressBar))
         {
            removeProgressBar(blackboardComponent, strWorkProgressBar);
         }

         KeyValueMap<int, TimerTween> timers = blackboardComponent.Vars.B(str_feature_timerTween) as KeyValueMap<int, TimerTween>;
         if (timers != null)
         {
            timers.b(id);

            if (timers.Count == 0)
            {
               blackboardComponent.Vars.b(str_feature_timerTween);
            }
         }
      }

      /// <summary>
      /// Same as the overload above but leaves the progress bar alone.
      /// </summary>
      protected static void removeTimer(WorkStateComponent blackboardComponent, int id)
      {
         KeyValueMap<int, TimerTween> timers = blackboardComponent.Vars.B(str_feature_timerTween) as KeyValueMap<int, TimerTween>;
         if (timers != null)
         {
            timers.b(id);

            if (timers.Count == 0)
            {
               blackboardComponent.Vars.b(str_feature_timerTween);
            }
         }
      }

      /// <summary>
      /// Returns null when the entity has no timer map as well as when no timer exists for this id.
      /// </summary>
      public static TimerTween getTimerTweenForFeature(WorkStateComponent blackboardComponent, int id)
      {
         KeyValueMap<int, TimerTween> timers = blackboardComponent.Vars.B(str_feature_timerTween) as KeyValueMap<int, TimerTween>;

         return timers != null ? timers.B(id) : null;
      }

      public bool repeatableInMenu => myRepeatableInMenu;
   }
}
