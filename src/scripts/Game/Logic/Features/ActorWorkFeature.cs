/*
 * Configures and gates a unit-work task that needs actors of given roles. The JSON load builds
 * per-role actor lists and counts, action lists to run before work on the target or when queuing
 * fails, optional nested features for completion and return to base, and progress-bar, popup and
 * sound settings. canDoActions compares each role's required count with what UnitWorkQueue has
 * available: free workers when the current mode is not visible, and total minus locked workers
 * otherwise. For entities with a selector animator, bind starts a highlight refresh job once all
 * required paths are passable and registers a cleanup that stops it. ActorData holds the per-actor
 * settings read from each entry of the actors array.
 */
using System;
using System.Collections.Generic;
using App.Trees;
using Application;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.actions;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;

namespace ni.game.logic.features {
	
	public class ActorWorkFeature : FeatureBase {
	//private variables
		
		public int mySoundCount = 1;
		private string mySoundPath;
		public StringProvider mySoundPathDelegate;
		/// <summary>
		/// Alternative sound paths. When the list is non-empty and no delegate is set, soundPath
		/// picks one at random on each read.
		/// </summary>
		private readonly IndexedList<string> mySoundPathOptions = new IndexedList<string>(8);
		/// <summary>
		/// Actions run on the work target before the work starts; see doActionsBeforeWorkTarget.
		/// </summary>
		private readonly IndexedList<ActionBase> myActionsBeforeWorkTarget = new IndexedList<ActionBase>(8);
		/// <summary>
		/// Actions run through doActionsWhenCannotQueueForFork.
		/// </summary>
		private readonly IndexedList<ActionBase> myCannotQueueActions = new IndexedList<ActionBase>(8);
		
		public Str myProgressBarResource = SystemStrings.str_unitWorkProgressBarControl;
		public Str mySoundLabel;
		public int mySoundDelayBetweenSounds;
		public bool mySoundDuringAction;
		
		/// <summary>
		/// Optional nested features, built by FeatureFabric only when workCompleted or
		/// returnedToBase objects are present in the JSON.
		/// </summary>
		private FeatureBase myWorkCompletedFeature;
		private FeatureBase myReturnedToBaseFeature;
		private bool myShowProgressBar;
		private bool myProgressBarOverTarget;
		private bool myBlockUnbind;
		private bool myShowPopup = true;
		public bool searchPathToDot = true;
		
		public int myWorkTime;
		
		public Str myWorkTimeVarName;
		/// <summary>
		/// myActorRoles keeps roles in first-seen order, and myActorCounts sums actorsAmount per
		/// role. myActorsData holds one slot per required actor, so a role with actorsAmount 3 gets
		/// three entries that all reference the same ActorData. totalWorkersAmount is the sum over
		/// all roles.
		/// </summary>
		private readonly List<Str> myActorRoles = new List<Str>();
		private readonly Dictionary<Str, int> myActorCounts = new Dictionary<Str, int>();
		private readonly Dictionary<Str, List<ActorData>> myActorsData = new Dictionary<Str, List<ActorData>>();
		private int totalWorkersAmount;
	//getter/setter
		public string soundPath {
			get {
				
				// Precedence is the delegate first, then a random option, then the fixed path set
				// from playSound or through the setter.
				if ( mySoundPathDelegate != null ) {
					return mySoundPathDelegate().ToString();
				}
				
				if ( mySoundPathOptions.size() > 0 ) {
					// The index comes from NIMathUtils.randomNormal with bounds 0 and the option
					// count, so successive reads can return different paths.
					var temp = NIMathUtils.randomNormal(0, mySoundPathOptions.size());
					
					return mySoundPathOptions.get(temp);
				}

				return mySoundPath;
					
			}
			set {
				mySoundPath = value;
			}
			
		}
		
	//public methods
		
