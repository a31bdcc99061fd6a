/*
 * A mesh-animated button that keeps a state (none, up, hover, down or disabled) and turns a press
 * and release over its own hover collider into a click. The click is not run at once: it is
 * scheduled on Game2.UpdateLoop after myTimeBetweenClicksInMilliseconds. When it runs, it calls
 * the listeners, then fires ActionEvents for BUTTON_ACTION when that is set, for "buttonClick:Any"
 * and for "buttonClick:" plus the control's full window name. onCreated can also bind a keyboard
 * shortcut that goes through the same click path. Subclasses react through the onSetState and
 * onBeforeClick hooks.
 */
using Application;
using Callbacks;
using ni.events;
using ni.game.based.ui;
using ni.serialization;
using ni.utils.str;
using b = System;
using u = UnityEngine;
using nid = ni.game.based;
using nieg = ni.game.gameresources.events;

namespace ni.ui.controls
{
	public class ButtonBaseControl : ni.animation.mesh.MeshAnimator
	{
		//=======================
		[u.SerializeField]
		private NIButtonStates myCurrentState = NIButtonStates.none;
		/// <summary>
		/// Separate from the visual state: while false, the hover and mouse handlers return early,
		/// so the state cannot leave disabled through input.
		/// </summary>
		private bool myEnabled = true;

		/// <summary>
		/// When non-empty, it is fired as the name of an ActionEvent on every click.
		/// </summary>
		public string BUTTON_ACTION = string.Empty;

		//===============
		public delegate void onButtonPressed( ButtonBaseControl self );
		/// <summary>
		/// The most recently scheduled click job; createClickJob and the destroy handler pass it
		/// back to Game2.UpdateLoop.A before scheduling again or tearing down.
		/// </summary>
		private Job myButtonPressedJob;
		private onButtonPressed myActionDelegate;

		/// <summary>
		/// When true, both the click job and the shortcut call setEnabled(false), so a second click
		/// is not possible until the control is re-enabled.
		/// </summary>
		public bool myBlockRepeatedClick;
		public u.KeyCode myKeyCode;
		public int myTimeBetweenClicksInMilliseconds;


		protected string myHoverSound;
		protected Str myClickSound;
		/// <summary>
		/// Built from the object name and the key, e.g. an object "Ok" with KeyCode.Return gives
		/// "OkReturn".
		/// </summary>
		private Str myShortcutActionName;

		public NIButtonStates getCurrentState()
		{
			return myCurrentState;
		}

		public void setBlockRepeatedClick( bool blockRepeatedClick )
		{
			myBlockRepeatedClick = blockRepeatedClick;
		}

		public void setTimeBetweenClicks( int timeInMilliseconds )
		{
			myTimeBetweenClicksInMilliseconds = timeInMilliseconds;
		}

		public void addListener( onButtonPressed handler )
		{
			myActionDelegate += handler;
		}

		public void removeListener( onButtonPressed handler )
		{
			myActionDelegate -= handler;
		}

		public void removeAllListeners()
		{
			myActionDelegate = null;
		}

		/// <summary>
		/// Resets the animation to the first frame of sequence "idle0" and hooks the hover collider
		/// and update callbacks that the mouse and update handlers below depend on.
		/// </summary>
		public void initialize()
		{
			setSequence( Str.create( "idle0" ) );
			setFrame( 0 );
			registerHoverCollider( getCollider() );
			registerForUpdates();
			setCalcVars( this );

			DeltaTimeUpdaterComponent.D( true );
		}

		protected override void onCreated()
		{
			base.onCreated();

			// The shortcut is only bound when a key is configured; its enabled predicate uses
			// Unity's null check, so a destroyed button's shortcut stays inert until it is
			// unregistered.
			if( myKeyCode != u.KeyCode.None )
			{
				myShortcutActionName = Str.create( name + myKeyCode.ToString() );
				Game2.Shortcuts.registerShortcutCombination( myKeyCode, myShortcutActionName );
				Game2.Shortcuts.registerShortcutAction(
					myShortcutActionName,
					() =>
					{
						if( myBlockRepeatedClick )
						{
							setEnabled( false );
						}
						createClickJob();
					},
					() => ( this != null && isActiveAndEnabled )
				);
			}

			// Unregisters the shortcut by the same action name when the button is destroyed.
			addDestroyHandler( () =>
			{
				if( myKeyCode != u.KeyCode.None )
				{
					Game2.Shortcuts.unRegisterShortcutAction( myShortcutActionName );
				}
			} );

			initialize();
			setButtonEnabled( true );
		}

		/// <summary>
		/// Hover sound, click sound, repeated-click blocking and key code are written only when
		/// set; buttonAction is always written.
		/// </summary>
		public override void serialize( JsonSerializer serializer )
		{
			base.serialize( serializer );

			serializer.add( "buttonAction", BUTTON_ACTION );
			
			if( !string.IsNullOrEmpty( myHoverSound ) )
			{
				serializer.add( "hoverSound", myHoverSound );
			}

			if( !Str.isNullOrEmpty( myClickSound ) )
			{
				serializer.add( "clickSound", myClickSound );
			}

			if( myBlockRepeatedClick )
			{
				serializer.add( "myBlockRepeatedClick", myBlockRepeatedClick );
			}

			if( myKeyCode != u.KeyCode.None )
			{
				serializer.add( "myKeyCode", SerializerHelper.stringFromKeyCode( myKeyCode ) );
			}
		}

