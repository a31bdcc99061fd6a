/*
 * Watches the distance from a bound entity to every entity holding a given role. It runs one
 * action list when the distance drops below a threshold and another when it rises above it. bind
 * installs a per-frame LateUpdateLoop hook and stores it in the entity's WorkStateComponent
 * variables under the label, so a rebind or unbind can remove it.
 */
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.events;
using ni.game.logic.actions;
using ni.serialization;
using ni.utils.str;

namespace ni.game.logic.features {
	public class CheckDistanceFeature : FeatureBase {
		private Str myTargetDot = Str.Empty;
		private Str myToRole;
		private Str mySourceDot = Str.Empty;
		private Str myLabel;
		private readonly App.Trees.IndexedList<ActionBase> myActionsMore = new App.Trees.IndexedList<ActionBase>(8);
		private readonly App.Trees.IndexedList<ActionBase> myActionsLess = new App.Trees.IndexedList<ActionBase>(8);
		
		private float myDistance;
		private bool myActWithTo;

		public override void loadFromJson(JsonSerializer json) {
			base.loadFromJson(json);

			myTargetDot = json.getStr("targetDot");
			mySourceDot = json.getStr("sourceDot");
			myToRole = json.getStr("to");
			myLabel = json.getStr("label");
			// distanceInPixels is divided by 100, so a value of 250 gives a threshold of 2.5.
			myDistance = json.getInt("distanceInPixels", 0) / 100f;
			myActWithTo = json.getBool("actWithTo", false);

			JsonSerializer.Array arrActionsMore = json.getArray("actionsMore");
			if ( arrActionsMore != null ) {
				for ( int i = 0; i < arrActionsMore.size(); i++ ) {
					JsonSerializer child = arrActionsMore.getItem(i);
					myActionsMore.add(ActionFabric.loadFromJson(child));
				}
			}

			arrActionsMore = json.getArray("actionsLess");
			if ( arrActionsMore != null ) {
				for ( int i = 0; i < arrActionsMore.size(); i++ ) {
					JsonSerializer child = arrActionsMore.getItem(i);
					myActionsLess.add(ActionFabric.loadFromJson(child));
				}
			}
		}


		private EditorHookHandler createLambda(GameEntity @from) {
			// There is one flag per bound entity. It starts in the far state and is shared across
			// all role entities checked, so each list fires only when the flag flips.
			bool bMore = true;
			TransformComponent tdcFrom = @from.traitA<TransformComponent>(TransformComponent.TransformComponentTypeId);

			EditorHookHandler checkLambda = delegate(float elapsed) {
				var list = Game2.Descriptors.getEntitiesWithRole(myToRole);

				if ( list.Count == 0 ) {
					return;
				}

				for ( int i = 0; i < list.Count; i++ ) {
					GameEntity to = list[i];
					TransformComponent tdcTo = to.traitA<TransformComponent>(TransformComponent.TransformComponentTypeId);

					if ( tdcTo != null ) {
						// A dot position is used when a dot name is set; otherwise the transform's
						// 2D position is used.
						UnityEngine.Vector2 vFrom = mySourceDot != Str.Empty ? (UnityEngine.Vector2)DotManager.GetDotPosition(@from, mySourceDot) : tdcFrom.GetPosition2D();
						UnityEngine.Vector2 vTo = myTargetDot != Str.Empty ? (UnityEngine.Vector2)DotManager.GetDotPosition(to, myTargetDot) : tdcTo.GetPosition2D();
						UnityEngine.Vector2 calc = vFrom - vTo;

						// Example with a threshold of 2.5: a distance of 2.0 while in the far
						// state fires actionsLess and switches to near, and a later 3.0 fires
						// actionsMore. A distance exactly equal to the threshold changes nothing.
						if ( calc.magnitude < myDistance && bMore ) {
							bMore = false;
							// Actions target the role entity when actWithTo is set, otherwise the
							// bound entity.
							ActionBase.processAllActions(this, myActionsLess, myActWithTo ? to : @from, delegate { } );
						}
						else if ( calc.magnitude > myDistance && !bMore ) {
							bMore = true;
							ActionBase.processAllActions(this, myActionsMore, myActWithTo ? to : @from, delegate { } );
						}
					}
				}
			};

			return checkLambda;
		}


		public override void bind(GameEntity entity) {
			base.bind(entity);

			WorkStateComponent td = entity.traitA<WorkStateComponent>(WorkStateComponent.TypeId);
			EditorHookHandler lambda = td.Vars.getData(myLabel) as EditorHookHandler;

			// Removing the hook from an earlier bind keeps two hooks from running under the same
			// label.
			if ( lambda != null ) {
				Game2.LateUpdateLoop.removeOnUpdate(lambda);
			}

			lambda = createLambda(entity);
			
			td.Vars.setData(myLabel, lambda);
			Game2.LateUpdateLoop.addOnUpdate(lambda);
		}


		public override void unbind(GameEntity entity) {
			base.unbind(entity);

			WorkStateComponent td = entity.traitA<WorkStateComponent>(WorkStateComponent.TypeId);

			// Removes the hook stored under the label from the loop, then clears the entry.
			Game2.LateUpdateLoop.removeOnUpdate(td.Vars.getData(myLabel) as EditorHookHandler);
			td.Vars.removeData(myLabel);
		}
	}
}
