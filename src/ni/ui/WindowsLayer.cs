/*
 * Keeps an ordered stack of windows for one layer, with later-added windows on top. Each add and
 * removal restacks z positions downward from the layer's offset. A modal layer lets its topmost
 * active window block events and input meant for windows below it. A stoppable layer can
 * deactivate and reactivate all its windows. Removal through removeWindow also notifies the
 * WindowManager.
 */
using System;
using System.Collections.Generic;
using ni.game.based;

namespace ni.ui
{
	public class WindowsLayer
	{
		private readonly WindowManager myWindowManager;
		private readonly float myZOffset;
		private readonly bool myIsModal;
		private readonly bool myStoppable;
		private readonly List<BaseObject> myWindows = new List<BaseObject>();

		public WindowsLayer(WindowManager windowManager, float zOffset, bool isModal, bool stoppable)
		{
			myWindowManager = windowManager;
			myStoppable = stoppable;
			myZOffset = zOffset;
			myIsModal = isModal;
		}

		public bool isModal()
		{
			return myIsModal;
		}

		public void addWindow(BaseObject window)
		{
			// A duplicate add logs an error and leaves the stack unchanged.
			if (myWindows.Contains(window))
			{
				Application.Game2.GetDebugLogger(Application.LogCategories.Window)?.error_and_stacktrace("red", $"Window already in WindowManager: {window.name}");
				return;
			}
			
			myWindows.Add(window);
			window._setWindowLayer(this);
			updateZOffsets();
		}

		public void removeWindow(BaseObject window)
		{
			int index = myWindows.IndexOf(window);
			if (index != -1)
			{
				myWindows.RemoveAt(index);
				updateZOffsets();
				myWindowManager.afterRemoveWindow();
			}
		}
		
		public BaseObject getWindowOnTop()
		{
			// The top is the highest index holding a non-null, deeply active window.
			for (var i = myWindows.Count - 1; i >= 0; i--)
			{
				var childWindow = myWindows[i];
				if (childWindow != null && childWindow.isActiveDeeply())
				{
					return childWindow;
				}
			}

			return null;
		}

		public void updateZOffsets()
		{
			for (int i = 0; i < myWindows.Count; i++)
			{
				BaseObject window = myWindows[i];
				if (window != null)
				{
					// Each window sits 2 units below the one before it, e.g. offset 10 gives z 10,
					// 8 and 6 for three windows.
					Application.TransformUtils.SetPositionZ(window.transform, myZOffset - i * 2);
				}
			}
		}

		/// <summary>
		/// Scans from the top: a non-modal layer always answers true, while a modal layer answers
		/// true only when no active window lies above obj. For example, with stack [A, B] and B
		/// active, A gets false; an obj not in the layer gets true only if no window is active.
		/// </summary>
		public bool isWindowAccessibleForEvents(BaseObject obj)
		{
			int numActiveWindows = 0;
			for (int i = myWindows.Count - 1; i >= 0; i--)
			{
				BaseObject window = myWindows[i];
				if (window == obj)
				{
					return true;
				}
				if (window != null && window.isActiveDeeply())
				{
					numActiveWindows++;
				}
			}
			return !myIsModal || numActiveWindows == 0;
		}

		/// <summary>
		/// Offers the event from the top down and returns true when it is consumed; the first
		/// active window that handles it stops the scan, and in a modal layer the first active
		/// window stops it even when unhandled. A through event returns the topmost window's result
		/// directly.
		/// </summary>
		public bool dispatchEvent(WindowEvent _event)
		{
			int numActiveWindows = 0;
			for (int i = myWindows.Count - 1; i >= 0; i--)
			{
				BaseObject window = myWindows[i];
				if (_event.myIsThrough)
				{
					return window.dispatchEvent(_event);
				}
				
				bool isWindowActive = window.isActiveDeeply();
				if (isWindowActive && window.dispatchEvent(_event))
				{
					return true;
				}
				if (isWindowActive && isModal())
				{
					return true;
				}
				if (isWindowActive)
				{
					numActiveWindows++;
				}
			}
			return myIsModal && numActiveWindows != 0;
		}

		public void removeAllWindows()
		{
			while (myWindows.Count > 0)
			{
				// Each window is popped before it is destroyed, so a destroy that calls back into
				// removeWindow finds nothing to remove.
				int numWindows = myWindows.Count - 1;
				BaseObject window = myWindows[numWindows];
				myWindows.RemoveAt(numWindows);
				// Parked windows leave the stack without being destroyed, and destroy exceptions
				// are registered while the loop goes on.
				if (!Application.Game2.IsParked(window))
				{
					try
					{
						window.destroy();
					}
					catch (Exception ex)
					{
						Application.Game2.Errors.registerException(ex, "");
					}
				}
			}
			myWindows.Clear();
		}

		/// <summary>
		/// Matches on the object name; unlike removeWindow it neither restacks z nor notifies the
		/// manager.
		/// </summary>
		public void removeWindowsByName(string name)
		{
			for (int i = myWindows.Count - 1; i >= 0; i--)
			{
				BaseObject window = myWindows[i];
				if (window != null && window.name == name)
				{
					myWindows.Remove(window);
					try
					{
						window.destroy();
					}
					catch (Exception ex)
					{
						Application.Game2.Errors.registerException(ex, "");
					}
				}
			}
		}
		
		public void stopUpdatingWindows()
		{
			if (!myStoppable)
			{
				return;
			}
			for (int i = myWindows.Count - 1; i >= 0; i--)
			{
				BaseObject window = myWindows[i];
				if (window != null)
				{
					window.setActive(false);
				}
			}
		}

		public void startUpdatingWindows()
		{
			if (!myStoppable)
			{
				return;
			}
			for (int i = myWindows.Count - 1; i >= 0; i--)
			{
				BaseObject window = myWindows[i];
				if (window != null)
				{
					window.setActive(true);
				}
			}
		}

		/// <summary>
		/// Reactivates only the topmost non-null window, whether or not the layer is stoppable, and
		/// returns false for an empty layer.
		/// </summary>
		public bool resetUpdatingWindowsAfterSystemRemoved()
		{
			for (int i = myWindows.Count - 1; i >= 0; i--)
			{
				BaseObject window = myWindows[i];
				if (window != null)
				{
					window.setActive(true);
					return true;
				}
			}

			return false;
		}
	}
}