		protected override void _unSerializeImpl( JsonSerializer serializer, bool callOnCreate )
		{
			// The base is told not to run onCreated, so that onCreated runs once below after this
			// class's fields, including the key code it registers, have been read.
			base._unSerializeImpl( serializer, false );

			BUTTON_ACTION = serializer.getString( "buttonAction", "" );
			myHoverSound = serializer.getString( "hoverSound", "" ); 
			myClickSound = serializer.getStr( "clickSound" );
			// A missing key turns repeated-click blocking on.
			myBlockRepeatedClick = serializer.getBool( "myBlockRepeatedClick", true );
			myKeyCode = SerializerHelper.keyCodeFromString( serializer.getString( "myKeyCode", string.Empty ) );

			if( callOnCreate )
			{
				onCreated();
			}

			addDestroyHandler( () =>
			{
				if( myButtonPressedJob != null )
				{
					Game2.UpdateLoop.A( myButtonPressedJob );
				}
			} );
		}

		/// <summary>
		/// The state changes only on a real transition of the flag; the second check also forces
		/// disabled when the flag is already false but something set another state, e.g. myEnabled
		/// false with state hover becomes disabled.
		/// </summary>
		public void setButtonEnabled( bool isEnabled )
		{
			if( myEnabled != isEnabled )
			{
				myEnabled = isEnabled;
				setState( isEnabled ? NIButtonStates.up : NIButtonStates.disabled );
			}

			if( !myEnabled && getCurrentState() != NIButtonStates.disabled )
			{
				setState( NIButtonStates.disabled );
			}
		}

		public bool isButtonEnabled()
		{
			return myEnabled;
		}

		public bool isHovered()
		{
			return myCurrentState == NIButtonStates.hover;
		}

		public bool isPressed()
		{
			return myCurrentState == NIButtonStates.down;
		}

		protected virtual void onSetState( NIButtonStates previousState, NIButtonStates currentState )
		{
		}

		protected virtual void onBeforeClick()
		{
		}

		public void setState( NIButtonStates state )
		{
			if( myCurrentState != state )
			{
				NIButtonStates previousState = myCurrentState;
				myCurrentState = state;
				onSetState( previousState, myCurrentState );
			}
		}

		private bool myWasActive;
		private bool myWasDown;

		/// <summary>
		/// Re-derives the state only when the object becomes deeply active; becoming inactive is
		/// just recorded.
		/// </summary>
		protected override void onUpdateEvent()
		{
			base.onUpdateEvent();
			bool isActive = isActiveDeeply();
			if( myWasActive != isActive )
			{
				if( isActive )
				{
					if( myEnabled )
					{
						setState( NIButtonStates.up );
					}
					else
					{
						setState( NIButtonStates.disabled );
					}
				}
				myWasActive = isActive;
			}
		}

		protected override void onMouseUp( bool isRButton = false )
		{
			if( isRButton ) { return; }

			// myWasDown is cleared before the enabled and collider checks, so a press that was
			// released elsewhere cannot turn the next release into a click.
			bool wasDown = myWasDown;
			myWasDown = false;

			// The release must land on this button's hover collider as the topmost collision.
			if( !myEnabled || Game2.Windows.getTopCollision().collider != getHoverCollider() ) { return; }

			if( wasDown )
			{
				createClickJob();
			}

			setState( NIButtonStates.hover );
		}

		private void createClickJob()
		{
			// The full name is taken when the job is scheduled, not when it runs.
			string fullName = getFullnameAsWindowControl();

			if( myButtonPressedJob != null )
			{
				Game2.UpdateLoop.A( myButtonPressedJob );
			}

			myButtonPressedJob = Game2.UpdateLoop.A( myTimeBetweenClicksInMilliseconds
				, () =>
				{
					WindowEvent.btnClick( this, () =>
					{
						Game2.GetCoreLogger( LogCategories.Player )?.A(
							"blue",
							"button action name: " + BUTTON_ACTION + " type: " + GetType()
						);

						// Blocking happens before the listeners run, so a listener can re-enable
						// the button.
						if( myBlockRepeatedClick )
						{
							setEnabled( false );
						}

						myActionDelegate?.Invoke( this );
						if( !string.IsNullOrEmpty( BUTTON_ACTION ) )
						{
							Game2.Events.fireEvent(
								new nieg.ActionEvent( BUTTON_ACTION, this )
							);
						}

						Game2.Events.fireEvent(
							new nieg.ActionEvent( "buttonClick:Any", this )
						);
						Game2.Events.fireEvent(
							new nieg.ActionEvent( "buttonClick:" + fullName, this )
						);
					} );
				},
				"Button pressed"
			);
		}

		protected override void onMouseDown( bool isRButton = false )
		{
			// onBeforeClick runs on press rather than release, so subclass sounds and toggles fire
			// even if the release later lands outside the button.
			if( !myEnabled || Game2.Windows.getTopCollision().collider != getHoverCollider() ) { return; }
			if( isRButton ) { return; }

			myWasDown = true;
			setState( NIButtonStates.down );

			onBeforeClick();
		}

		public void setClickSound( Str clickSound )
		{
			myClickSound = clickSound;
		}

		protected override void onHoverEnter()
		{
			if( !myEnabled ) { return; }
			setState( NIButtonStates.hover );
		}

		protected override void onHoverLeave()
		{
			if( !myEnabled ) { return; }
			setState( NIButtonStates.up );
		}
	}
}
