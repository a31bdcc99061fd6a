/*
 * Spawns a new entity from a role, configures its transform and visuals, places it at a dot on the
 * source entity, and records it in blackboards, labels and a creation event. process resolves the
 * role and name, possibly from level strings, creates the entity via createNewEntity, sets its
 * layer and copies dots and flip. It then either flies the entity out with the produce animation
 * or finishes at once. finishProcess does the placement and bookkeeping; in the produce case it
 * runs from the flight tween's completion, after process has already called complete.
 */
using ni.utils;
using UnityEngine;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.game;
using ni.game.based;
using ni.game.logic.features;
using ni.game.units;
using ni.utils.str;
using ni.animation.mesh;

namespace ni.game.logic.actions
{
	public class CreateObjectAction : ActionBase
	{
		private Str myRole;
		private Str myCustomRole;
		private Str myCustomObjName;
		private Str myTargetSignature;
		private Str myLabel;
		private Str myDot;
		private float myAngle;
		private float myXZAngle;
		private Str mySequence;

		private float myScaleX = 1;
		private float myScaleY = 1;

		/// <summary>
		/// A value of -1 for FPS or camera leaves the animator's own value unchanged.
		/// </summary>
		private int myFPS = -1;
		private int myCamera = -1;
		private bool myVisible = true;
		private bool mySuperposePivots;

		private float myAlpha = 100;

		private float myHue;
		private float mySaturation;
		private float myLightness;
		private float myRedTint = 1;
		private float myGreenTint = 1;
		private float myBlueTint = 1;
		private float myAlphaTint;

		private float myXOffset;
		private float myYOffset;
		private int myLayerDelta;

		/// <summary>
		/// True only when the getter reports a targetLayer value; adjustLayer then uses it as an
		/// absolute layer.
		/// </summary>
		private bool isTargetLayer;
		private int myTargetLayer;

		/// <summary>
		/// Names of dots copied from the source to the new entity, split on semicolons; null when
		/// none are configured.
		/// </summary>
		private Str[] myDotsForCopy;
		private bool myPreserveDotPositions;
		private bool myCopyFlip;
		private string myAnimation;
		public CreateObjectAction()
		{
		}

		public CreateObjectAction(Str role, Str objName)
		{
			myRole = role;
			myObjName = objName;
		}

		override public ActionBase createInstance()
		{
			return new CreateObjectAction();
		}

		public Str getRole()
		{
			return myRole;
		}

		public Str getSequence()
		{
			return mySequence;
		}

		public Str getDot()
		{
			return myDot;
		}

		public bool getCopyFlip()
		{
			return myCopyFlip;
		}
		
		override public void loadFromJson(ni.serialization.JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);

			myRole = actionJson.getStr("role", Str.Empty);
			myCustomRole = actionJson.getStr("customRole");
			myCustomObjName = actionJson.getStr("customObjName");
			myDot = actionJson.getStr("dot", Str.Empty);
			mySequence = actionJson.getStr("sequence", Str.Empty);

			myFPS = actionJson.getInt("fps", -1);
			myCamera = actionJson.getInt("camera", -1);
			// The JSON stores invisible, so visibility is its negation.
			myVisible = !actionJson.getBool("invisible");
			myScaleX = actionJson.getFloat("scaleX", 1);
			myScaleY = actionJson.getFloat("scaleY", 1);
			myAngle = actionJson.getFloat("angle", 0);
			myXZAngle = actionJson.getFloat("xzAngle", 0);

			myXOffset = actionJson.getFloat("xOffset", 0);
			myYOffset = actionJson.getFloat("yOffset", 0);

			myLayerDelta = actionJson.getInt("layerDelta");
			isTargetLayer = actionJson.getInt("targetLayer", out myTargetLayer);

			myAnimation = actionJson.getString("animation");
			
			var copyDots = actionJson.getStr("copyDots");
			if (!Str.isNullOrEmpty(copyDots))
			{
				myDotsForCopy = copyDots.split(';');
			}
			myPreserveDotPositions = actionJson.getBool("preserveDotPositions");

