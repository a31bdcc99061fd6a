/*
 * Runs nested actions, built from JSON through ActionFabric, on a target entity only if that
 * target is alive and carries a given label. The target is the entity itself, or, with
 * actionTarget byVar, the entity stored in its blackboard under myVar. When the nested actions run
 * they take over the complete callback; every other path calls complete directly.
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
	public class CheckLabelAction : ActionBase
	{

		private IndexedList<ActionBase> myActions = new IndexedList<ActionBase>(8);
		private Str myVar;
		private Str myActionTarget;
		private Str myLabel;
		
		override public ActionBase createInstance()
		{
			return new CheckLabelAction();
		}

		override public void loadFromJson(ni.serialization.JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			myVar = actionJson.getStr("var");
			myActionTarget = actionJson.getStr("actionTarget");
			myLabel = actionJson.getStr("label");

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
				
				// With byVar and either no blackboard component or no entity stored under myVar,
				// the target stays null and the nested actions are skipped.
				if (myActionTarget == SystemStrings.str_byVar)
				{
					var blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId); 
					if (blackboardComponent != null)
					{
						targetEntity = blackboardComponent.Vars.getComponent(myVar) as GameEntity;
					}
				}
				else
				{
					targetEntity = entity;
				}

				if (targetEntity != null && targetEntity.isAlive() && LabelComponent.HasLabel(targetEntity, myLabel))
				{
					ActionBase.processAllActions(feature, myActions, targetEntity, complete);
					return;
				}
			}
			complete();
		}
	}
}
