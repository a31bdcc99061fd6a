/*
 * Builds the options window from its named children and binds each control to a setting. The sound
 * and music scrolls start from the game registry's values, and every drag writes back to the
 * registry and to the matching progress bar, with a click sound when the drag ends. The fullscreen
 * and cursor checkboxes apply on each toggle. The hints checkbox is only read when the window is
 * destroyed, so its effect on tutorial scripts and its persisted value are applied once, on close.
 */
using App.Events;
using Application;
using ni.core;
using ni.events;
using ni.game.based;
using ni.game.based.ui;
using ni.manuscript;
using UnityEngine;
using SystemStrings = ni.game.logic.SystemStrings;

namespace ni.ui {
		public class OptionsWindow : UIWindowBase {

			private NIProgressbarMesh mySoundBar;
			private NIProgressbarMesh myMusicBar;
			private NIButtonMesh myAuthorsButton;

			/// <summary>
			/// Hints state recorded on this window's last close; PauseWindow re-applies it to
			/// tutorial scripts when it closes.
			/// </summary>
			public static bool lastTutorialScriptsState;

			protected NICheckboxMesh myFullscreenCheckbox;
			protected NICheckboxMesh myHintsCheckbox;
			protected NICheckboxMesh myCursorCheckbox;

			protected override void onCreated()
			{
				base.onCreated();
				myAuthorsButton = this.getChildByName<NIButtonMesh>("AuthorsButton");
				NIScrollMesh soundScroll = this.getChildByName<NIScrollMesh>("SoundScroll");
				mySoundBar = soundScroll.getChildByName<NIProgressbarMesh>("scrollProgress");
				// The scroll position and the bar both start from the stored volume, so the bar
				// matches the thumb before any drag.
				soundScroll.setPercentage(Game2.GameRegistry.getSound());
				mySoundBar.setValue(Game2.GameRegistry.getSound());
				soundScroll.setChangeScrollDelegate(delegate {
					float amount = soundScroll.getPercentage();
					Game2.GameRegistry.setSound(amount);
					mySoundBar.setValue(amount);
				});
				soundScroll.setChangeCompletedScrollDelegate(delegate
				{
					Game2.GameRegistry.playSound("Menu click", false, (ulong) SoundChannels.DEFAULT);
				});

				NIScrollMesh musicScroll = this.getChildByName<NIScrollMesh>("MusicScroll");
				myMusicBar = musicScroll.getChildByName<NIProgressbarMesh>("scrollProgress");
				musicScroll.setPercentage(Game2.GameRegistry.getMusic());
				myMusicBar.setValue(Game2.GameRegistry.getMusic());
				musicScroll.setChangeScrollDelegate(delegate {
					float amount = musicScroll.getPercentage();
					Game2.GameRegistry.setMusic(amount);
					myMusicBar.setValue(amount);
				});
				musicScroll.setChangeCompletedScrollDelegate(delegate {
					Game2.GameRegistry.playSound("Menu click", false, (ulong)SoundChannels.DEFAULT);
				});

				myFullscreenCheckbox = this.getChildByName<NICheckboxMesh>("fullscreenCheckbox");
				myFullscreenCheckbox.setChecked(Screen.fullScreen);
				myFullscreenCheckbox.addListener((checkbox) => {
					Game2.Windows.setFullscreen(myFullscreenCheckbox.isChecked());
				});
				myHintsCheckbox = this.getChildByName<NICheckboxMesh>("hintsCheckbox");
				// The persisted checkbox state wins; the configuration's hint setting is only the
				// default used when nothing was saved.
				myHintsCheckbox.setChecked(Game2.Persistence.getBool("CURRENT_HINT_CHECKBOX_STATE", Configuration.GetShowHints()));
				addDestroyHandler(new HookHandler(delegate {
					LevelObject levelObject = LevelObject.getLevelObject();
					// Tutorial scripts are toggled right away only outside a numbered level (no
					// level object, or level number zero or below); inside one, the state is only
					// recorded and persisted.
					if (levelObject == null || levelObject.getLevelNum() <= 0) {
						ManuscriptEngine.enableScriptsForType(SystemStrings.str_tutorial, myHintsCheckbox.isChecked());
					}
					lastTutorialScriptsState = myHintsCheckbox.isChecked();
					Game2.Persistence.setBool("CURRENT_HINT_CHECKBOX_STATE", myHintsCheckbox.isChecked());
					Game2.Persistence.save(false);
				}));
				myCursorCheckbox = this.getChildByName<NICheckboxMesh>("cursorCheckbox");
				// The cursor checkbox may be absent from the layout, so it is bound only if found.
				if (myCursorCheckbox != null) {
					myCursorCheckbox.setChecked(Game2.Cursors.isCustomCursorPreffered());
					myCursorCheckbox.addListener((checkbox) => { Game2.Cursors.setCursorPreffered(myCursorCheckbox.isChecked()); });
				}
			}

			protected override void onSetActive(bool isActive)
			{
				base.onSetActive(isActive);
				if (isActive && myAuthorsButton != null) {
					myAuthorsButton.setEnabled(true);
				}
			}

			protected override void onChangeScreenSize(ScreenResolutionAppliedEvent evt)
			{
				// Re-syncs with the actual fullscreen state after each applied resolution change.
				if (myFullscreenCheckbox != null) {
					myFullscreenCheckbox.setChecked(Screen.fullScreen);
				}
			}
		}
}
