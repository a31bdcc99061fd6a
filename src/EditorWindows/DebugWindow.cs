/*
 * Sets up a debug settings window whose checkboxes take their initial state from the game and
 * DebugConfig in onCreated and apply their setting when clicked. Several settings are written back
 * through DebugConfig. The three FPS checkboxes act as a radio group over vSync and target frame
 * rate. The moving indicators option starts or stops an indicator tween on level entities. Every
 * checkbox except the FPS ones may be absent from the layout and is skipped then.
 */
using UnityEngine;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic;
using ni.utils.debug;
using EditorEvents;
using Behaviours;
using Application;
namespace EditorWindows
{
    public class DebugWindow : ni.ui.UIWindowBase
    {
        private NICheckboxMesh debugStatsCheckbox, fpsUnlimitedCheckbox, fps30Checkbox, fps60Checkbox, showSpotsCheckbox, showTutorialsCheckbox, showComicsCheckbox, enableLogsCheckbox, movingIndicatorsCheckbox;
        private NIButtonMesh updateButton;
        protected override void onCreated()
        {
            base.onCreated();
            debugStatsCheckbox = getChildByName<NICheckboxMesh>("DebugStatsCheckbox");
            if (debugStatsCheckbox != null)
            {
                debugStatsCheckbox.setChecked(Game2.GetBootManager().isDebugStatsShown());
                debugStatsCheckbox.addListener(onDebugStatsChecked);
            }
            showSpotsCheckbox = getChildByName<NICheckboxMesh>("ShowSpotsCheckbox");
            if (showSpotsCheckbox != null)
            {
                showSpotsCheckbox.setChecked(SpotManager.isSpotsVisible());
                showSpotsCheckbox.addListener(onShowSpotsChecked);
            }
            showTutorialsCheckbox = getChildByName<NICheckboxMesh>("ShowTutorialsCheckbox");
            if (showTutorialsCheckbox != null)
            {
                showTutorialsCheckbox.setChecked(DebugConfig.getBool("AlwaysShowTutorials", false));
                showTutorialsCheckbox.addListener(OnAlwaysShowTutorialsCheckedChecked);
            }
            // The FPS checkboxes are not null-checked, so the layout needs all three. Each starts
            // checked only when vSync is off and the target rate matches; with vSync on, none
            // starts checked.
            fpsUnlimitedCheckbox = getChildByName<NICheckboxMesh>("FPSCheckbox0");
            // A target frame rate of -1 is Unity's platform default rate.
            fpsUnlimitedCheckbox.setChecked(QualitySettings.vSyncCount == 0 && UnityEngine.Application.targetFrameRate == -1);
            fpsUnlimitedCheckbox.addListener(onFPSCheckboxClicked);

            fps30Checkbox = getChildByName<NICheckboxMesh>("FPSCheckbox1");
            fps30Checkbox.setChecked(QualitySettings.vSyncCount == 0 && UnityEngine.Application.targetFrameRate == 30);
            fps30Checkbox.addListener(onFPSCheckbox1Clicked);

            fps60Checkbox = getChildByName<NICheckboxMesh>("FPSCheckbox2");
            fps60Checkbox.setChecked(QualitySettings.vSyncCount == 0 && UnityEngine.Application.targetFrameRate == 60);
            fps60Checkbox.addListener(onFPSCheckbox2Clicked);

            showComicsCheckbox = getChildByName<NICheckboxMesh>("ShowComicsAndDialogsCheckbox");
            if (showComicsCheckbox != null)
            {
                showComicsCheckbox.setChecked(DebugConfig.getBool("ShowComicsAndDialogs", true));
                showComicsCheckbox.addListener(OnShowComicsAndDialogsChecked);
            }

            enableLogsCheckbox = getChildByName<NICheckboxMesh>("EnableLogsCheckbox");
            if (enableLogsCheckbox != null)
            {
                // The stored flag defaults to the current logging state and is applied right away,
                // so a saved value takes effect as soon as the window is created.
                var enableLogs = DebugConfig.getBool("EnableLogs", Game2.IsLoggingEnabled());
                enableLogsCheckbox.setChecked(enableLogs);
                Game2.SetLoggingEnabled(enableLogs);
                enableLogsCheckbox.addListener(_ =>
                {
                    enableLogs = enableLogsCheckbox.isChecked();
                    DebugConfig.setBool("EnableLogs", enableLogsCheckbox.isChecked(), true);
                    Game2.SetLoggingEnabled(enableLogs);
                });
            }

            movingIndicatorsCheckbox = getChildByName<NICheckboxMesh>("MovingIndicatorsCheckbox");
            if (movingIndicatorsCheckbox != null)
            {
                movingIndicatorsCheckbox.setChecked(DebugConfig.getBool("EnableMovingIndicators", true));
                movingIndicatorsCheckbox.addListener(onMovingIndicatorsCheckBoxClicked);
            }

            updateButton = getChildByName<NIButtonMesh>("UpdateButton");
            // The update button is hidden each time the window is created.
            if (updateButton != null)
                updateButton.setActive(false);
        }

