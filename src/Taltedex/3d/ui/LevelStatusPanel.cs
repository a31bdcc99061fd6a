/*
 * Drives the in-level top status panel: a time bar that drains as level time passes and blinks
 * near its end, a counter per resource variable that refreshes and pulses its icon on change, a
 * pause button and a level number caption. onCreated wires the event listeners once, and
 * initialize must then run for each level to bind resource variables, size the bar from the
 * level's max time and start the late-update job that moves the bar. Nested ResourceAmountUpdater
 * instances write into the panel's workers text and shared tween cache, and the workers counter
 * also carries a "/N" suffix set by globalWorkersListenerHolder.
 */
using ni.utils;

namespace taltedex.ui {
    #region usings

    using System;
    using System.Collections.Generic;
    using ni.events;
    using ni.camera;
    using ni.game.based;
    using ni.game.based.text;
    using ni.game.based.ui;
    using ni.game.logic;
    using ni.manuscript.expressions.functions;
    using ni.ui;
    using ni.utils.calc;
    using UnityEngine;
    using ni.utils.math;
    using ni.utils.str;
    using ni.game.tutorial;
    using Application;
    using Callbacks;

    #endregion

    public class LevelStatusPanel : UIWindowBase {
        /// <summary>
        /// Localization key whose looked-up value is used as a format string, with {0} replaced by
        /// the level number in setLevelNumberText.
        /// </summary>
        static readonly Str LEVEL_NUMBER = Str.create("%level_number%");

        #region Fields

        private List<CalcVarBase> myVariables;
        private TextObjectTMP myWorkersTextObject;
        private NIProgressbarMesh myTimeProgressBar;
        private ITween myTimeProgressBarBlinkingTween;
        /// <summary>
        /// Suffix of the form "/N" appended to the workers counter; it stays empty until
        /// globalWorkersListenerHolder first runs, so the counter shows the plain amount before
        /// then.
        /// </summary>
        private string globalWorkers = string.Empty;
        private TaltedexLevel myLevel;
        private Job myTimeProgressbarUpdateJob;
        private NIButtonMesh myPauseButton;

        /// <summary>
        /// Scales the level's max time up to get the bar's max, e.g. a max time of 130 gives a bar
        /// max of about 150.
        /// </summary>
        private const float levelMaxTimeCoeff = 1.1538461f;
        private const float levelCurrTimeCoeff = 0.992f;
        private readonly List<ResourceAmountUpdater> myListeners = new List<ResourceAmountUpdater>();
        /// <summary>
        /// One scale tween per resource name, created on the first change and reused afterwards, so
        /// repeated changes restart the same pulse instead of stacking new tweens.
        /// </summary>
        private readonly Dictionary<Str, ITween> myResourceTweens = new Dictionary<Str, ITween>();

        #endregion

        #region Methods

        protected override void onCreated() {
            base.onCreated();

            myTimeProgressBar = getChildByName<NIProgressbarMesh>("TimeProgressBar");
            clearHoverCollider();

            // A completed level stops the bar update job, so the bar stays at its last value.
            Game2.Events.registerListener<TriggerCompletedEvent>(delegate(TriggerCompletedEvent action) {
                if (action.TRIGGER_ACTION == "levelCompleted") {
                    cancelTimeProgressbarUpdateJob();
                }
            });

            myPauseButton = getChildByName<NIButtonMesh>("PauseButton");
            // The button is disabled and the level marked as not in play only when the boot
            // manager reports that the pause menu opened; a false result leaves both unchanged.
            myPauseButton.addListener(delegate(NIButtonBaseMesh btn) {
                if (Game2.GetBootManager().openPauseMenu() == true) {
                    myPauseButton.setEnabled(false);
                    LevelManager.InLevel = false;
                }
            });

            listenEvents<LevelLoadedEvent>(delegate(LevelLoadedEvent evt) {
                myPauseButton.setEnabled(true);
            });

            // Keeps the button and InLevel in step with the pause window: closing it re-enables
            // the button and marks the level as in play again.
            listenEvents<PauseWindowEvent>(delegate(PauseWindowEvent evt) {
                myPauseButton.setEnabled(!evt.isOpen);
                LevelManager.InLevel = !evt.isOpen;
            });

            // Stops the low-time blinking so it does not carry over after the level is unloaded.
            listenEvents<LevelUnLoadedEvent>(delegate(LevelUnLoadedEvent evt) {
                if (myTimeProgressBarBlinkingTween != null) {
                    TweenManager.CancelTween(myTimeProgressBarBlinkingTween);
                }
            });

            // Re-renders the level title whenever darkening toggles, because setLevelNumberText
            // drops the colour tag while darkened.
            listenEvents<DarkenEvent>(delegate(DarkenEvent evt) {
                var lml = LevelObject.getLevelObject();
                
                if (lml != null) {
                    setLevelNumberText(EELevelObject.getLevelTitle(lml.getLevelNum()).ToString(), evt.isDarken);
                }
            });

        }

