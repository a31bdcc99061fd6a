/*
 * Places selector marker meshes under game entities and keeps each marker's animation in step with
 * the entity's current state. Markers are grouped by a selector name, so one entity can carry one
 * marker per name. addObjectSelector takes a mesh from the pool, scales it, places it on the
 * ground layer and finds a z for it. It then registers a late-update job that re-runs
 * checkPathAndAction each tick, and removeObjectSelector cancels that job and returns the mesh to
 * the pool. The same namespace also holds a JSON registry of per-name selector scales, an action
 * that adds or removes markers by object name, role or label, and a shop registry whose items push
 * modifiers into gameplay coefficients.
 */
using System;
using System.Collections.Generic;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.spots;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using ni.serialization;
using ni.game.logic.workqueue;
using Application;
using App.Trees;
using EditorEvents;
using Gameplay;
using Game;
using Callbacks;
using Behaviours;
using TweenManager = Application.TweenManager;
using Object = System.Object;

namespace ni.game.logic
{
	public static class ObjectSelector
	{
		/// <summary>
		/// Maps each selector name to a map from marked entity to its marker entity, so different
		/// selector names mark the same entity independently.
		/// </summary>
		private static readonly KeyValueMap<Str, KeyValueMap<GameEntity, GameEntity>> selectsMap = new KeyValueMap<Str, KeyValueMap<GameEntity, GameEntity>>();
		/// <summary>
		/// Maps each selector name to a map from entity to the late-update job that keeps that
		/// entity's marker in sync; kept beside selectsMap so removal can cancel the job too.
		/// </summary>
		private static readonly KeyValueMap<Str, KeyValueMap<GameEntity, Job>> selectCheckerMap = new KeyValueMap<Str, KeyValueMap<GameEntity, Job>>();
		private static readonly Str str_selectorTween = Str.create("selectorTween");
		/// <summary>
		/// Scale overrides keyed by object name, filled by loadRegistry or created lazily by
		/// getObjectSelectorRegistryItem.
		/// </summary>
		private static readonly Dictionary<Str, ObjectSelectorRegistryItem> ObjectSelectorRegistryRegistry = new Dictionary<Str, ObjectSelectorRegistryItem>();
		private static readonly Str strConfigObjectSelectorRegistry = Str.create("Config/objectSelectorRegistry");

		static ObjectSelector()
		{
			// Registered when the class is first used; on level unload both marker maps are
			// emptied.
			Game2.Events.registerListener<LevelUnLoadedEvent>(delegate(LevelUnLoadedEvent evt) { cleanUp(); });
		}

		private static void cleanUp()
		{
			selectsMap.clear();
			selectCheckerMap.clear();
		}

		/// <summary>
		/// Creates the inner map on first request so callers never get null; a lookup under an
		/// unknown name therefore adds an empty entry to selectsMap.
		/// </summary>
		private static KeyValueMap<GameEntity, GameEntity> getSelects(Str selectorName)
		{
			KeyValueMap<GameEntity, GameEntity> selects = selectsMap.get(selectorName);
			if (selects == null)
			{
				selects = new KeyValueMap<GameEntity, GameEntity>();
				selectsMap.set(selectorName, selects);
			}
			return selects;
		}

		private static KeyValueMap<GameEntity, Job> getSelectChecker(Str selectorName)
		{
			KeyValueMap<GameEntity, Job> selectCheckers = selectCheckerMap.get(selectorName);
			if (selectCheckers == null)
			{
				selectCheckers = new KeyValueMap<GameEntity, Job>();
				selectCheckerMap.set(selectorName, selectCheckers);
			}
			return selectCheckers;
		}

