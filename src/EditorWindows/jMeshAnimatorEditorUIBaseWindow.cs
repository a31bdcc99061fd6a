/*
 * Provides the shared behaviour of the editor's movable windows, whose position and open state are
 * saved in LevelEditorConfig under keys that subclasses return. On creation the saved position is
 * restored, or a default near the camera's right-top corner is stored instead. The window is shown
 * only if its saved open flag is true. Dragging clamps the window to the camera's visible area and
 * saves each new position.
 */
using System.Collections.Generic;
using Application;
using Game;
using Gameplay;
using ni.events;
using ni.game.based.ui;
using ni.ui;
using UnityEngine;

namespace EditorWindows
{
    public class EditorWindowBase : UIWindowBaseObject
    {
        public NIButton closeButton;
        protected List<FoldablePanel> components = new List<FoldablePanel>();
        protected float scaleFactor;

        public virtual string GetXKey()
        {
            return string.Empty;
        }

        public virtual string GetYKey()
        {
            return string.Empty;
        }

        public virtual string GetActiveKey()
        {
            return string.Empty;
        }

        protected override void onCreated()
        {
            base.onCreated();
            RestorePosition();
            // The saved open flag defaults to false, so a window with no stored state starts
            // hidden.
            setActive(LevelEditorConfig.GetBool(GetActiveKey(), false));
            closeButton = getChildByName<NIButton>("CloseButton");

            if (closeButton != null)
            {
                closeButton.addListener(OnCloseButtonPressed);
            }
        }

        public virtual void SetComponentsEnabled(bool enabled = true)
        {
            foreach (var i in components)
            {
                i.OnVisibilityChanged(enabled);
            }
        }

        private void RestorePosition()
        {
            // The default places the window one width left of the right edge and half its height
            // below the top. Both values are written back so the keys exist from then on.
            var x = LevelEditorConfig.GetFloat(GetXKey(), ni.camera.CameraUtils.getRightTopPoint().x - getWindowSize().x);
            var y = LevelEditorConfig.GetFloat(GetYKey(), ni.camera.CameraUtils.getRightTopPoint().y - getWindowSize().y * .5f);
            transform.position = new Vector3(x, y, transform.position.z);
            LevelEditorConfig.SetFloat(GetXKey(), x, true);
            LevelEditorConfig.SetFloat(GetYKey(), y, true);
        }

        private void OnCloseButtonPressed(NIButtonBase button)
        {
            ToggleVisible();
        }

        public void ToggleVisible()
        {
            var active = LevelEditorConfig.GetBool(GetActiveKey(), false);
            LevelEditorConfig.SetBool(GetActiveKey(), !active, true);
            setActive(!active);
        }

        /// <summary>
        /// Showing obeys the saved flag, while hiding is unconditional and leaves the flag alone. A
        /// parent can therefore hide and re-show windows without reopening ones the user closed.
        /// </summary>
        public virtual void SetVisibleState(bool visible)
        {
            if (visible)
            {
                if (LevelEditorConfig.GetBool(GetActiveKey(), false))
                {
                    setActive(visible);
                }
            }
            else
            {
                setActive(visible);
            }
        }

        /// <summary>
        /// The window moves to the world point under the drag end. That point is clamped between
        /// the left and right top corners in x and between the bottom and top in y, then saved on
        /// every drag step.
        /// </summary>
        protected override void onDrag(Vector3 from, Vector3 to)
        {
            var x = Game2.GameCamera().ScreenToWorldPoint(to).x;

            if (x > ni.camera.CameraUtils.getRightTopPoint().x)
            {
                x = ni.camera.CameraUtils.getRightTopPoint().x;
            }
            else if (x < ni.camera.CameraUtils.getLeftTopPoint().x)
            {
                x = ni.camera.CameraUtils.getLeftTopPoint().x;
            }

            var y = Game2.GameCamera().ScreenToWorldPoint(to).y;

            if (y > ni.camera.CameraUtils.getRightTopPoint().y)
            {
                y = ni.camera.CameraUtils.getRightTopPoint().y;
            }
            else if (y < ni.camera.CameraUtils.getLeftBottomPoint().y)
            {
                y = ni.camera.CameraUtils.getLeftBottomPoint().y;
            }

            transform.position = new Vector3(x, y, transform.position.z);
            LevelEditorConfig.SetFloat(GetXKey(), x, true);
            LevelEditorConfig.SetFloat(GetYKey(), y, true);
        }
    }
}
