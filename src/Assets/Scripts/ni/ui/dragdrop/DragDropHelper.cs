/*
 * Turns repeated mouse positions into drag callbacks. The first drag call of a gesture records the
 * offset between the object and the mouse in world space and fires the start delegate. Each later
 * call reports how far the object should move, and stopDrag ends the gesture.
 */
using Application;
using Callbacks;
using ni.game.gameresources;
using ni.utils.str;
using b = System;
using u = UnityEngine;

namespace ni.ui.dragdrop
{
	public class DragDropHelper
	{
		private bool myDrag;
		private u.Vector3 mouseShift;

		public Callback myStartDragDelegate;
		public delegate void DragDelegate( u.Vector3 delta );
		public DragDelegate myDragDelegate;

		public Callback myStopDragDelegate;

		private bool myEnabled = false;
		public bool Enabled
		{
			get { return myEnabled; }
			set { myEnabled = value; }
		}

		public void stopDrag()
		{
			// Collider suppression is cleared even when the helper is disabled, so a drag cannot
			// leave colliders suppressed.
			Game2.Windows.SuppressColliders = false;
			if( !Enabled ) { return; }
			myDrag = false;

			if( myStopDragDelegate != null )
			{
				myStopDragDelegate();
			}
		}

		public bool drag( u.Vector3 startPosition, u.Vector3 delta, u.Vector3 mouse )
		{
			if( !myEnabled ) { return false; }

			u.Vector3 mouseJustWorld = Game2.GameCamera().ScreenToWorldPoint( mouse );

			if( !myDrag )
			{
				myDrag = true;

				// Keeps the grab point fixed: the object stays at this offset from the mouse for
				// the rest of the drag.
				mouseShift = startPosition - mouseJustWorld;

				if( myStartDragDelegate != null )
				{
					// Colliders are suppressed only when a start delegate is set.
					Game2.Windows.SuppressColliders = true;
					myStartDragDelegate();
				}

				// The first call only starts the drag and reports no movement.
				return false;
			}

			if( myDragDelegate != null )
			{
				u.Vector3 oldPosition = startPosition;
				// Example: startPosition (2,0,0) with the mouse first at (1,0,0) gives a shift of
				// (1,0,0); if the mouse later reaches (3,0,0), the reported delta is (4,0,0) -
				// (2,0,0) = (2,0,0).
				u.Vector3 deltaDelta = ( mouseJustWorld + mouseShift ) - oldPosition;

				myDragDelegate( deltaDelta );
			}
			
			return true;
		}
	}
}
