/*
 * Keeps keyboard shortcuts in two layers. Action names map to lists of combination strings, loaded
 * from Config/shortcuts and then Config/customshortcuts or added by code. registerShortcutAction
 * turns each string for an action into a Shortcut and files it in an array of 8 groups, indexed by
 * modifier bits, with each group keyed by key code. The combinations must be registered before the
 * action, since an action name with no entry produces no shortcuts. On a KeyDownEvent the current
 * modifier group and key select the shortcuts to run, and repeatable ones are tracked until a
 * KeyUpEvent stops them.
 */
using App.Trees;
using Application;
using Callbacks;
using ni.events;
using ni.serialization;
using ni.utils.str;
using System.Collections.Generic;
using u = UnityEngine;

namespace ni.ui.shortcuts
{
	public class ShortcutManager
	{
		public void loadShortcuts()
		{
			JsonSerializer shortcutFileJson = JsonSerializer.createFromTextFile( Str.create( "Config/shortcuts" ) );
			registerShortcuts( shortcutFileJson );

			// Custom entries are appended to the same action's command list rather than replacing
			// it, and their repeatable flag overwrites the earlier one.
			shortcutFileJson = JsonSerializer.createFromTextFile( Str.create( "Config/customshortcuts" ) );
			registerShortcuts( shortcutFileJson );
		}

		private void registerShortcuts( JsonSerializer json )
		{
			// A missing or invalid file is silently skipped.
			if( json != null && json.validate() )
			{
				JsonSerializer.Array shortcutJsonArray = json.getArray( "shortcuts" );
				
				for( int i = 0; i < shortcutJsonArray.size(); i++ )
				{
					JsonSerializer shortcutJson = shortcutJsonArray.getItem( i );
					// Several combinations for one action are separated by ';', e.g. "Ctrl+S;F5"
					// registers two commands for the same action.
					registerShortcutCombination( shortcutJson.getString( "shortcut", "" ).Split( ';' ), shortcutJson.getStr( "shortcutAction" ), shortcutJson.getBool( "repeatable", false ) );
				}
			}
		}


		//===============
		private readonly IndexedList<IndexedList<Shortcut>>[] myShortcutsTable = new IndexedList<IndexedList<Shortcut>>[ 8 ];
		/// <summary>
		/// Shortcuts whose repeat job is running, collected on key-down and checked on every
		/// key-up.
		/// </summary>
		private readonly List<Shortcut> myRepeatable = new List<Shortcut>();

		/// <summary>
		/// commands accumulates across registrations; repeatable holds the last value set by the
		/// string-array overload.
		/// </summary>
		private class ShortcutItem
		{
			public readonly List<Str> commands = new List<Str>();
			public bool repeatable;
		}

		/// <summary>
		/// Keyed by action name; entries are never removed, so an unregistered action can be bound
		/// again from the same commands.
		/// </summary>
		private readonly Dictionary<Str, ShortcutItem> myShortcutsCommands = new Dictionary<Str, ShortcutItem>();

		public ShortcutManager()
		{
			loadShortcuts();

			Game2.Events.registerListener< KeyDownEvent >( ( KeyDownEvent evt ) =>
					{
						// The modifiers held at the moment of the key press pick the group, so
						// Ctrl+S and S never match each other.
						int group = calculateGroup( Game2.Windows.isAnyControlPressed(),
													Game2.Windows.isAnyAltPressed(),
													Game2.Windows.isAnyShiftPressed() );

						IndexedList<IndexedList<Shortcut>> groupedShortcutsByKeyCode = myShortcutsTable[ group ];

						if( groupedShortcutsByKeyCode != null )
						{
							IndexedList<Shortcut> shortcuts = groupedShortcutsByKeyCode.b( ( int )evt.myKeyCode );

							if( shortcuts != null )
							{
								for( int i = 0; i < shortcuts.A(); i++ )
								{
									// Empty slots and shortcuts whose predicate is false are
									// skipped.
									if( shortcuts.b( i ) != null && shortcuts.b( i ).isEnabled() )
									{
										shortcuts.b( i ).doAction();

										//repeatble
										if( shortcuts.b( i ).Repeatable )
										{
											// Added once per key-down, so every press of a
											// repeatable shortcut is tracked separately.
											myRepeatable.Add( shortcuts.b( i ) );
										}
									}
								}
							}
						}
					}
				);

			Game2.Events.registerListener< KeyUpEvent >( ( KeyUpEvent evt ) =>
					{
						// Backward iteration keeps RemoveAt from skipping the element after the
						// removed one.
						for( int i = myRepeatable.Count - 1; i >= 0; i-- )
						{
							if( myRepeatable[ i ].stop() )
							{
								myRepeatable.RemoveAt( i );
							}
						}
					}
				);
		}

