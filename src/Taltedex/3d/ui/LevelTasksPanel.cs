/*
 * Builds the in-level task strip at the bottom of the screen and hosts the booster manager. A pool
 * of TaskUIContainer children under the TasksBack multiline is bound to the level's tasks; five
 * are made up front and more are added when a level has more tasks. The containers are laid out
 * left to right by text width, and only as many as fit inside the back's width are shown.
 * initialize must run for each level after onCreated, and later screen-size changes and the
 * "updateTasksPanel" action repeat the sizing or the visibility update.
 */
using ni.utils;

namespace taltedex.ui {

    #region usings

    using System.Collections.Generic;
    using ni.events;
    using ni.camera;
    using ni.game.based;
    using ni.game.based.text;
    using ni.game.logic;
    using ni.game.tutorial;
    using ni.manuscript.expressions.functions;
    using ni.ui;
    using UnityEngine;
    using ni.utils.math;
    using ni.utils.str;
    using ni.game.gameresources.events;
    using Application;
    using App.Events;

    #endregion

    public class LevelTasksPanel : UIWindowBase {

        #region Fields

        private TaltedexLevel myTaltedexLevel;
        private TaltedexBoosterManager myTaltedexBoosterManager;
        private Multiline myTasksBack;
        private List<TaskUIContainer> myTaskUIContainers;

        /// <summary>
        /// X of the first task; each following task starts one getXOffset further right.
        /// </summary>
        private const float initialXOffset = 0.6f;
        /// <summary>
        /// Shared y for every task container inside the back; defaultZpositionTask below gives the
        /// shared z.
        /// </summary>
        private const float defaultYpositionTask = -0.52f;
        private const float defaultZpositionTask = -0.25f;

        #endregion

        #region Methods

        protected override void onCreated() {
            base.onCreated();

            myTaltedexBoosterManager = new TaltedexBoosterManager();
            // The manager receives this panel before the booster listener below starts routing
            // start and finish events to it.
            myTaltedexBoosterManager.initialize(this);
            clearHoverCollider();

            myTasksBack = getChildByName<Multiline>("TasksBack");
            myTaskUIContainers = new List<TaskUIContainer>();
            // Pre-creates five hidden containers; initializeTasks adds more when a level has more
            // tasks.
            addTaskUIContainers(5);

            listenEvents<BoosterEvent>(delegate(BoosterEvent evt) {
                if (evt.isStarted) myTaltedexBoosterManager.onStartBooster(evt);
                else myTaltedexBoosterManager.onFinishBooster(evt);
            });

            // On any pause change, the bonus tooltip is hidden only if the game is now paused.
            listenEvents<PauseChangedEvent>(delegate(PauseChangedEvent evt) {
                if (GameTime.IsPaused()) {
                    myTaltedexBoosterManager.hideBonusInfoTooltip();
                }
            });

            // This action is fired by TaskUIContainer when a completion line finishes growing, so
            // visibility and order are rechecked after a task completes.
            listenEvents<ActionEvent>(delegate(ActionEvent evt) {
                if (evt.ACTION == "updateTasksPanel") {
                    updateTasks();
                }
            });

            // Cancels the booster manager's tooltip jobs when this panel is destroyed.
            addDestroyHandler(delegate {
                myTaltedexBoosterManager.cancelBonusInfoTooltipJobs();
            });
        }

        /// <summary>
        /// Grows the pool up to tasksCount, starting from the current count so existing containers
        /// are kept; a count at or below the pool size adds nothing. New containers are parented to
        /// the back at zero and start hidden.
        /// </summary>
        private void addTaskUIContainers(int tasksCount) {
            for (int i = myTaskUIContainers.Count; i < tasksCount; i++) {
                var taskUIContainer = createObject<TaskUIContainer>(null);
                myTasksBack.addChild(taskUIContainer, Vector3.zero, false);
                taskUIContainer.setActive(false);
                myTaskUIContainers.Add(taskUIContainer);
            }
        }

