/*
 * Tutorial window whose frame is sized from its text. resizeBox stretches the middle part of the
 * frame mesh to fit the content, then centres the tutorial text and places the hide-tutorials
 * checkbox and mouse icon below it. Positions come from getWindowSize after applyModifications, so
 * the order of steps matters.
 */
using ni.game.based;
using ni.game.tutorial;
using ni.ui;
using UnityEngine;

namespace taltedex.ui {
    /**
     * Класс окна для туториалов Гермеса.
     */
    public class TaltedexTutorialWindow : BaseTutorialWindow {
        private const float LineSpace = 0.2f;

    	/**
    	 * Устанавливает размер рамки окна, исходя из размеров текста.
    	 */
    	protected override void resizeBox() {
    		if (myTooltipMainWindowAsMeshAnimator != null && myTutorialText != null) {
                // Ширина, занимаемая содержимым окна
    			float containerWidth = Mathf.Max(myTutorialText.getTextWidth(), myHideTutorialsText.getTextWidth() + myClickToContinueText.getTextWidth() + 0.4f) +
                    myHideTutorialsCheckbox.myMeshAnimator.calculateMaxAABB().size.x + myMouseIcon.myMeshAnimator.calculateMaxAABB().size.x;
                // Размер рамки в зависимости от текста
                myTooltipMainWindowAsMeshAnimator.setPartWidth(2, containerWidth - myTooltipMainWindowAsMeshAnimator.getPartWidth(1));
                // The frame grows only for text taller than 0.9: a height of 1.5 gives 0.6, and
                // 0.5 gives 0.
                myTooltipMainWindowAsMeshAnimator.setPartHeight(2, Mathf.Max(myTutorialText.getTextHeight() - 0.9f, 0));
    			myTooltipMainWindowAsMeshAnimator.applyModifications();

                // Read after applyModifications so it reflects the resized frame.
                Vector2 windowSize = getWindowSize(); // Размер окна
                myTutorialText.transform.localPosition = new Vector3(windowSize.x / 2f, -windowSize.y / 2f + LineSpace, myOriginalTutorialTextPosition.z);

                if (myHideTutorialsCheckbox != null) {
                    // Установка позиции чекбокса
                    myHideTutorialsCheckbox.transform.localPosition = new Vector3(
                        (windowSize.x - containerWidth) / 2f - myHideTutorialsCheckbox.myMeshAnimator.calculateMaxAABB().size.x / 2f,
                        myTutorialText.transform.localPosition.y - myTutorialText.getTextHeight() / 2f - 0.4f,
                        myHideTutorialsCheckbox.transform.localPosition.z);
                }

                if (myMouseIcon != null) {
                    // Установка позиции иконки мыши
                    myMouseIcon.transform.localPosition = new Vector3(
                        windowSize.x - myHideTutorialsCheckbox.transform.localPosition.x,
                        myHideTutorialsCheckbox.transform.localPosition.y,
                        myMouseIcon.transform.localPosition.z);
                }
    		}
    	}
    }
}