		/// <summary>
		/// Scans from the entity's own layer down to layer 0 and, within a layer, from the last
		/// entity to the first. It skips spots, dead entities and entities with no transform
		/// target, and keeps only objects whose z is above obj's bottom z and whose max AABB
		/// overlaps obj's. The result is the midpoint of the smallest such gap. Example: bottom z
		/// 10 with candidates at 14 and 12 gives a gap of 2 and z = 11.
		/// </summary>
		private static bool getSelectorZ(EELevelObject lo, GameEntity entity, BaseObject obj, out float z)
		{
			z = 0;
			if (!entity.isAlive() || !obj.isAlive())
				return false;

			Bounds objAABB = obj.calculateMaxAABB();
			LayerComponent layer = entity.get<LayerComponent>(LayerComponent.LayerTypeId);
			Vector3 objPos = obj.transform.position;
			float objBotZ = objPos.z + obj.calculateBottomLocalZ();
			bool found = false;
			float minDiff = float.MaxValue;
			for (int i = layer.GetLayerNumber(); i >= 0; --i)
			{
				List<GameEntity> entities = lo.getEntities(i);
				for (int j = entities.Count - 1; j >= 0; --j)
				{
					GameEntity e = entities[j];
					if (e.isAlive() && e.get<SpotComponent>(SpotComponent.SpotComponentTypeId) == null)
					{
						TransformComponent phC = e.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
						if (phC != null)
						{
							BaseObject b = phC.Target();
							if (b == null)
								continue;
							Vector3 pos = b.transform.position;
							float z2 = pos.z;
							if (b != null && b.isAlive() && objBotZ < z2
								&& BaseObject.areIntersected(objPos, objAABB, pos, b.calculateMaxAABB()))
							{
								float diff = z2 - objBotZ;
								if (minDiff > diff)
								{
									minDiff = diff;
									found = true;
								}
							}
						}
					}
				}
				// Stops at the first layer that yields any candidate, so lower layers are not
				// searched once a hit is found.
				if (found)
				{
					z = objBotZ + minDiff / 2;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Expects the entity to have LabelComponent and TransformComponent, since both are used
		/// without a null check. Returns without adding anything if the entity already has a marker
		/// under this name, has no mesh animator, or checkPathAndAction reports it can't be
		/// selected.
		/// </summary>
		public static void addObjectSelector(Str selectorName, GameEntity entity, Str customSelectorResourceName = null)
		{
			bool isSmall;
			KeyValueMap<GameEntity, GameEntity> selects = getSelects(selectorName);
			if (selects.get((GameEntity)entity.getCachedNode()) != null)
				return;

			MeshAnimatorComponent ui = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			if (ui == null)
				return;

			MeshAnimator objMA = ui.MeshAnimator();
			MeshAnimator shadowMA = objMA;
			// When the object has a shadow, the z search below uses the shadow's bounds instead of
			// the object's.
			if (shadowMA.getShadow() != null)
			{
				shadowMA = shadowMA.getShadow() as MeshAnimator;
			}
			Str selectorAnimName = checkPathAndAction(entity, out isSmall);
			if (selectorAnimName == null) // object can't be selected
				return;

			EntityHandle meshEntity = null;
			// A custom resource takes priority and plays its default sequence rather than the
			// state-based one; the late job also never resyncs its sequence.
			if (!Str.isNullOrEmpty(customSelectorResourceName))
			{
				MeshAnimator selectorMA = MeshAnimatorPool.popMeshAnimator(customSelectorResourceName, false);
				selectorMA.setSequence(selectorMA.getDefaultSequence());
				meshEntity = selectorMA.getEntity();
			}

			LabelComponent labelComponent = entity.get<LabelComponent>(LabelComponent.TypeId);
			float selectorXScale = labelComponent.GetScaleX();
			float selectorYScale = labelComponent.GetScaleY();
			// Mesh choice order: a small-selector dot gives the small mesh and small scale
			// factors, a big-selector dot gives the big mesh, and with neither the descriptor's
			// isSmall decides. The small scale factors apply on the small-dot path even when a
			// custom mesh was taken.
			Dot selectorDot = DotManager.GetDotByData(entity, SystemStrings.str_smallSelector);
			if (selectorDot == null)
			{
				selectorDot = DotManager.GetDotByData(entity, SystemStrings.str_bigSelector);
				if (selectorDot != null && meshEntity == null)
				{
					MeshAnimator selectorMA = MeshAnimatorPool.popMeshAnimator(SystemStrings.str_selectorMAName, false);
					selectorMA.setSequence(selectorAnimName);
					meshEntity = selectorMA.getEntity();
				}
			}
			else
			{
				if (meshEntity == null)
				{
					MeshAnimator selectorMA = MeshAnimatorPool.popMeshAnimator(SystemStrings.str_selectorSmallMAName, false);
					meshEntity = selectorMA.getEntity();
					selectorMA.setSequence(selectorAnimName);
				}
				selectorXScale *= Configuration.GetSmallSelectorScaleX();
				selectorYScale *= Configuration.GetSmallSelectorScaleY();
			}

			if (selectorDot == null && meshEntity == null)
			{
				if (isSmall)
				{
					MeshAnimator selectorMA = MeshAnimatorPool.popMeshAnimator(SystemStrings.str_selectorSmallMAName, false);
					meshEntity = selectorMA.getEntity();
					selectorMA.setSequence(selectorAnimName);
					selectorXScale *= Configuration.GetSmallSelectorScaleX();
					selectorYScale *= Configuration.GetSmallSelectorScaleY();
				}
				else
				{
					MeshAnimator selectorMA = MeshAnimatorPool.popMeshAnimator(SystemStrings.str_selectorMAName, false);
					meshEntity = selectorMA.getEntity();
					selectorMA.setSequence(selectorAnimName);
				}
			}

			// The marker is recorded before it is placed, so later steps use meshEntity, which is
			// non-null on every path that reaches here.
			selects.set(entity, (GameEntity)meshEntity.getCachedNode());

			MeshAnimatorComponent ui1 = meshEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			MeshAnimator selectorMA1 = ui1.MeshAnimator();
			EELevelObject lo = (EELevelObject)LevelObject.getLevelObject();
			lo.GridgroundLayer.addChild(selectorMA1);

			TransformComponent selectorTransform = meshEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
			TransformComponent objTransform = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
			// Uses the absolute entity scale so a mirrored entity does not flip its marker.
			// Example: label scale 1.2 with entity scale -2 gives 2.4.
			selectorTransform.SetScale(selectorXScale*Mathf.Abs(objTransform.GetScaleX()),
			                           selectorYScale*Mathf.Abs(objTransform.GetScaleY()));
			selectorTransform.ApplyTransform();
			// With a selector dot, the marker sits at the dot's world position; otherwise it sits
			// at the entity's own position.
			if (selectorDot != null)
			{
				Vector2 pPos = DotManager.ComputeWorldPosition(entity, selectorDot, null, false);
				selectorTransform.PosX = pPos.x;
				selectorTransform.PosY = pPos.y;
			}
			else
			{
				selectorTransform.PosX = objTransform.PosX;
				selectorTransform.PosY = objTransform.PosY;
			}

			// Offsets by the ground layer's local position because the marker is a child of that
			// layer.
			var levelPos = lo.GridgroundLayer.transform.localPosition;
			selectorTransform.PosX += levelPos.x;
			selectorTransform.PosY += levelPos.y;

			float selectorZPos;
			// With a surface found, the z is a world value; otherwise the marker falls back to the
			// entity's z plus 9 in local position.
			if (getSelectorZ(lo, entity, shadowMA, out selectorZPos))
			{
				selectorTransform.PosZ = selectorZPos;
				selectorTransform.UseLocalPosition = false;
			}
			else
			{
				selectorTransform.PosZ = objTransform.PosZ + 9f;
				selectorTransform.UseLocalPosition = true;
			}
			
			// Applied again so the position set after the first apply takes effect.
			selectorTransform.ApplyTransform();

			// The alpha tween on the object's children is finished or dropped by whichever of the
			// marker or the object is destroyed. The marker's handler is named so removeSelect can
			// fetch and run it.
			ITween tween2 = Tweens.CreateChildAlphaFadeTween(objMA, false);
			TweenManager.Add(tween2);
			selectorMA1.addDestroyHandler(delegate()
			{
				if (objMA.isAlive())
				{
					tween2.Start(false);
					tween2.destroy(false);
				}
				else
				{
					tween2.destroy(true);
				}				
			}, str_selectorTween);
			objMA.addDestroyHandler(delegate()
			{
				if (objMA.isAlive())
				{
					tween2.Start(false);
					tween2.destroy(false);
				}
				else
				{
					tween2.destroy(true);
				}
			});

			// Declared before assignment so the delegate can capture job and remove itself.
			Job job = null;
			// Each late update stops the job if the entity or marker has died. It removes the
			// whole selector once checkPathAndAction returns null, which includes any tick while
			// the game is paused. Otherwise it switches the sequence when the state-based name
			// changes.
			job = Game2.LateUpdateLoop.addJob(100, delegate ()
			{
				if (!entity.isAlive() || selectorMA1 == null || !selectorMA1.isAlive())
				{
					Game2.LateUpdateLoop.removeJob(job);
					return;
				}
				Str selectorAnimName2 = checkPathAndAction(entity, out isSmall);
				if (selectorAnimName2 == null)
				{
					Game2.LateUpdateLoop.removeJob(job);
					removeObjectSelector(selectorName, entity);
					return;
				}
				if (customSelectorResourceName == null && selectorMA1.getCurrentSequenceName(false) != selectorAnimName2)
				{
					// Carries the current frame into the new sequence so the marker's animation
					// does not restart on a state change.
					int frame = selectorMA1.getCurrentSequenceFrame();
					selectorMA1.setSequence(selectorAnimName2);
					selectorMA1.setFrame(frame);
				}
			}, "selectChecker", true);
			getSelectChecker(selectorName).set((GameEntity)entity.getCachedNode(), job);
		}

		/// <summary>
		/// Cancels the job before releasing the marker. Both steps ignore entities with nothing
		/// recorded, so repeated calls do nothing extra.
		/// </summary>
		public static void removeObjectSelector(Str selectorName, GameEntity entity)
		{
			removeSelectChecker((GameEntity)entity.getCachedNode(), getSelectChecker(selectorName));
			removeSelect((GameEntity)entity.getCachedNode(), getSelects(selectorName));
		}

		/// <summary>
		/// Removes this entity's marker under every selector name that has ever been used since the
		/// last cleanup.
		/// </summary>
		public static void removeAllSelectsForEntity(GameEntity entity)
		{
			foreach (KeyValuePair<Str, KeyValueMap<GameEntity, GameEntity>> selects in selectsMap)
			{
				removeObjectSelector(selects.Key, entity);
			}
		}

		/// <summary>
		/// Nulls the entry rather than deleting the key. The named tween handler is removed as it
		/// is fetched, so it runs once here and not again on destroy. The mesh then goes back to
		/// the pool under its own name.
		/// </summary>
		private static void removeSelect(GameEntity entity, KeyValueMap<GameEntity, GameEntity> selects)
		{
			GameEntity select = selects.get(entity);
			if (select != null)
			{
				selects.set(entity, null);
				MeshAnimatorComponent ui1 = select.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
				HookHandler tweenHandler = ui1.MeshAnimator().getHandlerAndRemove(str_selectorTween);
				if (tweenHandler != null)
					tweenHandler();
				MeshAnimatorPool.pushMeshAnimator(ui1.MeshAnimator().getName(), ui1.MeshAnimator());
			}
		}

		private static void removeSelectChecker(GameEntity entity, KeyValueMap<GameEntity, Job> selectChecker)
		{
			Job job = selectChecker.get(entity);
			if (job != null)
			{
				Game2.LateUpdateLoop.removeJob(job);
				selectChecker.set(entity, null);
			}
		}

		/// <summary>
		/// Maps an entity's state to a selector sequence name, or null when it can't be selected.
		/// Nothing is selectable while paused, when the entity is dead, or when the entity has no
		/// registry or descriptor. A selector type of "no" also yields null. An explicit colour
		/// then wins: red gives idle2, green gives idle0 and yellow gives idle1.
		/// </summary>
		private static Str checkPathAndAction(EntityHandle entity, out bool isSmall)
		{
			isSmall = false;
			if (Game2.IsPaused() || !entity.isAlive())
				return null;
			FeatureCallbackRegistry gridSpot = entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			if (gridSpot == null)
				return null;
			if (gridSpot.descriptor == null)
				return null;
			// Set before the "no" check; any type other than "big" counts as small.
			isSmall = gridSpot.descriptor.getSelectorType() != "big";
			if (gridSpot.descriptor.getSelectorType() == "no")
				return null;
			Str colorM = gridSpot.descriptor.getSelectorColor();
			if (!Str.isNullOrEmpty(colorM))
			{
				if (colorM == SystemStrings.str_red)
					return SystemStrings.str_idle2;
				if (colorM == SystemStrings.str_green)
					return SystemStrings.str_idle0;
				if (colorM == SystemStrings.str_yellow)
					return SystemStrings.str_idle1;
				// An unknown colour is logged and then falls through to the feature-based rules
				// below.
				Game2.GetWindowLogger(LogCategories.Error)?.logError("red", "Incorrect selector color: " + colorM,
					", entity : " + EntityUtils.getEntityNameForLog(entity));
			}

			ActorWorkFeature actorWorkFeature = EntityUtils.getActorWorkFeature(entity);
			// With no actor work feature, a features menu decides. Without a menu, a buy-object
			// feature gives idle1 when it can't act and idle0 when it can; with no buy-object
			// feature the result is idle0.
			if (actorWorkFeature == null)
			{
				FeaturesMenuFeature featuresMenuFeature = gridSpot.descriptor.getFeature(SystemStrings.str_featuresMenu)
					as FeaturesMenuFeature;
				if (featuresMenuFeature == null)
				{
					BuyObjectFeature buyObjectFeature = gridSpot.descriptor.getFeature(SystemStrings.str_buyObject)
						as BuyObjectFeature;
					if (buyObjectFeature != null)
					{
						if (!buyObjectFeature.canDoActions())
						{
							return SystemStrings.str_idle1;
						}
						return SystemStrings.str_idle0;
					}
					else
					{
						return SystemStrings.str_idle0;
					}
				}

				IndexedList<FeatureBase> featuresInMenu = featuresMenuFeature.getFeaturesInMenu();
				if (featuresInMenu.isEmpty())
					return null;
				// Exact type comparison, so a subclass of ActorWorkFeature in the first menu slot
				// also yields idle2.
				if (featuresInMenu.get(0).GetType() != typeof(ActorWorkFeature))
				{
					return SystemStrings.str_idle2;
				}
				actorWorkFeature = (ActorWorkFeature)featuresInMenu.get(0);
			}

			Str animName;
			// Impassable paths give idle2 and a feature that can't act gives idle1. A spot blocker
			// with no cost and no actors gives idle1; every other case gives idle0. Example: a
			// blocker with an empty cost and 0 actors returns idle1.
			if (WorkerBaseFeature.isAllRequiredPathsPassable(entity, actorWorkFeature))
			{
				if (actorWorkFeature.canDoActions())
				{
					if (gridSpot.descriptor.isSpotBlocker())
					{
						if (actorWorkFeature.getCost().Count > 0 || actorWorkFeature.getTotalActorsCount() > 0)
						{
							animName = SystemStrings.str_idle0;
						}
						else
						{
							animName = SystemStrings.str_idle1;
						}						
					}
					else
					{
						animName = SystemStrings.str_idle0;
					}
				}
				else
				{
					animName = SystemStrings.str_idle1;
				}
			}
			else
			{
				animName = SystemStrings.str_idle2;
			}

			return animName;
		}

		/// <summary>
		/// Clears the registry, then reads the config file; if the file can't be read, the registry
		/// stays empty. Items with an empty name are skipped, missing scales default to 1, and a
		/// repeated name overwrites the earlier entry.
		/// </summary>
		public static void loadRegistry()
		{
			ObjectSelectorRegistryRegistry.Clear();
			JsonSerializer reg = JsonSerializer.createFromTextFile(strConfigObjectSelectorRegistry, false);
			if (reg != null)
			{
				JsonSerializer.Array objArr = reg.getArray("objectsGlobalObjectSelector");
				for (int i = 0; i < objArr.size(); i++)
				{
					Str name = objArr.getItem(i).getStr("name");
					float scaleX = objArr.getItem(i).getFloat("scaleX", 1f);
					float scaleY = objArr.getItem(i).getFloat("scaleY", 1f);
					if (!Str.isNullOrEmpty(name))
					{
						ObjectSelectorRegistryItem item = getObjectSelectorRegistryItem(name);
						item.ScaleX = scaleX;
						item.ScaleY = scaleY;
					}
				}
			}
		}

		/// <summary>
		/// Keys are sorted so the output order is stable between saves. Items with both scales at 1
		/// are left out, and a scale of exactly 1 is not written, which matches the defaults that
		/// loadRegistry reads back.
		/// </summary>
		public static void saveRegistry()
		{
			JsonSerializer json = new JsonSerializer();
			JsonSerializer.Array objArr = json.addArray("objectsGlobalObjectSelector");

			List<Str> keysList = new List<Str>(ObjectSelectorRegistryRegistry.Keys);
			keysList.Sort();
			for (int i = 0; i < keysList.Count; i++)
			{
				ObjectSelectorRegistryItem item = getObjectSelectorRegistryItem(keysList[i]);
				if (item.isDefault())
					continue;
				JsonSerializer jsonItem = objArr.addItem();
				jsonItem.add("name", keysList[i]);
				if (item.ScaleX != 1)
					jsonItem.add("scaleX", item.ScaleX);
				if (item.ScaleY != 1)
					jsonItem.add("scaleY", item.ScaleY);
			}

			TextFile tf = new TextFile("Assets/Resources/Common/Config/objectSelectorRegistry.txt");
			tf.WriteAll(json.serialize());
		}

		/// <summary>
		/// An unknown name gets a default item added to the registry, so the result is never null.
		/// saveRegistry skips such untouched items.
		/// </summary>
		public static ObjectSelectorRegistryItem getObjectSelectorRegistryItem(Str name)
		{
			ObjectSelectorRegistryRegistry.TryGetValue(name, out var value);
			if (value == null)
			{
				value = new ObjectSelectorRegistryItem();
				ObjectSelectorRegistryRegistry.Add(name, value);
			}

			return value;
		}
	}

	public class ObjectSelectorRegistryItem
	{
		public float ScaleX = 1f;
		public float ScaleY = 1f;

		public bool isDefault()
		{
			return this.ScaleX == 1 && this.ScaleY == 1;
		}

		public void setDefault()
		{
			this.ScaleX = 1f;
			this.ScaleY = 1f;
		}
	}

	/// <summary>
	/// Action that adds or removes markers, all under the single selector name
	/// str_SetSelectorByObjName. Markers added by name, role or label share one slot per entity, so
	/// removal by any of them clears it.
	/// </summary>
	public class SetSelectorByObjName : ActionBase
	{
		public static readonly Str str_SetSelectorByObjName = Str.create("SetSelectorByObjName");
		public static readonly Str str_BlueSelector = Str.create("blueselector");

		private bool isSelect = true;
		private Str myRoleName;
		private Str mySelectorName;

		public override ActionBase createInstance()
		{
			return new SetSelectorByObjName();
		}

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			// Selecting is the default, and the selector resource defaults to blueselector when
			// the JSON gives none.
			isSelect = json.getBool("isSelect", true);
			myRoleName = json.getStr("roleName");
			mySelectorName = json.getStr("selectorName", str_BlueSelector);
		}

		/// <summary>
		/// The name and role branches are independent, so both run when both are set. complete is
		/// called synchronously after both.
		/// </summary>
		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);

			if (!String.IsNullOrEmpty(myObjName.String))
			{
				if (isSelect)
				{
					addSelectorsToEntitiesWithName(myObjName, mySelectorName);
				}
				else
				{
					removeSelectorsFromEntitiesWithName(myObjName);
				}
			}

			if (!Str.isNullOrEmpty(myRoleName))
			{
				if (isSelect)
				{
					addSelectorsToEntitiesWithRole(myRoleName, mySelectorName);
				}
				else
				{
					removeSelectorsFromEntitiesWithRole(myRoleName);
				}
			}

			complete();
		}

