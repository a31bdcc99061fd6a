/*
 * Builds a debug context menu of checkboxes that change frame-rate caps, spot display, debug stats
 * and several stored debug flags, applying each change as soon as its box is clicked. The three
 * frame-rate boxes behave as a radio group: a listener acts only when its own box becomes checked,
 * then turns vSync off, sets the target rate and unchecks the other two. isActive follows the
 * menu's active state through a scheduled update-loop call, and the update handler reads it to
 * close the menu when a window is clicked while the mouse is not over the menu.
 */
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.ui.controls;
using ni.utils.debug;
using ni.utils.str;
using UnityEngine;
using Application;
using EditorEvents;
using Game;

namespace Editor.Panels
{
    public class DebugContextMenu : ContextMenuControl
    {
        private bool isActive;

        protected override void onCreated()
        {
            base.onCreated();
            // Initial checks come from the live engine settings, so a box starts checked only when
            // vSync is off and targetFrameRate matches its value; -1 is Unity's platform-default
            // rate.
            CheckboxControl maxFpsItem = addCheckboxItem("Max Fps", QualitySettings.vSyncCount == 0 && UnityEngine.Application.targetFrameRate == -1);
            CheckboxControl fps30Item = addCheckboxItem("30 Fps", QualitySettings.vSyncCount == 0 && UnityEngine.Application.targetFrameRate == 30);
            CheckboxControl fps60Item = addCheckboxItem("60 Fps", QualitySettings.vSyncCount == 0 && UnityEngine.Application.targetFrameRate == 60);
            // Only the transition to checked is handled; unchecking a rate box leaves vSync and
            // the current target rate as they were.
            maxFpsItem.addListener(delegate(ButtonBaseControl button)
            {
                if (((CheckboxControl)button).isChecked())
                {
                    // vSync is zeroed first because Unity ignores targetFrameRate while vSyncCount
                    // is nonzero.
                    QualitySettings.vSyncCount = 0;
                    UnityEngine.Application.targetFrameRate = -1;
                    // Clearing the other two keeps at most one rate box checked after a rate is
                    // chosen.
                    fps30Item.setChecked(false);
                    fps60Item.setChecked(false);
                }
            });
            fps30Item.addListener(delegate(ButtonBaseControl button)
            {
                if (((CheckboxControl)button).isChecked())
                {
                    QualitySettings.vSyncCount = 0;
                    UnityEngine.Application.targetFrameRate = 30;
                    maxFpsItem.setChecked(false);
                    fps60Item.setChecked(false);
                }
            });
            fps60Item.addListener(delegate(ButtonBaseControl button)
            {
                if (((CheckboxControl)button).isChecked())
                {
                    QualitySettings.vSyncCount = 0;
                    UnityEngine.Application.targetFrameRate = 60;
                    maxFpsItem.setChecked(false);
                    fps30Item.setChecked(false);
                }
            });
            addCheckboxItem("Show spots", SpotManager.isSpotsVisible(), delegate(ButtonBaseControl button)
            {
                SpotManager.showSpots(((CheckboxControl)button).isChecked());
            });
            addCheckboxItem("Debug stats", Game2.GetBootManager().isDebugStatsShown(), delegate(ButtonBaseControl button)
            {
                bool enabled = ((CheckboxControl)button).isChecked();
                Game2.GetBootManager().showDebugStats(enabled);
            });
            addCheckboxItem("Show tutorials", DebugConfig.getBool("AlwaysShowTutorials", false), delegate(ButtonBaseControl button)
            {
                bool enabled = ((CheckboxControl)button).isChecked();
                DebugConfig.setBool("AlwaysShowTutorials", enabled, true);
            });
            addCheckboxItem("Show Comics And Dialogs", DebugConfig.getBool("ShowComicsAndDialogs", true), delegate(ButtonBaseControl button)
            {
                bool enabled = ((CheckboxControl)button).isChecked();
                DebugConfig.setBool("ShowComicsAndDialogs", enabled, true);
            });
            // The box starts from the stored flag, falling back to the current logging state; the
            // listener both stores the flag and applies it at once through SetLoggingEnabled.
            addCheckboxItem("Enable Logs", DebugConfig.getBool("EnableLogs", Game2.IsLoggingEnabled()), delegate(ButtonBaseControl button)
            {
                bool enabled = ((CheckboxControl)button).isChecked();
                DebugConfig.setBool("EnableLogs", enabled, true);
                Game2.SetLoggingEnabled(enabled);
            });
            addCheckboxItem("Moving Indicators", DebugConfig.getBool("EnableMovingIndicators", true), delegate(ButtonBaseControl button)
            {
                bool enabled = ((CheckboxControl)button).isChecked();
                DebugConfig.setBool("EnableMovingIndicators", enabled, true);
                // If the current level object is not an EELevelObject, or there is none, only the
                // stored flag changes and no tweens are touched.
                EELevelObject levelObject = LevelObject.getLevelObject() as EELevelObject;
                if (levelObject != null)
                {
                    // Every entity on every layer is visited; only entities with a TweenManager
                    // behaviour that holds a tween named SystemStrings.str_indicator are started
                    // or stopped, and all others are skipped.
                    for (int layer = 0; layer < Configuration.GetLayersNumber(); layer++)
                    {
                        System.Collections.Generic.List<GameEntity> entities = levelObject.getEntities(layer);
                        for (int index = entities.Count - 1; index >= 0; index--)
                        {
                            Behaviours.TweenManager tweens = entities[index].GetBehaviour<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
                            if (tweens != null)
                            {
                                ITween indicator = tweens.FindTween(SystemStrings.str_indicator);
                                if (indicator != null)
                                {
                                    if (enabled)
                                    {
                                        Application.TweenManager.StartTween(indicator);
                                    }
                                    else
                                    {
                                        Application.TweenManager.StopTween(indicator);
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        protected override void onSetActive(bool active)
        {
            base.onSetActive(active);
            // The flag changes through the update loop rather than at once, so onUpdateEvent reads
            // the new state only after the scheduled call has run.
            Game2.UpdateLoop.Schedule(0, delegate()
            {
                isActive = active;
            }, "isActive");
        }

        protected override void onUpdateEvent()
        {
            base.onUpdateEvent();
            // All three conditions must hold: the menu counts as open, the cursor is not over it,
            // and some window was clicked. The close is scheduled rather than done inside this
            // update.
            if (isActive && !isMouseHoveredDeeply() && Game2.Windows.isAnyClicked())
            {
                Game2.UpdateLoop.Schedule(0, CloseMenu, "context menu");
            }
        }

        /// <summary>
        /// Target of the scheduled close; deactivating the menu also goes through onSetActive,
        /// which sets isActive back to false.
        /// </summary>
        private void CloseMenu()
        {
            setActive(false);
        }
    }
}
