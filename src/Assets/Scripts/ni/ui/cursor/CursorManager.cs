/*
 * Loads cursor textures by name from Textures/ui/cursors/ and shows the first loaded texture while
 * the game is not paused and the custom-cursor preference stored in PlayerPrefs is on; otherwise
 * it shows the system cursor.
 */
using Application;
using ni.game;
using c = System.Collections.Generic;
using u = UnityEngine;
using v = UnityEngine.UI;

namespace ni.ui.cursor
{
	public class CursorManager
	{
		public u.Vector2 cursorHotspot = u.Vector2.zero;
		private c.Dictionary<string, u.Texture2D> myCursorTextures = new c.Dictionary<string, u.Texture2D>();
		private c.List<u.Texture2D> myTextures = new c.List<u.Texture2D>();

		public void refresh()
		{
			if( !Game2.IsPaused() && Game2.Cursors.isCustomCursorPreffered() )
			{
				// Only the texture at index 0 is used, so readCursorTextures must have loaded at
				// least one texture before this branch runs.
				u.Cursor.SetCursor( myTextures[ 0 ], cursorHotspot, u.CursorMode.Auto );
				return;
			}

			setSystemCursor();
		}

		public void setCursorPreffered( bool isPreffered )
		{
			u.PlayerPrefs.SetInt( "CUSTOM_CURSOR_CHECKBOX_STATE", isPreffered ? 1 : 0 );
			refresh();
		}

		public bool isCustomCursorPreffered()
		{
			// A missing key reads as 1, so the custom cursor is preferred by default.
			int value = u.PlayerPrefs.GetInt( "CUSTOM_CURSOR_CHECKBOX_STATE", 1 );
			return value == 1;
		}

		public void readCursorTextures( c.List<string> cursorNames )
		{
			for( int i = 0; i < cursorNames.Count; i++ )
			{
				u.Texture2D texture = Game2.Profile.b<u.Texture2D>( ni.utils.str.Str.create( "Textures/ui/cursors/" + cursorNames[ i ] ) ).B();

				// Dictionary.Add throws if the same cursor name is read twice.
				myCursorTextures.Add( cursorNames[ i ], texture );
				myTextures.Add( texture );
			}
		}

		public void setSystemCursor()
		{
			u.Cursor.SetCursor( null, u.Vector2.zero, u.CursorMode.Auto );
		}
	}
}
