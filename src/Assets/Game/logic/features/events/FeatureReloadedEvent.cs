/*
 * An event pairing an entity handle with a feature, both read-only after construction.
 */
namespace ni.game.logic.features {
	using ni.events;
	using Game;

	public class BindFeatureEvent : AbstractEvent {
		public readonly EntityHandle myEntity;
		public readonly FeatureBase myFeature;

		public BindFeatureEvent(EntityHandle entity, FeatureBase feature) {
			myEntity = entity;
			myFeature = feature;
		}
	}
}