			myCopyFlip = actionJson.getBool("copyFlip");

			mySuperposePivots = actionJson.getBool("superposePivots", false);

			myHue = ColorValueConverter.FromHueInt(actionJson.getInt("hue"));
			mySaturation = ColorValueConverter.FromSaturationPercent(actionJson.getInt("saturation"));
			myLightness = ColorValueConverter.FromLightnessPercent(actionJson.getInt("lightness"));
			myAlpha = ColorValueConverter.FromAlphaPercent(actionJson.getInt("alpha", 100));
			myRedTint = actionJson.getFloat("redTint", 1);
			myGreenTint = actionJson.getFloat("greenTint", 1);
			myBlueTint = actionJson.getFloat("blueTint", 1);
			myAlphaTint = actionJson.getFloat("alphaTint");

			myTargetSignature = actionJson.getStr("targetSignature", null);

			myLabel = actionJson.getStr("label", null);
		}

		override public void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			if ( ! EntityUtils.isEntityValid(entity))
			{
				complete();
				return;
			}

			if (checkAllConditions(entity))
			{
				// The custom keys name level strings that replace the configured role and object
				// name when those strings are non-empty.
				var levelRole = tryGetLevelString(myCustomRole, myRole);
				var levelObjName = tryGetLevelString(myCustomObjName, myObjName);

				// Without a role nothing is created and the action just completes.
				if (Str.isNullOrEmpty(levelRole))
				{
					complete();
					return;
				}
				
				GameEntity createdEntity = createNewEntity(false, levelRole);
				adjustLayer(entity, createdEntity);

				//построить привязанные объекты
				if (myDotsForCopy != null)
				{
					for (int i = 0; i < myDotsForCopy.Length; i++)
					{
						DotManager.MoveDotsByData(entity, createdEntity, myDotsForCopy[i]);
					}
				}

				var tdcNew = createdEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
				var tdcOld = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);

				// Copies the source's mirroring: each axis where the source scale is negative gets
				// its sign flipped on the new entity.
				if (myCopyFlip)
				{
					if (tdcOld.GetScaleX() < 0)
					{
						tdcNew.SetScaleX(-tdcNew.GetScaleX());
					}
					
					if (tdcOld.GetScaleY() < 0)
					{
						tdcNew.SetScaleY(-tdcNew.GetScaleY());
					}
				}

				createdEntity.get<NameComponent>(NameComponent.TypeId).SetNameKey(levelObjName);

