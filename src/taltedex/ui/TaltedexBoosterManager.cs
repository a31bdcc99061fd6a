/*
 * Drives the booster strip of a level tasks panel: a button per booster slot, an icon, a hover
 * tooltip, an active marker with a countdown, and a horizontal progress bar that unlocks the
 * buttons one after another. setTaltedexLevel must be called before initBoosters, because
 * initBoosters reads the booster names and unlock times from the level and then starts the
 * progress chain. Only one slot's bar runs at a time; when it fills, its button becomes available
 * and the next slot's bar starts. onStartBooster and onFinishBooster pause and resume that chain
 * and swap button availability, while resetBoosters hides everything and drops the scheduled jobs.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Application;
using Callbacks;
using Str = ni.utils.str.Str;
using ni.game.based.ui;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.ui;
using ni.utils;
using ni.utils.math;
using ni.game.based.text;
using ni.game.tutorial;

namespace taltedex.ui
{
    /// <summary>
    /// All per-slot arrays are sized BalanceValues.t() + 1 and used from index 1, so slot n sits at
    /// index n and index 0 is never filled by initialize.
    /// </summary>
    public class TaltedexBoosterManager
    {
        private readonly MeshAnimatorObject[] myBonuses = new MeshAnimatorObject[BalanceValues.t() + 1];
        private readonly MeshAnimatorObject[] myBonusBacks = new MeshAnimatorObject[BalanceValues.t() + 1];
        private readonly MeshAnimatorObject[] myBonusIcons = new MeshAnimatorObject[BalanceValues.t() + 1];

        private readonly MeshAnimatorObject[] myBonusActives = new MeshAnimatorObject[BalanceValues.t() + 1];
        private readonly Callback[] myBonusActivesRaycastEnterDelegates = new Callback[BalanceValues.t() + 1];

        private readonly NIButtonMesh[] myBonusButtons = new NIButtonMesh[BalanceValues.t() + 1];
        private readonly Callback[] myBonusButtonsRaycastEnterDelegates = new Callback[BalanceValues.t() + 1];
        private readonly NIButtonMesh[] myBonusButtonsDark = new NIButtonMesh[BalanceValues.t() + 1];
        private readonly Callback[] myBonusButtonsDarkRaycastEnterDelegates = new Callback[BalanceValues.t() + 1];

        private readonly Job[] myBonusProgressJobs = new Job[BalanceValues.t() + 1];

        private readonly ni.ui.Multiline[] myBonusMultilineProgressbars = new ni.ui.Multiline[BalanceValues.t() + 1];
        private readonly Job[] myBonusMultilineProgressJobs = new Job[BalanceValues.t() + 1];

        private readonly MeshAnimatorObject[] myBonusTimerBacks = new MeshAnimatorObject[BalanceValues.t() + 1];
        private readonly TextObjectTMP[] myBonusTimers = new TextObjectTMP[BalanceValues.t() + 1];
        private readonly Job[] myBonusTimerJobs = new Job[BalanceValues.t() + 1];

        /// <summary>
        /// Cleared to Str.Empty for every index, including 0, by resetBoosters.
        /// </summary>
        private readonly Str[] myUsedActiveBonuses = new Str[BalanceValues.t() + 1];
        private LevelTasksPanel myLevelTasksPanel;
        private TaltedexLevel myTaltedexLevel;

        /// <summary>
        /// Width of part 2 of the first slot's progress bar as read in initialize; every bar is
        /// reset to this width and never drawn narrower.
        /// </summary>
        private float myBonusMultilineProgressbarMinWidth;

        /// <summary>
        /// Static, so all instances share one tooltip, and each initialize call replaces it with a
        /// new one.
        /// </summary>
        private static InfoTooltip myBonusInfoTooltip;
        private Job myShowBonusInfoTooltipJob;
        private Job myHideBonusInfoTooltipJob;

        private static readonly Str str_dpbonusbtn1 = Str.create("dpbonusbtn1");

        private static readonly Str str_icobonus0 = Str.create("icobonus0");
        private static readonly Str str_icobonus1 = Str.create("icobonus1");
        private static readonly Str str_icobonus2 = Str.create("icobonus2");

        /// <summary>
        /// Slot whose bar is currently running, or 0 when none has been started since the last
        /// restart.
        /// </summary>
        private int myActiveBonusMultilineProgressbarIndex;
        /// <summary>
        /// While false, each progress job shifts its start and finish times forward instead of
        /// advancing, so the bar freezes in place.
        /// </summary>
        private bool myIsHorizontalProgressbarEnabled;

        /// <summary>
        /// Per booster name and unlock time in milliseconds, in slot order: entry n - 1 belongs to
        /// slot n.
        /// </summary>
        private List<BoosterTimePair> myBoosterTimePairList;

        /// <summary>
        /// Must run before any other method, since it looks up every slot's child objects by name
        /// ("Bonus1", "BonusButton1" and so on) and creates the tooltip.
        /// </summary>
        public void initialize(LevelTasksPanel levelTasksPanel)
        {
            myLevelTasksPanel = levelTasksPanel;

            // One leave handler shared by all slots, so moving the pointer off any slot's button
            // hides the tooltip and stops a pending show.
            Callback onBoosterButtonPointExitDelegate = new Callback(() =>
            {
                hideBonusInfoTooltip();
            }
            );

            for (var i = 1; i <= BalanceValues.t(); i++)
            {
                myBonuses[i] = myLevelTasksPanel.getChildByName<MeshAnimatorObject>("Bonus" + i);
                myBonusBacks[i] = myLevelTasksPanel.getChildByName<MeshAnimatorObject>("BonusBack" + i);
                myBonusIcons[i] = myLevelTasksPanel.getChildByName<MeshAnimatorObject>("BonusIcon" + i);

                myBonusButtons[i] = myLevelTasksPanel.getChildByName<NIButtonMesh>("BonusButton" + i);
                myBonusButtonsDark[i] = myLevelTasksPanel.getChildByName<NIButtonMesh>("BonusButtonDark" + i);
                myBonusMultilineProgressbars[i] = myLevelTasksPanel.getChildByName<Multiline>("BonusMultilineProgress" + i);
                myBonusActives[i] = myLevelTasksPanel.getChildByName<MeshAnimatorObject>("BonusActive" + i);
                myBonusTimerBacks[i] = myLevelTasksPanel.getChildByName<MeshAnimatorObject>("BonusTimerBack" + i);
                myBonusTimers[i] = myLevelTasksPanel.getChildByName<TextObjectTMP>("TimerText" + i);

                // Copied so that each state delegate keeps its own slot number rather than the
                // loop variable.
                int localIndex = i;
                // Each state change of the bright or dark button updates the icon, so it follows
                // the button's frame.
                if (myBonusButtons[i] != null)
                {
                    myBonusButtons[i].addOnRaycastLeaveDelegate(onBoosterButtonPointExitDelegate);

                    myBonusButtons[i].addOnSetStateDelegate((NIButtonStates previousState, NIButtonStates currentState) =>
                    {
                        updateBonusIconFrameAndSequence(localIndex);
                    });
                }
                else
                {
                    myBonusActives[i].addOnRaycastLeaveDelegate(onBoosterButtonPointExitDelegate);
                }
                if (myBonusButtonsDark[i] != null)
                {
                    myBonusButtonsDark[i].addOnRaycastLeaveDelegate(onBoosterButtonPointExitDelegate);

                    myBonusButtonsDark[i].addOnSetStateDelegate((NIButtonStates previousState, NIButtonStates currentState) =>
                    {
                        updateBonusIconFrameAndSequence(localIndex);
                    });
                }
            }

            // Taken from slot 1 only; the other bars are assumed to share this minimum width.
            myBonusMultilineProgressbarMinWidth = myBonusMultilineProgressbars[1].getPartWidth(2);

            myBonusInfoTooltip = BaseObject.createObject<InfoTooltip>();
            myBonusInfoTooltip.myText = "BonusInfoTooltip";
            Vector3 positionOffset = myBonusInfoTooltip.myPositionOffset;
            // Passes the tooltip's default offset, with its y value raised by 0.3, through
            // TransformUtils.ys.
            myBonusInfoTooltip.myPositionOffset = TransformUtils.ys(positionOffset, positionOffset.y + 0.3f);
            myBonusInfoTooltip.setup();
            myLevelTasksPanel.addChild(myBonusInfoTooltip);
        }

        /// <summary>
        /// Called from the pointer-leave handler and from resetBoosters; stops any scheduled show
        /// or hide first so that a pending show cannot reopen the tooltip after it has been hidden.
        /// </summary>
        public void hideBonusInfoTooltip()
        {
            cancelBonusInfoTooltipJobs();
            if (myBonusInfoTooltip != null)
            {
                myBonusInfoTooltip.setActive(false);
            }
        }

        /// <summary>
        /// Passes each pending tooltip job to Game2.LateUpdateLoop.Enqueue, the same call this
        /// class makes whenever it drops a scheduled job, and clears the field so a second call
        /// does nothing.
        /// </summary>
        public void cancelBonusInfoTooltipJobs()
        {
            if (myShowBonusInfoTooltipJob != null)
            {
                Game2.LateUpdateLoop.Enqueue(myShowBonusInfoTooltipJob);
                myShowBonusInfoTooltipJob = null;
            }
            if (myHideBonusInfoTooltipJob != null)
            {
                Game2.LateUpdateLoop.Enqueue(myHideBonusInfoTooltipJob);
                myHideBonusInfoTooltipJob = null;
            }
        }

        /// <summary>
        /// Uses icon sequence 1 with the bright button's frame while that button is active;
        /// otherwise it uses sequence 0 with the dark button's frame. This relies on the dark
        /// button existing whenever the bright one is missing or hidden.
        /// </summary>
        private void updateBonusIconFrameAndSequence(int index)
        {
            if (myBonusIcons[index] != null)
            {
                if (myBonusButtons[index] != null && myBonusButtons[index].isActive())
                {
                    myBonusIcons[index].setSequence(1);
                    myBonusIcons[index].setFrame(myBonusButtons[index].getFrame());
                }
                else
                {
                    myBonusIcons[index].setSequence(0);
                    myBonusIcons[index].setFrame(myBonusButtonsDark[index].getFrame());
                }
            }
        }

        public void setTaltedexLevel(TaltedexLevel taltedexLevel)
        {
            myTaltedexLevel = taltedexLevel;
        }

        /// <summary>
        /// Puts every slot back into its hidden, locked state and stops the progress jobs. Timer
        /// jobs are left alone here.
        /// </summary>
        public void resetBoosters()
        {
            hideBonusInfoTooltip();
            for (var i = 1; i <= BalanceValues.t(); i++)
            {
                if (myBonuses[i] != null)
                {
                    myBonuses[i].setActive(false);
                }
                setBonusButtonAvailable(i, false);
                if (myBonusMultilineProgressbars[i] != null)
                {
                    myBonusMultilineProgressbars[i].setActive(false);
                }
                if (myBonusProgressJobs[i] != null)
                {
                    Game2.LateUpdateLoop.Enqueue(myBonusProgressJobs[i]);
                    myBonusProgressJobs[i] = null;
                }
                if (myBonusMultilineProgressJobs[i] != null)
                {
                    Game2.LateUpdateLoop.Enqueue(myBonusMultilineProgressJobs[i]);
                    myBonusMultilineProgressJobs[i] = null;
                }
                // Clearing the list means initBoosters has to run again before any code path that
                // reads it, such as making a button available.
                myBoosterTimePairList = null;
            }
            for (var i = 0; i < myUsedActiveBonuses.Length; i++)
            {
                myUsedActiveBonuses[i] = Str.Empty;
            }
        }

        /// <summary>
        /// Shows the bright button when available and the dark one when not, then refreshes the
        /// icon to match. Only the available case fires events, and it reads
        /// myBoosterTimePairList[index - 1]; for example, slot 2 uses entry 1.
        /// </summary>
        private void setBonusButtonAvailable(int index, bool isAvailable)
        {
            if (myBonusButtons[index] != null)
            {
                myBonusButtons[index].setActive(isAvailable);
                // The bright button is re-enabled on every call, undoing setEnabled(false) from
                // onStartBooster.
                myBonusButtons[index].setEnabled(true);
            }
            if (myBonusButtonsDark[index] != null)
            {
                    myBonusButtonsDark[index].setActive(!isAvailable);
            }

            updateBonusIconFrameAndSequence(index);

            if (isAvailable)
            {
                Game2.Events.fireEvent<BoosterAvailableEvent>(new BoosterAvailableEvent());
                // Action text is "boosteravailable:" followed by the booster name, e.g.
                // "boosteravailable:booster.gather".
                Game2.Events.fireEvent<ActionEvent>(new ActionEvent("boosteravailable:" + myBoosterTimePairList[index - 1].boosterName.String));
            }
        }

        /// <summary>
        /// Slots beyond the level's booster count are not touched here and keep whatever state
        /// resetBoosters left them in.
        /// </summary>
        public void initBoosters()
        {
            myBoosterTimePairList = myTaltedexLevel.getBoosterNamesAndTimes();

            for (var i = 1; i <= BalanceValues.t(); i++)
            {
                if (i <= myBoosterTimePairList.Count)
                {
                    initializeBoosterUI(i, myBoosterTimePairList[i - 1].boosterName);

                    setBonusButtonAvailable(i, false);

                    myBonusActives[i].setActive(false);
                    if (myBonusTimerBacks[i] != null)
                    {
                        myBonusTimerBacks[i].setActive(false);
                    }

                    // Slots 1 and 2 pick their background sequence by position: sequence 2 when
                    // the slot holds the last listed booster, sequence 1 when another booster
                    // follows. With two boosters, slot 1 gets 1 and slot 2 gets 2; with three,
                    // both get 1.
                    if (i == 1 || i == 2)
                    {
                        // если у нас присутствует только один, два или три хермесовских бустера при загрузке уровня
                        if (i >= myBoosterTimePairList.Count)
                        {
                            myBonuses[i].setSequence(2); // работает последовательность для отдельно стоящих кнопок бустеров
                            myBonusBacks[i].setSequence(2); // работает последовательность для отдельно стоящих кнопок бустеров
                        }
                        else
                        {
                            myBonuses[i].setSequence(1); // работает последовательность для той кнопки бустера, перед которой будет идти доп.кнопка
                            myBonusBacks[i].setSequence(1); // работает последовательность для той кнопки бустера, перед которой будет идти доп.кнопка
                        }
                    }

                    updateBonusIconFrameAndSequence(i);
                }
            }

            // The flag is enabled before the restart, so the first bar starts advancing at once.
            myIsHorizontalProgressbarEnabled = true;
            restartHorizontalProgressbar();
        }

        /// <summary>
        /// Shows or hides a slot's active marker with tweens, but only when its visibility actually
        /// changes; otherwise it just sets the state. The timer back always follows isActive.
        /// </summary>
        private void setBoosterActive(int index, bool isActive)
        {
            if (myBonusActives[index] != null)
            {
                if (!myBonusActives[index].isActive() && isActive) // если хотим показать бустер
                {
                    myBonusActives[index].setActive(true);
                    Game2.GameRegistry.A("bonus_activated", false, 3);
                    // Show and hide tweens are cached by name in the entity's TweenManager and
                    // reused with Restart, so repeated activations do not build new tweens.
                    Behaviours.TweenManager tweenManager = myBonusActives[index].getEntity().a<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
                    ITween tween = tweenManager.FindTween(SystemStrings.str_show);
                    if (tween == null)
                    {
                        tween = Tweens.A(myBonusActives[index].getEntity(), 0.3f, 1f, true, true);
                        tweenManager.AddTween(SystemStrings.str_show, tween);
                    }
                    tween.Restart();
                    TweenManager.A(tween);
                    myBonusActives[index].myMeshAnimator.playAnimation(true, 30);
                }
                else if (myBonusActives[index].isActive() && !isActive) // если хотим скрыть бустер
                {
                    // On hide, the marker is turned off and its scale is set back to 1.2, 1.2, 0
                    // only when the hide tween completes, not right away.
                    myBonusActives[index].myMeshAnimator.playAnimation(false);
                    Behaviours.TweenManager tweenManager = myBonusActives[index].getEntity().a<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
                    ITween tween = tweenManager.FindTween(SystemStrings.str_hide);
                    if (tween == null)
                    {
                        tween = Tweens.A(myBonusActives[index].getEntity(), 1.2f, 0f, true, true);
                        tween.SetOnCompleted(new TweenCallback(() =>
                        {
                            myBonusActives[index].setActive(false);
                            myBonusActives[index].myMeshAnimator.transform.localScale = new Vector3(1.2f, 1.2f, 0f);
                        }));
                        tweenManager.AddTween(SystemStrings.str_hide, tween);
                    }
                    tween.Restart();
                    TweenManager.A(tween);
                }
                else
                {
                    // Reached when the requested state equals the current one.
                    myBonusActives[index].setActive(isActive);
                }
            }

            if (myBonusTimerBacks[index] != null)
            {
                myBonusTimerBacks[index].setActive(isActive);
            }
        }

        /// <summary>
        /// Booster names that map to slot 0 or below are ignored. Slots 1 to 3 also pause the
        /// progress chain and lock the other two buttons for as long as the booster runs.
        /// </summary>
        public void onStartBooster(BoosterEvent evt)
        {
            if (myTaltedexLevel != null)
            {
                int index = myTaltedexLevel.getBoosterButtonIndex(evt.boosterName);
                if (index > 0)
                {
                    setBoosterActive(index, true);

                    restartBonusTimer(index, myTaltedexLevel.getBoosterTimeInMilliseconds(evt.boosterName));

                    if (index >= 1 && index <= 3)
                    {
                        myIsHorizontalProgressbarEnabled = false;
                        for (var i = 1; i <= 3; i++) // пока работает этот бустер, остальные кнопки недоступны
                        {
                            if (i != index)
                            {
                                setBonusButtonAvailable(i, false);
                            }
                            else
                            {
                                // The pressed button stays visible but is disabled until
                                // setBonusButtonAvailable re-enables it.
                                myBonusButtons[i].setEnabled(false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles only slots 1 to 3. It hides the marker, drops the countdown job and resumes the
        /// progress chain.
        /// </summary>
        public void onFinishBooster(BoosterEvent evt)
        {
            if (myTaltedexLevel != null)
            {
                int index = myTaltedexLevel.getBoosterButtonIndex(evt.boosterName);

                if (index >= 1 && index <= 3)
                {
                    setBoosterActive(index, false);

                    if (myBonusTimerJobs[index] != null)
                    {
                        Game2.LateUpdateLoop.Enqueue(myBonusTimerJobs[index]);
                    }

                    myIsHorizontalProgressbarEnabled = true;

                    // A used booster restarts the whole chain from slot 1 and locks its own
                    // button. An unused one gives back the buttons whose bars had already filled.
                    if (evt.isBoosterUsed)
                    {
                        restartHorizontalProgressbar();

                        setBonusButtonAvailable(index, false);
                    }
                    else
                    {
                        for (var i = 1; i <= 3; i++) // если бустер не использовали, прогресс нужно продолжать
                        {
                            // Stops at the running bar, or just after it if that bar's job has
                            // ended. Example: with bar 2 running, slot 1 becomes available and the
                            // loop breaks at 2. With bar 3 finished and its job cleared, slots 1,
                            // 2 and 3 all become available.
                            if (myActiveBonusMultilineProgressbarIndex <= i && (myActiveBonusMultilineProgressbarIndex != i || isBonusMultilineProgressbarInProgress(i)))
                            {
                                break;
                            }
                            setBonusButtonAvailable(i, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wires one slot to a booster: it shows the slot, attaches the delayed tooltip to
        /// whichever of the bright button, active marker and dark button exist, resets the click
        /// handler and swaps in the booster's icon. Earlier delegates are removed first, so calling
        /// initBoosters again does not stack handlers.
        /// </summary>
        private void initializeBoosterUI(int boosterButtonIndex, Str boosterName)
        {
            if (boosterButtonIndex > 0)
            {
                MeshAnimatorObject bonus = myBonuses[boosterButtonIndex];
                bonus.setActive(true);

                // The handler captures boosterName and bonus, so each slot's tooltip shows its own
                // text and anchors to its own bonus object.
                var onBoosterButtonRaycastEnterDelegate = new Callback(() => // при наведении на кнопку бустера показываем подсказку с задержкой
                {
                    int timeInMilliseconds = 200;
                    if (timeInMilliseconds != -1)
                    {
                        // Tooltip appears 200 ms after the pointer enters. The pointer-leave
                        // handler stops the job before then if the pointer moves away.
                        myShowBonusInfoTooltipJob = Game2.LateUpdateLoop.ScheduleJob(timeInMilliseconds, new VoidCallback(() => // ждем указанное время перед показом подсказки под кнопкой бустера
                        {
                            // Skipped if the panel has gone by the time the delay ends.
                            if (!myLevelTasksPanel.isAlive())
                            {
                                return;
                            }

                            cancelBonusInfoTooltipJobs();
                            // Tooltip text is the key "%" + name + "_desc%", e.g.
                            // "%booster.gather_desc%".
                            myBonusInfoTooltip.initialize($"%{boosterName}_desc%", bonus);
                            myBonusInfoTooltip.setActive(true);
                            // After showing, a one-shot job hides the tooltip again after
                            // BalanceValues.B() milliseconds.
                            myHideBonusInfoTooltipJob = Game2.LateUpdateLoop.ScheduleJob(BalanceValues.B(), new VoidCallback(hideBonusInfoTooltip), "HideBonusInfoTooltipJob", false); // ждем указанное время перед скрытием подсказки
                        }), "ShowBonusInfoTooltipJob", false);
                    }
                });

                // The stored bright-button delegate is removed from the bright, dark and active
                // objects alike, in case it had been attached to any of them.
                if (myBonusButtonsRaycastEnterDelegates[boosterButtonIndex] != null)
                {
                    myBonusButtons[boosterButtonIndex].removeOnRaycastEnterDelegate(myBonusButtonsRaycastEnterDelegates[boosterButtonIndex]);
                    if (myBonusButtonsDark[boosterButtonIndex] != null) myBonusButtonsDark[boosterButtonIndex].removeOnRaycastEnterDelegate(myBonusButtonsRaycastEnterDelegates[boosterButtonIndex]);
                    if (myBonusActives[boosterButtonIndex] != null) myBonusActives[boosterButtonIndex].removeOnRaycastEnterDelegate(myBonusButtonsRaycastEnterDelegates[boosterButtonIndex]);
                }
                // Without a bright button, the active marker takes the hover handler instead.
                if (myBonusButtons[boosterButtonIndex] != null)
                {
                    if (myBonusButtonsRaycastEnterDelegates[boosterButtonIndex] != null)
                    {
                        myBonusButtons[boosterButtonIndex].removeOnRaycastEnterDelegate(myBonusButtonsRaycastEnterDelegates[boosterButtonIndex]);
                    }
                    myBonusButtons[boosterButtonIndex].addOnRaycastEnterDelegate(onBoosterButtonRaycastEnterDelegate);
                    myBonusButtonsRaycastEnterDelegates[boosterButtonIndex] = onBoosterButtonRaycastEnterDelegate;
                }
                else
                {
                    if (myBonusActivesRaycastEnterDelegates[boosterButtonIndex] != null)
                    {
                        myBonusActives[boosterButtonIndex].removeOnRaycastEnterDelegate(myBonusActivesRaycastEnterDelegates[boosterButtonIndex]);
                    }
                    myBonusActives[boosterButtonIndex].addOnRaycastEnterDelegate(onBoosterButtonRaycastEnterDelegate);
                    myBonusActivesRaycastEnterDelegates[boosterButtonIndex] = onBoosterButtonRaycastEnterDelegate;
                }
                if (myBonusButtonsDark[boosterButtonIndex] != null)
                {
                    if (myBonusButtonsDarkRaycastEnterDelegates[boosterButtonIndex] != null)
                    {
                        myBonusButtonsDark[boosterButtonIndex].removeOnRaycastEnterDelegate(myBonusButtonsDarkRaycastEnterDelegates[boosterButtonIndex]);
                    }
                    myBonusButtonsDark[boosterButtonIndex].addOnRaycastEnterDelegate(onBoosterButtonRaycastEnterDelegate);
                    myBonusButtonsDarkRaycastEnterDelegates[boosterButtonIndex] = onBoosterButtonRaycastEnterDelegate;
                }

                // clear
                if (myBonusButtons[boosterButtonIndex] != null)
                {
                    // Every listener is removed before the new one is added, so a click fires
                    // exactly one BoosterEvent for the booster now in this slot.
                    myBonusButtons[boosterButtonIndex].removeAllListeners();
                    myBonusButtons[boosterButtonIndex].addListener((NIButtonBaseMesh button) =>
                    {
                        // Clicks count only while the button shows the "dpbonusbtn1" resource.
                        if (isBonusButtonAvailable(button))
                        {
                            Game2.Events.fireEvent<BoosterEvent>(new BoosterEvent(boosterName, true, true));
                        }
                    });
                }

                if (myBonusIcons[boosterButtonIndex] != null)
                {
                    // The current frame is saved and restored around setMesh, so the icon keeps
                    // its state when its mesh changes.
                    int lastFrameNumber = myBonusIcons[boosterButtonIndex].getFrame();
                    myBonusIcons[boosterButtonIndex].setMesh(getBonusIcon(boosterName));
                    myBonusIcons[boosterButtonIndex].setFrame(lastFrameNumber);
                    if (TutorialManager.isDarkenMode)
                    {
                        myBonusIcons[boosterButtonIndex].setDarken();
                    }
                }
            }
        }

        /// <summary>
        /// Shows whole seconds using integer division, e.g. 15500 ms shows 15, and then counts down
        /// once per 1000 ms job run: 14, 13 … 0, staying at 0 after that. The timer back is shown
        /// only for a positive time.
        /// </summary>
        private void restartBonusTimer(int index, int timeInMilliseconds)
        {
            if (myBonusTimerJobs[index] != null)
            {
                Game2.LateUpdateLoop.Enqueue(myBonusTimerJobs[index]);
            }

            if (myBonusTimerBacks[index] != null)
            {
                myBonusTimerBacks[index].setActive(timeInMilliseconds > 0);
            }
            if (myBonusTimers[index] != null)
            {
                int time = timeInMilliseconds / 1000;
                myBonusTimers[index].setText(time.ToString());

                // Stored per slot so that onFinishBooster and a later restart can drop it.
                myBonusTimerJobs[index] = Game2.LateUpdateLoop.ScheduleJob(1000, new VoidCallback(() =>
                {
                    if (--time >= 0)
                    {
                        myBonusTimers[index].setText(time.ToString());
                    }
                }), "UpdateBoosterTimerJob" + index, true);
            }
        }

        /// <summary>
        /// The first restartBonusMultilineProgressbar call starts slot 1 and claims the active
        /// index. Every later slot in the loop then finds another active slot and is hidden, so
        /// only bar 1 runs at first.
        /// </summary>
        private void restartHorizontalProgressbar()
        {
            myActiveBonusMultilineProgressbarIndex = 0;
            for (var i = 1; i <= myBoosterTimePairList.Count; i++)
            {
                restartBonusMultilineProgressbar(i);
            }
        }

        /// <summary>
        /// Hides a slot's bar if another slot is running. Otherwise it claims the active index,
        /// resets the bar to its minimum width and schedules a job with a 100 ms interval that
        /// grows the bar until the slot's unlock time has passed.
        /// </summary>
        private void restartBonusMultilineProgressbar(int index)
        {
            if (myBonusMultilineProgressbars[index] != null)
            {
                if (myActiveBonusMultilineProgressbarIndex > 0 && myActiveBonusMultilineProgressbarIndex != index)
                {
                    myBonusMultilineProgressbars[index].setActive(false);
                    if (myBonusMultilineProgressJobs[index] != null)
                    {
                        Game2.LateUpdateLoop.Enqueue(myBonusMultilineProgressJobs[index]);
                        myBonusMultilineProgressJobs[index] = null;
                    }
                    return;
                }

                myActiveBonusMultilineProgressbarIndex = index;

                myBonusMultilineProgressbars[index].setActive(true);
                myBonusMultilineProgressbars[index].setPartWidth(2, myBonusMultilineProgressbarMinWidth);
                myBonusMultilineProgressbars[index].applyModifications();

                if (myBonusMultilineProgressJobs[index] != null)
                {
                    Game2.LateUpdateLoop.Enqueue(myBonusMultilineProgressJobs[index]);
                }

                // Maximum widths: slot 1 uses 0.9 and slots 2 and 3 use 0.29.
                float maxWidth = getBonusMultilineProgressbarMaxWidth(index);

                float startTime = GameTime.GetTime(true);
                // Duration is the gap between unlock times. For example, with 10000, 25000 and
                // 45000 ms, bar 1 takes 10 s, bar 2 15 s and bar 3 20 s.
                float finishTime = startTime + getBonusMultilineProgressbarTimeInSeconds(index);
                var localIndex = index;
                float currentTime = startTime;
                myBonusMultilineProgressJobs[index] = Game2.LateUpdateLoop.ScheduleJob(100, new VoidCallback(() =>
                {
                    float timeDiff = currentTime;
                    {
                        currentTime = GameTime.GetTime(true);
                    }

                    // While paused, start and finish move forward by the time since the last run,
                    // so progress holds. A 3 s pause pushes both back by 3 s.
                    if (!myIsHorizontalProgressbarEnabled)
                    {
                        timeDiff = currentTime - timeDiff;
                        startTime += timeDiff;
                        finishTime += timeDiff;
                        return;
                    }

                    if (myBonusMultilineProgressbars[localIndex] != null)
                    {
                        float progress;

                        // A zero duration, e.g. two equal unlock times, counts as complete at once
                        // instead of dividing by zero.
                        if (NIMathUtils.equal((finishTime - startTime), 0))
                        {
                            progress = 1;
                        }
                        else
                        {
                            progress = (currentTime - startTime) / (finishTime - startTime);
                        }

                        // Example: progress 0.5 on slot 1 gives 0.45, raised to the minimum width
                        // if that is larger and capped at 0.9.
                        float multilineProgressbarCurrentWidth = Mathf.Clamp(progress * maxWidth, myBonusMultilineProgressbarMinWidth, maxWidth);

                        myBonusMultilineProgressbars[localIndex].setPartWidth(2, multilineProgressbarCurrentWidth);
                        myBonusMultilineProgressbars[localIndex].applyModifications();

                        // Once the bar is full, it unlocks the slot and, if a later booster
                        // exists, starts that slot's bar. With three boosters, filling bar 3 ends
                        // the chain because 3 > 2.
                        if (currentTime >= finishTime)
                        {
                            Game2.LateUpdateLoop.Enqueue(myBonusMultilineProgressJobs[localIndex]);
                            myBonusMultilineProgressJobs[localIndex] = null;

                            setBonusButtonAvailable(localIndex, true); // кнопка доступна (если она до этого была недоступна)

                            if (localIndex <= myBoosterTimePairList.Count - 1)
                            {
                                myActiveBonusMultilineProgressbarIndex = 0;
                                restartBonusMultilineProgressbar(localIndex + 1);
                            }
                        }
                    }
                }), "BonusProgressJob" + index, true);
            }
        }

        /// <summary>
        /// A bar counts as running while its job reference is set; jobs that finish or are dropped
        /// clear it.
        /// </summary>
        private bool isBonusMultilineProgressbarInProgress(int index)
        {
            return myBonusMultilineProgressJobs[index] != null;
        }

        private bool isBonusButtonAvailable(NIButtonBaseMesh button)
        {
            return button.getResName() == str_dpbonusbtn1;
        }

        /// <summary>
        /// Unknown names fall back to "icobonus0".
        /// </summary>
        private Str getBonusIcon(Str bonusName)
        {
            switch (bonusName.String)
            {
                case "booster.gather":               return str_icobonus1;
                case "booster.remove.blockers":      return str_icobonus0;
                case "booster.upgrade.production":   return str_icobonus2;

                case "booster.runspeed":             return str_icobonus2;
                case "booster.jobspeed":             return str_icobonus0;
                case "booster.produce":              return str_icobonus0;
                case "booster.productionspeed":      return str_icobonus1;
    
                case "booster.worker.runspeed":       return str_icobonus2;
                case "booster.worker.jobspeed":       return str_icobonus0;
                case "booster.worker.add":            return str_icobonus1;

                default:                             return str_icobonus0;
            }
        }

        /// <summary>
        /// Unlock times are cumulative, so slots 2 and 3 subtract the previous entry. Slots beyond
        /// the list length, or above 3, return 0, which the progress job treats as already
        /// complete.
        /// </summary>
        private float getBonusMultilineProgressbarTimeInSeconds(int index)
        {
            if (index <= myBoosterTimePairList.Count)
            {
                switch (index)
                {
                    case 1: return myBoosterTimePairList[0].timeToEnable / 1000f; // секунды
                    case 2: return (myBoosterTimePairList[1].timeToEnable - myBoosterTimePairList[0].timeToEnable) / 1000f; // секунды
                    case 3: return (myBoosterTimePairList[2].timeToEnable - myBoosterTimePairList[1].timeToEnable) / 1000f; // секунды
                }
            }
            return 0;
        }

        private float getBonusMultilineProgressbarMaxWidth(int index)
        {
            switch (index)
            {
                case 1: return 0.9f;
                case 2: return 0.29f;
                case 3: return 0.29f;
                default: return 0;
            }
        }

        /// <summary>
        /// The x values are spaced 1.23 apart, and a single booster uses the same value as the
        /// middle of three. Counts other than 1 to 3 leave positions unchanged.
        /// </summary>
        public void setCentralBoosterPositions(int boostersCount)
        {
            switch (boostersCount)
            {
                case 1: // если у нас только один бустер
                    myBonuses[1].transform.localPosition = TransformUtils.A(myBonuses[1].transform.localPosition, 0.43f); // 1st and single
                    break;

                case 2: // если у нас два бустера
                    myBonuses[1].transform.localPosition = TransformUtils.A(myBonuses[1].transform.localPosition, -0.02f); // 1st
                    myBonuses[2].transform.localPosition = TransformUtils.A(myBonuses[2].transform.localPosition, 1.21f); // 2nd
                    break;

                case 3: // если у нас три бустера
                    myBonuses[1].transform.localPosition = TransformUtils.A(myBonuses[1].transform.localPosition, -0.80f); // 1st
                    myBonuses[2].transform.localPosition = TransformUtils.A(myBonuses[2].transform.localPosition, 0.43f); // 2nd
                    myBonuses[3].transform.localPosition = TransformUtils.A(myBonuses[3].transform.localPosition, 1.66f); // 3rd
                    break;
            }
        }
    }
}