		/**
		*  entity must have a mesh animator component
		*/
		public static void addSelectorsToEntitiesWithRole(Str roleName, Str customSelectorResourceName =null)
		{
			// Only entities whose mesh animator is active get a marker. An entity without a
			// MeshAnimatorComponent fails on the null component.
			List<GameEntity> entities = Game2.Descriptors.getEntitiesWithRole(roleName);
			for (int i = 0; i < entities.Count; i++)
			{
				GameEntity entity = entities[i];
				if(entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator().isActive())
					ObjectSelector.addObjectSelector(str_SetSelectorByObjName, entity, customSelectorResourceName);
			}
		}

		public static void removeSelectorsFromEntitiesWithRole(Str roleName)
		{
			List<GameEntity> entities = Game2.Descriptors.getEntitiesWithRole(roleName);
			for (int i = 0; i < entities.Count; i++)
			{
				GameEntity entity = entities[i];
				ObjectSelector.removeObjectSelector(str_SetSelectorByObjName, entity);
			}
		}

		/**
		*  entity must have a mesh animator component
		*/
		public static void addSelectorsToEntitiesWithName(Str objName, Str customSelectorResourceName =null)
		{
			// Same as the role version, with entities found by object name.
			List<GameEntity> entities = NameComponent.FindEntitiesByName(objName);
			for (int i = 0; i < entities.Count; i++)
			{
				GameEntity entity = entities[i];
				if(entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator().isActive())
					ObjectSelector.addObjectSelector(str_SetSelectorByObjName, entity, customSelectorResourceName);
			}
		}

