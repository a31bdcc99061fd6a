/*
 * Renames an entity by setting its NameComponent key to myObjName. The entity is then rebound with
 * a null signature, and EntityBindActionEvent followed by ChangeObjNameEvent is fired. myObjName
 * is not declared in this class and is not read by its loadFromJson, so it comes from the base
 * class.
 */
using ni.utils;
using ni.utils.str;
using ni.serialization;
using ni.game.logic.features;
using ni.events;
using Application;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;

namespace ni.game.logic.actions
{
	public class ChangeObjNameEvent : AbstractEvent
	{
		public readonly EntityHandle myEntity;
		public readonly Str myObjName;

		public ChangeObjNameEvent(EntityHandle entity, Str objName)
		{
			myEntity = entity;
			myObjName = objName;
		}
	}

	public class ChangeObjName : ActionBase
	{
		public override ActionBase createInstance()
		{
			return new ChangeObjName();
		}

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			if (!EntityUtils.isEntityValid(entity))
			{
				complete();
				return;
			}
			// With no name configured, the action completes without evaluating the conditions.
			if (myObjName != null)
			{
				if (checkAllConditions(entity))
				{
					changeObjName(entity, myObjName);
				}
			}
			complete();
		}

		/// <summary>
		/// Public and static, so the rename, rebind and both events can also be triggered directly
		/// without an action instance. The bind event carries an empty signature, and it fires
		/// before the rename event.
		/// </summary>
		public static void changeObjName(GameEntity entity, Str name)
		{
			entity.getComponent<NameComponent>(NameComponent.TypeId).SetNameKey(name);
			Game2.Descriptors.bindEntity(entity, null, true);
			Game2.Events.fireEvent<EntityBindActionEvent>(new EntityBindActionEvent(entity, true, Str.Empty));
			Game2.Events.fireEvent<ChangeObjNameEvent>(new ChangeObjNameEvent(entity, name));
		}
	}
}
