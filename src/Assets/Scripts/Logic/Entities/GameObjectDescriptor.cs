/*
 * Describes one kind of game object as loaded from JSON: its role, naming, animation sequence,
 * spot flags and an ordered set of features. unSerialize fills the fields, derives the binding key
 * through GameObjectDescriptorManager.createBindingKey, and builds each feature through
 * FeatureFabric and addFeature. bind applies the features to an entity and then registers its
 * role, runs the manager's bind hook, sets the decor lock, wires a click listener and notifies the
 * entity's callback registry. unbind runs the unbind hook, detaches the features and drops the
 * role entry.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using App.Trees;
using Application;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;

namespace ni.game.logic {
	public class GameObjectDescriptor : ISerializable {
		private readonly List<FeatureBase> myFeatures = new();
		private readonly KeyValueMap<Str,FeatureBase> myFeaturesByName = new();
		private Str myRole = Str.Empty;
		private Str myRoleType = Str.Empty;
		private bool myIsDecor = false;
		private string mySelectorType = "";
		private Str mySelectorColor;
		private Str myName = Str.Empty;
		private Str myIconName = Str.Empty;
		private Str myDescription = Str.Empty;
		private string myLocalizedName = "";
		private Str mySequence = Str.Empty;
		private string myObjName = "";
		private Str myBindingKey = Str.Empty;
		private Str[] myBaseRole;
		private bool mySpotBlocker;
		private bool myIgnoreSpots;
		/// <summary>
		/// Keyed by transform target, this remembers the click listener last installed on each
		/// target so a rebind can remove it rather than stack a second one; the weak keys let
		/// entries go once a target is collected.
		/// </summary>
		private static readonly ConditionalWeakTable<object, Callbacks.Callback> myClickListeners = new();
		
		public Str getRole() {
			return myRole;
		}

		public Str getName() {
			return myName;
		}

		public Str getIconName() {
			return myIconName;
		}

		public void setLocalizedName(string localizedName) {
			myLocalizedName = localizedName;
		}
		public void setName(Str name) {
			myName = name;
		}

		public string LocalizedName {
			get => myLocalizedName;
		}
		/// <summary>
		/// Falls back to the raw name wrapped in percent signs when no localized name was loaded; a
		/// null value from unSerialize counts the same as empty.
		/// </summary>
		public string getLocalizedName() {
			if (string.IsNullOrEmpty(myLocalizedName) == false) {
				return myLocalizedName;
			}
			return "%" + getName() + "%";
		}

		public Str getDescription() {
			return myDescription;
		}

		public Str getSequence() {
			return mySequence;
		}

		public string getObjName() {
			return myObjName;
		}
		
		public Str getBindingKey() {
			return myBindingKey;
		}
		
		public bool isSpotBlocker() {
			return mySpotBlocker;
		}
		
		public bool isIgnoreSpots() {
			return myIgnoreSpots;
		}
		
		public List<FeatureBase> getAllFeatures() {
			return myFeatures;
		}
		
		public FeatureBase getFeature(Str featureName) {
			return myFeaturesByName.get(featureName);
		}
		
		public Str getRoleType() {
			return myRoleType;
		}
		
		public string getSelectorType() {
			return mySelectorType;
		}
		
		public Str getSelectorColor() {
			return mySelectorColor;
		}
		
		public Str[] getBaseRole() {
			return myBaseRole;
		}

		public void unSerialize(JsonSerializer serializer) {
			myRole = serializer.getStr("role");
			myRoleType = serializer.getStr("roleType");
			myIsDecor = serializer.getBool("isDecor", false);
			mySelectorType = serializer.getString("selectorType", "");
			mySelectorColor = serializer.getStr("selectorColor");
			myName = serializer.getStr("name");
			myIconName = serializer.getStr("iconName");
			myDescription = serializer.getStr("description");
			// Defaults to null rather than "", so LocalizedName can return null.
			myLocalizedName = serializer.getString("name.locale", null);
			mySequence = serializer.getStr("sequence");
			myObjName = serializer.getString("objName", "");
			// A value such as "a;b" becomes two base roles; when the key is missing or empty,
			// myBaseRole stays null and getBaseRole returns null.
			Str baseRole = serializer.getStr("baseRole");
			if (Str.isNullOrEmpty(baseRole) == false) {
				myBaseRole = baseRole.split(';');
			}
			mySpotBlocker = serializer.getBool("spotBlocker", false);
			myIgnoreSpots = serializer.getBool("ignoreSpots", false);
			// Must run after name, sequence and objName are read, because the key is built from
			// all three.
			myBindingKey = GameObjectDescriptorManager.createBindingKey(myName.String, mySequence.String, myObjName);
			JsonSerializer.Array array = serializer.getArray("features");
			if (array != null) {
				for (int i = 0; i < array.size(); i++) {
					// Removal in addFeature is by instance, so a second feature with an existing
					// name stays in the list beside the first while the name map points to the
					// newer one.
					FeatureBase feature = FeatureFabric.loadFromJson(array.getItem(i));
					addFeature(feature);
				}
			}
		}
		
		public void removeFeature(Str name) {
			FeatureBase feature = myFeaturesByName.get(name);
			if (feature != null) {
				removeFeature(feature);
			}
		}
		
		/// <summary>
		/// Walks backwards so RemoveAt does not shift an unvisited index, removing every occurrence
		/// of this instance.
		/// </summary>
		public void removeFeature(FeatureBase feature) {
			for (int i = myFeatures.Count-1; i >= 0; i--) {
				if (myFeatures[i] == feature) {
					myFeatures.RemoveAt(i);
				}
			}
			myFeaturesByName.remove(feature.getName());
		}
		
		/// <summary>
		/// Removing first means re-adding the same instance moves it to the end instead of listing
		/// it twice.
		/// </summary>
		public void addFeature(FeatureBase feature) {
			removeFeature(feature);
			myFeatures.Add(feature);
			myFeaturesByName.put(feature.getName(), feature);
		}

		public void serialize(JsonSerializer serializer) {
		}
		
		public void bind(GameEntity entity) {
			for (int i = 0; i < myFeatures.Count; i++) {
				myFeatures[i].bind(entity);
				// A feature may end the entity while binding; the remaining features, role
				// registration, hook, click wiring and registry notice are then all skipped.
				if (entity.isAlive() == false) {
					return;
				}
			}
			Game2.Descriptors._addRole(myRole, entity);
			if (GameObjectDescriptorManager.bindHook != null) {
				GameObjectDescriptorManager.bindHook(entity);
			}
			NameComponent nameComp = entity.get<NameComponent>(NameComponent.TypeId);
			if (nameComp != null) {
				nameComp.isDecorLocked = myIsDecor;
			}
			TransformComponent transformComponent = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
			if (transformComponent != null) {
				// Detaches the listener a previous bind left on this target before the new one is
				// installed.
				if (myClickListeners.TryGetValue(transformComponent.Target, out Callbacks.Callback oldListener)) {
					transformComponent.Target.removeLBClickListener(oldListener);
				}
				Callbacks.Callback clickListener = () => {
					Game2.Events.fireEvent(new EntityClickEvent(entity));
					// Fetched again at click time so the lookup reflects the entity's components
					// when the click happens, not when it was bound.
					nameComp = entity.get<NameComponent>(NameComponent.TypeId);
					if (nameComp != null) {
						nameComp.FireActionEvents("buttonClick");
					}
				};
				myClickListeners.AddOrUpdate(transformComponent.Target, clickListener);
				transformComponent.Target.addLBClickListener(clickListener);
			}
			FeatureCallbackRegistry callbackRegistry = entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			// Called last, after every feature and the click listener are in place, and only when
			// the registry has a listener.
			if (callbackRegistry != null && callbackRegistry.listener != null) {
				callbackRegistry.listener(this);
			}
		}
		
		public void unbind(GameEntity entity) {
			// Entities whose blackboard value under this binding key equals str_unbinded are
			// logged and left alone.
			if (entity == null || EntityUtils.getObjectFromBlackboard(entity, myBindingKey) as Str == SystemStrings.str_unbinded ) {
				Game2.GetWindowLogger(LogCategories.LogicManager)?.Log("red", "Called GameObjectDescriptor.unbind() for null or unbinded entity "+ EntityUtils.getEntityNameForLog(entity));
				return;
			}
			// The hook runs before the features detach, the reverse of bind, where it runs after
			// them.
			if (GameObjectDescriptorManager.unbindHook != null) {
				GameObjectDescriptorManager.unbindHook(entity);
			}
			for (int i = 0; i < myFeatures.Count; i++) {
				myFeatures[i].unbind(entity);
			}
			Game2.Descriptors._removeRole(myRole, entity);
		}
	}
}
