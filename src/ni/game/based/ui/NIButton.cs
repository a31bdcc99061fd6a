/*
 * Drives a push button whose look comes from four sprites loaded from one base path with the
 * suffixes _0 to _3, one sprite per button state. Deserialization restores that path and then
 * calls setSprites, which loads the sprites, resets the state to up and registers the hover
 * collider. On each state change from the base class, the state value selects the sprite. Every
 * NIButtonMesh child moves 0.01 down on entering down and back up on leaving it. Click and hover
 * also play a sound, falling back to the configured defaults.
 */
using System;
using Application;
using App.Events;
using Callbacks;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.serialization;
using ni.ui;
using ni.utils.str;
using UnityEngine;
using Object = UnityEngine.Object;


namespace ni.game.based.ui
{
    public class NIButton : NIButtonBase
    {
        /// <summary>
        /// Indexed by the integer value of NIButtonStates; setSprites fills every slot from the
        /// base path with the index appended.
        /// </summary>
        [SerializeField] Sprite[] mySprites = new Sprite[4];
        /// <summary>
        /// Base path without the state suffix; this is the value written under spritesPath.
        /// </summary>
        string mySpritesPath = string.Empty;

        /// <summary>
        /// Records whether the mesh children are currently shifted down. A press lowers them once
        /// and a release raises them once, however many state changes happen in between.
        /// </summary>
        bool myWasDown = false;

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("spritesPath", mySpritesPath);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            // The path is read before the base runs so setSprites below can use it. The base gets
            // false so that onCreated runs at most once, from here.
            mySpritesPath = serializer.getString("spritesPath", "");
            
            base._unSerializeImpl(serializer, false);

            if(callOnCreate) onCreated();

            // Loading the sprites last resets the state to up and shows sprite 0 after onCreated
            // has run.
            setSprites(mySpritesPath);
        }

        protected override void onSetState(NIButtonStates previousState, NIButtonStates currentState)
        {
                int state = (int)currentState;

                // The enum value is used directly as the index into the four-slot array.
                setSprite(mySprites[state]);

                if(!myWasDown && currentState == NIButtonStates.down)
                {
                    myWasDown = true;
                    forEachChildren<NIButtonMesh>((child) =>
                    {
                        child.transform.position = TransformUtils.ChangeY(child.transform.position, child.transform.position.y - 0.01f);
                        return true;
                    }, true);
                }
                else if(myWasDown && currentState != NIButtonStates.down)
                {
                    // Leaving down for any other state raises the children by the same 0.01, so
                    // repeated press cycles leave them where they started.
                    myWasDown = false;
                    forEachChildren<NIButtonMesh>((child) =>
                    {
                        TransformUtils.SetPositionY(child.transform, child.transform.position.y + 0.01f);
                        return true;
                    }, true);
                }
        }

        public void setSprites(string pathTo4StateImage)
        {
            mySpritesPath = pathTo4StateImage;

            // myPath is set to the first state's sprite, the base path plus _0.
            myPath = Str.create(pathTo4StateImage + "_" + 0);
            for (int state = 0; state < mySprites.Length; state++)
            {
                // For a base path p, the loop loads p_0, p_1, p_2 and p_3 in array order.
                var sprite = Game2.Profile.loadLazy<Sprite>(Str.create(pathTo4StateImage + "_" + state));
                mySprites[state] = sprite.Asset();
            }

            TransformUtils.getComponent<SpriteRenderer>(this);

            // setState only calls onSetState when the state actually changes, so sprite 0 is also
            // applied directly below, whatever the previous state was.
            setState(NIButtonStates.up);
            setSprite(mySprites[0]);
            registerHoverCollider(getCollider(), null);
        }

        protected override void onBeforeClick()
        {
            base.onBeforeClick();
            // A click sound set on this button takes the place of the configured default.
            if(!Str.isNullOrEmpty(myClickSound))
            {
                Game2.GameRegistry.playSound(myClickSound, false, 0, false);
            }
            else
            {
                Game2.GameRegistry.playSound(Configuration.GetDefaultButtonClickSound(), false, 0, false);
            }
        }

        protected override void onHoverEnter()
        {
            // The base ignores hover on a disabled button, but the sound below still plays.
            base.onHoverEnter();
            if(!Str.isNullOrEmpty(myHoverSound))
            {
                Game2.GameRegistry.playSound(myHoverSound, false, 0, false);
            }
            else
            {
                Game2.GameRegistry.playSound(Configuration.GetDefaultButtonHoverSound(), false, 0, false);
            }
        }
    }
}
