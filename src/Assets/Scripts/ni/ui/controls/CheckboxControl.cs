/*
 * A two-state button whose press flips a checked flag and plays a click sound. It shows one of two
 * frame ranges: the button state's integer value, clamped at 0, plus 4 when the box is checked.
 */
using Application;
using ni.game.based.ui;
using ni.serialization;
using ni.utils.str;

namespace ni.ui.controls
{
	public class CheckboxControl : ButtonBaseControl
	{
		private bool myChecked;

		protected override void _unSerializeImpl( JsonSerializer serializer, bool callOnCreate )
		{
			base._unSerializeImpl( serializer, false );

			// Reads the key again so that, unlike the base default of true, a missing key leaves
			// clicks unblocked.
			myBlockRepeatedClick = serializer.getBool( "myBlockRepeatedClick", false );

			if( callOnCreate ) { onCreated(); }

			// Registers the hover collider again after onCreated.
			registerHoverCollider( getCollider() );
		}

		/// <summary>
		/// Example: a state value of 1 with the box checked gives frame 5; a negative state value
		/// gives frame 0, or 4 when checked.
		/// </summary>
		protected int _getCurrentState()
		{
			int state = ( int )getCurrentState();
			if( state < 0 )
			{
				state = 0;
			}

			if( myChecked )
			{
				state += 4;
			}

			return state;
		}

		protected override void onBeforeClick()
		{
			// Toggling happens on press, before the click job is scheduled.
			setChecked( !myChecked );

			if( !Str.isNullOrEmpty( myClickSound ) )
			{
				Game2.GameRegistry.A( myClickSound );
			}
			else
			{
				Game2.GameRegistry.A( Configuration.GetDefaultCheckboxClickSound() );
			}
		}

		protected override void onSetState( NIButtonStates previousState, NIButtonStates currentState )
		{
			updateSprite();
		}

		private void updateSprite()
		{
			setFrame( _getCurrentState() );
		}

		public void setChecked( bool isChecked )
		{
			myChecked = isChecked;
			updateSprite();
		}

		public bool isChecked()
		{
			return myChecked;
		}

		protected override void onHoverEnter()
		{
			base.onHoverEnter();
			if( !string.IsNullOrEmpty( myHoverSound ) )
			{
				Game2.GameRegistry.A( myHoverSound );
			}
			else
			{
				Game2.GameRegistry.A( Configuration.GetDefaultCheckboxHoverSound() );
			}
		}
	}
}
