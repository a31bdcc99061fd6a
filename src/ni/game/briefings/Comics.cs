using System.Collections.Generic;
using Application;
using Callbacks;
using ni.serialization;
using ni.ui;
using ni.utils.str;

namespace ni.game.briefings
{
	/// <summary>
	/// A comics: full-screen pictures with a caption, shown one after another in the comics window
	/// (ComicsWindow, "Data/Windows/ComicsScreen", Popup layer), which start() opens. The window's Next/Back buttons
	/// call startNextFrame/startPreviousFrame, Next on the last frame and Skip call complete(); a frame with a time
	/// goes on by itself when its timer (a Game2.UpdateLoop job) runs out, and the timer can be paused
	/// (setTimerPause, while the skip confirmation is open). complete() stops the timer and calls the onComplete
	/// callback once; the window stays showing the last frame until destroyFramePopup() (BaseBootManager calls it
	/// for a final comics; otherwise the window goes with the scene).
	///
	/// Data: DataModel reads the comics from Common/Config/Comics (Assets/Resources/Common/Config/Comics.txt),
	/// one item of the "comics" array per comics; "level" and "scenarios" are DataModel's, the rest is read here:
	/// <code>
	/// { "comics": [
	///     { "level": "briefing1", "name": "foreword",
	///       "frames": [
	///         { "backgroundRes": "comics1_1", "text": "%comics_1_1%", "time": 6000 },
	///         { "backgroundRes": "comics1_2", "text": "%comics_1_2%" } ] } ] }
	/// </code>
	/// Frame keys: backgroundRes (mesh of the picture; empty = keep the current one), text (caption, localisation key
	/// or text), time (ms before the comics goes on by itself; 0 or none = only by the buttons).
	/// Names the engine looks up: "foreword" and "afterword" of a level; "level" is the level name (the level number as
	/// text), or "briefing" + number for the briefing shown before a level is loaded (BaseBootManager.loadAndRunBriefing).
	/// </summary>
	public class Comics
	{
		private static readonly Str str_foreword = Str.create("foreword");
		private static readonly Str str_afterword = Str.create("afterword");
		private static readonly Str str_ComicsWindowPath = Str.create("Data/Windows/ComicsScreen");

		private class Frame
		{
			public Str myBackgroundRes = Str.Empty;
			public string myText = string.Empty;
			public int myTime;
		}

		private Str myName = Str.Empty;
		private readonly List<Frame> myFrames = new List<Frame>();
		private int myCurrentFrame;
		private bool myIsCompleted;
		private VoidCallback myOnComplete;
		private ComicsWindow myFramePopup;

		// frame timer: the pending job, when it is due (GameTime.RealTime, seconds), and the ms left while paused
		private Job myTimerJob;
		private float myTimerDueTime;
		private bool myIsTimerPaused;
		private int myPausedTimeLeft;

		public Str Name
		{
			get { return myName; }
		}

		/// <summary>The comics of that name for the level, or null.</summary>
		private static Comics getComics(Str levelName, Str comicsName)
		{
			return Game2.GetBootManager().getGameDataModel().getComics(levelName, comicsName);
		}

		public static Comics getForewordComics(Str levelName)
		{
			return getComics(levelName, str_foreword);
		}

		public static Comics getAfterwordComics(Str levelName)
		{
			return getComics(levelName, str_afterword);
		}

		public void unSerialize(JsonSerializer serializer)
		{
			myName = serializer.getStr("name", Str.Empty);
			myFrames.Clear();
			JsonSerializer.Array frames = serializer.getArray("frames");
			if (frames != null)
			{
				for (int i = 0; i < frames.size(); i++)
				{
					JsonSerializer item = frames.getItem(i);
					Frame frame = new Frame();
					frame.myBackgroundRes = item.getStr("backgroundRes", Str.Empty);
					frame.myText = item.getString("text", string.Empty);
					frame.myTime = item.getInt("time", 0);
					myFrames.Add(frame);
				}
			}
		}

		/// <summary>The callback of the next completion (replaces the previous one).</summary>
		public void onComplete(VoidCallback completed)
		{
			myOnComplete = completed;
		}

