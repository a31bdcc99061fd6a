/*
 * Gives the base button its visual and audio feedback. Each state change sets the mesh frame to
 * the state's integer value and nudges TextObjectTMP children 0.01 units down while the button is
 * pressed and back up afterwards. A press plays the click sound, and entering hover plays the
 * hover sound. Both fall back to the configured default button sounds when no sound of their own
 * is set. State changes are also forwarded to any delegates added with addOnSetStateDelegate.
 */
using Application;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.serialization;
using ni.utils.str;
using u = UnityEngine;

namespace ni.ui.controls
{
	public class ButtonControl : ButtonBaseControl
	{
		//======================
		public delegate void OnSetStateDelegate( NIButtonStates previousState, NIButtonStates currentState );
		private OnSetStateDelegate myOnSetStateDelegate;
		/// <summary>
		/// Tracks whether the children are currently shifted down, so the 0.01 offset is applied
		/// exactly once per press and undone once.
		/// </summary>
		private bool myWasDown;

		protected override void _unSerializeImpl( JsonSerializer serializer, bool callOnCreate )
		{
			base._unSerializeImpl( serializer, false );

			if( callOnCreate ) { onCreated(); }
			// Forces the up frame after loading; onSetState runs only if the state was not already
			// up.
			setState( NIButtonStates.up );
		}

		protected override void onSetState( NIButtonStates previousState, NIButtonStates currentState )
		{
			setFrame( ( int )currentState );

			// Example: a label at y 0.5 moves to 0.49 when the state becomes down, and back to 0.5
			// on the first change to any other state; the same y is also written to
			// TransformDataComponent.dqp.
			if( !myWasDown && currentState == NIButtonStates.down )
			{
				myWasDown = true;
				forEachChildren< TextObjectTMP >( ( BaseObject child ) =>
				{
					u.Vector3 childPosition = child.transform.localPosition;
					child.transform.localPosition = TransformUtils.ys( childPosition, childPosition.y - 0.01f );
					child.TransformDataComponent.dqp = childPosition.y - 0.01f;
					return true;
				} );
			}
			else if( myWasDown && currentState != NIButtonStates.down )
			{
				myWasDown = false;
				forEachChildren< TextObjectTMP >( ( BaseObject child ) =>
				{
					u.Vector3 childPosition = child.transform.localPosition;
					child.transform.localPosition = TransformUtils.ys( childPosition, childPosition.y + 0.01f );
					child.TransformDataComponent.dqp = childPosition.y + 0.01f;
					return true;
				} );
			}

			if( myOnSetStateDelegate != null )
			{
				myOnSetStateDelegate( previousState, currentState );
			}
		}

		public void addOnSetStateDelegate( OnSetStateDelegate onSetStateDelegate )
		{
			myOnSetStateDelegate += onSetStateDelegate;
		}

		protected override void onBeforeClick()
		{
			base.onBeforeClick();
			if( !Str.isNullOrEmpty( myClickSound ) )
			{
				Game2.GameRegistry.A( myClickSound );
			}
			else
			{
				Game2.GameRegistry.A( Configuration.GetDefaultButtonClickSound() );
			}
		}

		protected override void onSetActive( bool isActive )
		{
			base.onSetActive( isActive );

			// When reactivated while enabled, the state is chosen by whether the mouse is over the
			// button right now, so a stale hover or down state is not kept.
			if( isActive )
			{
				if( isEnabled() )
				{
					if( isMouseHoveredDeeply() )
					{
						setState( NIButtonStates.hover );
					}
					else
					{
						setState( NIButtonStates.up );
					}
				}
			}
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
				Game2.GameRegistry.A( Configuration.GetDefaultButtonHoverSound() );
			}
		}
	}
}