        /// <summary>
        /// Stores the new total as the "/N" suffix and rewrites the workers text with the current
        /// amount, e.g. amount 4 and total 6 give "4/6". myWorkersTextObject is assigned only when
        /// initialize builds the workers updater, so initialize must have run first.
        /// </summary>
        public void globalWorkersListenerHolder(CalcVarBase calcVar, IComparable oldValue, IComparable newValue) {
            globalWorkers = "/" + newValue;
            myWorkersTextObject.setTextAsIs(calcVar.getValue() + globalWorkers);
        }

        public void cancelTimeProgressbarUpdateJob() {
            if (myTimeProgressbarUpdateJob != null) {
                Game2.LateUpdateLoop.cancelJob(myTimeProgressbarUpdateJob);
            }
        }

        public void initialize() {
            myTimeProgressBar.myMeshAnimator.rendererHolder.setHSBA(new Vector4(0, 0, 0, 1));
            myVariables = Game2.MainLogic.getVariables(SystemStrings.str_resource);

            for (int i = 0; i < myVariables.Count; i++) {
                // Each resource variable is matched to child objects by name: the counter text
                // uses the variable name, and the icon uses that name plus "Icon".
                myListeners.Add(new ResourceAmountUpdater(this, myVariables[i], getChildByName<TextObjectTMP>(myVariables[i].getName().String), getChildByName<MeshAnimatorObject>(myVariables[i].getName().String + "Icon")));
            }

            myLevel = LevelObject.getLevelObject() as TaltedexLevel;

            // With no bar or no TaltedexLevel the range is left unchanged, and the update job
            // below also skips its work.
            if (myTimeProgressBar != null && myLevel != null) {
                myTimeProgressBar.setMinValue(0);
                var levelMaxTime = myLevel.getLevelMaxTime();
                myTimeProgressBar.setMaxValue(levelMaxTime * levelMaxTimeCoeff);
                myTimeProgressBar.setValue(myTimeProgressBar.getMaxValue(), true);
            }

            cancelTimeProgressbarUpdateJob();

            if (Game2.IsCurrentModeEnabled()) {
                // Each run computes remaining = bar max − level time, e.g. bar max 150 and level
                // time 40 give 110, which is written to the bar as 110 × 0.992 = 109.12.
                myTimeProgressbarUpdateJob = Game2.LateUpdateLoop.callAfter(1000, delegate {
                    if (myLevel != null && myTimeProgressBar != null) {
                        var value = myTimeProgressBar.getMaxValue() - Game2.GetLevelTime();
                        
                        // At or below about one fifteenth of the bar max (10 of 150) the job is
                        // cancelled and the blinking starts; the bar still receives this last
                        // value.
                        if (value <= 0.066666f * myTimeProgressBar.getMaxValue()) {
                            cancelTimeProgressbarUpdateJob();
                            
                            // The alpha tween is built once and reused; it is restarted each time
                            // the threshold is reached.
                            if(myTimeProgressBarBlinkingTween == null) {
                                myTimeProgressBarBlinkingTween = new TweenSequence(Tweens.CreateAlphaTween((IAlphable)myTimeProgressBar.myMeshAnimator.rendererHolder, false, 1f, 0f, 1f, null), false).ContinueWith(true);
                            }
                            
                            myTimeProgressBarBlinkingTween.Restart();
                            TweenManager.PlayTween(myTimeProgressBarBlinkingTween);
                        }

                        myTimeProgressBar.setValue(value * levelCurrTimeCoeff);
                    }
                }, "TimeProgressbarUpdateJob", true, 0);
            }
        }

