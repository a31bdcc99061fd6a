/*
 * Turns the button base into a toggle with eight sprites. The button state's integer value selects
 * one of the first four, and being checked adds 4 to select from the second four. Each state
 * change and each setChecked call rebuilds that index and applies the sprite, logging an error
 * when the slot is empty. A click flips the checked flag inside onBeforeClick, before the
 * listeners run. Sprites load from a base path with the suffixes _0 to _7, and a separate error is
 * logged for each missing file.
 */
using System;
using Application;
using App.Events;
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
    public class NICheckbox : NIButtonBase
    {
        /// <summary>
        /// serialize does not write this flag.
        /// </summary>
        bool myChecked;

        [SerializeField] Sprite[] mySprites = new Sprite[8];
        string mySpritesPath = string.Empty;

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("spritesPath", mySpritesPath);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            mySpritesPath = serializer.getString("spritesPath", "");
            
            base._unSerializeImpl(serializer, false);
            // Reads again the flag that the base has already set from the same key.
            myBlockRepeatedClick = serializer.getBool("myBlockRepeatedClick", false);

            if(callOnCreate) onCreated();

            // setSprites resets the state to up and shows sprite 0 after onCreated has run.
            setSprites(mySpritesPath);
        }

        /// <summary>
        /// Example: a state whose value is 2 with the box checked gives index 6.
        /// </summary>
        protected int _getCurrentState()
        {
            int state = (int)getCurrentState();
            if(myChecked) state += 4;
            return state;
        }
        
        protected override void onBeforeClick()
        {
            // The flag is toggled before the listeners run, so isChecked inside a listener returns
            // the new value.
            setChecked(!myChecked);
            
            if(!Str.isNullOrEmpty(myClickSound))
            {
                Game2.GameRegistry.playSound(myClickSound, false, 0, false);
            }
            else
            {
                Game2.GameRegistry.playSound(Configuration.GetDefaultCheckboxClickSound().String, false, 0, false);
            }
        }
        
        protected override void onSetState(NIButtonStates previousState, NIButtonStates currentState)
        {
            updateSprite();
        }

        void updateSprite()
        {
            int state = _getCurrentState();
            // A missing sprite is reported with its full path and index, but setSprite is still
            // called with the empty slot.
            if( mySprites[state] == null )
            {
                Game2.GetErrorLog(LogCategories.Error)?.print("red", "Sprite '" + mySpritesPath + "_" + state + "' for state " + state + " not found in button '" + name + "'");
            }
            setSprite(mySprites[state]);
        }

        public void setChecked(bool isChecked)
        {
            // Updates the look at once; no listeners run and no click events fire.
            myChecked = isChecked;
            updateSprite();
        }

        public bool isChecked()
        {
            return myChecked;
        }
        
        public void setSprites(string pathTo8StateImage)
        {
            mySpritesPath = pathTo8StateImage;

            myPath = Str.create(pathTo8StateImage + "_" + 0);
            for (int state = 0; state < mySprites.Length; state++)
            {
                var sprite = Game2.Profile.loadLazy<Sprite>(Str.create(pathTo8StateImage + "_" + state));
                mySprites[state] = sprite.Asset();
                // Each slot is checked right after loading, so every missing file gets its own
                // error line.
                if (sprite.Asset() == null)
                {
                    Game2.GetErrorLog(LogCategories.Error)?.print("red", "Sprite '" + pathTo8StateImage + "_" + state + "' not found in button '" + name + "'");
                }
            }

            TransformUtils.getComponent<SpriteRenderer>(this);

            // setState calls updateSprite when the state changes, and sprite 0 is then applied
            // last, whatever updateSprite chose.
            setState(NIButtonStates.up);
            setSprite(mySprites[0]);
            registerHoverCollider(getCollider(), null);
        }

        protected override void onHoverEnter()
        {
            // The base sets hover only when enabled, but the sound below plays either way.
            base.onHoverEnter();

            if(!Str.isNullOrEmpty(myHoverSound))
            {
                Game2.GameRegistry.playSound(myHoverSound, false, 0, false);
            }
            else
            {
                Game2.GameRegistry.playSound(Configuration.GetDefaultCheckboxHoverSound(), false, 0, false);
            }
        }
    }
}
