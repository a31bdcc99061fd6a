/*
 * Tracks whether one named level task is complete by listening for trigger events aimed at it and
 * re-checking each event's condition. init seeds the state from the trigger's own condition,
 * starts the trigger listener, and registers a level-unload listener that calls stopListening,
 * which releases both listeners. Subscribers attach through two multicast delegates. State-change
 * callbacks run only when completion actually flips, while trigger-event callbacks run on every
 * matching event. A listener holder is set to null once released, so stopListening can run more
 * than once.
 */
using Application;
using ni.events;
using ni.game.logic;
using ni.utils.calc;

namespace ni.game.based {
    public class Task {

        public delegate void OnChangeStateDelegate(bool isTaskComplete);
        public delegate void TriggerEventDelegate(TriggerEvent evt);

        private string myTaskName;
        private bool myIsComplete;
        private Trigger myTrigger;

        private IListenerHolder myTriggerEventListenerHolder;
        private IListenerHolder myLevelUnloadedListenerHolder;

        private OnChangeStateDelegate myOnChangeStateDelegate;
        private TriggerEventDelegate myTriggerEventDelegate;

        /// <summary>
        /// Call this before anything else. The initial state comes from one direct check of the
        /// trigger's condition, so a condition that is already met starts the task complete without
        /// firing the state-change delegate.
        /// </summary>
        public void init(string taskName, Trigger trigger) {
            this.myTaskName = taskName;
            this.myIsComplete = trigger.getCondition().check();
            this.myTrigger = trigger;
            this.startListening();

            // Auto stop listening when level end
            myLevelUnloadedListenerHolder = Game2.Events.registerListener<LevelUnLoadedEvent>(
                (evt) => {
                    this.stopListening();
                }
            );
        }

        public void startListening() {
            this.myTriggerEventListenerHolder = Game2.Events.registerListener<TriggerEvent>(
                (evt) => {
                    // Only actions named "levelTask." plus the task name match; for a task named
                    // "collectGems" that is "levelTask.collectGems", and all other trigger events
                    // are ignored.
                    if (evt.TRIGGER_ACTION == "levelTask." + this.getTaskName()) {
                        var isComplete = evt.TRIGGER_CONDITION.check();
                        // Comparing with the stored state keeps a repeated true or false result
                        // from notifying subscribers twice.
                        if (isComplete != this.myIsComplete) {
                            this.myIsComplete = isComplete;
                            if (this.myOnChangeStateDelegate != null) {
                                this.myOnChangeStateDelegate(this.myIsComplete);
                            }
                        }

                        // Runs after the state update, so handlers that call isComplete see the
                        // new value.
                        if (this.myTriggerEventDelegate != null) {
                            this.myTriggerEventDelegate(evt);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Returns the same delegate so the caller can keep it and pass it to
        /// removeTriggerEventDelegate later.
        /// </summary>
        public TriggerEventDelegate addTriggerEventDelegate(TriggerEventDelegate triggerEventDelegate) {
            this.myTriggerEventDelegate += triggerEventDelegate;
            return triggerEventDelegate;
        }

        public void removeTriggerEventDelegate(TriggerEventDelegate triggerEventDelegate) {
            this.myTriggerEventDelegate -= triggerEventDelegate;
        }

        public OnChangeStateDelegate addOnChangeStateDelegate(OnChangeStateDelegate changeStateDelegate) {
            this.myOnChangeStateDelegate += changeStateDelegate;
            return changeStateDelegate;
        }

        public void removeOnChangeStateDelegate(OnChangeStateDelegate changeStateDelegate) {
            this.myOnChangeStateDelegate -= changeStateDelegate;
        }

        /// <summary>
        /// Also reached from the level-unload listener set up in init; the null checks make a
        /// second call do nothing.
        /// </summary>
        public void stopListening() {
            if (myTriggerEventListenerHolder != null) {
                myTriggerEventListenerHolder.unlisten();
                myTriggerEventListenerHolder = null;
            }

            if (myLevelUnloadedListenerHolder != null) {
                myLevelUnloadedListenerHolder.unlisten();
                myLevelUnloadedListenerHolder = null;
            }
        }

        public bool isComplete() {
            return this.myIsComplete;
        }

        public string getTaskName() {
            return this.myTaskName;
        }

        /// <summary>
        /// Gives the child at index only when the trigger's condition is an AndCondition and
        /// returns null for any other condition; index is not range-checked here.
        /// </summary>
        public ICalcCondition getSubCondition(int index) {
            AndCondition andCondition = myTrigger.getCondition() as AndCondition;
            if (andCondition != null) {
                return andCondition.getConditions()[index];
            }

            return null;
        }

        /// <summary>
        /// Wraps the task name in percent signs, so "collectGems" becomes "%collectGems%".
        /// </summary>
        public string getLocalizedName() {
            return "%" + getTaskName() + "%";
        }
    }
}