        /// <summary>
        /// Both branches format the same localized string. Outside darken mode, meaning neither the
        /// argument nor the tutorial flag is set, the number is preceded by a colour tag.
        /// </summary>
        public void setLevelNumberText(string levelNumber, bool isDarken = false) {
            if (isDarken || TutorialManager.isDarkenMode) {
                setTextAsIs("LevelNumberText", string.Format(Game2.Platform.getValue(LEVEL_NUMBER), levelNumber));
            } else {
                setTextAsIs("LevelNumberText", string.Format(Game2.Platform.getValue(LEVEL_NUMBER), "<color=#C1E056>" + levelNumber));
            }
        }

        /// <summary>
        /// Pins the panel to the top edge at y = camera max Y − half the window height, truncated
        /// to two decimals, e.g. max Y 5 and height 1.2 give 4.4. Both the transform and the
        /// TransformDataComponent are written so they hold the same position.
        /// </summary>
        public void setPosition() {
            var p = transform.localPosition;
            transform.localPosition = new Vector3(0, NIMathUtils.truncate2digits(CameraUtils.getMaxY() - getWindowSize().y / 2f), p.z);
            TransformDataComponent.setLocalPosition(0, NIMathUtils.truncate2digits(CameraUtils.getMaxY() - getWindowSize().y / 2f), p.z);
        }

        #endregion

        /// <summary>
        /// Binds one resource variable to its counter text and icon. The constructor subscribes to
        /// value changes and writes the initial text, and each later change rewrites the text and
        /// pulses the icon.
        /// </summary>
        private class ResourceAmountUpdater {
            private readonly TextObjectTMP myTextObject;
            private readonly Str varName;
            private readonly LevelStatusPanel myPanel;
            private readonly MeshAnimatorObject myIcon;

            public ResourceAmountUpdater(LevelStatusPanel panel, CalcVarBase calcVar, TextObjectTMP textObject, MeshAnimatorObject resIcon) {
                varName = calcVar.getName();
                myPanel = panel;
                myTextObject = textObject;
                myIcon = resIcon;
                
                calcVar.addValueListener(varListenerHolder);

                // Amounts are shown clamped to 0..999, e.g. 1200 shows as 999 and −3 as 0.
                var amount = Mathf.Clamp(TypeConvert.asInt(calcVar.getValue()), 0, 999);

                // The workers variable registers its text with the panel so
                // globalWorkersListenerHolder can rewrite it, and gets the "/N" suffix.
                if (varName == Str.create("workers")) {
                    myPanel.myWorkersTextObject = myTextObject;
                    myTextObject.setTextAsIs(StringUtils.formatInt(amount) + myPanel.globalWorkers);
                } else {
                    myTextObject.setTextAsIs(StringUtils.formatInt(amount));
                }
            }

            public void varListenerHolder(CalcVarBase calcVar, float oldValue, float newValue) {
                if (myTextObject != null) {
                    var amount = Mathf.Clamp(TypeConvert.asInt(newValue), 0, 999);
                    // Only the workers counter keeps its suffix on updates; other resources show
                    // the bare clamped amount.
                    myTextObject.setTextAsIs(StringUtils.formatInt(amount) + (varName == Str.create("workers") ? myPanel.globalWorkers : string.Empty));
                }

                if (myIcon != null) {
                    ITween resourceTween;
                    
                    // Uses the panel's per-name cache, so each icon has a single scale tween that
                    // is restarted on every change.
                    if (!myPanel.myResourceTweens.ContainsKey(varName)) {
                        resourceTween = Tweens.CreateScaleTween(myIcon.transform, false);
                        myPanel.myResourceTweens.Add(varName, resourceTween);
                    } else {
                        myPanel.myResourceTweens.TryGetValue(varName, out resourceTween);
                    }

                    resourceTween.Restart();
                    TweenManager.PlayTween(resourceTween);
                }
            }
        }
    }
}
