/*
 * Runs the feature's actions automatically when its cost variables change and the affordability
 * check passes, or when it fails if revert is set. On bind, a Listener for the entity is stored in
 * the WorkStateComponent variables under a key built from the feature id. The Listener subscribes
 * to each cost variable and evaluates the condition once at creation. It is unbound again on
 * unbind or on a repeated bind.
 */
using System;
using System.Collections.Generic;
using Application;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.events;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;
using SystemStrings = ni.game.logic.SystemStrings;
using Vector2 = UnityEngine.Vector2;

namespace ni.game.logic.features {
	public class AutoCheckCostFeature : FeatureBase {
		
	//private variables
		private static readonly Str str_AutoCheckCostFeatureData = Str.create("AutoCheckCostFeatureData");
		private bool myIsRevertCondition;
	//data variables
		private Str myDataId;
		
	//public methods
		public override void loadFromJson(JsonSerializer json) {
			base.loadFromJson(json);

			myIsRevertCondition = json.getBool("revert", false);
			// The key includes the feature id, so several instances on one entity keep separate
			// listeners.
			myDataId = Str.create(str_AutoCheckCostFeatureData.String + id);
		}


		public override void bind(GameEntity entity) {
			base.bind(entity);

			WorkStateComponent data = entity.traitA<WorkStateComponent>(WorkStateComponent.TypeId);

			// A listener left over from an earlier bind is unbound before it is replaced, so its
			// callbacks stop.
			Listener listener = data.Vars.getData(myDataId) as Listener;
			
			if ( listener != null ) {
				listener.unbind();
			}

			data.Vars.setData(myDataId, new Listener(this, entity));
		}
		
		
		public override void unbind(GameEntity entity) {
			base.unbind(entity);

			WorkStateComponent data = entity.traitA<WorkStateComponent>(WorkStateComponent.TypeId);
			
			Listener listener = data.Vars.getData(myDataId) as Listener;
			
			if ( listener != null ) {
				listener.unbind();
				data.Vars.removeData(myDataId);
			}
		}
		
		
		class Listener {
			
			private readonly AutoCheckCostFeature myFeature;
			private readonly GameEntity myEntity;
			private bool myUnbinded;
			
			private List<Callback> myUnbinders = new List<Callback>();

			public Listener(AutoCheckCostFeature feature, GameEntity entity) {
				myFeature = feature;
				myEntity = entity;

				List<CalcVarBase> costs = myFeature.getCost();

				for ( int i = 0; i < costs.Count; i++ ) {
					CalcVarBase cost = costs[i];

					// Subscribes on the game variable named after each cost. The returned id is
					// kept in the closure for removal.
					ulong listenerId = Game2.MainLogic.getVariable(cost.getName()).addValueListener(listener);
					
					myUnbinders.Add(() => {
						                // Setting myUnbinded makes any later listener call return
						                // early.
						                myUnbinded = true;
						                cost.removeValueListener(listenerId);
					                });
				}

				// Initial check: normal mode acts when canDoActions is true, and revert mode acts
				// when it is false.
				bool isCanDoActions = myFeature.canDoActions();
				if ( !myFeature.myIsRevertCondition && isCanDoActions ) {
					myFeature.doActions(myEntity);
				}
				else if ( myFeature.myIsRevertCondition && !isCanDoActions ) {
					myFeature.doActions(myEntity);
				}
			}

			public void listener(CalcVarBase calcVar, float oldValue, float newValue) {
				if ( myUnbinded ) {
					return;
				}

				// Every value change that finds the condition met runs doActions again, not just
				// the first one.
				if ( !myFeature.myIsRevertCondition && myFeature.canDoActions() ) {
					myFeature.doActions(myEntity);
				}
				else if ( myFeature.myIsRevertCondition && !myFeature.canDoActions() ) {
					myFeature.doActions(myEntity);
				}
			}
			
			public void unbind() {
				if ( myUnbinders != null ) {
					for ( int i = 0; i < myUnbinders.Count; i++ ) {
						myUnbinders[i]();
					}
				}
			}
		}
	}
}
