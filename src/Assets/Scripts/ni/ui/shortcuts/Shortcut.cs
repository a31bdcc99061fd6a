/*
 * One key binding: a key, Ctrl/Alt/Shift flags, an action name, the callback and an optional
 * enabled predicate. The modifier flags are reduced to a group index through
 * ShortcutManager.calculateGroup. doAction runs the callback once. For a repeatable shortcut it
 * then schedules a job after 1000 ms that runs the callback again and schedules a further job with
 * 10, whose body runs the callback while the predicate holds. stop releases that job on key-up.
 */
using Application;
using Callbacks;
using ni.utils.str;
using b = System;
using u = UnityEngine;

namespace ni.ui.shortcuts
{
	public class Shortcut
	{
		private bool myCtrl;
		private bool myAlt;
		private bool myShift;
		private Str myActionName;
		private u.KeyCode myKeyCode;
		private int myGroup;
		private Job myFunctionJob;
		private Callback myEndProcessDelegate;

		private Callback myAction;
		private BoolDelegate myEnabled;

		public Str ActionName{ get{ return myActionName; } }
		public u.KeyCode KeyCode{ get{ return myKeyCode; } }
		public int Group{ get{ return myGroup; } }
		/// <summary>
		/// A shortcut with no predicate always counts as enabled.
		/// </summary>
		public bool isEnabled() { return myEnabled == null || myEnabled(); }

		private BoolDelegate Enabled { get { return myEnabled; } set { myEnabled = value; } }

		public Shortcut( u.KeyCode keyCode, Str shortcutActionName, bool ctrl, bool alt, bool shift, 
						Callback actionDelegate, BoolDelegate enabledDelegate = null, bool repeatable = false, Callback endProcessDelegate = null
					   )
		{
			myEndProcessDelegate = endProcessDelegate;
			myActionName = shortcutActionName;
			init( keyCode, ctrl, alt, shift, actionDelegate, enabledDelegate, repeatable );
		}

		public Shortcut( Str str, Str shortcutActionName, Callback actionDelegate, BoolDelegate enabledDelegate, bool repeatable = false )
		{
			myActionName = shortcutActionName;
			// Example: "Ctrl+Shift+A" yields KeyCode.A from the last token, with Ctrl and Shift
			// set because TransformUtils.A does not return -1 for those tokens; an unknown key
			// name makes Enum.Parse throw.
			string[] commands = str.String.Split( '+' );
			u.KeyCode keyCode = ( u.KeyCode )b.Enum.Parse( typeof( u.KeyCode ), commands[ commands.Length - 1 ] );
			init( keyCode, TransformUtils.A<string>( commands, "Ctrl" ) != -1, TransformUtils.A<string>( commands, "Alt" ) != -1, TransformUtils.A<string>( commands, "Shift" ) != -1, actionDelegate, enabledDelegate, repeatable );
		}

		private void init( u.KeyCode keyCode, bool ctrl, bool alt, bool shift, Callback actionDelegate, BoolDelegate enabledDelegate, bool repeatable )
		{
			// Every shortcut must carry a callback, so doAction can call it without a null check.
			if( actionDelegate == null ) { throw new Game.ValidationException( "Shortcut must have action" ); }

			myAction = actionDelegate;
			myEnabled = enabledDelegate;
			myKeyCode = keyCode;
			myCtrl = ctrl;
			myAlt = alt;
			myShift = shift;
			myGroup = ShortcutManager.calculateGroup( myCtrl, myAlt, myShift );
			myRepeatable = repeatable;
		}


		public bool stop()
		{
			bool stopped = false;

			// The job is released when Ctrl differs from the flag, when Alt and Shift both differ,
			// or when the key is no longer held; the end delegate below runs on every call either
			// way.
			if( myFunctionJob != null && ( Game2.Windows.isAnyControlPressed() != myCtrl ||
										( Game2.Windows.isAnyAltPressed() != myAlt &&
										  Game2.Windows.isAnyShiftPressed() != myShift ) || !Game2.Windows.isKeyPressed( myKeyCode ) ) )
			{
				Game2.UpdateLoop.A( myFunctionJob );
				myFunctionJob = null;

				stopped = true;
			}

			if( myEndProcessDelegate != null )
			{
				myEndProcessDelegate();
			}

			// True only when a pending repeat job was released, which tells ShortcutManager to
			// stop tracking this shortcut.
			return stopped;
		}

		public void doAction()
		{
			Game2.GetCoreLogger( LogCategories.Player )?.A( "blue", "shortcut: " + myActionName );

			try
			{
				myAction();
			}
			catch( b.Exception e )
			{
				Game2.Errors.registerException( e );
			}

			//repeatable
			if( myRepeatable )
			{
				myFunctionJob = Game2.UpdateLoop.A( 1000, delegate ()
				{
					myFunctionJob = Game2.UpdateLoop.A( 10, delegate ()
					{
						_doAction();
					}, "shortcut", true );

					_doAction();
				}, "shortcut" );
			}
		}

		private void _doAction()
		{
			if( isEnabled() )
			{
				try
				{
					myAction();
				}
				catch( b.Exception e )
				{
					Game2.Errors.registerException( e );
				}
			}
			else
			{
				// Repeats stop themselves once the enabled predicate turns false.
				stop();
			}
		}

		//repeatble
		private bool myRepeatable;
		public bool Repeatable { get { return myRepeatable; } }
	}
}
