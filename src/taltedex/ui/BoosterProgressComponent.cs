using Application;
using Callbacks;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.utils.str;

namespace taltedex.ui
{
    /// <summary>
    /// One active booster in LevelBoosterProgressPanel (file Data/Windows/BoosterProgressComponent):
    /// the booster's item icon (child "BoosterIcon") and the seconds it still runs (child "BoosterTimeText"),
    /// counted down once a second on the gameplay clock, so the count stops while the game is paused.
    /// </summary>
    public class BoosterProgressComponent : UIWindowBase
    {
        private const int TickMilliseconds = 1000;

        private MeshAnimatorObject myBoosterIcon;
        private TextObjectTMP myTimeText;

        private int myRemainingSeconds;
        private Job myTimerJob;

        protected override void onCreated()
        {
            base.onCreated();
            myBoosterIcon = getChildByName<MeshAnimatorObject>("BoosterIcon");
            myTimeText = getChildByName<TextObjectTMP>("BoosterTimeText");
            updateTimeText();
        }

        public void setBoosterIcon(Str meshName)
        {
            if (myBoosterIcon != null)
            {
                myBoosterIcon.setMesh(meshName);
            }
        }

        /// <summary>
        /// Adds seconds to the time left (the booster was started, or started again while it ran)
        /// and starts the countdown if it is not running.
        /// </summary>
        public void addCurrentTime(int seconds)
        {
            myRemainingSeconds += seconds;
            updateTimeText();

            if (myTimerJob == null && myRemainingSeconds > 0)
            {
                myTimerJob = Game2.LateUpdateLoop.ScheduleJob(TickMilliseconds, new VoidCallback(onTick), "BoosterProgressTimerJob", true);
            }
        }

        private void onTick()
        {
            if (myRemainingSeconds > 0)
            {
                myRemainingSeconds--;
                updateTimeText();
            }
            if (myRemainingSeconds <= 0)
            {
                stopTimer();
            }
        }

        private void updateTimeText()
        {
            if (myTimeText != null)
            {
                myTimeText.setTextAsIs(myRemainingSeconds.ToString());
            }
        }

        private void stopTimer()
        {
            if (myTimerJob != null)
            {
                Game2.LateUpdateLoop.Enqueue(myTimerJob);
                myTimerJob = null;
            }
        }

        protected override void onDestroyEvent()
        {
            stopTimer();
            base.onDestroyEvent();
        }
    }
}