		public override void loadFromJson(JsonSerializer json) {
			base.loadFromJson(json);
			
			string workTimeStr = json.getString("workTime", "");
			
			// A workTime that starts with '$' names a game variable. For example, "$buildTime"
			// stores buildTime, and getWorkTime then reads that variable on every call. Otherwise
			// the number is stored directly and the variable name stays unset.
			if ( workTimeStr.StartsWith("$") ) {
				myWorkTimeVarName = Str.create(workTimeStr.Substring(1));
			}
			else {
				myWorkTime = json.getInt("workTime", 0);
			}

			JsonSerializer.Array actors = json.getArray("actors");
			if ( actors != null ) {
				for ( int i = 0; i < actors.size(); i++ ) {
					JsonSerializer child = actors.getItem(i);
					ActorData actorData = ActorData.loadFromJson(child);

					// actorsAmount defaults to 1. The result falls back to the top-level result,
					// then to Str.Empty.
					int actorRolesAmount = child.getInt("actorsAmount", 1);
					actorData.myResult = child.getStr("result", json.getStr("result", Str.Empty));

					if ( !myActorsData.ContainsKey(actorData.myActorRole) ) {
						myActorsData.Add(actorData.myActorRole, new List<ActorData>());
						myActorCounts.Add(actorData.myActorRole, 0);
					}

					// The same ActorData instance is added once per required actor. Example:
					// entries {actor A, actorsAmount 2} and {actor A} give myActorsData[A] three
					// slots, the first two being the same object. They also give myActorCounts[A]
					// = 3, myActorRoles = [A] and totalWorkersAmount = 3. With actorsAmount 0, the
					// role is registered with an empty list and a count of 0.
					for ( int r = 0; r < actorRolesAmount; r++ ) {
						myActorsData[actorData.myActorRole].Add(actorData);
					}

					if ( !myActorRoles.Contains(actorData.myActorRole) ) {
						myActorRoles.Add(actorData.myActorRole);
					}

					myActorCounts[actorData.myActorRole] = myActorCounts[actorData.myActorRole] + actorRolesAmount;
					totalWorkersAmount += actorRolesAmount;

					
				}
			}

			JsonSerializer.Array actionsBeforeWorkTarget = json.getArray("actionsBeforeWorkTarget");
			if ( actionsBeforeWorkTarget != null ) {
				for ( int i = 0; i < actionsBeforeWorkTarget.size(); i++ ) {
					JsonSerializer child = actionsBeforeWorkTarget.getItem(i);
					myActionsBeforeWorkTarget.add(ActionFabric.loadFromJson(child));
				}
			}
			
			// The same local is reused for the cannotQueueActions array.
			actionsBeforeWorkTarget = json.getArray("cannotQueueActions");
			if ( actionsBeforeWorkTarget != null ) {
				for ( int i = 0; i < actionsBeforeWorkTarget.size(); i++ ) {
					JsonSerializer child = actionsBeforeWorkTarget.getItem(i);
					myCannotQueueActions.add(ActionFabric.loadFromJson(child));
				}
			}
			
			// Stored inverted: hideProgressBar true means the bar is not shown.
			myShowProgressBar = !json.getBool("hideProgressBar", false);
			myProgressBarOverTarget = json.getBool("progressBarOverTarget", false);
			myProgressBarResource = json.getStr("progressBarResource", SystemStrings.str_unitWorkProgressBarControl);
			myShowPopup = json.getBool("showPopup", true);
			
			JsonSerializer workCompleted = json.getObject("workCompleted");
			if ( workCompleted != null ) {
				myWorkCompletedFeature = FeatureFabric.loadFromJson(workCompleted);
			}

			JsonSerializer returned = json.getObject("returnedToBase");
			if ( returned != null ) {
				myReturnedToBaseFeature = FeatureFabric.loadFromJson(returned);
			}

			// The sound label defaults to loopSound. playSound becomes the fixed path used when
			// neither a delegate nor random options apply.
			mySoundLabel = json.getStr("soundLabel", Str.create("loopSound"));
			mySoundPath = json.getString("playSound", "");
			
			var array = json.getArray("randomSoundPathOptions");
			
			if ( array != null ) {
				for ( int i = 0; i < array.size(); i++ ) {
					var data = array.getItem(i);
					
					// Each option object contributes its own playSound string, which is empty when
					// missing.
					mySoundPathOptions.add(data.getString("playSound", ""));
				}
			}
					
			mySoundDelayBetweenSounds = json.getInt("soundDelayBetween", 0);
			mySoundCount = json.getInt("soundCount", 1);
			mySoundDuringAction = json.getBool("soundDuringWork", false);
			myBlockUnbind = json.getBool("blockUnbind", false);
			searchPathToDot = json.getBool("searchPathToDot", true);

		}
		
		
		public bool isUnbindBlocked() {
			return myBlockUnbind;
		}


