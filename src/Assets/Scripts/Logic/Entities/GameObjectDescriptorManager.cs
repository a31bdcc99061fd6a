/*
 * Central registry for game object descriptors, entity factories, role-type handlers, craft
 * recipes and the entities currently bound to each role. Descriptors are found either by role or
 * by a binding key built by createBindingKey, the same key GameObjectDescriptor derives for
 * itself. createAndBindEntity makes an entity for a role, applies the role-type handler, sets the
 * descriptor's sequence, attaches it to the grid layer and then calls bindEntity. bindEntity picks
 * a descriptor by explicit signature or from the entity's animator name, sequence and name key,
 * stores it on the entity's FeatureCallbackRegistry and calls its bind, which in turn calls
 * _addRole.
 */
using System.Collections.Generic;
using App.Trees;
using Application;
using Behaviours;
using EditorEvents;
using Game;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic.craft;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;

namespace ni.game.logic {
	public class GameObjectDescriptorManager {
		public delegate void DelegateBindingHook(GameEntity entity);
		public delegate GameEntity EntityFabric();
		public delegate void EntityFunction(GameEntity entity,Str role);
		
		/// <summary>
		/// Invoked by GameObjectDescriptor.bind after its features and role are applied, and by
		/// unbind before its features are detached.
		/// </summary>
		public static DelegateBindingHook bindHook;
		public static DelegateBindingHook unbindHook;

		private readonly KeyValueMap<Str, GameObjectDescriptor> myRoles = new();

		/// <summary>
		/// Keyed by binding key, such as "tree#idle$oak", for the lookups in
		/// getGameObjectDescriptor.
		/// </summary>
		private readonly KeyValueMap<Str, GameObjectDescriptor> myBindings = new();
		
		private readonly KeyValueMap<Str, EntityFabric> myFabrics = new();

		private readonly KeyValueMap<Str, EntityFunction> myRoleTypeHandlers = new();

		/// <summary>
		/// Role to the entities bound under it; entries are added by _addRole during descriptor
		/// binding.
		/// </summary>
		private readonly KeyValueMap<Str, List<GameEntity>> myEntityRoles = new();
		
		private readonly KeyValueMap<Str, CraftRecipe>  myCraftRecipesByName = new ();
		
		private readonly KeyValueMap<Str, List<CraftRecipe>>  myCraftRecipesByType = new ();
		
		private readonly List<Str>  myCraftRecipeTypes = new ();
		
		private readonly List<CraftRecipe> myCraftRecipes = new();

		/// <summary>
		/// A shared instance with no features and empty fields, handed out by getEmptyDescriptor.
		/// </summary>
		private readonly GameObjectDescriptor myEmptyGameObjectDescriptor = new();

		private readonly KeyValueMap<Str, GameObjectDescriptorData> myGameObjectDescriptorData = new();
		
		/// <summary>
		/// Empty parts are left out: name "tree", sequence "idle", objName "oak" gives
		/// "tree#idle$oak"; with no sequence it gives "tree$oak", and with neither just "tree".
		/// </summary>
		public static Str createBindingKey(string name, string sequenceName, string objName) {
			string key = name;
			if (string.IsNullOrEmpty(sequenceName) == false) {
				key += "#" + sequenceName;
			}
			if (string.IsNullOrEmpty(objName) == false) {
				key += "$" + objName;
			}
			return Str.create(key);
		}

		/// <summary>
		/// Re-applies one named feature of the entity's current descriptor; it always unbinds
		/// first, so isBind false only detaches it. Without a registry or a matching feature
		/// nothing happens.
		/// </summary>
		public static void bindFeature(GameEntity entity, Str featureName, bool isBind = true) {
			FeatureCallbackRegistry componentData = entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			if (componentData != null) {
				FeatureBase feature = componentData.descriptor.getFeature(featureName);
				if (feature != null) {
					feature.unbind(entity);
					if (isBind) {
						feature.bind(entity);
					}
				}
			}
		}
		
		public void registerRoleFabric(Str role, EntityFabric fabric) {
			myFabrics.put(role, fabric);
		}
		
		public void registerRoleTypeHandler(Str roleType, EntityFunction handler) {
			myRoleTypeHandlers.put(roleType, handler);
		}

		public EntityFunction getRoleTypeHandler(Str roleType) {
			return myRoleTypeHandlers.get(roleType);
		}
		
