/*
 * Two TextTooltip variants, each loading its layout from its own data file. FixedSizeTextTooltip
 * wraps the text to the width of the main window's middle part and never resizes the window.
 * FixedWidthTextTooltipBottom keeps that wrapping width but sets the middle part's height to the
 * text height and moves the position offset by the change.
 */
using Application;
using ni.game.based;
using ni.game.based.text;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.tooltip
{
    public class FixedSizeTextTooltip : TextTooltip
    {
        private static readonly Str strTextTooltipFixedSizePath = Str.create("Data/Windows/TextTooltipFixedSize");

        protected override BaseObject getContent()
        {
            UIWindowBaseObject tooltip = Game2.Windows.createAsControl<UIWindowBaseObject>(strTextTooltipFixedSizePath.String);
            tooltip.loadFromFile(strTextTooltipFixedSizePath);
            return tooltip;
        }

        protected override void onSetup(BaseObject tooltipOwner)
        {
            // Sets the wrap width to part 2's width times 100 (3.5 becomes 350) before
            // base.onSetup writes the text, so the text is laid out at that width.
            getTooltipMainWindow().getChildByName<TextObjectTMP>("TooltipText").myFitToWidth = (int)(getTooltipMainWindow().myWidths[2] * 100);
            base.onSetup(tooltipOwner);
        }

        /// <summary>
        /// Empty override: base.onSetup still calls it, but the window keeps the size loaded from
        /// its layout file.
        /// </summary>
        protected override void resizeTooltip()
        {
            // don't resize
        }
    }

    public class FixedWidthTextTooltipBottom : FixedSizeTextTooltip
    {
        private static readonly Str strTextTooltipFixedSizeBottomPath = Str.create("Data/Windows/TextTooltipFixedSizeBottom");

        protected override BaseObject getContent()
        {
            UIWindowBaseObject tooltip = Game2.Windows.createAsControl<UIWindowBaseObject>(strTextTooltipFixedSizeBottomPath.String);
            tooltip.loadFromFile(strTextTooltipFixedSizeBottomPath);
            return tooltip;
        }

        protected override void resizeTooltip()
        {
            if (!string.IsNullOrEmpty(myText) && myTextObject != null)
            {
                Bounds textBounds = myTextObject.getBounds();
                // Holds the height growth, not an old size: text 1.4 high in a 1.0 part gives 0.4.
                float oldSize = textBounds.size.y - getTooltipMainWindow().getPartHeight(2);

                getTooltipMainWindow().setPartHeight(2, textBounds.size.y);
                applyModifications();
    
                // Fix vertical position
                myPositionOffset = TransformUtils.withY(myPositionOffset, myPositionOffset.y - oldSize);
            }
        }
    }
}
