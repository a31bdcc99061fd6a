/*
 * Shows one briefing frame at a time: a background, an optional character on each side, and a
 * single text box that moves to one of two x positions depending on which side is speaking. Each
 * frame passed to initialize replaces only what it names. After the first frame, the box slides to
 * its new place with a tween that is destroyed before any new one starts. The skip button is
 * pinned relative to the camera's right and bottom edges, both on creation and after each screen
 * resolution change.
 */
using ni.game.based;
using ni.game.based.text;
using ni.game.briefings;
using ni.ui;
using ni.utils.math;
using ni.camera;
using UnityEngine;
using Str = ni.utils.str.Str;
using Application;
using App.Events;

namespace taltedex.ui
{
    public class TaltedexDialogWindow : BaseDialogWindow
    {
        private MeshAnimatorObject myBackScreen;
        private MeshAnimatorObject myLeftCharacter;
        private MeshAnimatorObject myRightCharacter;
        private TextObjectTMP myDialogText;
        private Multiline myTextBox;

        private ITween myTextBoxTween;

        /// <summary>
        /// Left-side text puts the box at rightBoxX and right-side text at leftBoxX.
        /// </summary>
        private const float rightBoxX = -6.13f;
        private const float leftBoxX = -4.25f;

        protected override void onCreated()
        {
            base.onCreated();
            // Assumes the prefab has a "FogSprite" child and hides it for this window.
            getChildByName<BaseObject>("FogSprite").setActive(false);

            myBackScreen = getChildByName<MeshAnimatorObject>("BackScreen");
            if (myBackScreen != null)
            {
                // Background is explicitly undarkened and its shader refreshed so it renders at
                // full brightness.
                myBackScreen.myMeshAnimator.rendererHolder.setDarken(false, false);
                myBackScreen.myMeshAnimator.rendererHolder.updateShader();
            }

            myLeftCharacter = getChildByName<MeshAnimatorObject>("Character0");
            myRightCharacter = getChildByName<MeshAnimatorObject>("Character1");

            myDialogText = getChildByName<TextObjectTMP>("DialogText");
            myTextBox = getChildByName<Multiline>("TextBox");

            setSkipButtonPosition();
        }

        public override void initialize(DialogFrame frame)
        {
            // An empty background resource keeps the previous frame's background.
            if (!Str.isNullOrEmpty(frame.myBackgroundRes))
            {
                setBackRes(frame.myBackgroundRes);
            }
            if (!Str.isNullOrEmpty(frame.myLeftRes))
            {
                setLeftCharacterActive(true);
                setLeftCharacterRes(frame.myLeftRes);
            }
            else
            {
                setLeftCharacterActive(false);
            }
            if (!Str.isNullOrEmpty(frame.myRightRes))
            {
                setRightCharacterActive(true);
                setRightCharacterRes(frame.myRightRes);
            }
            else
            {
                setRightCharacterActive(false);
            }
            // Left text wins when both sides have text. With neither, the box is hidden.
            if (!string.IsNullOrEmpty(frame.myLeftText))
            {
                // Frame 0 snaps the box into place, and later frames slide it.
                var willUseTween = currentDialog.getCurrentFrame() > 0; // используем твины только для тех окон диалогов, для которых необходимо ==> те, которые не первые
                setLeftCharacterText(frame.myLeftText, willUseTween);
            }
            else if (!string.IsNullOrEmpty(frame.myRightText))
            {
                var willUseTween = currentDialog.getCurrentFrame() > 0; // используем твины только для тех окон диалогов, для которых необходимо ==> те, которые не первые
                setRightCharacterText(frame.myRightText, willUseTween);
            }
            else
            {
                setTextBoxActive(false);
            }
        }

        private void destroyTextBoxTween()
        {
            if (myTextBoxTween != null)
            {
                myTextBoxTween.destroy(false);
            }
        }

        public override void destroyTweens()
        {
            destroyTextBoxTween();
        }

        public override bool isAnyTweenWorking()
        {
            return TweenManager.B(myTextBoxTween);
        }

        public void setBackRes(Str resName)
        {
            myBackScreen.setMesh(resName);
        }

        public void setLeftCharacterRes(Str resName)
        {
            myLeftCharacter.setMesh(resName);
        }

        public void setRightCharacterRes(Str resName)
        {
            myRightCharacter.setMesh(resName);
        }

        public void setLeftCharacterActive(bool isActive)
        {
            myLeftCharacter.setActive(isActive);
        }

        public void setRightCharacterActive(bool isActive)
        {
            myRightCharacter.setActive(isActive);
        }

        /// <summary>
        /// Game2.Platform.A(text) is used as a format string with Game2.Persistence.a() as its only
        /// argument. The box then moves over 0.4 s, or instantly when no tween is wanted.
        /// </summary>
        public void setLeftCharacterText(string text, bool useTween)
        {
            myDialogText.setTextAsIs(string.Format(Game2.Platform.A(text), Game2.Persistence.a()));

            // The previous tween is destroyed first so only the newest one drives the box
            // position.
            destroyTextBoxTween();
            if (useTween)
            {
                myTextBoxTween = Tweens.A(myTextBox.transform, new Vector3(rightBoxX, myTextBox.transform.position.y, myTextBox.transform.position.z), false, 0.4f);
                myTextBoxTween.Restart();
                TweenManager.A(myTextBoxTween);
            }
            else
            {
                myTextBox.transform.position = TransformUtils.A(myTextBox.transform.position, rightBoxX);
            }
            setTextBoxActive(true);
        }

        /// <summary>
        /// Mirror of setLeftCharacterText, using leftBoxX.
        /// </summary>
        public void setRightCharacterText(string text, bool useTween)
        {
            myDialogText.setTextAsIs(string.Format(Game2.Platform.A(text), Game2.Persistence.a()));

            destroyTextBoxTween();
            if (useTween)
            {
                myTextBoxTween = Tweens.A(myTextBox.transform, new Vector3(leftBoxX, myTextBox.transform.position.y, myTextBox.transform.position.z), false, 0.4f);
                myTextBoxTween.Restart();
                TweenManager.A(myTextBoxTween);
            }
            else
            {
                myTextBox.transform.position = TransformUtils.A(myTextBox.transform.position, leftBoxX);
            }
            setTextBoxActive(true);
        }

        public void setTextBoxActive(bool isActive)
        {
            myTextBox.setActive(isActive);
        }

        protected override void onChangeScreenSize(ScreenResolutionAppliedEvent evt)
        {
            base.onChangeScreenSize(evt);

            setSkipButtonPosition();
        }

        /// <summary>
        /// Places the skip button 1.3 left of the camera's max x and 1.02 above its min y, keeping
        /// its z, with both values truncated to two decimals. The same position is passed to
        /// TransformDataComponent.A.
        /// </summary>
        private void setSkipButtonPosition()
        {
            if (mySkipButton != null)
            {
                var localPosition = mySkipButton.transform.localPosition;
                var newPosition = new Vector3(NIMathUtils.truncate2digits(CameraUtils.getMaxX() - 1.3f), NIMathUtils.truncate2digits(CameraUtils.getMinY() + 1.02f), localPosition.z);
                mySkipButton.transform.localPosition = newPosition;
                mySkipButton.TransformDataComponent.A(newPosition);
            }
        }
    }
}
