/*
 * Shows a tutorial tooltip box loaded from a window layout, with text, an optional mouse icon, an
 * animated "click to continue" label and a checkbox that stores whether hints are hidden. Callers
 * set the text, target position, target distance and mouse-icon flag before setup. onSetup then
 * finds the named children, applies those settings, lets subclasses resize the box through
 * resizeBox, and places it. To place the box, the code picks the screen-corner position farthest
 * from the target, moves from the target toward it by the target distance, and clamps the box
 * inside the camera bounds. The label tween is stopped when the window is destroyed.
 */
using ni.game.based.ui;
using ni.game.based.text;
using ni.utils.str;
using UnityEngine;
using ni.camera;
using ni.utils.math;
using ni.game.based;
using ni.manuscript.expressions.functions;
using ni.animation.mesh;
using System;
using ni.events;
using ni.ui;
using ni.ui.tooltip;
using Application;
using App.Events;

namespace ni.game.tutorial
{
    public class BaseTutorialWindow : TooltipBase
    {
        /// <summary>
        /// Used both as the window's name and as the layout file it loads.
        /// </summary>
        private static readonly Str str_TutorialBoxPath = Str.create("Data/Windows/Tutorial");

        protected string myText;
        protected TextObjectTMP myTutorialText;
        protected Vector3 myOriginalTutorialTextPosition;
        //
        protected NICheckboxMesh myHideTutorialsCheckbox;
        protected TextObjectTMP myClickToContinueText;
        protected TextObjectTMP myHideTutorialsText;
        ITween myClickToContinueTextTween;

        protected MeshAnimatorObject myMouseIcon;
        protected float myTargetToBoxDistance;
        protected MeshAnimator myTooltipMainWindowAsMeshAnimator;

        private bool myIsShowMouseIcon = true;
        protected Vector2 myTargetPosition = Vector2.zero;

        protected override BaseObject getContent()
        {
            UIWindowBaseObject uiWindow = Game2.Windows.createAsControl<UIWindowBaseObject>(str_TutorialBoxPath.String);
            uiWindow.loadFromFile(str_TutorialBoxPath);
            return uiWindow;
        }

        protected override void onCreated()
        {
            base.onCreated();
            registerForUpdates();

            // The tween may still be null here if setup never started it.
            addDestroyHandler(() =>
            {
                TweenManager.Stop(myClickToContinueTextTween);
            }, null);
        }

        public void setBoxText(string text)
        {
            myText = text;
        }

        public void setTargetDistance(float distance)
        {
            myTargetToBoxDistance = distance;
        }

        public void setTargetPosition(Vector2 position)
        {
            myTargetPosition = position;
        }

        public void setShowMouseIcon(bool isVisible)
        {
            myIsShowMouseIcon = isVisible;
        }

        protected Vector2 getHideTutorialsCheckboxSize()
        {
            if (myHideTutorialsCheckbox != null)
            {
                return myHideTutorialsCheckbox.calculateMaxAABB().size;
            }
            return Vector2.zero;
        }

        protected override void onSetup(BaseObject tooltipOwner)
        {
            myTooltipMainWindowAsMeshAnimator = getChildByName<MeshAnimator>("TooltipMainWindow");
            myHideTutorialsCheckbox = getChildByName<NICheckboxMesh>("HideTutorialsCheckbox");
            if (myHideTutorialsCheckbox != null)
            {
                // The persisted key stores "show hints", while a checked box means "hide", so the
                // value is inverted in both directions. The configured default applies until the
                // key has been written.
                myHideTutorialsCheckbox.setChecked(!Game2.Persistence.GetBool("CURRENT_HINT_CHECKBOX_STATE", Configuration.GetShowHints()));
                myHideTutorialsCheckbox.addListener((NIButtonBaseMesh btn) =>
                {
                    Game2.Persistence.SetBool("CURRENT_HINT_CHECKBOX_STATE", !myHideTutorialsCheckbox.isChecked());
                    Game2.Persistence.Flush(false);
                });

                myHideTutorialsCheckbox.addOnHoverEnterDelegate(() =>
                {
                    // While the pointer is over the checkbox, WaitForClick.isWaitingAllowed is
                    // false; leaving the checkbox sets it back to true.
                    WaitForClick.isWaitingAllowed = false;
                });

                myHideTutorialsCheckbox.addOnHoverLeaveDelegate(() =>
                {
                    WaitForClick.isWaitingAllowed = true;
                });

                // The checkbox is lifted out of the fog without a brightness tween.
                // TutorialManager.addObject uses the fog window, so the fog screen must already be
                // open.
                TutorialManager.addObject(myHideTutorialsCheckbox.getEntity(), false);
            }
            myMouseIcon = getChildByName<MeshAnimatorObject>("MouseIcon");
            if (myMouseIcon != null)
            {
                myMouseIcon.setActive(myIsShowMouseIcon);
            }
            myClickToContinueText = getChildByName<TextObjectTMP>("ClickToContinueText");
            myHideTutorialsText = getChildByName<TextObjectTMP>("HideTutorialsText");
            // The layout must contain ClickToContinueText, because it is used here without a null
            // check.
            myClickToContinueText.setActive(myIsShowMouseIcon);
            if (myIsShowMouseIcon)
            {
                // The tween is created once and played again on later setups.
                if (myClickToContinueTextTween == null)
                {
                    myClickToContinueTextTween = new TweenSequence(Tweens.CreateAlphaTween(myClickToContinueText, false, 1, 0, 1), false).ContinueWith(true);
                }
                TweenManager.Play(myClickToContinueTextTween);
            }
            myTutorialText = getChildByName<TextObjectTMP>("TutorialText");
            if (myTutorialText != null)
            {
                // The position is recorded before any text is set, so subclasses can lay out
                // relative to it.
                myOriginalTutorialTextPosition = myTutorialText.transform.localPosition;
                // resizeBox only runs when there is text to show.
                if(!string.IsNullOrEmpty(myText))
                {
                    myTutorialText.setText(myText, "");
                    resizeBox();
                }
            }
            // Placement comes after resizing because it depends on the current window size.
            setBoxPosition();

            if (myTooltipMainWindowAsMeshAnimator != null)
            {
                MotionController.Move(myTooltipMainWindowAsMeshAnimator, myTooltipMainWindowAsMeshAnimator.transform.localPosition, null);
            }
        }

