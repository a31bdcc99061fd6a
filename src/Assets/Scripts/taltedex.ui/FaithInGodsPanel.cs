/*
 * Top-right HUD counter that shows the "faith in gods" variable and pops its icon on each change.
 * initListeners must be called for the counter to work. On level load it resets the text to 0 and
 * subscribes to the variable. On level unload it removes that subscription, using the id shared
 * between the two handlers. setPosition pins the panel near the camera's top-right corner.
 */
using Application;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.utils;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using ni.ui;
using UnityEngine;

namespace taltedex.ui
{
    public class FaithInGodsPanel : UIWindowBase
    {
        private TextObjectTMP myFaithInGodsCount;
        private MeshAnimatorObject myFaithInGodsIcon;
        private ITween myIconTween = null;

        protected override void onCreated()
        {
            base.onCreated();

            myFaithInGodsCount = getChildByName<TextObjectTMP>("FaithInGodsCount");
            myFaithInGodsIcon = getChildByName<MeshAnimatorObject>("FaithInGodsIcon");
        }

        public void initListeners()
        {
            // The subscription id is captured by both handlers, so the unload handler removes the
            // one added by the last load.
            ulong faithInGodsListenerId = 0;

            this.listenEvents<LevelLoadedEvent>(evt => {
                myFaithInGodsCount.setTextAsIs(StringUtils.formatAsInt(0));
                faithInGodsListenerId = Game2.MainLogic.getVariable(TaltedexStrings.str_faithingods).addValueListener(faithInGodsListenerHolder);
            });


            this.listenEvents<LevelUnLoadedEvent>(evt => {
                Game2.MainLogic.getVariable(TaltedexStrings.str_faithingods).removeValueListener(faithInGodsListenerId);
            });
        }


        public void setFaithInGodsValue(string value)
        {
            if (myFaithInGodsCount != null)
            {
                myFaithInGodsCount.setTextAsIs(value);
            }
        }

        public void faithInGodsListenerHolder(CalcVarBase calcVar, float oldValue, float newValue)
        {
            // Shows values from 0 to 999 only; for example, 1500 displays as 999 and -3 as 0.
            int value = Mathf.Clamp(TypeConvert.asInt(newValue), 0, 999);
            setFaithInGodsValue(StringUtils.formatInt(value));

            if (myFaithInGodsIcon != null)
            {
                // The tween and its registration with the entity are set up once, and the sound
                // plays only then, on the first change. Later changes just restart the same tween.
                if (myIconTween == null)
                {
                    Game2.GameRegistry.playSfx("respawn", false, 8, false);
                    myIconTween = Tweens.CreateScaleTween(myFaithInGodsIcon.transform, false);
                    EntityUtils.addTweenToTweenComponent(getEntity(), Str.create("IconTween"), myIconTween);
                }
                myIconTween.Restart();
                TweenManager.addTween(myIconTween);
            }
        }

        public void setPosition()
        {
            Vector3 currentPosition = transform.localPosition;

            // Offsets of 1.3 and 1.02 from the camera's maximum x and y, truncated to two decimals
            // and also stored in TransformDataComponent so the offset stays consistent.
            Vector3 newPosition = new Vector3(NIMathUtils.truncate2digits(CameraUtils.getMaxX() - 1.3f), NIMathUtils.truncate2digits(CameraUtils.getMaxY() - 1.02f), currentPosition.z);
            transform.localPosition = newPosition;
            TransformDataComponent.setLocalPosition(newPosition);
        }
    }
}
