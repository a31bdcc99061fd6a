/*
 * Loads achievement definitions from JSON and tracks per-gameplay-mode counters in a private
 * LogicManager. loadConfig mirrors each main-logic variable into a "userprofile."-prefixed
 * variable seeded from persistence. A ListenerHolder then adds every increase of the source
 * variable to its mirror. Achievements with a levelNum use the main logic, and the others use the
 * private manager. startListen arms only unblocked, incomplete achievements, stopListen disarms
 * all of them, and save schedules a write of non-zero counters and completion flags.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ni.algo.cache;
using ni.events;
using ni.game.logic;
using ni.serialization;
using ni.utils.bits;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;

namespace ni.game.achievements {
	using ni.game.logic.workqueue;
	using ni.game.gameresources.events;

	public class Achieve : ISerializable {
		/// <summary>
		/// The LogicManager passed in is the one the trigger's variables are resolved against;
		/// loadConfig chooses it by levelNum.
		/// </summary>
		public Achieve(LogicManager logicManager) {
			myTrigger = new Trigger(logicManager, false);
		}

		public void setCompleted(bool isCompleted) {
			myIsCompleted = isCompleted;
		}

		public bool getCompleted() {
			return myIsCompleted;
		}

		public int getId() {
			return myId;
		}

		/// <summary>
		/// A levelNum of 0 means the achievement is allowed on every level; a levelNum of 3 is
		/// blocked on level 5 but not on level 3.
		/// </summary>
		public bool isBlockedByLevelNum(int levelNum) {
			if (myLevelNum == 0) {
				return false;
			}

			return myLevelNum != levelNum;
		}

		public string getNameKey() {
			return myNameKey;
		}

		public string getDescriptionKey() {
			return myDescriptionKey;
		}

		public Str getIcon() {
			return myIcon;
		}

		public void startListen() {
			myTrigger.startListen();
		}

		public void stopListen() {
			myTrigger.stopListen();
		}

		public void serialize(JsonSerializer serializer) {
			
		}

		public void unSerialize(JsonSerializer serializer) {
			myId = serializer.getInt("id", 0);
			myLevelNum = serializer.getInt("levelNum", 0);
			myNameKey = serializer.getString("nameKey", string.Empty);
			myDescriptionKey = serializer.getString("descriptionKey", string.Empty);
			myIcon = serializer.getStr("icon");

			myTrigger.unSerialize(serializer.getObject("trigger"));
			// The parameter is set after the trigger is read so it carries this achievement's id,
			// which is only known after "id" is parsed above.
			myTrigger.setParameter(myId);
		}

		private Trigger myTrigger;
		private int myId;
		private int myLevelNum;
		private string myNameKey;
		private string myDescriptionKey;
		private Str myIcon;
		private bool myIsCompleted;
	}

	public class AchieveManager {
		private static IListenerHolder myRefundCostListenerHolder;

		/// <summary>
		/// An empty queue is logged to the error window and yields null, so callers should check
		/// isShowQueueEmpty first.
		/// </summary>
		public static Achieve getAchieveToShow() {
			if (showAchievesQueue.Count > 0) {
				return showAchievesQueue.Dequeue();
			}
			Application.Game2.GetWindowLogger(Application.LogCategories.Error)?.A("red", "Queue to show is empty!");

			return null;
		}

		public static bool isShowQueueEmpty() {
			return showAchievesQueue.Count == 0;
		}

		/// <summary>
		/// Replaces the manager and achievement list outright; the mirror variables must exist
		/// before achievements are read, because triggers may refer to them.
		/// </summary>
		public static void loadConfig(string currGameplayMode) {
			myHolders.Clear();

			myLogicManager = new LogicManager();
			myAchievements = new List<Achieve>();

			List<CalcVarBase> vars = Application.Game2.MainLogic.getVariables();
			for (int i = 0; i < vars.Count; i++) {
				Str rawName = Str.create("userprofile." + vars[i].getName().String);
				// The persisted key is the mode plus "_" plus the mirror name, so mode "story" and
				// variable "gold" read "story_userprofile.gold".
				float countCurrGameplayMode = Application.Game2.Persistence.b(currGameplayMode + "_" + rawName);

				myLogicManager.addVariableFloat(rawName, Str.Empty, countCurrGameplayMode, string.Empty);

				myHolders.Add(new ListenerHolder(vars[i], myLogicManager.tryGetVariable(rawName)));
			}

			if (Application.Configuration.GetAchievesAllowed()) {
				// The JSON is first loaded from the asset path; if that yields null, it is loaded
				// from the short resource path instead.
				JsonSerializer json = JsonSerializer.create(strConfigAchievements, true);
				if (json == null) {
					json = JsonSerializer.createFromTextFile(achievementsShortPath, false);
				}
				
				if (json != null) {
					JsonSerializer.Array tab = json.getArray("achievements");
					if (tab != null) {
						for (int i = 0; i < tab.size(); i++) {
							JsonSerializer achieveSerializer = tab.getItem(i);
					
							Achieve achieve;
							int levelNum = achieveSerializer.getInt("levelNum", 0);
							// A level-bound achievement listens on the main game logic; the others
							// listen on the mirrored "userprofile." counters.
							if (levelNum != 0) {
								achieve = new Achieve(Application.Game2.MainLogic);
							} else {
								achieve = new Achieve(myLogicManager);
							}

							achieve.unSerialize(achieveSerializer);
							myAchievements.Add(achieve);
						}
					}
				}
			}
		}

		public static int getAchievesCount() {
			return myAchievements.Count;
		}

		public static int getCompletedAchievesCount() {
			int res = 0;
			for (int i = 0; i < myAchievements.Count; i++) {
				if (myAchievements[i].getCompleted()) {
					res++;
				}
			}

			return res;
		}

		public static Achieve getAchieve(int achieveId) {
			for (int i = 0; i < myAchievements.Count; i++) {
				if (myAchievements[i].getId() == achieveId) {
					return myAchievements[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Reloads every mirror value and every completion flag for the mode; for id 7 in mode
		/// "story", the flag key is "story_ACHIEVE_COMPLETED_7".
		/// </summary>
		public static void reset(string currGameplayMode) {
			for (int i = 0; i < myHolders.Count; i++) {
				myHolders[i]._reset(currGameplayMode);
			}

			for (int i = 0; i < myAchievements.Count; i++) {
				myAchievements[i].setCompleted(Application.Game2.Persistence.c(currGameplayMode + "_ACHIEVE_COMPLETED_" + myAchievements[i].getId()));
			}
		}

		/// <summary>
		/// Only the first achievement with the id is changed; completing one that is already
		/// complete queues it and fires the window event again.
		/// </summary>
		public static void setAchieveCompleted(int achieveId, bool isCompleted) {
			for (int i = 0; i < myAchievements.Count; i++) {
				Achieve achieve = myAchievements[i];
				if (achieve.getId() == achieveId) {
					achieve.setCompleted(isCompleted);
					if (isCompleted) {
						showAchievesQueue.Enqueue(achieve);
						Application.Game2.Events.fireEvent(new ActionEvent("showAchieveWindow"));
					}

					break;
				}
			}
		}

		public static void reduceAchieveCounter(Str str, float value) {
			// The name matches a resource's incremented counter as mirrored here, so "wood"
			// becomes "userprofile.global.wood.incremented.counter"; each mirror with that name is
			// lowered by value.
			Str destVarName = Str.create("userprofile.global." + str + ".incremented.counter");
			
			for (int i = 0; i < myHolders.Count; i++) {
				ListenerHolder holder = myHolders[i];
				if (holder.myDestVar.getName() == destVarName) {
					holder.myDestVar.dec(value);
				}
			}
		}
		
		public static void startListen(int levelNum) {
			for (int i = 0; i < myAchievements.Count; i++) {
				if (!myAchievements[i].isBlockedByLevelNum(levelNum) && !myAchievements[i].getCompleted()) {
					myAchievements[i].startListen();
				}
			}
			
			// The refund listener is registered once; stopListen nulls it so the next startListen
			// registers a new one.
			if (myRefundCostListenerHolder == null) {
				myRefundCostListenerHolder = Application.Game2.Events.registerListener<RefundCostEvent>(
					(evt) => {
						for (int i = 0; i < evt.RESOURCES.Count; i++) {
							CalcVarBase res = evt.RESOURCES[i];
							reduceAchieveCounter(res.getName(), res.getValue());
						}
					});
			}
		}

		public static void stopListen() {
			for (int i = 0; i < myAchievements.Count; i++) {
				myAchievements[i].stopListen();
			}

			if (myRefundCostListenerHolder != null) {
				myRefundCostListenerHolder.unlisten();
				myRefundCostListenerHolder = null;
			}
		}

		public static void save(string currGameplayMode) {
			// Hands a closure calling _save to the scheduler rather than writing here, capturing
			// the mode string as passed.
			Application.Game2.Scheduler.A(0L, () => { _save(currGameplayMode); }, "AchieveManager._save", false, 0);
		}

		private static void _save(string currGameplayMode) {
			List<CalcVarBase> vars = myLogicManager.getVariables();
			for (int i = 0; i < vars.Count; i++) {
				float value = TypeConvert.asFloat(vars[i].getValue());
				// Zero values are not written, so any earlier non-zero value stored under that key
				// stays; incomplete achievements likewise write nothing.
				if (value != 0) {
					Application.Game2.Persistence.A(currGameplayMode + "_" + vars[i].getName(), value);
				}
			}

			for (int i = 0; i < myAchievements.Count; i++) {
				if (myAchievements[i].getCompleted()) {
					Application.Game2.Persistence.A(currGameplayMode + "_ACHIEVE_COMPLETED_" + myAchievements[i].getId(), true);
				}
			}
		}

		private static LogicManager myLogicManager = new LogicManager();
		private static List<Achieve> myAchievements = new List<Achieve>();

		private static List<ListenerHolder> myHolders = new List<ListenerHolder>();
		private static Queue<Achieve> showAchievesQueue = new Queue<Achieve>();
		private static readonly string strConfigAchievements = "Assets/DontCommit/Resources/Common/Config/Achievements.txt";
		private static readonly Str achievementsShortPath = Str.create("Config/Achievements");

		/// <summary>
		/// Subscribes to the source variable on construction and registers a hook handler that
		/// removes that subscription by its id.
		/// </summary>
		public class ListenerHolder : global::Resources.DestroyHook {
			public CalcVarBase myDestVar;

			private ulong myId;

			public ListenerHolder(CalcVarBase srcVar, CalcVarBase destVar) : base(null) {
				myDestVar = destVar;

				myId = srcVar.addValueListener(setValueListener);
				addHandler(
					() => {
						srcVar.removeValueListener(myId);
					}, null);
			}

			/// <summary>
			/// Only increases are copied: going from 10 to 15 adds 5 to the mirror, while going
			/// from 15 to 12 adds nothing.
			/// </summary>
			public void setValueListener(CalcVarBase calcVar, float o, float n) {
				float v = n - o;
				if (v > 0) {
					myDestVar.inc(v);
				}
			}

			/// <summary>
			/// Reads the same key loadConfig seeds from, so a reset returns the mirror to its last
			/// saved value for the mode.
			/// </summary>
			public void _reset(string currGameplayMode) {
				float tmp = global::Application.Game2.Persistence.b(currGameplayMode + "_" + myDestVar.getName());
				myDestVar.setValue(tmp);
			}
		}
	}
}