        public override float getWindowWidth()
        {
            if (myTooltipMainWindowAsMeshAnimator != null)
            {
                return myTooltipMainWindowAsMeshAnimator.getWindowWidth();
            }
            return base.getWindowWidth();
        }

        public override float getWindowHeight()
        {
            if (myTooltipMainWindowAsMeshAnimator != null)
            {
                return myTooltipMainWindowAsMeshAnimator.getWindowHeight();
            }
            return base.getWindowHeight();
        }

        protected virtual void resizeBox()
        {
        }

        /// <summary>
        /// Returns the window-centre position, nearest each screen corner, that lies farthest from
        /// the target. Example: camera x 0..10, y 0..6, window 2x2 gives corners (1,1), (1,5),
        /// (9,1), (9,5). For target (2,2) the squared distances are 2, 10, 50 and 58, so (9,5)
        /// wins. On ties the earlier corner is kept.
        /// </summary>
        public virtual Vector2 getOutermostPoint(Vector2 target)
        {
            Vector2 myCorrectedSize = getWindowSize() / 2;
            Vector2[] criterialPoints = {
                new Vector2(CameraUtils.getMinX() + myCorrectedSize.x, CameraUtils.getMinY() + myCorrectedSize.y),
                new Vector2(CameraUtils.getMinX() + myCorrectedSize.x, CameraUtils.getMaxY() - myCorrectedSize.y),
                new Vector2(CameraUtils.getMaxX() - myCorrectedSize.x, CameraUtils.getMinY() + myCorrectedSize.y),
                new Vector2(CameraUtils.getMaxX() - myCorrectedSize.x, CameraUtils.getMaxY() - myCorrectedSize.y)
                };
            Vector2 farthestPoint = criterialPoints[0];
            float distance = 0;
            for (int i = 0; i < criterialPoints.Length; i++)
            {
                float next = (target - criterialPoints[i]).sqrMagnitude;
                if (next > distance)
                {
                    distance = next;
                    farthestPoint = criterialPoints[i];
                }
            }
            return farthestPoint;
        }

        protected Vector2 getWindowSize()
        {
            if (myTooltipMainWindowAsMeshAnimator != null)
            {
                return myTooltipMainWindowAsMeshAnimator.calculateMaxAABB().size;
            }
            return calculateMaxAABB().size;
        }

        private void setBoxPosition()
        {
            Vector2 outermostPoint = getOutermostPoint(myTargetPosition);
            // Continuing the example with distance 3, the direction (7,3)/sqrt(58) ≈ (0.919,0.394)
            // gives (4.76,3.18). If the target equals the corner, the direction is zero and the
            // box sits on the target.
            Vector2 clampedBoxPosition = myTargetPosition + (outermostPoint - myTargetPosition).normalized * myTargetToBoxDistance;
            setBoxPosition(clampedBoxPosition.x, clampedBoxPosition.y);
        }

        /// <summary>
        /// Turns a centre point into the left and top edges, rounds them to two digits, and clamps
        /// so the whole box stays on screen. Example: size 2x2 and centre (4.76,3.18) give x 3.76,
        /// clamped to [0,8], and y 4.18, clamped to [2,6].
        /// </summary>
        public virtual void setBoxPosition(float x, float y)
        {
            Vector2 size = getWindowSize();
            x = Mathf.Clamp(NIMathUtils.roundXdigits(x - size.x / 2, 2), CameraUtils.getMinX(), CameraUtils.getMaxX() - size.x);
            y = Mathf.Clamp(NIMathUtils.roundXdigits(y + size.y / 2, 2), CameraUtils.getMinY() + size.y, CameraUtils.getMaxY());
            transform.position = new Vector3(x, y, transform.position.z);
        }
    }
}
