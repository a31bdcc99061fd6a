/*
 * Maps feature names to constructors so that JSON feature entries become FeatureBase instances.
 * The static constructor fills the map with the built-in kinds, and registerFeatureFabric adds
 * more entries at runtime. loadFromJson looks up the "name" field, builds the matching type and
 * then lets the new object read the rest of the same JSON.
 */
namespace ni.game.logic.features {
	using ni.serialization;
	using ni.utils.str;
	using ni.game.logic.workqueue;
	using App.Trees;

	public static class FeatureFabric {
		public delegate FeatureBase FeatureFabricDelegate();

		private static readonly KeyValueMap<Str, FeatureFabricDelegate> myFeaturesMap;

		static FeatureFabric() {
			myFeaturesMap = new KeyValueMap<Str, FeatureFabricDelegate>();
			myFeaturesMap.put(SystemStrings.str_actorWork, () => new ActorWorkFeature());
			myFeaturesMap.put(SystemStrings.str_buyObject, () => new BuyObjectFeature());
			myFeaturesMap.put(SystemStrings.str_productionFeature, () => new ProductionFeature());
			myFeaturesMap.put(Str.create("workerBase"), () => new WorkerBaseFeature());
			myFeaturesMap.put(Str.create("idleAnimation"), () => new IdleAnimationFeature());
			myFeaturesMap.put(Str.create("autoCheckCost"), () => new AutoCheckCostFeature());
			myFeaturesMap.put(Str.create("onTriggerEvent"), () => new OnTriggerEventFeature());
			myFeaturesMap.put(Str.create("checkDistance"), () => new CheckDistanceFeature());
			myFeaturesMap.put(Str.create("patrol"), () => new PatrolFeature());
			myFeaturesMap.put(SystemStrings.str_featuresMenu, () => new FeaturesMenuFeature());
			myFeaturesMap.put(SystemStrings.str_returnedToBase, () => new ReturnToBaseFeature());
		}

		/// <summary>
		/// Entries added here are used by every later loadFromJson call, including those for nested
		/// menu features.
		/// </summary>
		public static void registerFeatureFabric(Str name, FeatureFabricDelegate fabricMethod) {
			myFeaturesMap.put(name, fabricMethod);
		}

		public static FeatureBase loadFromJson(JsonSerializer featureJson) {
			FeatureBase feature;
			Str featureName = featureJson.getStr("name");
			FeatureFabricDelegate featureFabricDelegate = myFeaturesMap.get(featureName);
			// An unknown or missing name does not fail: a plain FeatureBase is built instead, so
			// the entry loads with base behaviour only.
			if(featureFabricDelegate != null) {
				feature = featureFabricDelegate();
			} else {
				feature = new FeatureBase();
			}
			// The factory delegates take no arguments, so all configuration reaches the feature
			// through this call.
			feature.loadFromJson(featureJson);
			return feature;
		}
	}
}
