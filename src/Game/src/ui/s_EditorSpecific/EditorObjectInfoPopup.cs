/*
 * Shows a text popup sized to its content. SetInfoText sets the text first. When both children
 * were found, it sets part 2 of the multiline frame to the text's bounds height and applies that.
 * It then passes offsets taken from the new window height to TransformUtils.c for the text and the
 * frame.
 */
using System;
using Application;
using ni.ui;
using ni.utils.str;
using ni.game.based.text;

namespace EditorWindows
{
    public class ObjectInfoPopup : UIWindowBase
    {
        private Multiline infoMultiline;
        private TextObjectTMP infoText;

        protected override void onCreated()
        {
            base.onCreated();

            infoMultiline = getChildByName<Multiline>("InfoMultiline");
            infoText = getChildByName<TextObjectTMP>("InfoText");
        }

        public void SetInfoText(String text)
        {
            if (infoText != null)
            {
                infoText.setTextAsIs(text);

                if (infoMultiline != null)
                {
                    var bounds = infoText.getBounds();
                    infoMultiline.setPartHeight(2, bounds.size.y);
                    infoMultiline.applyModifications();
                    TransformUtils.c(infoText.transform, -infoMultiline.getWindowHeight() / 2);
                    TransformUtils.c(infoMultiline.transform, infoMultiline.getWindowHeight() + 0.32f);
                }
            }
        }
    }
}
