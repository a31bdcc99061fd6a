using System.Collections.Generic;
using Application;
using Callbacks;
using ni.serialization;
using ni.ui;
using ni.utils.str;

namespace ni.game.briefings
{
	/// <summary>
	/// A dialog between characters, shown frame by frame in the dialog window (BaseBootManager.createDialogWindow,
	/// "Data/Windows/DialogScreen"). A frame goes on to the next one on a left click (the window asks
	/// canStartNextFrame, then calls cancelJob + startNextFrame) or, when it has a time, by itself on a timer of the
	/// Game2.UpdateLoop job loop. After the last frame, or on finish() (skip button, level unload), the window is
	/// closed, myIsFinished is set and the finish delegates run, once each.
	///
	/// Data: DataModel reads the dialogs from Common/Config/Dialogs (Assets/Resources/Common/Config/Dialogs.txt),
	/// one item of the "dialogs" array per dialog; "level" and "scenarios" are DataModel's, the rest is read here:
	/// <code>
	/// { "dialogs": [
	///     { "level": "3", "name": "foreword",
	///       "frames": [
	///         { "backgroundRes": "dialogback", "leftRes": "chief", "rightRes": "", "leftText": "%dialog_3_1%" },
	///         { "leftRes": "chief", "rightRes": "worker", "rightText": "%dialog_3_2%", "time": 4000 } ] } ] }
	/// </code>
	/// Frame keys (all optional): backgroundRes, leftRes, rightRes (mesh names), leftText, rightText (localisation
	/// keys; "{0}" stands for the player name), time (ms before the frame goes on by itself; 0 or none = click only).
	/// Names the engine looks up: "foreword" (before a level, BaseBootManager.processForeword), "afterword" (after it,
	/// processAfterword); levels may add their own (TaltedexLevel: "startDialog"). "level" is the level name
	/// (the level number as text for numbered levels).
	/// </summary>
	public class Dialog
	{
		private static readonly Str str_foreword = Str.create("foreword");
		private static readonly Str str_afterword = Str.create("afterword");

		public bool myIsFinished;

		private Str myName = Str.Empty;
		private readonly List<DialogFrame> myFrames = new List<DialogFrame>();
		private readonly List<VoidCallback> myFinishDelegates = new List<VoidCallback>();
		private int myCurrentFrame;
		private Job myFrameJob;
		private BaseDialogWindow myWindow;

		/// <summary>The dialog of that name for the level, or null.</summary>
		public static Dialog getDialog(Str levelName, Str dialogName)
		{
			return Game2.GetBootManager().getGameDataModel().getLevelDialogs(levelName, dialogName);
		}

		public static Dialog getForewordDialog(Str levelName)
		{
			return getDialog(levelName, str_foreword);
		}

		public static Dialog getAfterwordDialog(Str levelName)
		{
			return getDialog(levelName, str_afterword);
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
					DialogFrame frame = new DialogFrame();
					frame.unSerialize(frames.getItem(i));
					myFrames.Add(frame);
				}
			}
		}

		public Str getName()
		{
			return myName;
		}

		public int getCurrentFrame()
		{
			return myCurrentFrame;
		}

		public void resetCurrentFrame()
		{
			myCurrentFrame = 0;
		}

		/// <summary>Runs once when the dialog finishes (the next finish() no longer calls it).</summary>
		public void addFinishDelegate(VoidCallback finishDelegate)
		{
			if (finishDelegate != null)
			{
				myFinishDelegates.Add(finishDelegate);
			}
		}

		/// <summary>Opens the dialog window and shows the current frame (a dialog without frames finishes at once).</summary>
		public void start()
		{
			myIsFinished = false;
			cancelJob();
			if (myFrames.Count == 0)
			{
				finish();
				return;
			}
			if (myCurrentFrame < 0 || myCurrentFrame >= myFrames.Count)
			{
				myCurrentFrame = 0;
			}

			if (myWindow == null)
			{
				BaseDialogWindow window = Game2.GetBootManager().createDialogWindow();
				window.addDestroyHandler(delegate
				{
					if (myWindow == window)
					{
						myWindow = null;
						cancelJob();
					}
				});
				myWindow = window;
			}
			myWindow.setCurrentDialog(this);
			showCurrentFrame();
		}

		/// <summary>True while the dialog runs and its window is not in the middle of a frame animation.</summary>
		public bool canStartNextFrame()
		{
			return !myIsFinished && myWindow != null && !myWindow.isAnyTweenWorking();
		}

		/// <summary>Shows the next frame, or finishes the dialog after the last one.</summary>
		public void startNextFrame()
		{
			if (myIsFinished)
			{
				return;
			}
			cancelJob();
			if (myCurrentFrame >= myFrames.Count - 1)
			{
				finish();
				return;
			}
			myCurrentFrame++;
			showCurrentFrame();
		}

		/// <summary>Stops the timer of the current frame.</summary>
		public void cancelJob()
		{
			if (myFrameJob != null)
			{
				Game2.UpdateLoop.Cancel(myFrameJob);
				myFrameJob = null;
			}
		}

		/// <summary>Ends the dialog: closes the window, sets myIsFinished, runs (and forgets) the finish delegates.</summary>
		public void finish()
		{
			myIsFinished = true;
			cancelJob();

			BaseDialogWindow window = myWindow;
			myWindow = null;
			if (window != null)
			{
				window.destroy();
			}

			if (myFinishDelegates.Count > 0)
			{
				VoidCallback[] delegates = myFinishDelegates.ToArray();
				myFinishDelegates.Clear();
				for (int i = 0; i < delegates.Length; i++)
				{
					delegates[i]();
				}
			}
		}

		private void showCurrentFrame()
		{
			if (myWindow == null)
			{
				return;
			}
			DialogFrame frame = myFrames[myCurrentFrame];
			myWindow.initialize(frame);

			if (frame.myTime > 0)
			{
				myFrameJob = Game2.UpdateLoop.Schedule(frame.myTime, delegate
				{
					myFrameJob = null;
					startNextFrame();
				}, "DialogFrameTimer", false, 0);
			}
		}
	}
}
