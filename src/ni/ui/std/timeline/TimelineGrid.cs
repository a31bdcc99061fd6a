using System.Collections.Generic;
using UnityEngine;

namespace ni.ui.std.timeline
{
	/// <summary>
	/// The frame strip of the key-frame timeline (TimelinePanel): one clickable cell per frame, FRAME_WIDTH
	/// pixels wide, filling the grid's width (the cells are rebuilt when the size is set). A click makes the
	/// frame the current one. Cell colours: frames up to the last frame light, frames after it dark,
	/// key frames yellow, the current frame blue. Without a last frame (after reset) every frame counts as in range.
	/// The owner (setDelegates) hears of a frame clicked, a key frame set or removed and the last frame set.
	/// </summary>
	public class TimelineGrid : PanelStd
	{
		public const int FRAME_WIDTH = 10;

		private static readonly Color colorFrame = new Color(0.8f, 0.8f, 0.8f, 1.0f);
		private static readonly Color colorAfterLastFrame = new Color(0.45f, 0.45f, 0.45f, 1.0f);
		private static readonly Color colorKeyFrame = new Color(1.0f, 0.85f, 0.2f, 1.0f);
		private static readonly Color colorCurrentFrame = new Color(0.3f, 0.5f, 1.0f, 1.0f);

		private readonly List<ButtonStd> myCells = new List<ButtonStd>();
		private readonly HashSet<int> myKeyFrames = new HashSet<int>();
		private int myCurrentFrame;
		private int myLastFrame = -1;

		private System.Action<int> myOnFrameSelected;
		private System.Action<int, bool> myOnKeyFrameChanged;
		private System.Action<int> myOnLastFrameChanged;

		public static TimelineGrid create()
		{
			TimelineGrid grid = new TimelineGrid();
			grid._init( "TimelineGrid", new Color( 0.25f, 0.25f, 0.25f, 1.0f ) );
			return grid;
		}

		/// <summary>Position and size of the grid; the frame cells are rebuilt to fill the width.</summary>
		public new void setRectTransform( Vector2 position, Vector2 size )
		{
			base.setRectTransform( position, size );
			buildCells( Mathf.Max( 0, (int)( size.x / FRAME_WIDTH ) ), size.y );
		}

		/// <summary>What the owner does when a frame cell is clicked, a key frame is set or removed and the last frame
		/// is set (the panel's buttons).</summary>
		public void setDelegates( System.Action<int> onFrameSelected, System.Action<int, bool> onKeyFrameChanged, System.Action<int> onLastFrameChanged )
		{
			myOnFrameSelected = onFrameSelected;
			myOnKeyFrameChanged = onKeyFrameChanged;
			myOnLastFrameChanged = onLastFrameChanged;
		}

		/// <summary>Shows the owner's state: the current frame, the key frames and the last frame (-1: none).</summary>
		public void show( int currentFrame, ICollection<int> keyFrames, int lastFrame )
		{
			myCurrentFrame = currentFrame;
			myKeyFrames.Clear();
			myKeyFrames.UnionWith( keyFrames );
			myLastFrame = lastFrame;
			refreshCells();
		}

		public int getCurrentFrame()
		{
			return myCurrentFrame;
		}

		public void setKeyFrame( int frame, bool isKeyFrame )
		{
			if( isKeyFrame )
			{
				myKeyFrames.Add( frame );
			}
			else
			{
				myKeyFrames.Remove( frame );
			}
			refreshCell( frame );
			if( myOnKeyFrameChanged != null )
			{
				myOnKeyFrameChanged( frame, isKeyFrame );
			}
		}

		/// <summary>The last frame of the animation (its length − 1).</summary>
		public void setLastFrame( int frame )
		{
			myLastFrame = frame;
			refreshCells();
			if( myOnLastFrameChanged != null )
			{
				myOnLastFrameChanged( frame );
			}
		}

		/// <summary>No key frames, no last frame, frame 0 current.</summary>
		public void reset()
		{
			myKeyFrames.Clear();
			myLastFrame = -1;
			myCurrentFrame = 0;
			refreshCells();
		}

		private void setCurrentFrame( int frame )
		{
			int previous = myCurrentFrame;
			myCurrentFrame = frame;
			refreshCell( previous );
			refreshCell( frame );
			if( myOnFrameSelected != null )
			{
				myOnFrameSelected( frame );
			}
		}

		private void buildCells( int count, float height )
		{
			for( int i = 0; i < myCells.Count; i++ )
			{
				Object.Destroy( myCells[i].gameObject );
			}
			myCells.Clear();

			for( int i = 0; i < count; i++ )
			{
				int frame = i;
				ButtonStd cell = UIHelper.createSimpleButton( "frame" + i, colorFrame );
				addChild( cell );
				cell.setAlignment( AlignmentStd.TopLeft );
				cell.setRectTransform( new Vector2( i * FRAME_WIDTH, 0 ), new Vector2( FRAME_WIDTH - 1, height ) );
				cell.onClick.AddListener( delegate() { setCurrentFrame( frame ); } );
				myCells.Add( cell );
			}
			refreshCells();
		}

		private void refreshCells()
		{
			for( int i = 0; i < myCells.Count; i++ )
			{
				refreshCell( i );
			}
		}

		private void refreshCell( int frame )
		{
			if( frame < 0 || frame >= myCells.Count )
			{
				return;
			}

			Color color;
			if( frame == myCurrentFrame )
			{
				color = colorCurrentFrame;
			}
			else if( myKeyFrames.Contains( frame ) )
			{
				color = colorKeyFrame;
			}
			else if( myLastFrame >= 0 && frame > myLastFrame )
			{
				color = colorAfterLastFrame;
			}
			else
			{
				color = colorFrame;
			}

			myCells[frame].targetGraphic.color = color;
		}
	}
}