		/// <summary>
		/// Collects matching actions in a fixed order: the work-completed feature, the
		/// returned-to-base feature, this feature's myActions, the before-work-target actions, then
		/// the cannot-queue actions. The per-actor lists inside ActorData are not searched.
		/// </summary>
		public override List<ActionBase> getActionsByType(Str actionType) {
			List<ActionBase> result = new List<ActionBase>();

			if ( myWorkCompletedFeature != null ) {
				result.AddRange(myWorkCompletedFeature.getActionsByType(actionType));
			}

			if ( myReturnedToBaseFeature != null ) {
				result.AddRange(myReturnedToBaseFeature.getActionsByType(actionType));
			}

			for ( int i = 0; i < myActions.size(); i++ ) {
				if ( myActions.get(i).getType() == actionType ) {
					result.Add(myActions.get(i));
				}
			}

			for ( int i = 0; i < myActionsBeforeWorkTarget.size(); i++ ) {
				if ( myActionsBeforeWorkTarget.get(i).getType() == actionType ) {
					result.Add(myActionsBeforeWorkTarget.get(i));
				}
			}

			for ( int i = 0; i < myCannotQueueActions.size(); i++ ) {
				if ( myCannotQueueActions.get(i).getType() == actionType ) {
					result.Add(myCannotQueueActions.get(i));
				}
			}

			return result;
		}

		public int getWorkTime() {
			// When a '$' variable name was loaded, the live game variable wins over the numeric
			// myWorkTime.
			if ( !Str.isNullOrEmpty(myWorkTimeVarName) ) {
				return Game2.MainLogic.getVariableValueAsInt(myWorkTimeVarName);
			}
			return myWorkTime;
		}


		public FeatureBase getWorkCompletedWorkerFeature(Str actorRole) {
			// Reads slot 0 of the role's list. An unknown role makes the dictionary lookup throw
			// KeyNotFoundException.
			return getActorData(actorRole).myWorkCompletedWorkerFeature;
		}


		public FeatureBase getWorkCompletedFeature() {
			return myWorkCompletedFeature;
		}


		public FeatureBase getReturnedToBaseFeature() {
			return myReturnedToBaseFeature;
		}


		/// <summary>
		/// Returns only the first match in load order, or null when none has that type.
		/// </summary>
		public ActionBase getActionBeforeWorkTargetByType(Str actionType) {
			for ( int i = 0; i < myActionsBeforeWorkTarget.size(); i++ ) {
				if ( myActionsBeforeWorkTarget.get(i).getType() == actionType ) {
					return myActionsBeforeWorkTarget.get(i);
				}
			}
			return null;
		}

		
		public bool isProgressBarVisible() {
			return myShowProgressBar;
		}

		
		public bool isPopupVisible() {
			return myShowPopup;
		}


		public override void bind(GameEntity entity) {
			// Below the configured minimum level nothing is bound, not even the base feature.
			if ( getMinLevel() > LevelObject.getLevelObject().getLevelNum() ) {
				return;
			}

			FeatureCallbackRegistry traitIndicator = entity.traitA<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);

			Str key = traitIndicator.descriptor.getBindingKey();

			GameObjectDescriptorData gameObjectDescriptorData = Game2.Descriptors.getGameObjectDescriptorData(key);

			// If there is no descriptor data for the key, myIndicator keeps its earlier value.
			if ( gameObjectDescriptorData != null ) {
				myIndicator = gameObjectDescriptorData.Indicator;
			}
			
			base.bind(entity);

			MeshAnimator entityMeshAnimator = entity.traitA<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator;

			Str name = entityMeshAnimator.getName();