        /// <summary>
        /// The booster manager receives the level even when it is null; the rest runs only for a
        /// TaltedexLevel. setPanelPositionAndSize runs before updateTasks because the fit check
        /// reads the back width that it sets.
        /// </summary>
        public void initialize() {
            myTaltedexLevel = LevelObject.getLevelObject() as TaltedexLevel;
            myTaltedexBoosterManager.setTaltedexLevel(myTaltedexLevel);

            if(myTaltedexLevel != null) {
                initializeTasks();
                myTaltedexBoosterManager.resetBoosters();
                myTaltedexBoosterManager.initBoosters();
                setPanelPositionAndSize();
                updateTasks();
            }
        }

        private void initializeTasks() {
            if(myTaltedexLevel != null) {
                var tasksCount = myTaltedexLevel.getTasksCount();

                if(tasksCount > myTaskUIContainers.Count) {
                    addTaskUIContainers(tasksCount);
                }

                // Pooled containers beyond tasksCount keep their earlier binding, but the next
                // loop hides them because countFit never exceeds tasksCount.
                for(int i = 0; i < tasksCount; i++) {
                    myTaskUIContainers[i].initialize(myTaltedexLevel.getTask(i));
                }

                // Measured after binding because each container's width depends on the task text
                // just set.
                var countFit = getTasksCountThatFitIntoWindow();

                for(int i = 0; i < myTaskUIContainers.Count; i++) {
                    myTaskUIContainers[i].setActive(i < countFit);
                }

                // Positions are computed for all tasks, including hidden ones.
                arrangeTasks(tasksCount);
            }
        }

        /// <summary>
        /// Re-evaluates visibility against the current width. When some tasks don't fit, it checks
        /// the ones beyond the visible count. As soon as one of those is not complete, the level's
        /// tasks are sorted, rebound to containers and laid out again; otherwise the order stays as
        /// it is.
        /// </summary>
        private void updateTasks() {
            if(myTaltedexLevel != null) {
                var countFit = getTasksCountThatFitIntoWindow();
                var tasksCount = myTaltedexLevel.getTasksCount();

                if(countFit < tasksCount) {
                    bool allComplete = false;

                    for(int i = countFit; i < tasksCount; i++) {
                        if (myTaltedexLevel.getTask(i).isComplete() == false) {
                            allComplete = true;
                            
                            break;
                        }
                    }

                    if(allComplete) {
                        myTaltedexLevel.sortTasks();
                        
                        for(int i = 0; i < tasksCount; i++) {
                            myTaskUIContainers[i].initialize(myTaltedexLevel.getTask(i));
                        }
                        
                        arrangeTasks(tasksCount);
                    }
                }

                // Only the first tasksCount containers are toggled here; extra pooled ones keep
                // the state initializeTasks gave them.
                for(int i = 0; i < tasksCount; i++) {
                    myTaskUIContainers[i].setActive(i < countFit);
                }
            }
        }

        /// <summary>
        /// Drops tasks from the end until the summed width is below the back width minus 0.89. For
        /// example, widths 2, 2, 2 in a back 6 wide give a limit of 5.11: a total of 6 is too wide
        /// and 4 fits, so 2 tasks show. Returns 0 if not even one task fits.
        /// </summary>
        private int getTasksCountThatFitIntoWindow() {
            var n = myTaltedexLevel.getTasksCount();

            while (n > 0 && getContainersWidth(n) >= myTasksBack.getWindowWidth() - 0.89f) {
                --n;
            }

            return n;
        }

        /// <summary>
        /// Sums getXOffset over the first tasksCount containers; the pool must hold at least that
        /// many, which initializeTasks ensures.
        /// </summary>
        private float getContainersWidth(int tasksCount) {
            float result = 0f;

            for (int i = 0; i < tasksCount; ++i) {
                result += myTaskUIContainers[i].getXOffset();
            }

            return result;
        }