		public void registerDescriptor(GameObjectDescriptor gameObjectDescriptor) {
			myRoles.put(gameObjectDescriptor.getRole(), gameObjectDescriptor);
			myBindings.put(gameObjectDescriptor.getBindingKey(), gameObjectDescriptor);
		}
		
		public GameObjectDescriptor getDescriptor(Str role) {
			return myRoles.get(role);
		}
		
		public GameObjectDescriptor getEmptyDescriptor() {
			return myEmptyGameObjectDescriptor;
		}
		
		public void resetCraftRecipes() {
			myCraftRecipes.Clear();
			myCraftRecipesByName.clear();
			myCraftRecipesByType.clear();
			myCraftRecipeTypes.Clear();
		}
		
		public void registerCraftDescriptor(JsonSerializer jsonCraft) {
			CraftRecipe recipe = new CraftRecipe();
			recipe.unSerialize(jsonCraft);
			Str recipeName = recipe.getName();
			// Every recipe goes into the flat list and name map; only recipes with a non-empty
			// type also go into the per-type lists.
			myCraftRecipes.Add(recipe);
			myCraftRecipesByName.add(recipeName, recipe);
			Str recipeType = recipe.getType();
			if (Str.isNullOrEmpty(recipeType) == false) {
				List<CraftRecipe> recipes = myCraftRecipesByType.get(recipeType);
				if (recipes == null) {
					recipes = new List<CraftRecipe>();
					myCraftRecipesByType.put(recipeType, recipes);
					// Records each type once, in the order its first recipe was registered.
					myCraftRecipeTypes.Add(recipeType);
				} 
				recipes.Add(recipe);
			}
		}
		
		public List<Str> getCraftRecipeTypes() {
			return myCraftRecipeTypes;
		}
		
		public List<CraftRecipe> getCraftRecipes() {
			return myCraftRecipes;
		}

		public CraftRecipe getCraftRecipeByName(Str recipeName) {
			return myCraftRecipesByName.get(recipeName);
		}
		
		public List<CraftRecipe> getCraftRecipesByType(Str recipeType) {
			return myCraftRecipesByType.get(recipeType);
		}
		
		/// <summary>
		/// An unknown type has no list and returns false; otherwise true as soon as one recipe
		/// reports it is available at this level.
		/// </summary>
		public bool isAnyCraftRecipeAvailable(Str recipeType, int accessLevel) {
			List<CraftRecipe> arr = getCraftRecipesByType(recipeType);
			if (arr == null) {
				return false;
			}
			for (int i = 0; i < arr.Count; i++) {
				if (arr[i].isAvailable(accessLevel)) {
					return true;
				}
			}
			return false;
		}
		
		public GameObjectDescriptorData getGameObjectDescriptorData(Str bindingKey) {
			return myGameObjectDescriptorData.get(bindingKey);
		}
		
		/// <summary>
		/// Returns null for a role with no registered descriptor. The registered factory is
		/// preferred; otherwise an animator entity is made from the descriptor's name. The entity
		/// must carry a MeshAnimatorComponent and a TransformComponent, since both are used without
		/// null checks. With bind false the entity is returned unbound for a later bindEntity call.
		/// </summary>
		public GameEntity createAndBindEntity(Str role, bool bind = true) {
			GameObjectDescriptor descriptor = myRoles.get(role);
			if (descriptor == null) {
				return null;
			}
			GameEntity entity;
			EntityFabric fabric = myFabrics.get(role);
			if (fabric != null) {
				entity = fabric();
			} else {
				entity = EELevelObject.createEntityForAnimator(descriptor.getName(), null, null, SequenceSwitchType.Normal);
			}
			EntityFunction roleTypeHandler = getRoleTypeHandler(descriptor.getRoleType());
			if (roleTypeHandler != null) {
				roleTypeHandler(entity, role);
			}
			MeshAnimatorComponent animatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			animatorComponent.MeshAnimator.setSequence(descriptor.getSequence(), SequenceSwitchType.New);
			TransformComponent transformComponent = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
			((EELevelObject) LevelObject.getLevelObject()).GridgroundLayer.addChild(transformComponent.Target);
			if (bind) {
				bindEntity(entity);
			}
			return entity;
		}
		
		public GameObjectDescriptor getGameObjectDescriptor(Str descriptorName) {
			return myBindings.get(descriptorName);
		}

