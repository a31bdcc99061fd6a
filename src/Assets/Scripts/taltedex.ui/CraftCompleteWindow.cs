/*
 * Shows a modal "item crafted" popup when a CheckCraftActionEvent arrives, with icons for up to
 * three cost items and the first result item. The event handler checks a static shown flag, the
 * game pause state and the tutorial state. If all are clear, it stops manuscript execution, pauses
 * game time, fills the icons and texts, then shows the window. cancelShow undoes the pause and is
 * the only path that clears the flag; the OK button and a "levelCompleted" action both call it.
 * onShow plays pop-in, slide-in and blinking-hint tweens, and onHide stops them.
 */
using UnityEngine;
using Application;
using App.Events;
using ni.game.based;
using ni.game.based.text;
using ni.events;
using ni.game.based.ui;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.tutorial;
using ni.manuscript;
using ni.ui;
using ni.utils.str;

namespace taltedex.ui
{
    public class CraftCompleteWindow : UIWindowBaseObject
    {
        /// <summary>
        /// Static, so one shown window blocks every instance from opening again until cancelShow
        /// clears it.
        /// </summary>
        static bool isWindowShown = false;
        MeshAnimatorObject myIcon0;
        MeshAnimatorObject myIcon1;
        MeshAnimatorObject myIcon2;
        MeshAnimatorObject myIcon3;
        TextObjectTMP myTitleText;
        TextObjectTMP myDescriptionText;
        TextObjectTMP myClickToContinueText;
        ITween myTween1;
        ITween myTween2;
        NIButtonMesh myOkButton;
        IListenerHolder myActionEventListenerHolder;
        IListenerHolder myCheckCraftActionEventListenerHolder;
        ITween myClickToContinueTextTween;

        /// <summary>
        /// Resting local position for the slide-in tween, which moves the window's y from
        /// myPositionOffset.y - 0.3 up to myPositionOffset.y.
        /// </summary>
        public Vector3 myPositionOffset = Vector3.zero;
        
        protected override void onCreated()
        {
            base.onCreated();
            myTitleText = getChildByName<TextObjectTMP>("TitleText");
            myDescriptionText = getChildByName<TextObjectTMP>("DescriptionText");
            myIcon0 = getChildByName<MeshAnimatorObject>("Icon0");
            myIcon1 = getChildByName<MeshAnimatorObject>("Icon1");
            myIcon2 = getChildByName<MeshAnimatorObject>("Icon2");
            myIcon3 = getChildByName<MeshAnimatorObject>("Icon3");
            myClickToContinueText = getChildByName<TextObjectTMP>("ClickToContinueText");
            myOkButton = getChildByName<NIButtonMesh>("OkButton");
            // The OK button is optional; without it the window closes only on "levelCompleted".
            if(myOkButton != null)
            {
                myOkButton.addListener(btn => {
                    cancelShow();
                });
            }

            // On "levelCompleted" the close runs through the update loop with zero delay rather
            // than directly inside the event callback.
            myActionEventListenerHolder = Game2.Events.registerListener<ActionEvent>(evt =>
            {
                string ACTION = evt.ACTION;
                if (ACTION == "levelCompleted")
                {
                    Game2.UpdateLoop.executeWithDelay(0, () =>
                    {
                        cancelShow();
                    }, "CancelShowCraftCompleteWindowJob", false, 0);
                }
            });

            myCheckCraftActionEventListenerHolder = Game2.Events.registerListener<taltedex.logic.actions.CheckCraftActionEvent>(evt =>
            {
                // Craft events that fail this check are dropped, not queued: nothing shows while a
                // window is already up, the game is paused or a tutorial is active.
                if (!isWindowShown && !GameTime.IsPaused() && !TutorialManager.isTutorialActive())
                {
                    // cancelShow reverses these two calls, so the game stays paused and scripts
                    // stay halted until it runs.
                    ManuscriptEngine.allowExecution(false);
                    GameTime.SetPausedBySystemTopWindow(true);

                    // Icon0 to Icon2 take cost entries 0 to 2, and Icon3 takes result entry 0; a
                    // missing entry leaves that icon's previous mesh in place.
                    if (myIcon0 != null && evt.cost.Count > 0)
                    {
                        Str mesh1name = LogicHelper.getIcon2Name(evt.cost[0].getName());
                        myIcon0.setMesh(mesh1name);
                    }

                    if (myIcon1 != null && evt.cost.Count > 1)
                    {
                        Str mesh1name = LogicHelper.getIcon2Name(evt.cost[1].getName());
                        myIcon1.setMesh(mesh1name);
                    }

                    if (myIcon2 != null && evt.cost.Count > 2)
                    {
                        Str mesh1name = LogicHelper.getIcon2Name(evt.cost[2].getName());
                        myIcon2.setMesh(mesh1name);
                    }

                    if (myIcon3 != null && evt.result.Count > 0)
                    {
                        Str mesh1name = LogicHelper.getIcon2Name(evt.result[0].getName());
                        myIcon3.setMesh(mesh1name);



                        // Builds text keys from the result name; for a result named "axe" the
                        // title key is "%axe_crafted_label%" and the description key is
                        // "%axe_crafted_desc%".
                        myTitleText.setText("%" + evt.result[0].getName() + "_crafted_label%");
                        myDescriptionText.setText("%" + evt.result[0].getName() + "_crafted_desc%");

                    }

                    showNow();
                    // The flag is set only after the window is shown, which lets cancelShow act on
                    // it.
                    isWindowShown = true;

                }
            });

            // Unregisters both event listeners so a destroyed window no longer reacts to craft or
            // level events.
            addDestroyHandler(() =>
            {
                myTween1?.destroy();
                myTween2?.destroy();
                myActionEventListenerHolder.unlisten();
                myCheckCraftActionEventListenerHolder.unlisten();
            });
        }

