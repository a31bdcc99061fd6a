/*
 * Editor panel for a Dot's movement lock and its global or local state. ShowDot fills the controls
 * for one dot and rewires every listener with that dot captured, so the handlers act on the dot
 * shown last. The handlers update DotManager or LevelEditor, then push the dot's coordinates to
 * the single selected entity and refresh its spot colour. A DotMovedEvent updates only the label
 * text.
 */
using System;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.logic;
using ni.game.spots;
using ni.ui;
using ni.utils.str;
using UnityEngine;
using Application;
using Game;
using EditorEvents;
using Gameplay;

namespace Editor.Panels
{
	public class GlobalDotPanel : FoldablePanel
	{
		private static readonly Str PanelPath = Str.create(@"Data/windows/EditorGlobalDotPanel");

		private NICheckbox myLockCheckbox;
		private NICheckbox myGlobalCheckbox;
		private TextObjectTMP myGlobalDotLabel;
		private TextObjectTMP myDotDataLabel;
		private NIButton myResetGlobalButton;
		private NIButton myResetZeroButton;
		
		protected override void onCreated()
		{
			windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>("GlobalDotPanel");
			windowPanel.loadFromFile(PanelPath);
			addChild(windowPanel,Vector3.zero,false);

			myLockCheckbox = getChildByName<NICheckbox>("LockDotMovingCheckbox");
			myGlobalCheckbox = getChildByName<NICheckbox>("GlobalDotCheckbox");
			myGlobalDotLabel = getChildByName<TextObjectTMP>("GlobalDotLabel");
			myDotDataLabel = getChildByName<TextObjectTMP>("GlobalDotData");
			myResetGlobalButton = getChildByName<NIButton>("ResetGlobalButton");
			myResetZeroButton = getChildByName<NIButton>("ResetZeroButton");

			listenEvents<DotMovedEvent>(onOnSelectedDotMoved);
		}

		/// <summary>
		/// Old listeners are removed before new ones are added; otherwise a click would also run
		/// handlers bound to dots shown earlier. The reset buttons are wired only when the global
		/// checkbox exists.
		/// </summary>
		public void ShowDot(Dot pDot)
		{
			if (myLockCheckbox!=null)
			{
				myLockCheckbox.setChecked(LevelEditor.IsDotMovingLocked(pDot));
				myLockCheckbox.removeAllListeners();
				myLockCheckbox.addListener((pBase => lockMovingListener(pBase,pDot)));	
			}

			if (myGlobalCheckbox!=null)
			{
				myGlobalCheckbox.setChecked(DotManager.Exists(pDot));
				myGlobalCheckbox.removeAllListeners();
				myGlobalCheckbox.addListener((pBase => makeGlobalListener(pBase,pDot)));
				myResetGlobalButton.removeAllListeners();
				myResetGlobalButton.addListener((pBase => RestoreDataListener(pBase,pDot)));
				myResetZeroButton.removeAllListeners();
				myResetZeroButton.addListener((pBase => ResetCoordsListener(pBase,pDot)));
			}

			myGlobalDotLabel.setTextAsIs(getLabelTextByDot(pDot));
			// The stored data text and the restore button are shown only for dots that DotManager
			// knows.
			myDotDataLabel.setTextAsIs(DotManager.Exists(pDot)?pDot.myData.String:string.Empty);
			myResetGlobalButton.setActive(DotManager.Exists(pDot));
		}

		private void lockMovingListener(NIButtonBase pBase, Dot pDot)
		{
			LevelEditor.SetDotLockedMoving(pDot,myLockCheckbox.isChecked());

			DotManager.SaveDot(pDot,false);
		}
		

		/// <summary>
		/// Checked moves the dot from the local store to the global one, and unchecked does the
		/// reverse; the local flag is set between the delete and the create. Dot types are then
		/// saved and the editor window refreshed.
		/// </summary>
		private void makeGlobalListener(NIButtonBase pBase, Dot pDot)
		{
			if (myGlobalCheckbox.isChecked())
			{		
				DotManager.DeleteLocalDot(pDot);
				pDot.myIsLocalDot = false;
				DotManager.CreateGlobalDot(pDot);
			}
			else
			{
				DotManager.DeleteDot(pDot);
				pDot.myIsLocalDot = true;
				DotManager.CreateLocalDot(pDot);
			}
			
			DebugTools.GetLevelEditor().setSendCoordinatesToDot((EntityHandle)SelectionManager.GetSingle(), pDot);
			myResetGlobalButton.setEnabled(myGlobalCheckbox.isChecked());
			
			DotManager.SaveDotTypes();
			LevelEditor.EditorWindow.Refresh();
			DebugTools.GetLevelEditor().updateSpotForDotColor(pDot);
		}

		/// <summary>
		/// Copies position and angle back from the dot DotManager holds under the same id. It does
		/// nothing without a single selection or a stored dot.
		/// </summary>
		private void RestoreDataListener(NIButtonBase pNiButtonBase, Dot pDot)
		{
			GameEntity rEntity = SelectionManager.GetSingle();
			if (rEntity!=null)
			{
				Dot rDot = DotManager.GetDotById(pDot.myId);

				if (rDot!=null)
				{
					pDot.myPosition = rDot.myPosition;
					pDot.myAngle = rDot.myAngle;
					
					
					DebugTools.GetLevelEditor().setSendCoordinatesToDot((EntityHandle)rEntity, pDot);
					DebugTools.GetLevelEditor().updateSpotForDotColor(pDot);
					DebugTools.GetLevelEditor().updateSelectedDotPosition();
				}
			}
		}

		/// <summary>
		/// Zeroes the dot's position and angle and pushes them to the selected entity.
		/// </summary>
		private void ResetCoordsListener(NIButtonBase pNiButtonBase, Dot pDot)
		{
			GameEntity rEntity = SelectionManager.GetSingle();
			if (rEntity!=null)
			{
					
				pDot.myPosition = Vector3.zero;
				pDot.myAngle = 0;

				
				DebugTools.GetLevelEditor().setSendCoordinatesToDot((EntityHandle)rEntity, pDot);
				DebugTools.GetLevelEditor().updateSpotForDotColor(pDot);
				DebugTools.GetLevelEditor().updateSelectedDotPosition();
			}
		}

		private void onOnSelectedDotMoved(DotMovedEvent pEvent)
		{
			// The label is updated only while the game is paused and the panel is active.
			if (!Game2.IsPaused() || !isActiveDeeply())
				return;
		
			myGlobalDotLabel.setTextAsIs(getLabelTextByDot(pEvent.dot));
		}

		/// <summary>
		/// Adds "(moved)" when DotManager reports the dot as modified.
		/// </summary>
		private string getLabelTextByDot(Dot pDot)
		{
			if (DotManager.IsModified(pDot))
			{
				return "Global dot (moved)";
			}

			return "Global dot";
		}
	}
}