		public static void removeSelectorsFromEntitiesWithName(Str objName)
		{
			List<GameEntity> entities = NameComponent.FindEntitiesByName(objName);
			for (int i = 0; i < entities.Count; i++)
			{
				GameEntity entity = entities[i];
				ObjectSelector.removeObjectSelector(str_SetSelectorByObjName, entity);
			}
		}

		/**
		 *  entity must have a mesh animator component
		 */
		public static void addSelectorsToEntitiesWithLabel(Str label, Str customSelectorResourceName =null)
		{
			// Same as the role version, with entities found by label.
			List<GameEntity> entities = LabelComponent.GetEntitiesForLabel(label);
			for (int i = 0; i < entities.Count; i++)
			{
				GameEntity entity = entities[i];
				if(entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator().isActive())
					ObjectSelector.addObjectSelector(str_SetSelectorByObjName, entity, customSelectorResourceName);
			}
		}

		public static void removeSelectorsFromEntitiesWithLabel(Str label)
		{
			List<GameEntity> entities = LabelComponent.GetEntitiesForLabel(label);
			for (int i = 0; i < entities.Count; i++)
			{
				GameEntity entity = entities[i];
				ObjectSelector.removeObjectSelector(str_SetSelectorByObjName, entity);
			}
		}
	}

