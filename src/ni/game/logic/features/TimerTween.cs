/*
 * Drives a timer as a linear FloatTween from 0 to 1, added to TweenManager while running. Each
 * update stores the progress, fires any checkpoint callbacks it has reached and forwards the value
 * to the external delegate. On completion the completed delegate runs, fired checkpoints are
 * restored from the backup, and a repeatable timer starts again from 0. Changing speed or time
 * rebuilds the tween.
 */
using System.Collections.Generic;
using App.Events;
using Application;
using Callbacks;

namespace ni.game.logic.features
{
    public class TimerTween
    {
        public delegate void ExternalDelegate(float value);
        
        private FloatTween myTween;
        private float myCurrentValue;
        /// <summary>
        /// Lowest pending checkpoint key; updates below it skip the checkpoint scan, and 1 means
        /// none is pending.
        /// </summary>
        private float myNextCheckpointValue;
        private bool isRunning;
        private float myBaseTime;
        private readonly bool myTimerRepeatable;
        private float mySpeedCoeff = 1;
        
        private ExternalDelegate myTweenExternalDelegate;
        private Callback myTweenCompletedDelegate;
        private SortedDictionary<float, Callback> myCheckPointActions;

        /// <summary>
        /// Checkpoints fired in this cycle, moved back into myCheckPointActions on completion so a
        /// repeating timer fires them again.
        /// </summary>
        private readonly SortedDictionary<float, Callback> myCheckPointActionsBackup = new SortedDictionary<float, Callback>();
        private readonly List<float> myItemsToRemove = new List<float>();
        
        public TimerTween(float time, ExternalDelegate externalActionDelegate, Callback tweenCompletedDelegate, bool isTimerRepeatable, float speedCoeff = 1, SortedDictionary<float, Callback> checkPointActions = null)
        {
            // The constructor takes milliseconds: 1500 gives a base time of 1.5 seconds.
            myBaseTime = time / 1000;
            mySpeedCoeff = speedCoeff;
            myTweenExternalDelegate = externalActionDelegate;
            myTweenCompletedDelegate = tweenCompletedDelegate;
            myTimerRepeatable = isTimerRepeatable;
            myCheckPointActions = checkPointActions;

            initTween(0);
        }

        public float getCurrentValue()
        {
            return myCurrentValue;
        }

        public void setExternalDelegate(ExternalDelegate externalDelegate)
        {
            myTweenExternalDelegate = externalDelegate;
        }

        private void initTween(float initialValue = 0)
        {
            // The duration covers only the part left: base 10 s, coefficient 0.5 and start 0.4
            // give 3 s from 0.4 to 1.
            myTween = new FloatTween(myBaseTime * mySpeedCoeff * (1 - initialValue), initialValue, 1, Easing.Linear, tweenSetter, true);
            myTween.SetOnCompleted(onTweenCompleted);
        }

        private void tweenSetter(object value)
        {
            myCurrentValue = (float)value;

            if ((float)value >= myNextCheckpointValue)
            {
                executeCheckpoints((float)value);
            }

            if (myTweenExternalDelegate != null)
            {
                myTweenExternalDelegate((float)value);
            }
        }

        private void onTweenCompleted()
        {
            myTweenCompletedDelegate();
            myNextCheckpointValue = 0;
            myCheckPointActions = new SortedDictionary<float, Callback>(myCheckPointActionsBackup);
            myCheckPointActionsBackup.Clear();
            if (myTimerRepeatable)
            {
                initTween();
                start();
            }
        }

        /// <summary>
        /// Keys are visited in ascending order; each key from the threshold up to value fires and
        /// is queued, and the first key above value becomes the next threshold. With checkpoints
        /// 0.25 and 0.5 and value 0.3, 0.25 fires and the threshold becomes 0.5.
        /// </summary>
        private void executeCheckpoints(float value)
        {
            if (myCheckPointActions == null)
            {
                myNextCheckpointValue = 1;
                return;
            }
            var iterator = myCheckPointActions.GetEnumerator();
            while (iterator.MoveNext())
            {
                var pair = iterator.Current;

                if (pair.Key >= myNextCheckpointValue)
                {
                    if (pair.Key <= value)
                    {
                        pair.Value();
                        myItemsToRemove.Add(pair.Key);
                    }
                    else
                    {
                        myNextCheckpointValue = pair.Key;
                        break;
                    }
                }
            }
            
            // Fired entries are moved out after the loop, since changing a SortedDictionary while
            // enumerating it throws.
            for (var i = 0; i < myItemsToRemove.Count; i++)
            {
                myCheckPointActionsBackup.Add(myItemsToRemove[i], myCheckPointActions[myItemsToRemove[i]]);
                myCheckPointActions.Remove(myItemsToRemove[i]);
            }

            if (myCheckPointActions.Count == 0)
            {
                myNextCheckpointValue = 1;
            }
            
            myItemsToRemove.Clear();
        }

        /// <summary>
        /// percentage is a progress fraction between 0 and 1; adding a key already pending throws,
        /// as SortedDictionary.Add does.
        /// </summary>
        public void addCheckpoint(float percentage, Callback voidDelegate)
        {
            if (myCheckPointActions == null)
            {
                myCheckPointActions = new SortedDictionary<float, Callback>();
            }
            myCheckPointActions.Add(percentage, voidDelegate);
        }

        /// <summary>
        /// Keeps progress: the tween is rebuilt from the current value with the new coefficient,
        /// and added again only if the timer was running.
        /// </summary>
        public void setSpeedCoeff(float coeff)
        {
            mySpeedCoeff = coeff;
            TweenManager.Remove(myTween);
            initTween(myCurrentValue);
            if (isRunning)
            {
                TweenManager.Add(myTween);
            }
        }

        public float getBaseTime()
        {
            return myBaseTime;
        }

        public float getTime()
        {
            return myBaseTime * mySpeedCoeff;
        }

        /// <summary>
        /// Takes seconds, stored as given with no division by 1000, and restarts progress from 0.
        /// </summary>
        public void setTime(float time)
        {
            myBaseTime = time;

            if (myTween != null)
            {
                TweenManager.Remove(myTween);
                initTween(0);
                
                if (isRunning)
                {
                    TweenManager.Add(myTween);
                }
            }
        }

        public void setTweenCompletedDelegate(Callback tweenCompletedDelegate)
        {
            myTweenCompletedDelegate = tweenCompletedDelegate;
        }

        public void start()
        {
            TweenManager.Add(myTween);
            isRunning = true;
        }

        /// <summary>
        /// Only unregisters the tween; progress and checkpoints stay, and start adds the same tween
        /// again.
        /// </summary>
        public void stop()
        {
            TweenManager.Remove(myTween);
            isRunning = false;
        }
    }
}
