/*
 * Keeps the game window matched to the selected display. CheckDisplayChange is polled; when the
 * display size or the fullscreen flag changes, it fires an event whose handler calls
 * ApplyDisplayMode. ApplyDisplayMode picks the monitor stored in PlayerPrefs and computes a target
 * size. If the screen already has that size, it adjusts the camera at once; otherwise it applies
 * the resolution after a countdown through the update loop. Applying fires
 * ScreenResolutionAppliedEvent, whose handler adjusts the camera.
 */
using UnityEngine;

namespace Game {

    public class ScreenManager {

        /// <summary>
        /// These start at zero and false, so the first CheckDisplayChange always reports a size
        /// change, and also reports a fullscreen change if the game starts fullscreen.
        /// </summary>
        private int lastWidth;
        private int lastHeight;
        private bool lastFullScreen;

        public ScreenManager() {
            Application.Game2.Events.registerListener<App.Events.ScreenResolutionAppliedEvent>(OnResolutionApplied);
            Application.Game2.Events.registerListener<App.Events.DisplaySizeChangedEvent>(OnDisplaySizeChanged);
            Application.Game2.Events.registerListener<App.Events.FullScreenChangedEvent>(OnFullScreenChanged);
        }

        /// <summary>
        /// Each call with framesLeft above zero schedules itself again through UpdateLoop with one
        /// less, so a call with 5 sets the resolution only after five rescheduled steps.
        /// </summary>
        private void SetScreenSize(int framesLeft, bool fullScreen, int width, int height) {
            if (framesLeft == 0) {
                Screen.SetResolution(width, height, fullScreen);
                Application.Game2.Events.fireEvent<App.Events.ScreenResolutionAppliedEvent>(new App.Events.ScreenResolutionAppliedEvent());
            } else {
                Application.Game2.UpdateLoop.Schedule(0, () => { SetScreenSize(framesLeft - 1, fullScreen, width, height); }, "_setScreenSize", false, 0);
            }
        }

        public void CheckDisplayChange() {
            int width = activeDisplay.systemWidth;
            int height = activeDisplay.systemHeight;
            // Compares the display's system size, not the window size, so resizing the window
            // alone does not fire the event.
            if (width != lastWidth || height != lastHeight) {
                Application.Game2.Events.fireEvent<App.Events.DisplaySizeChangedEvent>(new App.Events.DisplaySizeChangedEvent());
                lastWidth = width;
                lastHeight = height;
            }
            bool fullScreen = Screen.fullScreen;
            if (fullScreen != lastFullScreen) {
                Application.Game2.Events.fireEvent<App.Events.FullScreenChangedEvent>(new App.Events.FullScreenChangedEvent());
                lastFullScreen = fullScreen;
            }
        }

        public static Display GetActiveDisplay() {
            return activeDisplay;
        }
        
        /// <summary>
        /// Replaced by ApplyDisplayMode; CheckDisplayChange compares against whichever display was
        /// last chosen.
        /// </summary>
        private static Display activeDisplay = Display.main;

        public void updateScreenMode(bool fullScreen, bool notify) { ApplyDisplayMode(fullScreen, notify); }

        public void SetFullscreen(bool fullScreen, bool notify) { ApplyDisplayMode(fullScreen, notify); }

        public void ApplyDisplayMode(bool fullScreen, bool notify = false) {
            // An out-of-range stored monitor index falls back to display 0.
            int monitor = PlayerPrefs.GetInt("UnitySelectMonitor");
            if (monitor < 0 || monitor >= Display.displays.Length) {
                monitor = 0;
            }
            
            activeDisplay = Display.displays[monitor];
            // Windowed mode uses the display size divided by 1.1 and truncated, so 1920x1080
            // becomes 1745x981.
            int width = fullScreen ? activeDisplay.systemWidth : (int)(activeDisplay.systemWidth / 1.1f);
            int height = fullScreen ? activeDisplay.systemHeight : (int)(activeDisplay.systemHeight / 1.1f);
            // When size and mode already match, no resolution call is made, and the applied event
            // fires only if notify is set.
            if (Screen.height == height && Screen.width == width && Screen.fullScreen == fullScreen) {
                AdjustCamera();
                if (notify) {
                    Application.Game2.Events.fireEvent<App.Events.ScreenResolutionAppliedEvent>(new App.Events.ScreenResolutionAppliedEvent());
                }
            } else {
                // Without a boot manager a needed change is skipped entirely.
                if (Application.Game2.GetBootManager() != null) {
                    SetScreenSize(5, fullScreen, width, height);
                }
            }
        }

        public void AdjustCamera() {
            if (Application.Configuration.GetAdjustCamera() && !Application.Game2.IsPaused()) {
                ni.camera.CameraUtils.adjustBetween_21x9_And_4x3(Application.Game2.GameCamera(), 5.4f);
            }
        }

        private void OnResolutionApplied(App.Events.ScreenResolutionAppliedEvent e) {
            AdjustCamera();
        }

        private void OnDisplaySizeChanged(App.Events.DisplaySizeChangedEvent e) {
            ApplyDisplayMode(Screen.fullScreen);
        }

        private void OnFullScreenChanged(App.Events.FullScreenChangedEvent e) {
            ApplyDisplayMode(Screen.fullScreen);
        }

    }
}