	/// <summary>
	/// Holds shop items keyed by name, loaded from the shop registry config.
	/// </summary>
	public class ShopManager
	{
		static readonly KeyValueMap<Str, ShopItem> myShopItems = new KeyValueMap<Str, ShopItem>();
        static readonly Str strShopRegistryPath = Str.create("Config/shopRegistry");
        public static void loadShopData()
        {
			// Clears first so a reload replaces the previous items. If the file can't be read, the
			// shop stays empty.
			myShopItems.clear();

			JsonSerializer reg = JsonSerializer.createFromTextFile(strShopRegistryPath, false);
			if (reg != null)
			{
	    		JsonSerializer.Array shopArr = reg.getArray("shopRegistry"); 

				for (int i = 0; i < shopArr.size(); i++)
				{
					Str key = shopArr.getItem(i).getStr("name");
					var value = ShopItem.unserialize(shopArr.getItem(i));
					myShopItems.add(key, value);
				}
			}

		}

		/// <summary>
		/// Returns null for names that were not loaded.
		/// </summary>
		public static ShopItem getShopItem(Str itemName)
		{
			if (myShopItems.containsKey(itemName))
				return myShopItems.get(itemName);
			else
				return null;
		}
	}

	public class ShopItem
	{
		public Str myName;
		public System.Collections.Generic.List<ShopItemModifier> myModifiers = new System.Collections.Generic.List<ShopItemModifier>();
		public int myCost;
		public int myTime;
		public Str myConditions;