		/// <summary>
		/// Each stored command is parsed back into its group and key to find where the shortcuts
		/// were filed, and only entries with this action name are removed, walking backwards; the
		/// command strings stay registered.
		/// </summary>
		public void unRegisterShortcutAction( Str shortcutAction )
		{
			ShortcutItem shortcutItem;
			myShortcutsCommands.TryGetValue( shortcutAction, out shortcutItem );

			if( shortcutItem != null )
			{
				for( int i = 0; i < shortcutItem.commands.Count; i++ )
				{
					Str command = shortcutItem.commands[ i ];
					int group = calculateGroup( command );
					u.KeyCode keyCode = getKeyCode( command );

					IndexedList<IndexedList<Shortcut>> groupedShortcuts = myShortcutsTable[ group ];
					if( groupedShortcuts == null )
					{
						continue;
					}

					IndexedList<Shortcut> shortcutsInGroup = groupedShortcuts.b( ( int )keyCode );
					if( shortcutsInGroup == null )
					{
						continue;
					}

					for( int j = shortcutsInGroup.A() - 1; j >= 0; j-- )
					{
						if( shortcutsInGroup.b( j ).ActionName.Equals( shortcutAction ) )
						{
							shortcutsInGroup.A( j );
						}
					}
				}
			}
		}

		public void addShortcut( Shortcut shortcut )
		{
			// The group and per-key containers are created lazily on first use, each with an
			// initial size of 8.
			IndexedList<IndexedList<Shortcut>> groupedShortcuts = myShortcutsTable[ shortcut.Group ];
			if( groupedShortcuts == null )
			{
				groupedShortcuts = new IndexedList<IndexedList<Shortcut>>( 8 );

				myShortcutsTable[ shortcut.Group ] = groupedShortcuts;
			}

			IndexedList<Shortcut> shortcutsInTheGroup = groupedShortcuts.b( ( int )shortcut.KeyCode );
			if( shortcutsInTheGroup == null )
			{
				shortcutsInTheGroup = new IndexedList<Shortcut>( 8 );
				groupedShortcuts.B( ( int )shortcut.KeyCode, shortcutsInTheGroup );
			}

			shortcutsInTheGroup.b( shortcut );
		}

		/// <summary>
		/// Stores the bare key name with no modifiers, e.g. KeyCode.F1 becomes "F1" in group 0; the
		/// repeatable flag is left as it was.
		/// </summary>
		public void registerShortcutCombination( u.KeyCode keyCode, Str shortcutActionName )
		{
			ShortcutItem item;
			myShortcutsCommands.TryGetValue( shortcutActionName, out item );

			if( item == null )
			{
				item = new ShortcutItem();
				myShortcutsCommands.Add( shortcutActionName, item );
			}

			item.commands.Add( Str.create( keyCode.ToString() ) );
		}

		public void registerShortcutCombination( string[] shortcuts, Str shortcutActionName, bool repeatable )
		{
			ShortcutItem item;
			myShortcutsCommands.TryGetValue( shortcutActionName, out item );

			if( item == null )
			{
				item = new ShortcutItem();
				myShortcutsCommands.Add( shortcutActionName, item );
			}

			item.repeatable = repeatable;

			for( int i = 0; i < shortcuts.Length; i++ )
			{
				item.commands.Add( Str.create( shortcuts[ i ] ) );
			}
		}

		public void registerShortcutAction( Str shortcutAction, Callback actionDelegate, BoolDelegate enabledDelegate = null, bool repeatable = false )
		{
			ShortcutItem shortcutItem;
			myShortcutsCommands.TryGetValue( shortcutAction, out shortcutItem );

			if( shortcutItem != null )
			{
				for( int i = 0; i < shortcutItem.commands.Count; i++ )
				{
					Str command = shortcutItem.commands[ i ];
					// A shortcut repeats if either the configuration or the caller asks for it.
					addShortcut( new Shortcut( command, shortcutAction, actionDelegate, enabledDelegate, shortcutItem.repeatable || repeatable ) );
				}
			}
		}

		public static u.KeyCode getKeyCode( Str str )
		{
			string[] commands = str.String.Split( '+' );
			u.KeyCode keyCode = ( u.KeyCode )System.Enum.Parse( typeof( u.KeyCode ), commands[ commands.Length - 1 ] );
			return keyCode;
		}

		public static int calculateGroup( Str str )
		{
			string[] commands = str.String.Split( '+' );
			return calculateGroup( TransformUtils.A<string>( commands, "Ctrl" ) != -1, TransformUtils.A<string>( commands, "Alt" ) != -1, TransformUtils.A<string>( commands, "Shift" ) != -1 );
		}

		/// <summary>
		/// Ctrl, Alt and Shift are bits 4, 2 and 1, so the group is always 0 to 7 and fits the
		/// 8-slot table; e.g. Ctrl+Shift gives 5.
		/// </summary>
		public static int calculateGroup( bool ctrl, bool alt, bool shift )
		{
			int group = 0;
			if( ctrl )
			{
				group += 4;
			}

			if( alt )
			{
				group += 2;
			}

			if( shift )
			{
				group += 1;
			}

			return group;
		}
	}
}
