/*
 * An event carrying a feature, a list of actions and an entity, all in public writable fields.
 */
namespace ni.game.logic.features {
	using ni.events;
	using ni.game.logic.actions;
	using App.Trees;
	using EditorEvents;

	public class DoActionsEvent : AbstractEvent {
		public FeatureBase feature;
		public IndexedList<ActionBase> actions;
		public GameEntity entity;

		public DoActionsEvent(FeatureBase feature, IndexedList<ActionBase> actions, GameEntity entity) {
			this.feature = feature;
			this.actions = actions;
			this.entity = entity;
		}
	}
}