		/// <summary>
		/// Cost and time default to 0 when absent, and modifiers are read in array order.
		/// </summary>
		public static ShopItem unserialize(JsonSerializer jsonSerializer)
		{
			ShopItem shopItem = new ShopItem();
			shopItem.myName = jsonSerializer.getStr("name");
	    	shopItem.myCost = jsonSerializer.getInt("cost", 0);
	    	shopItem.myTime = jsonSerializer.getInt("time", 0);
	    	shopItem.myConditions = jsonSerializer.getStr("conditions");
	    	JsonSerializer.Array modifiersArr = jsonSerializer.getArray("modifiers");

			for (int i = 0; i < modifiersArr.size(); i++)
			{
				shopItem.myModifiers.Add(ShopItemModifier.unserialize(modifiersArr.getItem(i)));
			}
			return shopItem;
		}

		/// <summary>
		/// Passes each modifier's type, key and value to the coefficients manager in list order.
		/// </summary>
		public void applyModifiers()
		{
			for (int i = 0; i < myModifiers.Count; i++)
			{
				GameplayCoefficientsManager.setCoefficientWithType(myModifiers[i].myType, myModifiers[i].myKey, myModifiers[i].myValue);
			}
		}
	}

	public class ShopItemModifier
	{
		public Str myType;
		public Str myKey;
		public float myValue;

		/// <summary>
		/// A missing value reads as 0.
		/// </summary>
		public static ShopItemModifier unserialize(JsonSerializer jsonSerializer)
		{
			ShopItemModifier shopItemModifier = new ShopItemModifier();
	    	shopItemModifier.myType = jsonSerializer.getStr("type");
	    	shopItemModifier.myKey = jsonSerializer.getStr("key");
	    	shopItemModifier.myValue = jsonSerializer.getFloat("value", 0);
			return shopItemModifier;
		}
	}
}