        protected override void onHide() {
            myTaltedexBoosterManager.hideBonusInfoTooltip();
        }

        /// <summary>
        /// Lays containers out left to right from 0.6, shifting each next one by the previous one's
        /// offset (0.9 plus text width), e.g. text widths 1.0 and 1.5 place them at 0.6 and 2.5.
        /// The first container's delimiter is hidden, and the others keep the state initialize set.
        /// </summary>
        private void arrangeTasks(int tasksCount) {
            var xPosition = initialXOffset;

            for (int i = 0; i < tasksCount; ++i) {
                if(i == 0) {
                    myTaskUIContainers[i].setDelimeterActive(false);
                }
                
                myTaskUIContainers[i].transform.localPosition = new Vector3(xPosition, defaultYpositionTask, defaultZpositionTask);
                xPosition += myTaskUIContainers[i].getXOffset();
            }
        }

        /// <summary>
        /// A new resolution changes the back width, so sizing runs before visibility is recomputed.
        /// </summary>
        protected override void onChangeScreenSize(ScreenResolutionAppliedEvent evt) {
            base.onChangeScreenSize(evt);
            setPanelPositionAndSize();
            updateTasks();
        }

        public void setPanelPositionAndSize() {
            // Back width = (16:9 max X − 3.36) × 2, applied to part 2 of the multiline, e.g. a max
            // X of 8 gives 9.28.
            var newWidth = (CameraUtils.getMaxX16x9() - 3.36f) * 2;
            myTasksBack.setPartWidth(2, newWidth);
            myTasksBack.applyModifications();

            // Shifts the back left by half its width; the world position and the
            // TransformDataComponent local X are both set.
            myTasksBack.transform.position = myTasksBack.transform.position.SetX(-myTasksBack.getWindowWidth() / 2);
            myTasksBack.TransformDataComponent.localPositionX = -myTasksBack.getWindowWidth() / 2;

            // Booster positions depend on how many boosters the level lists, so they are set only
            // once a level is bound.
            if (myTaltedexLevel != null) {
                var numBoosters = myTaltedexLevel.getBoosterNamesAndTimes().Count;
                myTaltedexBoosterManager.setCentralBoosterPositions(numBoosters);
            }

            var prev = transform.localPosition;
            // Pins the panel to the bottom edge at y = camera min Y + half the window height,
            // truncated to two decimals.
            var newPos = new Vector3(0, NIMathUtils.truncate2digits(CameraUtils.getMinY() + getWindowSize().y / 2f), prev.z);
            transform.localPosition = newPos;
            TransformDataComponent.setLocalPosition(newPos);
        }
        #endregion

        /// <summary>
        /// One task slot made of a text, a delimiter, a check arrow and a strike line. All four are
        /// created once in onCreated and rebound to tasks through initialize.
        /// </summary>
        private class TaskUIContainer : BaseObject {
            private TextObjectTMP myTaskText;
            private MeshAnimatorObject myTaskDelimiter;
            private MeshAnimatorObject myTaskArrowApply;
            private MeshAnimatorObject myTaskCompleteLine;
            /// <summary>
            /// Unscaled width of the line mesh, used to scale the line to the text width plus 0.1.
            /// </summary>
            private float myTaskCompleteLineOriginalWidth;
            private float myTaskTextWidth;
            private Task myTask;
            private Task.TriggerEventDelegate myTaskTriggerEventDelegate;
            private Task.OnChangeStateDelegate myTaskOnChangeStateDelegate;

            /// <summary>
            /// Gap added to the text width to get the slot's horizontal step.
            /// </summary>
            private const float defaultXOffset = 0.9f;

            private static readonly Str str_TaskTextFontStyle = Str.create("BrushtypeSemiboldNormalWhite28_Brown");
            private static readonly Str str_DelimiterResource = Str.create("bgtasckline");
            private static readonly Str str_TaskLineResource = Str.create("tasklinecomplete");
            private static readonly Str str_TaskArrowApplyResource = Str.create("arrowapply");

