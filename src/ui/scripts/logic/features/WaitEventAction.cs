/*
 * Holds an entity's action chain until a TriggerCompletedEvent whose trigger action matches the
 * configured event name fires, then calls complete. The listener is stored on the entity's
 * WorkStateComponent under waitEvent, so a new wait replaces any previous one. The listener is
 * also detached when the entity's mesh animator is destroyed.
 */
using System;
using Application;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.events;
using ni.game;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;

namespace taltedex.logic.features
{
	public class WaitEventAction : ActionBase
	{
		private Str myEvent;

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			myEvent = json.getStr("event");
		}

		public override ActionBase createInstance()
		{
			return new WaitEventAction();
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			WorkStateComponent blackboard = entity.GetComponent<WorkStateComponent>(WorkStateComponent.TypeId);
			
			// A previous wait still pending on this entity is detached first, so only the newest
			// wait can complete.
			var listener = blackboard.Vars.Get(str_waitEvent) as IListenerHolder;
			if (null != listener)
				listener.unlisten();
			
			listener = Game2.Events.registerListener<TriggerCompletedEvent>(action =>
			{
				// Compares the event's TRIGGER_ACTION with the text of myEvent; non-matching
				// events leave the listener in place.
				if (action.TRIGGER_ACTION.Equals(myEvent.String))
				{
					listener.unlisten();
					complete();
				}
			});
			blackboard.Vars.Set(str_waitEvent, listener);

			MeshAnimatorComponent animatorComponent = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			animatorComponent.MeshAnimator().addDestroyHandler(new HookHandler(() =>
			{
				listener.unlisten();
				listener = null;
			}));
		}
		
		private static readonly Str str_waitEvent = Str.create("waitEvent");
	}
}
