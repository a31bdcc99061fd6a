/*
 * Runs a nested list of actions on either the entity itself or an entity stored in its blackboard
 * under a variable name, depending on whether that target exists and is alive. loadFromJson builds
 * the nested actions through ActionFabric. In revert mode the nested actions run on the original
 * entity only when the target is missing or dead. Otherwise they run on a live target, optionally
 * after the variable is removed from the target's blackboard.
 */
using ni.utils;
using App.Trees;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.events;
using ni.game;
using ni.game.based;
using ni.game.logic.features;
using ni.game.units;
using ni.utils.str;

namespace ni.game.logic.actions
{
	public class CheckBlackboardAction : ActionBase
	{

		private IndexedList<ActionBase> myActions = new IndexedList<ActionBase>(8);
		private Str myVar;
		private Str myActionTarget;
		private bool myIsClear;
		private bool myRevert;
		
		override public ActionBase createInstance()
		{
			return new CheckBlackboardAction();
		}

		override public void loadFromJson(ni.serialization.JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			myVar = actionJson.getStr("var");
			myIsClear = actionJson.getBool("clear");
			myRevert = actionJson.getBool("revert");
			myActionTarget = actionJson.getStr("actionTarget");

			var actionsArray = actionJson.getArray("actions");
			if (actionsArray != null)
			{
				for (int i = 0; i < actionsArray.size(); i++)
				{
					var actionItem = actionsArray.getItem(i);
					myActions.add(ActionFabric.loadFromJson(actionItem));
				}
			}
		}
		
		override public void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			if ( ! EntityUtils.isEntityValid(entity))
			{
				complete();
				return;
			}

			if (checkAllConditions(entity))
			{
				GameEntity targetEntity = null;
				WorkStateComponent variableComponent = null;
				
				var blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId); 
				if (myActionTarget == SystemStrings.str_byVar)
				{
					if (blackboardComponent != null)
					{
						targetEntity = blackboardComponent.Vars.getComponent(myVar) as GameEntity;
						if (targetEntity != null)
						{
							variableComponent = targetEntity.get<WorkStateComponent>(WorkStateComponent.TypeId);
						}
					}
				}
				else
				{
					targetEntity = entity;
					variableComponent = blackboardComponent;
				}

				// Whenever the nested actions run they receive complete and the method returns, so
				// complete is called by them; every other path reaches the final complete.
				if (myRevert)
				{
					if (targetEntity == null || !targetEntity.isAlive())
					{
						ActionBase.processAllActions(feature, myActions, entity, complete);
						return;
					}
				}
				else if (targetEntity != null && targetEntity.isAlive())
				{
					// The variable is removed from the target's own blackboard, which in the byVar
					// case is not the source entity's blackboard.
					if (myIsClear && variableComponent != null)
					{
						variableComponent.Vars.removeComponent(myVar);
					}
					
					ActionBase.processAllActions(feature, myActions, targetEntity, complete);
					return;
				}
			}
			complete();
		}
	}
}