            private static readonly Vector3 taskTextPosition = new Vector3(0.33f, -0.18f, -0.22f);
            private static readonly Vector3 taskDelimiterPosition = new Vector3(0f, -0.04f, -0.21f);
            private static readonly Vector3 taskArrowPosition = new Vector3(0.33f, -0.14f, -0.23f);
            private static readonly Vector3 taskArrowScale = new Vector3(0.65f, 0.65f, 1);
            private static readonly Vector3 taskLinePosition = new Vector3(0.33f, -0.18f, -0.23f);

            protected override void onCreated() {
                myTaskText = createObject<TextObjectTMP>(null);
                myTaskText.name = "TaskText";
                myTaskText.getRectTransform().SetWidth(1f);
                myTaskText.setAlignment("Left");
                myTaskText.setFontStyle(str_TaskTextFontStyle);
                myTaskText.getRectTransform().pivot = new Vector2(0f, 0.5f); 
                addChild(myTaskText, Vector3.zero, false);
                myTaskText.transform.localPosition = taskTextPosition;

                myTaskDelimiter = createObject<MeshAnimatorObject>(null);
                myTaskDelimiter.name = "TaskDelimiter";
                myTaskDelimiter.setMesh(str_DelimiterResource);
                addChild(myTaskDelimiter, Vector3.zero, false);
                myTaskDelimiter.transform.localPosition = taskDelimiterPosition;

                myTaskArrowApply = createObject<MeshAnimatorObject>(null);
                myTaskArrowApply.name = "TaskArrowApply";
                myTaskArrowApply.setMesh(str_TaskArrowApplyResource);
                addChild(myTaskArrowApply, Vector3.zero, false);
                myTaskArrowApply.transform.localPosition = taskArrowPosition;
                myTaskArrowApply.transform.localScale = taskArrowScale;

                myTaskCompleteLine = createObject<MeshAnimatorObject>(null);
                myTaskCompleteLine.name = "TaskLine";
                myTaskCompleteLine.setMesh(str_TaskLineResource);
                addChild(myTaskCompleteLine, Vector3.zero, false);
                // Read before any scaling, so it holds the mesh's own width.
                myTaskCompleteLineOriginalWidth = myTaskCompleteLine.getAABBSize().x;
                myTaskCompleteLine.transform.localPosition = taskLinePosition;
            }

            /// <summary>
            /// Detaches the delegates from the previously bound task first, so a reused container
            /// stops reacting to that task.
            /// </summary>
            public void initialize(Task task) {
                if (myTask != null) {
                    myTask.removeTriggerEventDelegate(myTaskTriggerEventDelegate);
                    myTask.removeOnChangeStateDelegate(myTaskOnChangeStateDelegate);
                }
                
                myTask = task;
                var localizedTaskText = Game2.Platform.getValue(task.getLocalizedName());

                // A text with a {0} placeholder gets the first sub-condition's value, then follows
                // trigger events to show a remaining count.
                if (localizedTaskText.Contains("{0}")) {
                    var defaultTaskTextWithValue = string.Format(localizedTaskText, StringUtils.formatAsInt(task.getSubCondition(0).getValue()));
                    myTaskText.setTextAsIs(defaultTaskTextWithValue);
                    arrangeComponents();

                    myTaskTriggerEventDelegate = myTask.addTriggerEventDelegate(delegate (TriggerEvent evt) {
                        if (!task.isComplete() && evt.TRIGGER_SUB_CONDITION.getOp().Equals(">=")) {
                            // Remaining = target − current for a ">=" sub-condition, e.g. target
                            // 10 and current 3 show 7. Other operators, or a completed task, fall
                            // back to the initial value text.
                            var counterLimit = TypeConvert.asInt(evt.TRIGGER_SUB_CONDITION.getValue()) - TypeConvert.asInt(evt.TRIGGER_SUB_CONDITION.getCalcVar().getValue());
                            myTaskText.setTextAsIs(string.Format(localizedTaskText, StringUtils.formatAsInt(counterLimit)));
                            arrangeComponents();
                        } else {
                            myTaskText.setTextAsIs(defaultTaskTextWithValue);
                            arrangeComponents();
                        }
                    });
                } else {
                    myTaskText.setTextAsIs(localizedTaskText);
                    arrangeComponents();
                }

                bool completed = myTask.isComplete();

                // A task that is already complete at bind time gets the full-width line at once,
                // without the animation.
                if(completed) {
                    myTaskCompleteLine.transform.localScale = new Vector3((myTaskTextWidth + 0.1f) / myTaskCompleteLineOriginalWidth, 1, 1);
                }

                myTaskDelimiter.setActive(true);
                // Clears the tween stored under the same show key that setCompleted looks up.
                EntityUtils.destroyTweenFromTweenComponent(myTaskCompleteLine.getEntity(), SystemStrings.str_show);
                myTaskCompleteLine.setActive(completed);
                myTaskArrowApply.setActive(completed);
                myTaskOnChangeStateDelegate = myTask.addOnChangeStateDelegate(delegate (bool isTaskCompleted) {
                    setCompleted(isTaskCompleted);
                });
            }

