/*
 * Pause menu shown over a level. Opening it pauses game time and announces the pause. Closing it
 * restores tutorial scripts to the state the options window last saved and announces the resume.
 * The replay and map buttons each ask for confirmation first, then clear the level's
 * ready-to-start flag before replaying or loading the last entered map. The window also closes
 * itself when a level unloads.
 */
using Application;
using ni.core;
using ni.game.based;
using ni.game.based.ui;
using SystemStrings = ni.game.logic.SystemStrings;
using ni.game.logic;
using ni.manuscript;
using ni.utils.str;
using UnityEngine;

namespace ni.ui {
	public class PauseWindow : UIWindowBase
	{
		private NIButtonMesh myContinueButton;
		private NIButtonMesh myReplayButton;
		private NIButtonMesh myMapButton;
		private NIButtonMesh myOptionsButton;
		protected override void onCreated()
		{
			base.onCreated();
			myContinueButton = this.getChildByName<NIButtonMesh>("ContinueButton");
			if (myContinueButton != null) {
				myContinueButton.addListener((evt) => { closeWindow(); });
			}
			myReplayButton = this.getChildByName<NIButtonMesh>("ReplayButton");
			myReplayButton.addListener((evt) => {
				ConfirmationWindowMesh window = Game2.Windows.openWindowWithFog<ConfirmationWindowMesh>(Configuration.GetConfirmationWindowPath(), WindowType.System);
				window.setFirstText("%RESTART_LEVEL?%");
				window.setActionButtonText("%YES_BTN%");
				window.setCancelButtonText("%NO_BTN%");
				window.setActionDelegate(delegate {
					LevelObject levelObject = LevelObject.getLevelObject();
					// The flag is cleared only when a level object exists; the replay itself runs
					// either way.
					if (levelObject != null) {
						levelObject.setReadyToStart(false);
					}
					Game2.GetBootManager().replayLevel();
				});
			});

			myMapButton = this.getChildByName<NIButtonMesh>("MapButton");
			myMapButton.addListener((evt) => {
				ConfirmationWindowMesh window = Game2.Windows.openWindowWithFog<ConfirmationWindowMesh>(Configuration.GetConfirmationWindowPath(), WindowType.System);
				window.setFirstText("%GOTO_MAP?%");
				window.setActionButtonText("%YES_BTN%");
				window.setCancelButtonText("%NO_BTN%");
				window.setActionDelegate(delegate {
					LevelObject levelObject = LevelObject.getLevelObject();
					if (levelObject != null) {
						levelObject.setReadyToStart(false);
					}
					Game2.GameRegistry.stopLevelSounds();
					Game2.Levels.loadLevelOrWindow(Game2.Persistence.getString(SystemStrings.str_lastMapEntered.String), 0);
				});
			});

			myOptionsButton = this.getChildByName<NIButtonMesh>("OptionsButton");
			myOptionsButton.addListener((evt) => {
				Game2.Windows.openWindowWithFog<OptionsWindow>(BaseBootManager.str_DataWindows_options, WindowType.System, target => Tweens.CreateShrinkTween(target));
			});
			Game2.Events.registerListener<LevelUnLoadedEvent>(delegate(LevelUnLoadedEvent evt) { closeWindow(); });
		}

		public override void showNow()
		{
			// Order matters here: the level flag, the game-time pause and the pause event all come
			// before the window is added and opened. onShow runs only as the completion callback
			// of the fog open.
			ni.game.based.LevelManager.InLevel = false;
			GameTime.SetPausedByPauseWindow(true);
			Game2.Events.fireEvent(new PauseWindowEvent(true));
			LogicHelper.removeDarkenFromWindow(this);
			Game2.Windows.addWindow(this, WindowType.System);
			Game2.Windows.openWithFog(this, delegate { onShow(); });
		}

		protected override void onHide()
		{
			base.onHide();
			// Clears only the pause-window pause set in showNow.
			GameTime.SetPausedByPauseWindow(false);
		}

		protected override void onShow()
		{
			base.onShow();
			if (myReplayButton != null) {
				LevelObject levelObject = LevelObject.getLevelObject();
				if (levelObject != null) {
					int levelNum = levelObject.getLevelNum();
					// Replay is disabled for level numbers below 1; without a level object the
					// button keeps its previous state.
					myReplayButton.setEnabled(levelNum >= 1);
				}
			}
			if (myContinueButton != null) {
				myContinueButton.setEnabled(true);
			}
		}

		private void closeWindow()
		{
			hideNow();
			// Tutorial scripts get the hint state OptionsWindow saved on its last close, which is
			// false until that window has been closed once.
			ManuscriptEngine.enableScriptsForType(SystemStrings.str_tutorial, OptionsWindow.lastTutorialScriptsState);
			// The resume event is queued as a zero-delay update-loop job instead of being fired
			// inline, so listeners receive it from the update loop after hideNow has run.
			Game2.UpdateLoop.addJob(0, delegate { Game2.Events.fireEvent(new PauseWindowEvent(false)); },
				"FirePauseWindowEventJob", false);
		}
	}
}
