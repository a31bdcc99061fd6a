/*
 * Runs the level map: a level button shows a star icon when its level is open and a locked,
 * disabled icon otherwise. The first level button clicked locks every button. Progress is read
 * once at creation.
 */
using ni.utils.str;
using ni.game.based;
using ni.game.logic;
using System;
using ni.game.based.ui;
using Application;

namespace ni.ui
{
    public class MapWindow : UIWindowBase
    {
        protected int myFirstNotPassedLevel;
        protected int myLevelToPlay;
        protected bool myIsPlayButtonPressed;

        protected virtual Str mapIconOpen
        {
            get
            {
                return Str.Empty;
            }
        }

        protected virtual Str mapIconLocked
        {
            get
            {
                return Str.Empty;
            }
        }

        protected virtual string mapIconName
        {
            get
            {
                return "gmapico";
            }
        }

        protected override void onCreated()
        {
            base.onCreated();
            myLevelToPlay = LogicHelper.getLevelToPlay();
            myFirstNotPassedLevel = LogicHelper.getFirstNotPassedLevel();
            LogicHelper.setTutorialsPermissions();
        }

        protected virtual void setLevelButtonState(NIButtonMesh b)
        {
            b.setBlockRepeatedClick(true);
            // The level number comes from the button name after the MapLevelButton_ prefix, so
            // MapLevelButton_12 gives 12. A name that doesn't parse gives 0, and the button is
            // left as it is.
            string s = b.name.Substring("MapLevelButton_".Length);
            var levelNum = 0;
            Int32.TryParse(s, out levelNum);
            if (levelNum > 0)
            {
                if (levelNum == myLevelToPlay)
                {
                    setStars(b, levelNum);
                }
                else if (levelNum <= myFirstNotPassedLevel || Configuration.GetDebugMode() && Configuration.GetCheatMode())
                {
                    setStars(b, levelNum);
                }
                else
                {
                    b.setMesh(mapIconLocked);
                    b.setEnabled(false);
                }
                // The first click sets myIsPlayButtonPressed and locks all buttons; any later
                // click clears the clicked button's action string.
                b.addListener((btn) =>
                {
                    if (myIsPlayButtonPressed)
                    {
                        b.BUTTON_ACTION = string.Empty;
                    }
                    else
                    {
                        myIsPlayButtonPressed = true;
                        lockAllButtons();
                    }
                });
            }
        }

        /// <summary>
        /// Reads the star count stored per mode and level and picks the icon numbered count+1, so 2
        /// stars give mapIconName plus 3, "gmapico3" by default.
        /// </summary>
        protected virtual void setStars(NIButtonBaseMesh button, int levelNum)
        {
            string key = Game2.GetCurrentModeName() + "_STARS_LEVEL_" + levelNum;
            int count = Game2.Persistence.getProfileField(key);
            button.setMesh(Str.create(mapIconName + (count + 1)));
        }

        /// <summary>
        /// Disables every NIButtonMesh child and clears its hover-enter handler.
        /// </summary>
        protected virtual void lockAllButtons()
        {
            forEachChildren<NIButtonMesh>((child) =>
            {
                var nibutton = (NIButtonMesh)child;
                nibutton.setEnabled(false);
                nibutton.clearOnHoverEnterDelegate();
                return true;
            }, true);
        }
    }
}