			// Only the two selector animators get the highlight refresh.
			if ( name == SystemStrings.str_selectorMAName || name == SystemStrings.str_selectorSmallMAName ) {
				VoidCallback refreshHighlight = delegate {
					updateHighlight(entity, entityMeshAnimator, SystemStrings.str_idle0, SystemStrings.str_idle2, null);
				};

				// job and selectorUpdateListener are locals captured by both closures, so the
				// cleanup below also sees a job that the event listener starts later.
				Job job = null;
				IListenerHolder selectorUpdateListener = null;
				
				// If a required path is not passable, the code waits for SpotUnblocked or
				// registerWorkerRole events, rechecks, then starts the refresh job and stops
				// listening. Otherwise it starts the job at once.
				if ( !WorkerBaseFeature.isAllRequiredPathsPassable(entity, this) ) {
					selectorUpdateListener = Game2.Events.registerListener<ActionEvent>(
					    (evt) => {
						    if ( evt.ACTION.Equals("SpotUnblocked") || evt.ACTION.Equals("registerWorkerRole") ) {
							    if ( WorkerBaseFeature.isAllRequiredPathsPassable(entity, this) ) {
								    job = Game2.LateUpdateLoop.tween(250, refreshHighlight, "updateSelectorSequence", true, 0);

								    if ( selectorUpdateListener != null ) {
									    selectorUpdateListener.unlisten();
								    }
							    }
						    }
					    }
					);
				}
				else {
					job = Game2.LateUpdateLoop.tween(250, refreshHighlight, "updateSelectorSequence", true, 0);
				}

				Callback lambdaComplete = null;

				// The cleanup removes a still-pending listener and stops the job. It is registered
				// with the entity's FeatureCallbackRegistry under this feature.
				lambdaComplete = delegate {
					if ( selectorUpdateListener != null ) {
						selectorUpdateListener.unlisten();
					}

					Game2.LateUpdateLoop.stop(job);
				};

				traitIndicator.Register(this, lambdaComplete);
			}
		}

		
		public override bool canDoActions(EntityHandle entity = null) {
			
			if ( base.canDoActions(entity) ) {
				// Roles are checked in load order, and the first role that is short of workers
				// returns false.
				if ( !Game2.IsCurrentModeVisible() ) {
					
					for ( int i = 0; i < myActorRoles.Count; i++ ) {

						// Example: a role that needs 2 workers with only 1 free fails the check.
						if ( myActorCounts[myActorRoles[i]]  > UnitWorkQueue.getFreeWorkersCount(myActorRoles[i])) {
							return false;
						}
						
					}
				}
				else {
					for ( int i = 0; i < myActorRoles.Count; i++ ) {
						
						// Example: 5 total workers with 4 locked leaves 1, so a role that needs 2
						// fails here.
						if ( myActorCounts[myActorRoles[i]] > (UnitWorkQueue.getTotalWorkersCount(myActorRoles[i]) - UnitWorkQueue.getWorkersLockedCount(myActorRoles[i]))) {
							return false;
						}
						
					}
				}

				return true;
			}

			return false;
		}
		

		public void doActionsBeforeWorkWorker(GameEntity entity, Str actorRole) {
			// Uses the role's first ActorData. Its list is null when the entry had no
			// actionsBeforeWorkWorker, and then nothing runs. Completion is ignored.
			IndexedList<ActionBase> actions = getActorData(actorRole).myActionsBeforeWorkWorker;
			
			if ( actions != null ) {
				ActionBase.processAllActions(this, actions, entity, delegate { } );
			}
		}


		public void doActionsBeforeWorkTarget(GameEntity entity, Callback complete = null) {
			// A null callback becomes an empty delegate, so processAllActions always receives one.
			if ( complete == null ) {
				complete = delegate { };
			}

			ActionBase.processAllActions(this, myActionsBeforeWorkTarget, entity, complete);
		}

		
		public void doActionsWhenCannotQueueForFork(GameEntity entity) {
			ActionBase.processAllActions(this, myCannotQueueActions, entity, delegate { });
		}


		public ActorData getActorData(Str actorRole, int actorNumber = 0) {
			// actorNumber indexes the role's per-actor slots. An unknown role or an out-of-range
			// number throws.
			return myActorsData[actorRole][actorNumber];
		}
		
		
		public int getWorkersAmount(Str key) {
			return myActorCounts[key];
		}