				// Only the exact string produce selects the flight animation, and finishProcess is
				// then deferred to the flight tween's completion.
				if (myAnimation == "produce")
				{
					produceAnimation(entity, tdcOld, createdEntity, tdcNew);
				}
				else
				{
					finishProcess(entity, createdEntity);
				}
				
			}
			else
			{
				// When the conditions fail, the configured blackboard entry on the source is set
				// with null.
				ActionBase.addBlackboardValue(entity, null, myBlackboard, false);
			}
			
			// complete runs here in both branches, even while a produce flight is still running.
			complete();
		}

		/// <summary>
		/// The flight starts at the source position plus its small selector dot offset, falling
		/// back to the big selector dot or to the bare position, and it ends at myDot's position.
		/// The start takes the target's z so the flight stays at that depth.
		/// </summary>
		private void produceAnimation(GameEntity entity, TransformComponent tdcOld, GameEntity newEntity,
		                              TransformComponent tdcNew)
		{
			var smalSelectorDot = DotManager.GetDotByData(entity, SystemStrings.str_smallSelector);
			if (smalSelectorDot == null)
			{
				smalSelectorDot = DotManager.GetDotByData(entity, SystemStrings.str_bigSelector);
			}

			Vector3 startPos = tdcOld.GetPosition();
			Vector3 startOffset = (smalSelectorDot == null ? startPos : startPos + smalSelectorDot.myPosition);
			Vector3 targetOffset = DotManager.GetDotPosition(entity, myDot);
			startOffset = TransformUtils.SetZ(startOffset, targetOffset.z);
			var flightTween = Tweens.CreateFlightTween(newEntity, startOffset, targetOffset, true, 0.3f);
			if (flightTween != null)
			{
				flightTween.SetOnCompleted(() => { finishProcess(entity, newEntity); });
				flightTween.Restart();
				Application.TweenManager.AddTween(flightTween);
				entity.get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId).AddTween(SystemStrings.str_produceTween, flightTween);
			}
			else
			{
				// If no flight tween was created, the entity is finished in place immediately.
				finishProcess(entity, newEntity);
			}

			var myVFXcomponent = entity.get<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
			// When the source has a particle cache, the new entity is moved to the start point and
			// a trail effect is attached and played.
			if (myVFXcomponent != null)
			{
				tdcNew.Target().transform.localPosition = startOffset;
				tdcNew.SetPosition(startOffset);
				var trailEffect = ParticlesEffects.trailParticleSystem();
				tdcNew.Target().addChild(trailEffect, Vector3.zero);
				trailEffect.transform.localPosition = TransformUtils.SetZ(trailEffect.transform.localPosition, -100);
				myVFXcomponent.SetParticle(Str.create("test"), trailEffect);
				trailEffect.play();
			}
		}


		/// <summary>
		/// Sets the new layer to targetLayer when configured. Otherwise it is the source layer plus
		/// myLayerDelta, plus the truncated z of myDot when that z is non-zero. For example, source
		/// layer 5, dot z 2.7 and delta 1 give 5 + 2 + 1 = 8; without the dot the result is 6.
		/// </summary>
		private void adjustLayer(GameEntity entity, GameEntity newEntity)
		{
			var lsNew = newEntity.get<LayerComponent>(LayerComponent.LayerTypeId);
			
			if (isTargetLayer)
			{
				lsNew.SetLayerNumber(myTargetLayer);
			}
			else
			{
				var lsOld = entity.get<LayerComponent>(LayerComponent.LayerTypeId);
				var dot = DotManager.GetDotByData(entity, myDot);

				if (dot != null && dot.myPosition.z != 0)
				{
					lsNew.SetLayerNumber(lsOld.GetLayerNumber() + (int) dot.myPosition.z + myLayerDelta);
				}
				else
				{
					lsNew.SetLayerNumber(lsOld.GetLayerNumber() + myLayerDelta);
				}
			}
		}


		void finishProcess(GameEntity entity, GameEntity newEntity)
		{
			// In the produce case the source may have become invalid during the flight, and the
			// new entity is then destroyed instead of finished.
			if (!EntityUtils.isEntityValid(entity))
			{
				EntityUtils.destroyGameplayEntity(newEntity);
				return;
			}

			//! DOT ! Поставить вертикальную позицию объекта по пивоту
			UnitsManager.placeEntityAtDot(newEntity, myDot, entity, mySuperposePivots, myXOffset, myYOffset);

			var tdcNew = newEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
			if (tdcNew != null)
			{
				var ls = newEntity.get<LayerComponent>(LayerComponent.LayerTypeId);
				// Parts above the entity are realigned to its layer and final Y once it has been
				// placed.
				tdcNew.Target().updateUpPartsPosition(ls.GetLayerNumber(), tdcNew.PosY);
			}

			// Dot positions are rewritten only after placement, since they are taken relative to
			// the new entity's final position.
			if (myPreserveDotPositions)
			{
				transferAbsoluteDotPositions(entity, newEntity);
			}

			// The dot's angle in degrees, converted to radians, picks a camera sector out of the
			// animator's camera count.
			var dot = DotManager.GetDotByData(entity, myDot);
			if (dot != null)
			{
				var visualObject = newEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();
				visualObject.setCameraIndex(SteeringHeading.HeadingToSectorIndex(dot.myAngle * Mathf.Deg2Rad,
					visualObject.getCamerasCount()));
			}

			// The source is stored as the creator on the new entity's blackboard.
			EntityUtils.setBlackboardValue(newEntity, SystemStrings.str_creator, entity);
			
			Game2.Descriptors.bindEntity(newEntity, myTargetSignature);

			ActionBase.addBlackboardValue(entity, newEntity, myNewBlackboard, true);
			ActionBase.addBlackboardValue(entity, newEntity, myBlackboard, false);

			if (!Str.isNullOrEmpty(myLabel))
			{
				var labelComponent = newEntity.get<LabelComponent>(LabelComponent.TypeId);
				if (labelComponent != null)
				{
					labelComponent.AddLabel(myLabel);
				}
			}

			Game2.Events.fireEvent(new EntityCreatedEvent(newEntity, entity));
		}

		/// <summary>
		/// Sets each copied dot on the new entity to the source dot's position minus the new
		/// entity's position, so it keeps the same place in the scene. For example, a source dot at
		/// (10, 4) and a new entity at (7, 1) give (3, 3). The result of FindFirstByData is used
		/// directly, so each listed dot must exist on the new entity.
		/// </summary>
		private void transferAbsoluteDotPositions(GameEntity entity, GameEntity newEntity)
		{
			if (myDotsForCopy != null)
			{
				DotManager dotsNew = newEntity.get<DotManager>(DotManager.TypeId);
				var tdcNew = newEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);

				for (int i = 0; i < myDotsForCopy.Length; i++)
				{
					var PPosition = DotManager.GetDotPosition(entity, myDotsForCopy[i]);
					float xx = PPosition.x - tdcNew.PosX;
					float yy = PPosition.y - tdcNew.PosY;

					dotsNew.FindFirstByData(myDotsForCopy[i]).myPosition = new Vector2(xx, yy);
				}
			}
		}

		/// <summary>
		/// Uses the configured role and ignores any customRole level string.
		/// </summary>
		public GameEntity createNewEntity(bool bind)
		{
			return createNewEntity(bind, myRole);
		}

		/// <summary>
		/// Creates and binds the entity from role, then applies angle, scale, visibility, sequence,
		/// FPS and camera. HSBA and tint are written and the shader is updated on every call.
		/// </summary>
		public GameEntity createNewEntity(bool bind, Str role)
		{
			GameEntity createdEntity = Game2.Descriptors.createAndBindEntity(role, bind);
			var tdc = createdEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
			tdc.SetAngle(myAngle);
			tdc.SetXzAngle(myXZAngle);
			tdc.SetScale(myScaleX, myScaleY);

			var visualObject = createdEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			var meshAnimator = visualObject.MeshAnimator();

			if (!myVisible)
			{
				meshAnimator.setActive(false);
			}
			if (!Str.isNullOrEmpty(mySequence))
			{
				meshAnimator.setSequence(mySequence);
			}
			if (myFPS != -1)
			{
				// FPS goes to the configured sequence, or to the animator's current sequence when
				// none is set.
				if (!Str.isNullOrEmpty(mySequence))
				{
					meshAnimator.setSequenceFPS(mySequence, myFPS);
				}
				else
				{
					meshAnimator.setSequenceFPS(meshAnimator.getCurrentSequenceName(false), myFPS);
				}
			}

			if (myCamera != -1)
			{
				meshAnimator.setCameraIndex(myCamera);
			}

			meshAnimator.rendererHolder.setHSBA(new Vector4(myHue, mySaturation, myLightness, myAlpha));
			meshAnimator.rendererHolder.setRGBT(new Vector4(myRedTint, myGreenTint, myBlueTint, myAlphaTint));
			meshAnimator.rendererHolder.updateShader();

			return createdEntity;
		}

		/// <summary>
		/// Returns the level string named by levelString when both the name and the value are
		/// non-empty; otherwise it returns defaultValue.
		/// </summary>
		public Str tryGetLevelString(Str levelString, Str defaultValue)
		{
			if(!Str.isNullOrEmpty(levelString))
			{
				Str str = LevelObject.getLevelObject().getLevelString(levelString);
				if(str != Str.Empty)
				{
					return str;
				}
			}
			return defaultValue;
		}
	}
}
