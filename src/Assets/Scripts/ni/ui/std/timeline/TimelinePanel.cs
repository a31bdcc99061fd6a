/*
 * Builds an editor timeline panel in code. A dark panel holds a scroll view around a very wide
 * TimelineGrid and five small labeled buttons. The key and length buttons act on the grid's
 * current frame at click time. Play and Pause only forward to callbacks supplied through
 * setDelegates. create wires everything up and returns the finished panel.
 */
using Callbacks;
using EditorEvents;
using ni.utils.str;
using u = UnityEngine;
using v = UnityEngine.UI;

namespace ni.ui.std.timeline
{
	public class TimelinePanel : ni.ui.std.PanelStd
	{
		private const int BUTTON_WIDTH = 60;
		private const int BUTTON_HEIGHT = 20;

		private ButtonStd myAddKeyFrame;
		private ButtonStd myRemoveKeyFrame;
		private ButtonStd mySetLength;
		private ButtonStd myPlay;
		private ButtonStd myPause;

		private TimelineGrid myTimelineGrid;

		/// <summary>
		/// May stay null; the Play and Pause listeners read these fields at click time, so
		/// setDelegates can be called after create.
		/// </summary>
		private Callback myPlayDelegate;
		private Callback myPauseDelegate;

		public void		setDelegates( Callback onPlay, Callback onPause )
		{
			myPlayDelegate = onPlay;
			myPauseDelegate = onPause;
		}

		public static TimelinePanel		create()
		{
			TimelinePanel panel = new TimelinePanel();

			panel._init( "TimelinePanel", new u.Color( 0.2f, 0.2f, 0.2f, 1.0f ) );
			panel.setAlignment( ni.ui.std.AlignmentStd.TopLeft );

			// Anchored top-left at (200, -450) with a size of 600 by 100.
			panel.setRectTransform( new u.Vector2( 200, -450 ), new u.Vector2( 600, 100 ) );

			ScrollViewStd scrollView = UIHelper.createScrollView( "scrollview" );
			scrollView.setAlignment( AlignmentStd.TopLeft );
			// The scroll view covers the top 60 units of the 100-unit panel, which leaves room for
			// the button row at y -65.
			scrollView.setRectTransform( new u.Vector2( 0, 0 ), new u.Vector2( 600, 60 ) );
			panel.addChild( scrollView );

			panel.myTimelineGrid = TimelineGrid.create();
			panel.myTimelineGrid.setAlignment( AlignmentStd.TopLeft );
			// At 10000 units wide against a 600-unit viewport, the grid is reached by scrolling
			// horizontally.
			panel.myTimelineGrid.setRectTransform( new u.Vector2( 0, 0 ), new u.Vector2( 10000, 40 ) );
			scrollView.addContent( panel.myTimelineGrid );

			// The editing buttons sit at x 5, 70 and 135, a 65-unit step that is the 60-unit width
			// plus a 5-unit gap; Play and Pause sit apart at 400 and 470.
			panel.myAddKeyFrame = createButton( "Add Key", u.Color.blue, 5, -65 );
			panel.addChild( panel.myAddKeyFrame );

			panel.myAddKeyFrame.onClick.AddListener( 
				delegate()
				{
					int frame = panel.myTimelineGrid.getCurrentFrame();
					// The same setKeyFrame call adds a key when passed true and removes it when
					// passed false (the Remove button).
					panel.myTimelineGrid.setKeyFrame( frame, true );
				}
			);

			panel.myRemoveKeyFrame = createButton( "Remove Key", u.Color.red, 70, -65 );
			panel.addChild( panel.myRemoveKeyFrame );

			panel.myRemoveKeyFrame.onClick.AddListener( 
				delegate()
				{
					int frame = panel.myTimelineGrid.getCurrentFrame();
					panel.myTimelineGrid.setKeyFrame( frame, false );
				}
			);

			panel.mySetLength = createButton( "Set Length", u.Color.gray, 135, -65 );
			panel.addChild( panel.mySetLength );

			panel.mySetLength.onClick.AddListener( 
				delegate()
				{
					int frame = panel.myTimelineGrid.getCurrentFrame();
					// Sets the grid's last frame to the frame under the current position.
					panel.myTimelineGrid.setLastFrame( frame );
				}
			);

			panel.myPlay = createButton( "Play", u.Color.gray, 400, -65 );
			panel.addChild( panel.myPlay );

			panel.myPlay.onClick.AddListener( 
				delegate()
				{
					if( panel.myPlayDelegate != null )
					{
						panel.myPlayDelegate();
					}
				}
			);

			panel.myPause = createButton( "Pause", u.Color.gray, 470, -65 );
			panel.addChild( panel.myPause );

			panel.myPause.onClick.AddListener( 
				delegate()
				{
					if( panel.myPauseDelegate != null )
					{
						panel.myPauseDelegate();
					}
				}
			);

			return panel;
		}

		public TimelineGrid		getTimelineGrid()
		{
			return myTimelineGrid;
		}

		public void				reset()
		{
			// Only the grid is reset; the buttons and the play/pause delegates stay as they are.
			myTimelineGrid.reset();
		}

		private static ButtonStd	createButton( string buttonText, u.Color buttonColor, int x, int y )
		{
			ButtonStd button = UIHelper.createSimpleButton( buttonText, buttonColor );
			button.setAlignment( AlignmentStd.TopLeft );
			button.setRectTransform( new u.Vector2( x, y ), new u.Vector2( 60, 20 ) );

			// The label matches the button's 60 by 20 rectangle with a top-left pivot and centers
			// white 8-point Arial text inside it.
			TextStd buttonTextStd = UIHelper.createText( "txt" );
			buttonTextStd.setPivot( new u.Vector2( 0, 1 ) );
			buttonTextStd.setRectTransform( new u.Vector2( 0, 0 ), new u.Vector2( 60, 20 ) );
			buttonTextStd.setAlignment( AlignmentStd.TopLeft );
			buttonTextStd.color = u.Color.white;
			buttonTextStd.font = FontStyleData.LoadFont( Str.create( "Arial" ) );
			buttonTextStd.fontSize = 8;
			buttonTextStd.text = buttonText;
			buttonTextStd.alignment = u.TextAnchor.MiddleCenter;

			button.addChild( buttonTextStd );
			return button;
		}
	}
}
