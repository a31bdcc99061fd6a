/*
 * Groups other features into a menu on one entity. On load each child is built through
 * FeatureFabric from the "featuresInMenu" array. On bind the children's costs are refreshed and at
 * most one indicator is set up. On activation a FeaturesMenuEvent is fired for listeners that show
 * the menu, and children are filtered by level, switch and repeat checks before they count as
 * valid.
 */
namespace ni.game.logic.features {
	using System.Collections.Generic;
	using ni.events;
	using ni.game.based;
	using ni.game.logic.actions;
	using ni.serialization;
	using ni.utils.str;
	using ni.game.logic.workqueue;
	using App.Trees;
	using Application;
	using Callbacks;
	using EditorEvents;
	using Gameplay;

	public class FeaturesMenuFeature : FeatureBase {
		private readonly IndexedList<FeatureBase> myFeaturesInMenu = new IndexedList<FeatureBase>(8);
		private bool myOnlyInExtraMode;

		public IndexedList<FeatureBase> getFeaturesInMenu() {
			return myFeaturesInMenu;
		}

		/// <summary>
		/// Collects the actions of the given type from the children in menu order.
		/// </summary>
		public override List<ActionBase> getActionsByType(Str actionType) {
			List<ActionBase> list = new List<ActionBase>();
			for(int i = 0; i < myFeaturesInMenu.size(); i++) {
				list.AddRange(myFeaturesInMenu.get(i).getActionsByType(actionType));
			}
			return list;
		}

		/// <summary>
		/// A child is valid only when the current level number is at least its minimum level and
		/// both its switch and repeats checks pass.
		/// </summary>
		public List<FeatureBase> getValidFeatures() {
			List<FeatureBase> resultFeatures = new List<FeatureBase>();
			for(int i = 0;i < myFeaturesInMenu.size(); i++) {
				FeatureBase feature = myFeaturesInMenu.get(i);
				if(feature.getMinLevel() <= LevelObject.getLevelObject().getLevelNum()
					&& feature.checkSwitchVar()
					&& feature.checkRepeatsVar()) {
					resultFeatures.Add(feature);
				}
			}
			return resultFeatures;
		}

		public override void loadFromJson(JsonSerializer json) {
			base.loadFromJson(json);
			JsonSerializer.Array featuresInMenuArray = json.getArray("featuresInMenu");
			// Defaults to false, so the indicator setup in bind runs without any extra-mode check
			// unless the JSON sets this flag.
			myOnlyInExtraMode = myFeatureJson.getBool("onlyInExtraMode", false);
			// A missing "featuresInMenu" array leaves the menu empty.
			if(featuresInMenuArray != null) {
				for(int i = 0; i < featuresInMenuArray.size(); i++) {
					JsonSerializer featureJson = featuresInMenuArray.getItem(i);
					myFeaturesInMenu.add(FeatureFabric.loadFromJson(featureJson));
				}
			}
		}

		public override void bind(GameEntity entity) {
			base.bind(entity);
			for(int i = 0; i < myFeaturesInMenu.size(); i++) {
				// The child costs are refreshed before the valid children are chosen for an
				// indicator.
				myFeaturesInMenu.get(i).updateCostFromVar();
			}

			// With onlyInExtraMode set, indicators are set up only when extra mode is available;
			// otherwise they always are.
			if(!myOnlyInExtraMode) {
				trySetupMenuIndicators(entity, entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId));
			} else {
				if(LogicHelper.isExtraModeAvailable()) {
					trySetupMenuIndicators(entity, entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId));
				}
			}
		}

		public override void doActions(GameEntity entity, Callback completed = null) {
			// The event fires only when the entity is not accepted for work and click actions are
			// not disabled; the completed callback is never invoked here.
			if(entity.get<WorkStateComponent>(WorkStateComponent.TypeId).Vars.get(SystemStrings.str_acceptedForWork) == null
			   && !entity.get<WorkStateComponent>(WorkStateComponent.TypeId).Vars.contains(SystemStrings.str_clickActionsDisabled)) {
				Game2.Events.fireEvent(new FeaturesMenuEvent(this, entity, true));
			}
		}

		private void trySetupMenuIndicators(GameEntity entity, FeatureCallbackRegistry gameObjectDescriptorComponent) {
			List<FeatureBase> features = getValidFeatures();
			// Only the first valid child with a non-empty indicator is set up. For example, with
			// valid children A (no indicator), B ("x") and C ("y"), only B's indicator appears.
			for(int j = 0; j < features.Count; j++) {
				if(!Str.isNullOrEmpty(features[j].myIndicator)) {
					features[j].setupIndicator(entity, gameObjectDescriptorComponent, features[j].myIndicator);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Carries the menu feature, its entity and a show flag; doActions always sends true.
	/// </summary>
	public class FeaturesMenuEvent : AbstractEvent {
		public FeaturesMenuFeature myFeaturesMenuFeature;
		public GameEntity myEntity;
		public bool myIsShow;

		public FeaturesMenuEvent(FeaturesMenuFeature featuresMenuFeature, GameEntity entity, bool isShow) {
			myFeaturesMenuFeature = featuresMenuFeature;
			myEntity = entity;
			myIsShow = isShow;
		}
	}
}
