/*
 * Builds the main menu: it wires the exit, options, play, extra-map, mode-switch and mode-choice
 * buttons, and shows the logged-in user's greeting. Buttons stay disabled until a login event
 * arrives. Hover handlers on several buttons share one static tooltip popup. setupExtraMapLock
 * runs at creation and again on every gameplay mode change. It either shows a one-time unlock
 * animation for the extra map behind a fog screen or sets the extra button's enabled state
 * directly. While that animation runs, isShowingLockAnimation suppresses all tooltips. Choosing a
 * mode locks the mode buttons by removing their hover delegates, using the order in which those
 * delegates were stored.
 */
using App.Events;
using App.Trees;
using Application;
using Callbacks;
using ni.camera;
using ni.core;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.tutorial;
using ni.ui;
using ni.utils.math;
using ni.utils.str;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace taltedex.ui
{
	public class MainMenuWindow : UIWindowBase
	{
		private NIButtonMesh myExitButton;
		private NIButtonMesh myDebugMapButton;
		private TextObjectTMP myUserName;
		/// <summary>
		/// Hover-enter callbacks in registration order. The play-mode button callbacks are always
		/// added last, and lockAllPlayModeButtons relies on that ordering.
		/// </summary>
		private readonly List<Callback> myHoverEnterDelegateList = new List<Callback>();
		private readonly List<NIButtonMesh> myPlayModeButtonList = new List<NIButtonMesh>();
		private NIButtonMesh myPlayButtonExtra;
		private NIButtonMesh myOptionsButton;
		private MeshAnimatorObject myPlayButtonExtraLocker;
		private TextObjectTMP myGameplayModeText;
		private NIButtonMesh myChangeGameplayModeButton0;
		private NIButtonMesh myChangeGameplayModeButton1;
		public static readonly Str str_NewbieModeButtonName = Str.create("NewbieModeButton");
		public static readonly Str str_ExpertModeButtonName = Str.create("ExpertModeButton");
		public static readonly Str str_RelaxModeButtonName = Str.create("RelaxModeButton");
		public static readonly Str str_helloPlayerKey = Str.create("%hello_player%");
		private Job myWelcomeTextHideJob;
		/// <summary>
		/// Static, so the one popup is shared by every instance of this window and created only
		/// once.
		/// </summary>
		private static LobbyInfoPopup myGameplayModesTooltip;

		/// <summary>
		/// True from the moment the unlock fog opens until the alpha tween finishes or a mode
		/// change cancels it. While true, tooltips are not shown.
		/// </summary>
		private bool isShowingLockAnimation;

		private ITween myExtraUnlockingTween1;
		private ITween myExtraUnlockingTween2;
		private const float removeLockerTweensDuration = 3f;

		private FogScreen fogScreen;

		protected override void onCreated() {
			base.onCreated();

			// Buttons start disabled for a logged-out user; the UserLoggedInEvent handler below
			// re-enables them.
			if (!Game2.Persistence.isLoggedIn()) {
				setAllButtonsEnabled(false);
			}

			Game2.Events.fireEvent(new ActionEvent("mainMenuWindowCreated"));

			// On a mode change, any running unlock animation is stopped, along with its fog.
			// Nulling the tween makes the next unlock build a fresh one. The lock state is then
			// re-evaluated for the new mode, whose persisted flag may differ.
			listenEvents<GameplayModeChangedEvent>(delegate {
				if (myExtraUnlockingTween1 != null) {
					TweenManager.stopTween(myExtraUnlockingTween1);
					myExtraUnlockingTween1.destroy(false);
					myExtraUnlockingTween1 = null;
					if (isShowingLockAnimation) {
						isShowingLockAnimation = false;
						fogScreen.destroy();
						fogScreen = null;
					}
				}

				setupExtraMapLock();

				if (myGameplayModeText != null) {
					myGameplayModeText.setText("%" + Game2.GetCurrentModeName().String + "_mode%", "");
				}
			});
			listenEvents<UserLoggedInEvent>(delegate {
				var playerName = Game2.Persistence.getUserName();
				setUserName(playerName);
				myUserName.setActive(true);

				// These values are set on fontSharedMaterial, so they affect every text that
				// shares that TMP material, not just this label.
				myUserName.getTextMesh().fontSharedMaterial.SetFloat("_Stencil", 0);
				myUserName.getTextMesh().fontSharedMaterial.SetFloat("_StencilComp", 3);
				setAllButtonsEnabled(true);
				LogicHelper.setTutorialsPermissions();
			});

			myExitButton = getChildByName<NIButtonMesh>("ExitButton");
			myExitButton.addListener(delegate {
				var window = Game2.Windows.openWindowWithFog<ConfirmationWindowMesh>(
					Configuration.GetConfirmationWindowPath(), WindowType.System, null);

				window.setFirstText("%EXIT_GAME?%");
				window.setActionButtonText("%YES_BTN%");
				window.setCancelButtonText("%NO_BTN%");
				window.setActionDelegate(delegate {
					BaseBootManager.quit();
				});
			});

			myOptionsButton = getChildByName<NIButtonMesh>("OptionsButton");
			myOptionsButton.addListener(delegate {
				Game2.Windows.openWindowWithFog<OptionsWindow>(
					BaseBootManager.str_DataWindows_options,
					WindowType.System, Tweens.CreateForegroundTween);
			});

			myDebugMapButton = getChildByName<NIButtonMesh>("DebugMapButton");

			if (!Configuration.GetDebugMode()) {
				if (myDebugMapButton != null) {
					myDebugMapButton.setActive(false);
				}
			}

			if (myDebugMapButton != null) {
				myDebugMapButton.setActive(false);
			}

			myUserName = getChildByName<TextObjectTMP>("UserName");
			// A logged-out user gets an empty name, which hides the label instead of greeting
			// nobody.
			var username = Game2.Persistence.isLoggedIn() ? Game2.Persistence.getUserName() : string.Empty;

			if (!string.IsNullOrEmpty(username)) {
				setUserName(username);
			} else {
				myUserName.setActive(false);
			}

			myGameplayModeText = getChildByName<TextObjectTMP>("GameplayModeText");

			if (myGameplayModeText != null) {
				myGameplayModeText.setText("%" + Game2.GetCurrentModeName() + "_mode%", "");
			}

			myChangeGameplayModeButton0 = getChildByName<NIButtonMesh>("ChangeGameplayModeButton0");

			if (myChangeGameplayModeButton0 != null) {
				myChangeGameplayModeButton0.addListener(delegate {
					Str modeToSet;

					// Steps back with wrap-around. For example, with 3 modes, index 0 goes to
					// index 2 and index 2 goes to index 1.
					var gameplayModeIndex = Game2.GetCurrentModeIndex();

					if (gameplayModeIndex <= 0) {
						modeToSet = Game2.GetGameplayName(Game2.GetGameplayModeCount() - 1);
					} else {
						modeToSet = Game2.GetGameplayName(gameplayModeIndex - 1);
					}

					Game2.SetGameplayMode(modeToSet, true);

					if (myGameplayModeText != null) {
						myGameplayModeText.setText("%" + modeToSet.String + "_mode%", "");
					}
				});
			}

			myChangeGameplayModeButton1 = getChildByName<NIButtonMesh>("ChangeGameplayModeButton1");

			if (myChangeGameplayModeButton1 != null) {
				myChangeGameplayModeButton1.addListener(delegate {
					Str modeToSet;

					var gameplayModeIndex = Game2.GetCurrentModeIndex();

					// Steps forward with wrap-around. For example, with 3 modes, index 2 goes to 0
					// and index 0 goes to 1.
					if (gameplayModeIndex >= Game2.GetGameplayModeCount() - 1) {
						modeToSet = Game2.GetGameplayName(0);
					} else {
						modeToSet = Game2.GetGameplayName(gameplayModeIndex + 1);
					}

					Game2.SetGameplayMode(modeToSet, true);

					if (myGameplayModeText != null) {
						myGameplayModeText.setText("%" + modeToSet.String + "_mode%", "");
					}
				});
			}

			var playButton = getChildByName<NIButtonMesh>("PlayButton");

			if (playButton != null) {
				playButton.addListener(delegate {
					LogicHelper.setExtraMode(false);
					// Every button is disabled once play is chosen, so no further clicks are
					// accepted from this menu.
					setAllButtonsEnabled(false);
				});

				Callback tempDelegate1 = delegate {
					showGameplayModesTooltip("%play_button_desc%");
				};
				playButton.addOnHoverEnterDelegate(tempDelegate1);
				myHoverEnterDelegateList.Add(tempDelegate1);
				
				playButton.addOnHoverLeaveDelegate(delegate { myGameplayModesTooltip.hidePopup(false, -1); });
			}

			myPlayButtonExtra = getChildByName<NIButtonMesh>("PlayButtonExtra");

			if (myPlayButtonExtra != null) {
				myPlayButtonExtra.addListener(delegate {
					// The click is ignored while the extra mode is unavailable; the hover text
					// then explains the lock instead.
					if (LogicHelper.isExtraModeAvailable()) {
						LogicHelper.setExtraMode(true);
						setAllButtonsEnabled(false);
						Game2.Events.fireEvent(new ActionEvent("GOTO_EXTRA_MAP_FROM_LOBBY"));
					}
				});

				Callback tempDelegate2 = delegate {
					if (LogicHelper.isExtraModeAvailable()) {
						showGameplayModesTooltip("%play_button_extra_desc%");
					} else {
						showGameplayModesTooltip("%collector_lock_desc%");
					}
				};
				myPlayButtonExtra.addOnHoverEnterDelegate(tempDelegate2);
				myHoverEnterDelegateList.Add(tempDelegate2);
				
				myPlayButtonExtra.addOnHoverLeaveDelegate(delegate { myGameplayModesTooltip.hidePopup(false, -1); });
			}

			var gameplayModeHoverZone = getChildByName<MeshAnimatorObject>("GameplayModeHoverZone");

			if (gameplayModeHoverZone != null) {
				// The mode name is read when the hover happens, not at setup, so the text follows
				// later mode changes.
				Callback tempDelegate3 = delegate { showGameplayModesTooltip("%" + Game2.GetCurrentModeName().String + "_mode_desc%"); };
				gameplayModeHoverZone.addOnHoverEnterDelegate(tempDelegate3);
				myHoverEnterDelegateList.Add(tempDelegate3);
				
				gameplayModeHoverZone.addOnHoverLeaveDelegate(delegate { myGameplayModesTooltip.hidePopup(false, -1); });
			}

			if (Game2.Persistence.isLoggedIn()) {
				LogicHelper.setTutorialsPermissions();
			}

			// These must stay the last additions to myHoverEnterDelegateList, because
			// lockAllPlayModeButtons indexes its tail.
			initPlayModeButton(str_NewbieModeButtonName, "%newbie_mode_desc%", TaltedexStrings.str_newbie);
			initPlayModeButton(str_ExpertModeButtonName, "%expert_mode_desc%", TaltedexStrings.str_expert);
			initPlayModeButton(str_RelaxModeButtonName, "%relax_mode_desc%", TaltedexStrings.str_relax);

			// The static popup is created on the first window only; later windows reuse it and
			// just hide it.
			if (myGameplayModesTooltip == null) {
				myGameplayModesTooltip = createObject<LobbyInfoPopup>(null, true);
				myGameplayModesTooltip.initialize(BalanceValues.getTooltipShowDelay(), BalanceValues.getTooltipHideDelay(), 0.25f);
				Game2.ParkObject(myGameplayModesTooltip);
			}

			myGameplayModesTooltip.hidePopup(true, -1);
			addDestroyHandler(delegate { 
					myGameplayModesTooltip.hidePopup(true, -1);
				}, null);

			myPlayButtonExtraLocker = getChildByName<MeshAnimatorObject>("PlayButtonExtraLocker");
			setupExtraMapLock();
		}

		/// <summary>
		/// Resets the locker to fully visible at scale 1. If the extra mode is unavailable, the
		/// extra button is disabled and the locker stays. If it is available and the unlock was
		/// already shown for this mode, or debug and cheat modes are both on, the button is enabled
		/// and the locker hidden. Otherwise a fog screen and an any-click message are shown, and
		/// closing the message plays the unlock animation.
		/// </summary>
		private void setupExtraMapLock() {
			if (myPlayButtonExtraLocker != null) {
				myPlayButtonExtraLocker.setActive(true);
				myPlayButtonExtraLocker.transform.localScale = new Vector3(1f, 1f, 1f);
				myPlayButtonExtraLocker.setAlpha(1f);
				if (LogicHelper.isExtraModeAvailable()) {

					// The flag key is per mode, so the unlock animation plays once for each
					// gameplay mode.
					if (!Game2.Persistence.getBool(Game2.GetCurrentModeName() + "_EXTRA_UNLOCKING_SHOWN")) {

						// The animation is skipped only when debug and cheat modes are both on.
						if (!Configuration.GetDebugMode() || !Configuration.GetCheatMode()) {
							if(fogScreen == null) {
								fogScreen = Game2.Windows.openWindow<FogScreen>(Str.create("Data/Windows/FogScreen"), WindowType.Popup, null, false);
								var fogSprite = fogScreen.getChildByName<BaseObject>("FogSprite");
								if (fogSprite != null) {
									fogSprite.setActive(false);
								}
							} else {
								// A fog screen already open means an unlock sequence is in
								// progress, so a second one is not started.
								return;
							}
							isShowingLockAnimation = true;
							
							// Runs when the message window closes. It fades the locker's alpha
							// from 1 to 0 over 3 seconds while pulsing its scale between 1 and
							// 1.3. It also stores the shown flag so the sequence does not repeat
							// for this mode.
							Callback sharedCloseDelegate = delegate {
								if (myExtraUnlockingTween1 == null) {
									myExtraUnlockingTween1 = Tweens.CreateAlphaTween(myPlayButtonExtraLocker, false, 1f, 0f, 3f, null);
									// After the fade, the fog is removed, the locker hidden, the
									// extra button enabled with a pulse, and the scale pulse
									// stopped.
									myExtraUnlockingTween1.SetOnCompleted(delegate {
										isShowingLockAnimation = false;
										fogScreen.destroy();
										myPlayButtonExtraLocker.setActive(false);
										if (myPlayButtonExtra != null) {
											var playButtonExtraMeshAnimator = myPlayButtonExtra.myMeshAnimator;
											myPlayButtonExtra.setEnabled(true);
											var tween = Tweens.CreatePulseTween(playButtonExtraMeshAnimator, false);
											TweenManager.runTween(tween);
											// The pulse tween is torn down with the extra button,
											// but only while its mesh animator is still alive.
											myPlayButtonExtra.addDestroyHandler(delegate {
												if (playButtonExtraMeshAnimator.isAlive()) {
													tween.Start(false);
													tween.destroy(false);
												}
											}, null);
										}
										if (myExtraUnlockingTween2 != null) {
											TweenManager.stopTween(myExtraUnlockingTween2);
											myExtraUnlockingTween2.Start(false);
											myExtraUnlockingTween2.destroy(false);
											myExtraUnlockingTween2 = null;
										}
									});

									addDestroyHandler(delegate {
										if (myExtraUnlockingTween1 != null) {
											TweenManager.stopTween(myExtraUnlockingTween1);
											myExtraUnlockingTween1.destroy(false);
										}
									}, null);
								}
								// Tweens are built once and reused; Restart rewinds them before
								// each run.
								myExtraUnlockingTween1.Restart();
								TweenManager.runTween(myExtraUnlockingTween1);
								
								if (myExtraUnlockingTween2 == null) {
									myExtraUnlockingTween2 = Tweens.CreatePulseScaleTween(myPlayButtonExtraLocker.transform, 1f, 1.3f, false, removeLockerTweensDuration);
									addDestroyHandler(delegate {
										if (myExtraUnlockingTween2 != null) {
											TweenManager.stopTween(myExtraUnlockingTween2);
											myExtraUnlockingTween2.destroy(false);
											myExtraUnlockingTween2 = null;
										}
									}, null);
								}
								myExtraUnlockingTween2.Restart();
								
								TweenManager.runTween(myExtraUnlockingTween2);
								
								Game2.Persistence.setBool(Game2.GetCurrentModeName() + "_EXTRA_UNLOCKING_SHOWN", true);
								// Clears the tutorial-playing state.
								Game2.Persistence.setTutorialPlaying(false);

							};
							
							var window = Game2.Windows.openWindow<AnyClickWindow>(Str.create("Data/Windows/LikeTutorialBox"), WindowType.System, null, false);
							window.setText("%tutorial_map_0_3%");
							window.myClosedDelegate = sharedCloseDelegate;
							return;
						}
					}
					
					// This is reached when the unlock was already shown or is skipped in debug
					// plus cheat mode: the button is usable and the locker is removed without
					// animation.
					myPlayButtonExtra.setEnabled(true);
					myPlayButtonExtraLocker.setActive(false);
				} else {
					if (myPlayButtonExtra != null) {
						myPlayButtonExtra.setEnabled(false);
					}
				}
			}
		}

		/// <summary>
		/// Enables or disables every NIButtonMesh child that forEachChildren visits; returning true
		/// from the callback is passed on to that traversal.
		/// </summary>
		private void setAllButtonsEnabled(bool isEnabled) {
			forEachChildren<NIButtonMesh>(delegate (BaseObject child) {
				((NIButtonMesh)child).setEnabled(isEnabled);
				return true;
			}, true);
		}

		/// <summary>
		/// Wires one mode button. Clicking it sets that mode, then locks all mode buttons so only
		/// one mode can be picked from this window. Missing buttons are skipped and not added to
		/// either list.
		/// </summary>
		private void initPlayModeButton(Str buttonName, string buttonText, Str gameplayMode) {
			var button = getChildByName<NIButtonMesh>(buttonName.String);

			if (button != null) {
				button.addListener(delegate {
					Game2.SetGameplayMode(gameplayMode, true);
					lockAllPlayModeButtons();
				});

				Callback tempDelegate = delegate { showGameplayModesTooltip(buttonText); };
				button.addOnHoverEnterDelegate(tempDelegate);
				myHoverEnterDelegateList.Add(tempDelegate);
				
				button.addOnHoverLeaveDelegate(delegate { myGameplayModesTooltip.hidePopup(false, -1); });

				myPlayModeButtonList.Add(button);
			}
		}

		/// <summary>
		/// Does nothing during the unlock animation. Otherwise it hides the popup, sets the new
		/// text and shows it at a fixed position.
		/// </summary>
		private void showGameplayModesTooltip(string text) {
			if (isShowingLockAnimation) { return; }

			myGameplayModesTooltip.hidePopup(true, -1);
			myGameplayModesTooltip.setTexts(text);
			myGameplayModesTooltip.showPopup(new Vector3(-4.25f, 1.61f, 0f), 100);
		}

		private void lockAllPlayModeButtons() {
			// The mode-button delegates sit at the end of the list. For example, with play, extra
			// and hover-zone delegates present plus 3 mode buttons, the count is 6 and the offset
			// is 3, so button i maps to entry 3+i.
			var delegateOffset = myHoverEnterDelegateList.Count - myPlayModeButtonList.Count;
			for (var i = 0; i < myPlayModeButtonList.Count; i++) {
				myPlayModeButtonList[i].removeOnHoverEnterDelegate(myHoverEnterDelegateList[delegateOffset + i]);
				myPlayModeButtonList[i].setEnabled(false);
			}
		}

		public void setUserName(string name) {
			// The localized greeting is used as a format string; the name, preceded by a color
			// tag, fills its placeholder.
			myUserName.setTextAsIs(string.Format(Game2.Platform.getText(str_helloPlayerKey), "<color=#16CDEA>" + name));
			myUserName.getTextMesh().fontSharedMaterial.SetFloat("_Stencil", 0);
			myUserName.getTextMesh().fontSharedMaterial.SetFloat("_StencilComp", 3);
		}

		public void setUserNamePosition() {
			if (myUserName != null) {
				var localPosition = myUserName.transform.localPosition;
				// Screens of 4:3 or narrower get a smaller offset from the right edge. For
				// example, with maxX 6.67 the label's x becomes 4.51; on a wider screen it would
				// be 4.07.
				if (CameraUtils.getAspect() <= CameraUtils.ASPECT_4_BY_3) {
					myUserName.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(CameraUtils.getMaxX() - 2.16f, 2), localPosition.y, localPosition.z);;
				} else {
					myUserName.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(CameraUtils.getMaxX() - 2.6f, 2), localPosition.y, localPosition.z);;
				}
			}
		}

		protected override void setLogoPosition() {
			TaltedexUIHelper.setLogoPosition(getLogo());
		}
	}
}