		/// <summary>Opens the comics window (if it is not open) on the first frame. A comics without frames completes at once.</summary>
		public void start()
		{
			stopTimer();
			myIsCompleted = false;
			myIsTimerPaused = false;
			myCurrentFrame = 0;
			if (myFrames.Count == 0)
			{
				complete();
				return;
			}

			if (myFramePopup == null)
			{
				ComicsWindow window = Game2.Windows.openWindow<ComicsWindow>(str_ComicsWindowPath, WindowType.Popup, null, false);
				window.addDestroyHandler(delegate
				{
					if (myFramePopup == window)
					{
						myFramePopup = null;
						stopTimer();
					}
				});
				myFramePopup = window;
			}
			myFramePopup.currentComics = this;
			showCurrentFrame();
		}

		public int getCurrentFrameIndex()
		{
			return myCurrentFrame;
		}

		public int getFramesCount()
		{
			return myFrames.Count;
		}

		public Str getCurrentFrameBackgroundRes()
		{
			return myCurrentFrame < myFrames.Count ? myFrames[myCurrentFrame].myBackgroundRes : Str.Empty;
		}

		public string getCurrentFrameText()
		{
			return myCurrentFrame < myFrames.Count ? myFrames[myCurrentFrame].myText : string.Empty;
		}

		/// <summary>Shows the next frame; on the last frame the comics completes.</summary>
		public void startNextFrame()
		{
			if (myIsCompleted)
			{
				return;
			}
			stopTimer();
			if (myCurrentFrame >= myFrames.Count - 1)
			{
				complete();
				return;
			}
			myCurrentFrame++;
			showCurrentFrame();
		}

		public void startPreviousFrame()
		{
			if (myIsCompleted)
			{
				return;
			}
			stopTimer();
			if (myCurrentFrame > 0)
			{
				myCurrentFrame--;
			}
			showCurrentFrame();
		}

		/// <summary>Pauses the frame timer (keeping the time left) or resumes it.</summary>
		public void setTimerPause(bool pause)
		{
			if (pause)
			{
				if (!myIsTimerPaused && myTimerJob != null)
				{
					myPausedTimeLeft = (int)((myTimerDueTime - GameTime.RealTime()) * 1000f);
					stopTimer();
					myIsTimerPaused = true;
				}
			}
			else if (myIsTimerPaused)
			{
				myIsTimerPaused = false;
				if (!myIsCompleted && myFramePopup != null)
				{
					startTimer(myPausedTimeLeft > 0 ? myPausedTimeLeft : 0);
				}
			}
		}

		/// <summary>Ends the comics: stops the timer and calls the onComplete callback (once).</summary>
		public void complete()
		{
			if (myIsCompleted)
			{
				return;
			}
			myIsCompleted = true;
			myIsTimerPaused = false;
			stopTimer();

			VoidCallback completed = myOnComplete;
			myOnComplete = null;
			if (completed != null)
			{
				completed();
			}
		}

		/// <summary>Closes the comics window.</summary>
		public void destroyFramePopup()
		{
			stopTimer();
			ComicsWindow window = myFramePopup;
			myFramePopup = null;
			if (window != null)
			{
				window.currentComics = null;
				window.destroy();
			}
		}

		private void showCurrentFrame()
		{
			if (myFramePopup == null)
			{
				return;
			}
			myFramePopup.initialize();
			int time = myFrames[myCurrentFrame].myTime;
			if (time > 0)
			{
				startTimer(time);
			}
		}

		private void startTimer(int milliseconds)
		{
			stopTimer();
			myTimerDueTime = GameTime.RealTime() + milliseconds / 1000f;
			myTimerJob = Game2.UpdateLoop.Schedule(milliseconds, delegate
			{
				myTimerJob = null;
				startNextFrame();
			}, "ComicsFrameTimer", false, 0);
		}

		private void stopTimer()
		{
			if (myTimerJob != null)
			{
				Game2.UpdateLoop.Cancel(myTimerJob);
				myTimerJob = null;
			}
		}
	}
}