            /// <summary>
            /// The text pivot is at its left edge, so the line is centred at text x + width/2 and
            /// the arrow sits 0.3 past the text end, rounded to two digits. For example, a width of
            /// 1.2 puts the line at 0.93 and the arrow at 1.83.
            /// </summary>
            private void arrangeComponents() {
                myTaskTextWidth = myTaskText.getTextWidth();

                Vector3 lineTrans = myTaskCompleteLine.transform.localPosition;
                myTaskCompleteLine.transform.localPosition = new Vector3(myTaskText.transform.localPosition.x + myTaskTextWidth / 2, lineTrans.y, lineTrans.z);
                myTaskArrowApply.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(taskTextPosition.x + myTaskTextWidth + 0.3f, 2), taskArrowPosition.y, taskArrowPosition.z);
            }

            /// <summary>
            /// Called from the task's state delegate. Completing shows the arrow and plays the
            /// line's grow tween; un-completing only hides both.
            /// </summary>
            public void setCompleted(bool completed) {
                myTaskArrowApply.setActive(completed);
                myTaskCompleteLine.setActive(completed);

                if (completed) {
                    var e = myTaskCompleteLine.getEntity().getCastComponent<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
                    var tween = e.FindTween(SystemStrings.str_show);

                    if (tween == null) {
                        // The callback scales the line by the tween value times the full scale of
                        // (text width + 0.1) / mesh width; with a 1.2 text and a 1.0 mesh, a value
                        // of 0.5 gives an x scale of 0.65.
                        tween = new FloatTween(0.5f, 0.01f, 1, Ease.EaseInQuad, delegate(object value) {
                            if (myTaskCompleteLine != null) {
                                var floatValue = (float)value;
                                myTaskCompleteLine.transform.localScale = new Vector3((myTaskTextWidth + 0.1f) / myTaskCompleteLineOriginalWidth * floatValue, 1, 1);
                            }
                        }, true);
                        
                        e.AddTween(SystemStrings.str_show, tween);

                        // When the line finishes growing, the panel is asked to recheck task
                        // visibility and order.
                        tween.SetOnCompleted(delegate {
                            Game2.Events.fireEvent(new ActionEvent("updateTasksPanel"));
                        });
                    }

                    tween.Restart();
                    TweenManager.PlayTween(tween);
                }
            }

            public void setDelimeterActive(bool active) {
                myTaskDelimiter.setActive(active);
            }

            /// <summary>
            /// 0.9 plus the current text width, e.g. 1.0 gives 1.9; used for both layout and the
            /// fit check.
            /// </summary>
            public float getXOffset() {
                return defaultXOffset + myTaskText.getTextWidth();
            }
        }
    }
}