        protected override void onShow()
        {
            // Starts the window at 60% scale before the pop-in tween runs.
            transform.localScale = new Vector3(0.6f, 0.6f, transform.localScale.z);
            TransformUtils.addAlphaDeltaPosition(transform, -0.3f);

            if (myTween1 == null)
            {
                // Two-step pop: scale grows from 0.6 to 1.06 over 0.5 s, then eases back to 1.0
                // over 0.1 s, giving a small overshoot.
                myTween1 = new TweenSequence(new ITween[] {
                    new FloatTween(.5f, 0.6f, 1.06f, Ease.Default, value =>
                    {
                        float floatValue = (float)value;
                        transform.localScale = new Vector3(floatValue, floatValue, transform.localScale.z);
                    }),
                    new FloatTween(.1f, 1.06f, 1.0f, Easing.SineOut, value =>
                    {
                        float floatValue = (float)value;
                        transform.localScale = new Vector3(floatValue, floatValue, transform.localScale.z);
                    })
                });
            }
            // The tweens are built on the first show and only restarted on later shows.
            myTween1.Restart();

            TweenManager.addTween(myTween1);

            if (myTween2 == null)
            {
                // Slides the window up by 0.3 over 0.5 s, ending at myPositionOffset.
                myTween2 = new FloatTween(.5f, -0.3f, 0f, null, (value) => { transform.localPosition = new Vector3(myPositionOffset.x, myPositionOffset.y + (float)value, myPositionOffset.z); });
            }
            myTween2.Restart();
            TweenManager.addTween(myTween2);


            if (myClickToContinueTextTween == null)
            {
                // Builds the fade out-and-back sequence for the "click to continue" hint once and
                // reuses it on each show.
                myClickToContinueTextTween = new TweenSequence(Tweens.getFadeBackForth(myClickToContinueText, false, 1f, 0f, 1f, null)).ContinueWith(true);
            }
            TweenManager.addTween(myClickToContinueTextTween);

        }

        protected override void onHide()
        {
            if (myTween1 != null)
            {
                // Stops every tween that exists and re-enables the OK button, ready for the next
                // show.
                TweenManager.stopTween(myTween1);
            }

            if (myTween2 != null)
            {
                TweenManager.stopTween(myTween2);
            }
            if (myClickToContinueTextTween != null)
            {
                TweenManager.stopTween(myClickToContinueTextTween);
            }
            if (myOkButton != null)
            {
                myOkButton.setEnabled(true);
            }
        }

        public void cancelShow()
        {
            // Acts only while the flag is set, so a second call, such as the OK button followed by
            // "levelCompleted", does nothing.
            if (isWindowShown)
            {
                hideNow();
                isWindowShown = false;

                GameTime.SetPausedBySystemTopWindow(false);
                ManuscriptEngine.allowExecution(true);
            }
        }
    }
}
