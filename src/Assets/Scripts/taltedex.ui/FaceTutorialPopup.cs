/*
 * Speech-bubble popup whose background stretches to fit its text. setText sets the text and then
 * resizes the background's middle part to match. It then moves the text to the middle of the
 * background's new bounds. getSize reports the resized background, which FaceTutorialBox uses to
 * place the popup.
 */
using Application;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using UnityEngine;

namespace taltedex.ui
{
    public class FaceTutorialPopup : UIWindowBase
    {
        MeshAnimator myBack;
        TextObjectTMP myText;

        protected override void onCreated()
        {
            base.onCreated();

            myBack = getChildByName<MeshAnimator>("Back");
            myText = getChildByName<TextObjectTMP>("Text");

        }

        public void setText(string text)
        {
            myText.setText(text);

            setBackSizeAndTextPosition();
        }

        public Vector2 getSize()
        {
            return myBack.calculateMaxAABBForPartType(PartTypeEnum.normal).size;
        }

        void setBackSizeAndTextPosition()
        {            
            // The stretchable middle part is the text size minus fixed margins, floored at zero.
            // For example, text 3.0 wide gives a part width of 1.1, and text under 1.9 wide gives
            // 0.
            myBack.setPartWidth(2, clampX(myText.getWindowWidth() - 1.9f));
            myBack.setPartHeight(2, clampY(myText.getWindowHeight() - 1f));
            myBack.applyModifications();


            Bounds backAABB =  myBack.calculateMaxAABBForPartType(PartTypeEnum.normal);

            // The text position is written both to the transform and to TransformDataComponent, so
            // the stored offset matches what is shown.
            float newX = backAABB.max.x / 2;

            myText.transform.localPosition = TransformUtils.setX(myText.transform.localPosition, newX);
            myText.TransformDataComponent.localPositionOffsetX = newX;

            //these magic numbers are getter from text box pivot, it is different relative to sprites in back

            float newY = backAABB.min.y / 2 + 0.2f;


            myText.transform.localPosition = TransformUtils.setY(myText.transform.localPosition, newY);
            myText.TransformDataComponent.localPositionOffsetY = newY;
        }

        float clampY(float y)
        {
            return Mathf.Max(y, 0);
        }

        float clampX(float x)
        {
            return Mathf.Max(x, 0);
        }
    }
}
