/*
 * Turns an entity's mesh animation toward the first entity that holds a configured role, picking
 * one of two camera indices by comparing horizontal positions; complete is called whether or not a
 * target was found.
 */
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.game;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;

namespace taltedex.logic.actions
{
	public class BirdOrientationAction : ActionBase
	{
		private Str myTarget;

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			myTarget = json.getStr("target");
		}

		public override ActionBase createInstance()
		{
			return new BirdOrientationAction();
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			if (!Str.isNullOrEmpty(myTarget))
			{
				// Only the first entity returned for the role is used; a null or empty result
				// leaves the animator unchanged.
				var kitchens = Game2.Descriptors.getEntitiesWithRole(myTarget);
				if (kitchens != null && kitchens.Count != 0)
				{
					var kpc = kitchens[0].GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
					var pc = entity.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
					var animatorComponent = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
					// Index 7 is chosen only when the target lies strictly to the right (greater
					// X); an equal or smaller X gives 6.
					if (kpc.PosX > pc.PosX)
						animatorComponent.MeshAnimator().setCameraIndex(7);
					else
						animatorComponent.MeshAnimator().setCameraIndex(6);
				}
			}
			complete();
		}
	}
}
