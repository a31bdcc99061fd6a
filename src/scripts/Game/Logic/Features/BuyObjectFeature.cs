/*
 * A purchase feature: doActions proceeds only when canDoActionsAndSpend succeeds. It then
 * announces the cost at the entity's world position through a ResourcesRemovedEvent and runs the
 * base actions.
 */
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using ni.animation.mesh;
using ni.events;
using ni.game.gameresources;
using ni.game.logic.actions;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;

using SystemStrings = ni.game.logic.SystemStrings;
using Vector2 = UnityEngine.Vector2;

namespace ni.game.logic.features {
	public class BuyObjectFeature : FeatureBase {
		public bool showCostInInfoPopup;
		
		public override void loadFromJson(JsonSerializer json) {
			base.loadFromJson(json);
			// The JSON default is true, unlike the field's initial false.
			showCostInInfoPopup = json.getBool("showCostInInfoPopup", true);
		}


		public override void doActions(GameEntity entity, Callback completed = null) {
			// Returning here skips both the event and the base actions.
			if ( !canDoActionsAndSpend() ) {
				return;
			}

			TransformComponent transformComponent = entity.traitA<TransformComponent>(TransformComponent.TransformComponentTypeId);
			
			Game2.Events.fireEvent(new ResourcesRemovedEvent(getCost(), transformComponent.Target.transform.position));

			base.doActions(entity, completed);
		}
	}
}
