/*
 * A tooltip that shows one text string. getContent opens the TextTooltip window, and onSetup puts
 * myText into the TooltipText child, resizes the main window's middle part to fit, centres the
 * text and places the tooltip above and to the left of its owner. The world x is then clamped to
 * the camera view before the position is passed to MotionController. myText must be set before
 * setup; if it is empty, the text, size and text position are left as loaded.
 */
using System;
using Application;
using ni.game.based.text;
using ni.ui;
using UnityEngine;
using UnityEngine.UI;
using ni.camera;
using ni.game.based;
using ni.utils.str;

namespace ni.ui.tooltip
{
    public class TextTooltip : TooltipBase
    {
        private static readonly Str str_DataWindows_TextTooltip = Str.create("Data/Windows/TextTooltip");
        
        /// <summary>
        /// Set this before setup; an empty string skips setting the text and resizing.
        /// </summary>
        public string myText = String.Empty;
        protected BaseObject myTooltipOwner;
        protected TextObjectTMP myTextObject;

        protected override BaseObject getContent()
        {
            return Game2.Windows.openWindow<UIWindowBaseObject>(str_DataWindows_TextTooltip, WindowType.Tooltip);
        }

        protected override void onSetup(BaseObject tooltipOwner)
        {
            myTextObject = getTooltipMainWindow().getChildByName<TextObjectTMP>("TooltipText");
            myTooltipOwner = tooltipOwner;

            if (!string.IsNullOrEmpty(myText) && myTextObject != null)
            {
                myTextObject.setText(myText);
                resizeTooltip();
                // Places the text at (width/2, -height/2), which centres it when the window
                // extends right and down from its origin.
                myTextObject.transform.localPosition = new Vector3(getWindowWidth() / 2, -getWindowHeight() / 2, myTextObject.transform.localPosition.z);
            }

            // The position is set locally first, then only its world x is clamped to keep the
            // window on screen.
            transform.localPosition = getTooltipPosition();
            Vector3 pos = transform.position;
            transform.position = TransformUtils.withX(pos, clampX(pos.x));

            MotionController.moveTo(this, transform.localPosition, null);
        }

        private float clampX(float x)
        {
            // Keeps x between the view's left edge and its right edge minus the window width. With
            // the left edge at -10, the right at 10 and a width of 3, 9 becomes 7 and -12 becomes
            // -10. When the window is wider than the view, the left edge wins.
            return Mathf.Max(Mathf.Min(x, CameraUtils.getRightTopPoint().x - getWindowWidth()), CameraUtils.getLeftTopPoint().x);
        }

        protected virtual void resizeTooltip()
        {
            if (!string.IsNullOrEmpty(myText) && myTextObject != null)
            {
                Bounds bounds = myTextObject.getBounds();
                // The width gets a 20% margin over the text's width, while the height matches the
                // text exactly.
                getTooltipMainWindow().setPartWidth(2, bounds.size.x * 1.2f);
                getTooltipMainWindow().setPartHeight(2, bounds.size.y);
                applyModifications();
            }
        }

        protected override Vector3 getTooltipPosition()
        {
            if (myTooltipOwner != null)
            {
                // Puts the window's right side against the owner's left half and its bottom 0.1
                // above the owner, one unit nearer in local z. For example, a window 4 wide and an
                // owner 2 wide give x = -2 - 1 = -3, plus the offset.
                return new Vector3(
                    -getWindowWidth() / 2 - myTooltipOwner.calculateMaxAABB().size.x / 2 + myPositionOffset.x,
                    getWindowHeight() + 0.1f + myPositionOffset.y,
                    transform.localPosition.z - 1);
            }

            // Without an owner, the base position is just the offset.
            return base.getTooltipPosition();
        }
    }
}
