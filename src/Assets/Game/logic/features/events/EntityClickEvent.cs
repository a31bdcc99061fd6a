/*
 * An event carrying one entity, set at construction and read-only afterwards.
 */
namespace ni.game.logic.features {
	using ni.events;
	using EditorEvents;

	public class EntityClickEvent : AbstractEvent {
		public readonly GameEntity myEntity;

		public EntityClickEvent(GameEntity entity) {
			myEntity = entity;
		}
	}
}
