/*
 * Destroys the given gameplay entity, optionally playing a named animation, when its conditions
 * hold. It always completes synchronously.
 */
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.game.logic.actions
{
	public class DestroyAction : ActionBase
	{
		/// <summary>
		/// Animation name passed to destroyGameplayEntity. It is null when the JSON has no
		/// "animation" key.
		/// </summary>
		public string myAnimation;

		public override ActionBase createInstance() => new DestroyAction();

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);

			myAnimation = actionJson.getString("animation", null);
		}

		public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
		{
			base.process(feature, entity, complete);

			// An invalid entity is completed without checking any conditions.
			if (!EntityUtils.isEntityValid(entity))
			{
				complete();
				return;
			}

			if (checkAllConditions(entity))
			{
				base.process(feature, entity, complete);

				EntityUtils.destroyGameplayEntity(entity, myAnimation);
			}
			complete();
		}

	}
}