		public int getTotalActorsCount() {
			return totalWorkersAmount;
		}


		/// <summary>
		/// These getters return the feature's own collections rather than copies, so changes made
		/// by callers alter this feature's state.
		/// </summary>
		public List<Str> getActorRoles() {
			return myActorRoles;
		}


		public Dictionary<Str, int> getActorCounts() {
			return myActorCounts;
		}


		public Dictionary<Str, List<ActorData>> getActorsData() {
			return myActorsData;
		}

		public bool isProgressBarOverTarget() {
			return myProgressBarOverTarget;
		}

		public Str getProgressBarResourceName() {
			return myProgressBarResource;
		}
	}
	
	
	/// <summary>
	/// Per-actor settings parsed from one actors entry. myResult is filled in by
	/// ActorWorkFeature.loadFromJson, not by this class.
	/// </summary>
	public class ActorData {
		
	//public variables
		
		public Str myActorRole = Str.Empty;
		public Str myActorRunSequence = Str.Empty;
		public Str myActorSequenceOnFinish = Str.Empty;
		public Str myInteractionDot = Str.Empty;
		public Str myRotateActorToTargetDot = Str.Empty;
		public int myOrientationCamera = -1;
		public Str myRotateTargetToActorDot = Str.Empty;
		public bool myRotateTargetToActor;
		public IndexedList<ActionBase> myActionsBeforeWorkWorker;
		public FeatureBase myWorkCompletedWorkerFeature;
		public Str myResult;
		private Str _actorSequence = Str.Empty;
		
		
		public StringProvider myActorSequenceDelegate;
		
		/// <summary>
		/// A non-null myActorSequenceDelegate overrides the stored sequence on every read.
		/// </summary>
		public Str myActorSequence {
			get {
				if ( myActorSequenceDelegate != null ) {
					return myActorSequenceDelegate();
				}
				
				return _actorSequence;
			}
			set {
				_actorSequence = value;
			}
		}
		
		
		public static ActorData loadFromJson(JsonSerializer child) {
			ActorData actorData = new ActorData();
	        
			actorData.myActorRole = child.getStr("actor");
			actorData.myActorRunSequence = child.getStr("actorRunSequence");
			actorData.myActorSequence = child.getStr("actorSequence");
			actorData.myActorSequenceOnFinish = child.getStr("actorSequenceOnFinish");
			// interactionDot defaults to SystemStrings.str_interaction, and orientationCamera
			// defaults to -1.
			actorData.myInteractionDot = child.getStr("interactionDot", SystemStrings.str_interaction);
			actorData.myOrientationCamera = child.getInt("orientationCamera", -1);
			actorData.myRotateActorToTargetDot = child.getStr("rotateActorToTargetDot");
			actorData.myRotateTargetToActorDot = child.getStr("rotateTargetToActorDot");
			actorData.myRotateTargetToActor = child.getBool("rotateTargetToActor", false);
	        
			// myActionsBeforeWorkWorker stays null when the array is absent, which
			// doActionsBeforeWorkWorker checks for.
			JsonSerializer.Array actionsBeforeWorkWorker = child.getArray("actionsBeforeWorkWorker");
			if ( actionsBeforeWorkWorker != null ) {
				actorData.myActionsBeforeWorkWorker = new IndexedList<ActionBase>(8);
				for ( int a = 0; a < actionsBeforeWorkWorker.size(); a++ ) {
					JsonSerializer actionChild = actionsBeforeWorkWorker.getItem(a);
					actorData.myActionsBeforeWorkWorker.add(ActionFabric.loadFromJson(actionChild));
				}
			}
	        
			// The per-worker completion feature is optional and stays null when
			// workCompletedWorker is missing.
			JsonSerializer workCompletedWorker = child.getObject("workCompletedWorker");
			if ( workCompletedWorker != null ) {
				actorData.myWorkCompletedWorkerFeature = FeatureFabric.loadFromJson(workCompletedWorker);
			}

			return actorData;
		}
	}
}
