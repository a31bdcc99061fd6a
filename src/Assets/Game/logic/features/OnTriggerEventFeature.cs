/*
 * Runs the feature's actions when a TriggerCompletedEvent arrives whose trigger action equals the
 * configured "event" string. The listener handle is kept in the entity's WorkStateComponent vars,
 * so a rebind replaces it and unbind removes it. By default the listener also removes itself after
 * its first match.
 */
namespace ni.game.logic.features {
	using ni.events;
	using ni.serialization;
	using ni.utils.str;
	using Application;
	using EditorEvents;
	using Gameplay;

	public class OnTriggerEventFeature : FeatureBase {
		private static readonly Str str_OnTriggerEventFeatureData = Str.create("AutoCheckCostFeatureData");
		private Str myTriggerEvent;
		private bool myUnlistenAfterTrigger = true;

		public override void loadFromJson(JsonSerializer json) {
			base.loadFromJson(json);
			myTriggerEvent = json.getStr("event");
			myUnlistenAfterTrigger = json.getBool("unlistenAfterTrigger", true);
		}

		public override void bind(GameEntity entity) {
			base.bind(entity);
			WorkStateComponent blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
			// A listener left by an earlier bind is unlistened before the new one is registered.
			IListenerHolder listener = blackboardComponent.Vars.get(str_OnTriggerEventFeatureData) as IListenerHolder;
			if(listener != null) {
				listener.unlisten();
			}
			blackboardComponent.Vars.put(str_OnTriggerEventFeatureData, Game2.Events.registerListener<TriggerCompletedEvent>((action) => {
				if(action.TRIGGER_ACTION.Equals(myTriggerEvent.String)) {
					if(myUnlistenAfterTrigger) {
						// The handle is re-read from vars because the local variable still refers
						// to the listener from before registration.
						listener = (IListenerHolder)blackboardComponent.Vars.get(str_OnTriggerEventFeatureData);
						if(listener != null) {
							listener.unlisten();
						}
					}
					// doActions runs with no completion callback.
					doActions(entity);
				}
			}));
		}

		public override void unbind(GameEntity entity) {
			base.unbind(entity);
			WorkStateComponent blackboardComponent = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
			IListenerHolder listener = blackboardComponent.Vars.get(str_OnTriggerEventFeatureData) as IListenerHolder;
			// Unlistens and drops the stored handle only if one is present.
			if(listener != null) {
				listener.unlisten();
				blackboardComponent.Vars.remove(str_OnTriggerEventFeatureData);
			}
		}
	}
}
