/*
 * Animates the clearing of one fog-of-war layer on the first entity found by object name. Each run
 * destroys any earlier tween for the same layer index on that entity, then starts a new eased
 * tween whose value is fed to the animator's clearFOWLayer. The tween is registered under a
 * per-index name on the entity's tween manager and driven by the global one, while complete is
 * called right away.
 */
using ni.utils;
using Application;
using App.Events;
using Behaviours;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.events;
using ni.game;
using ni.game.based;
using ni.game.logic.features;
using ni.game.units;
using ni.utils.math;
using ni.utils.str;
using ni.animation.mesh;

namespace ni.game.logic.actions
{
	public class clearFOWAction : ActionBase
	{

		private int myIndex;
		private Str myCustomTime;

		override public ActionBase createInstance()
		{
			return new clearFOWAction();
		}

		override public void loadFromJson(ni.serialization.JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			myIndex = actionJson.getInt("index");
			myCustomTime = actionJson.getStr("customTime");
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
				base.process(feature, entity, complete);

				var array = NameComponent.GetEntitiesByName(myObjName);
				// If no entity has that name, the action only completes.
				if(array.Count > 0)
				{
					// Naming the tween by index lets a later run for the same layer find and
					// destroy this one.
					Str tweenName = Str.create("fow" + myIndex);

					var e = array[0];
					var ac = e.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();
					Behaviours.TweenManager npec = e.get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
					var killTween = npec.FindTween(tweenName);
					if(killTween != null)
					{
						killTween.destroy();
					}

					killTween = new FloatTween(tryGetLevelString(myCustomTime, 5), 1f, 0f, EaseKind.EaseInOut, (value) => 
					{
						var v = (float)value;
						ac.clearFOWLayer(myIndex, v);
					});
					npec.AddTween(tweenName, killTween);
					Application.TweenManager.AddTween(killTween);
				}
			}
			complete();
		}
		/// <summary>
		/// Reads a millisecond value from a level string and divides it by 1000, so "2500" becomes
		/// 2.5. With no key or an empty value, defaultValue is returned unscaled.
		/// </summary>
		private float tryGetLevelString(Str levelString, float defaultValue)
		{
			if(!Str.isNullOrEmpty(levelString))
			{
				Str str = LevelObject.getLevelObject().getLevelString(levelString);
				if(str != Str.Empty)
				{
					return NIMathUtils.ParseToFloat(str.ToString()) / 1000;
				}
			}
			return defaultValue;
		}
	}
}