        private void onDebugStatsChecked(NIButtonBaseMesh button)
        {
            Game2.GetBootManager().showDebugStats(debugStatsCheckbox.isChecked());
        }

        /// <summary>
        /// While the game is paused, the spots are left unchanged and the checkbox is forced back
        /// to checked.
        /// </summary>
        private void onShowSpotsChecked(NIButtonBaseMesh button)
        {
            if (!Game2.IsPaused())
                SpotManager.showSpots(showSpotsCheckbox.isChecked());
            else
                showSpotsCheckbox.setChecked(true);
        }

        private void OnAlwaysShowTutorialsCheckedChecked(NIButtonBaseMesh button)
        {
            DebugConfig.setBool("AlwaysShowTutorials", showTutorialsCheckbox.isChecked(), true);
        }

        /// <summary>
        /// Selecting a rate turns vSync off, sets the rate and clears the other two boxes. Clicking
        /// the box that is already selected re-checks it, so one rate always stays selected.
        /// </summary>
        private void onFPSCheckboxClicked(NIButtonBaseMesh button)
        {
            if (fpsUnlimitedCheckbox.isChecked())
            {
                QualitySettings.vSyncCount = 0;
                UnityEngine.Application.targetFrameRate = -1;
                fps30Checkbox.setChecked(false);
                fps60Checkbox.setChecked(false);
            }
            else
                fpsUnlimitedCheckbox.setChecked(true);
        }
        /// <summary>
        /// Same radio pattern for 30 FPS.
        /// </summary>
        private void onFPSCheckbox1Clicked(NIButtonBaseMesh button)
        {

            if (fps30Checkbox.isChecked())
            {
                QualitySettings.vSyncCount = 0;
                UnityEngine.Application.targetFrameRate = 30;
                fpsUnlimitedCheckbox.setChecked(false);
                fps60Checkbox.setChecked(false);
            }
            else
                fps30Checkbox.setChecked(true);

        }
        /// <summary>
        /// Same radio pattern for 60 FPS.
        /// </summary>
        private void onFPSCheckbox2Clicked(NIButtonBaseMesh button)
        {
            if (fps60Checkbox.isChecked())
            {
                QualitySettings.vSyncCount = 0;
                UnityEngine.Application.targetFrameRate = 60;
                fpsUnlimitedCheckbox.setChecked(false);
                fps30Checkbox.setChecked(false);
            }
            else
                fps60Checkbox.setChecked(true);
        }

        private void OnShowComicsAndDialogsChecked(NIButtonBaseMesh button)
        {
            DebugConfig.setBool("ShowComicsAndDialogs", showComicsCheckbox.isChecked(), true);
        }

        /// <summary>
        /// Stores the setting, then, only when the level is an EELevelObject, walks every layer and
        /// starts or stops the tween named by SystemStrings.str_indicator on each entity that has a
        /// TweenManager behaviour.
        /// </summary>
        private void onMovingIndicatorsCheckBoxClicked(NIButtonBaseMesh button)
        {
            var check = movingIndicatorsCheckbox.isChecked();
            DebugConfig.setBool("EnableMovingIndicators", check, true);
            var le = LevelObject.getLevelObject() as EELevelObject;
            if (le != null)
            {
                for (int i = 0; i < Configuration.GetLayersNumber(); i++)
                {
                    var list = le.getEntities(i);
                    for (int k = list.Count - 1; k >= 0; k--)
                    {
                        var em = list[k].GetBehaviour<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
                        if (em != null)
                        {
                            var ind = em.FindTween(SystemStrings.str_indicator);
                            if (ind != null)
                            {
                                if (check)
                                    Application.TweenManager.StartTween(ind);
                                else
                                    Application.TweenManager.StopTween(ind);
                            }
                        }
                    }
                }
            }
        }
    }
}