		public void bindEntity(GameEntity entity, Str targetSignature = null, bool isApplySpotBlocker = true) {
			GameObjectDescriptor descriptor = null;
			// A non-empty signature is looked up directly as a binding key; if it matches nothing,
			// the descriptor derived from the entity is used instead.
			if (targetSignature != null && targetSignature != Str.Empty) {
				descriptor = getGameObjectDescriptorBySignature(targetSignature);
			}
			if (descriptor == null) {
				descriptor = getGameObjectDescriptor(entity);
			}
			if (descriptor == null) {
				return;
			}
			FeatureCallbackRegistry callbackRegistry = entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			if (callbackRegistry == null) {
				callbackRegistry = entity.get<FeatureCallbackRegistry>(Game2.Tweener.getComponentKey<FeatureCallbackRegistry>());
			} else if (callbackRegistry.descriptor != null) {
				callbackRegistry.descriptor.unbind(entity);
			}
			callbackRegistry.descriptor = descriptor;
			descriptor.bind(entity);
			// Spots are blocked only after binding, and only when both the caller allows it and
			// the descriptor is a spot blocker.
			if (isApplySpotBlocker && descriptor.isSpotBlocker()) {
				(LevelObject.getLevelObject() as EELevelObject).blockSpotsForEntity(entity);
			}
		}
	
		/// <summary>
		/// Returns null for entities without an animator; a missing NameComponent just drops the
		/// object-name part of the key.
		/// </summary>
		public GameObjectDescriptor getGameObjectDescriptor(GameEntity entity) {
			MeshAnimatorComponent animatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			if (animatorComponent == null) {
				return null;
			}
			NameComponent nameComponent = entity.get<NameComponent>(NameComponent.TypeId);
			return getGameObjectDescriptor(animatorComponent.MeshAnimator.getName(), animatorComponent.MeshAnimator.getCurrentSequenceName(true), nameComponent?.NameKey);
		}
		
		public GameObjectDescriptor getGameObjectDescriptorBySignature(Str targetSignature) {
			return myBindings.get(targetSignature);
		}
		/// <summary>
		/// Tries the most specific key first: for name "tree", sequence "idle" and name key "oak"
		/// it tries "tree#idle$oak", then "tree#idle", then the bare name "tree".
		/// </summary>
		public GameObjectDescriptor getGameObjectDescriptor(Str name, Str sequence, Str ObjName) {
			Str sequenceKey = createBindingKey(name.String, sequence?.String, null);
			Str objNameKey = createBindingKey(name.String, sequence?.String, ObjName?.String);
			GameObjectDescriptor descriptor = myBindings.get(objNameKey);
			if (descriptor == null) {
				descriptor = myBindings.get(sequenceKey);
				if (descriptor == null) {
					descriptor = myBindings.get(name);
					if (descriptor == null) {
						return null;
					}
				}
			}
			return descriptor;
		}
		
		/// <summary>
		/// Creates the role list on first use and stores a weak reference to the entity rather than
		/// the entity itself.
		/// </summary>
		public void _addRole(Str role, GameEntity entity) {
			List<GameEntity> arr = myEntityRoles.get(role);
			if (arr == null) {
				arr = new List<GameEntity>();
				myEntityRoles.put(role, arr);
			}
			arr.Add(entity.toWeakRef());
		}
		
		public void _removeRole(Str role, EntityHandle entity) {
			List<GameEntity> arr = myEntityRoles.get(role);
			arr?.Remove(entity.toWeakRef());
		}
		
		/// <summary>
		/// Empties every role list at once; descriptors and bindings are kept.
		/// </summary>
		public void removeAllRoles() {
			myEntityRoles.clear();
		}
		
		/// <summary>
		/// Never returns null: an unknown role gets an empty list that is stored, so the caller
		/// holds the same list later binds add to.
		/// </summary>
		public List<GameEntity> getEntitiesWithRole(Str role) {
			List<GameEntity> arr = myEntityRoles.get(role);
			if (arr == null) {
				arr = new List<GameEntity>();
				myEntityRoles.put(role, arr);
			}
			return arr;
		}
		
		public bool isEntityBindedToRole(Str role, GameEntity entity) {
			List<GameEntity> arr = myEntityRoles.get(role);
			return arr != null && arr.Contains(entity);
		}
	}
}
