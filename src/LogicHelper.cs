/*
 * Static helpers for gameplay code that read and interpret persisted level progress, the
 * extra-mode flag, game resource icons and calc variables. Progress lives in Game2.Persistence
 * under keys built from the current mode name plus a level-specific suffix. The level queries scan
 * or read those keys to find the next level, count completions or pick the level to resume.
 * setExtraMode writes the extra-mode flag as a 1 or 0 gameplay variable, and isExtraMode reads it
 * back; other helpers consult it to switch between the standard and extra level ranges. The
 * remaining helpers resolve icon names with fallbacks, load a level's three-star time, clear
 * darkening from a window, apply the tutorial hint setting, and test switch or repeat variables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Application;
using ni.game.based;
using ni.game.based.ui;
using ni.game.gameresources;
using ni.utils;
using ni.utils.str;
using ni.utils.calc;
using ni.utils.math;
using ni.ui;
using ni.serialization;
using ni.manuscript;

namespace ni.game.logic {
    public static class LogicHelper {
        public static readonly Str str_3stars_level_time = Str.create("3stars.level.time");

        /// <summary>
        /// Stored as an int variable rather than a bool; isExtraMode parses it back and treats any
        /// non-zero value as on.
        /// </summary>
        public static void setExtraMode(bool mode) {
            Game2.GameplayLogic.setVariableValue(SystemStrings.str_extraModeFlag, mode ? 1 : 0);
        }

        /// <summary>
        /// Requires the collectors edition, and then either debug and cheat mode together or a
        /// completed flag for the level numbered GetLevelsNumber() in the current mode; &amp;&amp;
        /// binds tighter than ||, so cheat mode without debug mode is not enough.
        /// </summary>
        public static bool isExtraModeAvailable()
        {
            return Configuration.GetCollectorsEdition() && 
                (Configuration.GetDebugMode() && Configuration.GetCheatMode() ||
                    Game2.Persistence.readBool(Game2.GetCurrentModeName() + "_COMPLETED_LEVEL_" + Configuration.GetLevelsNumber()));
        }

        /// <summary>
        /// The stored value is turned into text and parsed as an int, so any non-zero parse result
        /// means on; a null variable value means off.
        /// </summary>
        public static bool isExtraMode()
        {
            bool extraMode = false;

            if (Game2.GameplayLogic.getVariableValue(SystemStrings.str_extraModeFlag) != null)
            {
                int modeInt;
                NIMathUtils.TryParse((Game2.GameplayLogic.getVariableValue(SystemStrings.str_extraModeFlag)).ToString(), out modeInt);
                extraMode = modeInt != 0;
            }

            return extraMode;
        }

        //extraLevel
        public static int getFirstNotPassedExtraLevel() {
            // Scans upward from 51 for the first number whose completed-extra flag is unset; if
            // every flag up to 999 is set, the loop ends and 1000 is returned.
            int levelNum = 51;

            for (; levelNum < 1000; ++levelNum)
                if (!Game2.Persistence.
                    readBool(Game2.GetCurrentModeName() + "_COMPLETED_EXTRA_LEVEL_" + levelNum)) {
                        break;
                }

            return levelNum;
        }

        //standard level
        public static int getFirstNotPassedStandardLevel()
        {
            // Returns the first number from 1 whose completed flag is unset, even when later
            // levels are set; for example, with levels 1, 2 and 4 completed it returns 3. If all
            // flags up to 999 are set, it returns 1000.
            int levelNum = 1;

            for (; levelNum < 1000; ++levelNum)
                if (!Game2.Persistence.
                    readBool(Game2.GetCurrentModeName() + "_COMPLETED_LEVEL_" + levelNum))
                {
                    break;
                }

            return levelNum;
        }

        /// <summary>
        /// Falls back to varName itself when there is no resource or its icon is null or empty, so
        /// the result is non-null whenever varName is.
        /// </summary>
        public static Str getIconName(Str varName)
        {
            Str iconName = null;
            GameResource res = Game2.GetBootManager().getGameDataModel().getResource(varName);

            if (res != null)
                iconName = res.getIcon();

            if (Str.isNullOrEmpty(iconName))
                iconName = varName;

            return iconName;
        }

        /// <summary>
        /// Prefers the resource's second icon, then defers to getIconName, so the final fallback is
        /// again varName.
        /// </summary>
        public static Str getIcon2Name(Str varName)
        {
            Str iconName = null;
            GameResource res = Game2.GetBootManager().getGameDataModel().getResource(varName);

            if (res != null)
                iconName = res.getIcon2();

            if (Str.isNullOrEmpty(iconName))
                iconName = getIconName(varName);

            return iconName;
        }

        /// <summary>
        /// Uses isLevelWasCompletedFullNumber, which switches to the extra-level keys above 50, so
        /// one scan from 1 runs through both key families. It returns the first number whose flag
        /// is unset, or 1000.
        /// </summary>
        public static int getFirstNotPassedLevel()
        {
            int levelNum;

            for (levelNum = 1;
                    levelNum < 1000 &&
                    isLevelWasCompletedFullNumber(levelNum);
                    levelNum++) ;

            return levelNum;
        }

        //used in "On complete" message
        public static int getLevelToPlay()
        {
            // In extra mode, a last-played number at or below GetLevelsNumber(), including 0,
            // leads to the first extra level. Otherwise an unfinished level or the last extra
            // level is replayed, a number past the extra range wraps to the first extra level, and
            // a completed one advances by one. For example, with 50 standard and 20 extra levels:
            // completed 62 gives 63, completed 70 gives 70, and completed 75 gives 51.
            if (isExtraMode())
            {
                int lastPlayedExtraLevelNum = Game2.Persistence.readInt(Game2.GetCurrentModeName() + "_LAST_PLAYED_EXTRA_LEVEL");
                bool wasLastPlayedExtraLevelCompleted = Game2.Persistence.readBool(Game2.GetCurrentModeName() + "_WAS_LAST_PLAYED_EXTRA_LEVEL_COMPLETED");

                if (lastPlayedExtraLevelNum > Configuration.GetLevelsNumber())
                {
                    if (!wasLastPlayedExtraLevelCompleted || lastPlayedExtraLevelNum == Configuration.GetLevelsNumber() + Configuration.GetExtraLevelsNumber())
                        return lastPlayedExtraLevelNum;
                    else if (lastPlayedExtraLevelNum > Configuration.GetLevelsNumber() + Configuration.GetExtraLevelsNumber())
                        return Configuration.GetLevelsNumber() + 1;
                    else
                        return lastPlayedExtraLevelNum + 1;
                }
                else
                {
                    return Configuration.GetLevelsNumber() + 1;
                }
            }
            else
            {
                // A last-played value of 0 or below starts at level 1. A level not completed, or
                // the last standard level, is replayed; a number above the standard range is
                // clamped to the last standard level; otherwise the next level follows, so
                // completed level 7 gives 8.
                int lastPlayedLevelNum = Game2.Persistence.readInt(Game2.GetCurrentModeName() + "_LAST_PLAYED_LEVEL");
                bool wasLastPlayedLevelCompleted = Game2.Persistence.readBool(Game2.GetCurrentModeName() + "_WAS_LAST_PLAYED_LEVEL_COMPLETED");
                if (lastPlayedLevelNum > 0)
                {
                    if (!wasLastPlayedLevelCompleted || lastPlayedLevelNum == Configuration.GetLevelsNumber())
                        return lastPlayedLevelNum;
                    if (lastPlayedLevelNum > Configuration.GetLevelsNumber())// fix bug low memory after extralevel
                        return Configuration.GetLevelsNumber();
                    return lastPlayedLevelNum + 1;
                }
                else
                    return 1;
            }
        }

        /// <summary>
        /// Checks each number in the current mode's range separately, so gaps are handled. Extra
        /// mode covers GetLevelsNumber()+1 through GetLevelsNumber()+GetExtraLevelsNumber(), both
        /// inclusive, and standard mode covers 1 through GetLevelsNumber().
        /// </summary>
        public static int getPassedLevelsCount()
        {
            int levelsCount = 0;

            if (isExtraMode())
            {
                for (int i = Configuration.GetLevelsNumber() + 1; i < Configuration.GetLevelsNumber() + Configuration.GetExtraLevelsNumber() + 1; ++i)
                {
                    if (isLevelWasCompletedFullNumber(i))
                        levelsCount++;
                }
            }
            else
            {
                for (int i = 1; i < Configuration.GetLevelsNumber() + 1; ++i)
                {
                    if (isLevelWasCompletedFullNumber(i))
                        levelsCount++;
                }
            }

            return levelsCount;
        }

        /// <summary>
        /// Numbers above 50 read the extra-level key family and the rest read the standard one;
        /// this split is fixed here and does not depend on Configuration.GetLevelsNumber().
        /// </summary>
        public static bool isLevelWasCompletedFullNumber(int levelNum)
        {
            Str modeSpecificGameID = Game2.GetCurrentModeName();

            if (levelNum > 50)
                return Game2.Persistence.readBool(modeSpecificGameID + "_COMPLETED_EXTRA_LEVEL_" + levelNum);

            return Game2.Persistence.readBool(modeSpecificGameID + "_COMPLETED_LEVEL_" + levelNum);
        }

        /// <summary>
        /// Case-insensitive comparison that also accepts either side wrapped in percent signs, so
        /// "gold" matches "%GOLD%", but a single percent sign on one side does not match. A null
        /// argument throws at ToUpper.
        /// </summary>
        public static bool isEqualNames(string str1, string str2)
        {
            string str1Upper = str1.ToUpper();
            string str2Upper = str2.ToUpper();

            return str1Upper == str2Upper ||
                        "%" + str1Upper + "%" == str2Upper ||
                        str1Upper == "%" + str2Upper + "%";
        }

        /// <summary>
        /// Extra mode, or no current level object, counts as available; otherwise the current level
        /// number must be at least availableFromLevel, so level 5 with availableFromLevel 5 gives
        /// true.
        /// </summary>
        public static bool isAvailableAtCurrentLevel(int availableFromLevel) // not work with extra levels
        {
            if (isExtraMode())
                return true;

            LevelObject level = LevelObject.getLevelObject();

            if (level == null)
                return true;

            return level.getLevelNum() >= availableFromLevel;
        }

        /// <summary>
        /// Reads the level file named with the number zero-padded to three digits, so level 7 reads
        /// Data/Levels/level007. The file's properties are loaded as variables, and
        /// 3stars.level.time is multiplied by the configured multiplier; a missing properties
        /// object or variable gives 0.
        /// </summary>
        public static int getLevel3StarsTime(int levelNum, bool isExtraLevel = false)
        {
            int time3Stars = 0;
            Str levelDataFile;

            if (isExtraLevel)
                levelDataFile = Str.create("Data/Levels/level" + levelNum.ToString("D3"));
            else
                levelDataFile = Str.create("Data/Levels/level" + levelNum.ToString("D3"));

            JsonSerializer levelData = JsonSerializer.createFromTextFile(levelDataFile, true);
            JsonSerializer properties = levelData.getObject("properties");

            if (properties != null)
            {
                VariablesList valiables = new VariablesList();
                valiables.unSerialize(properties);

                IComparable time = valiables.getVariableValue(str_3stars_level_time);

                if (time != null)
                    time3Stars = TypeConvert.asInt(time) * Configuration.GetThreeStarsLevelTimeMul();
            }

            return time3Stars;
        }

        /// <summary>
        /// Clears darkening on the window's entity and on each child that forEachChildren visits;
        /// text objects are undarkened through darkenText(false) rather than through their entity.
        /// </summary>
        public static void removeDarkenFromWindow(BaseObject window)
        {
            EntityUtils.removeDarken(window.getEntity());
            window.forEachChildren<BaseObject>(bo => {
                based.text.TextObjectTMP tmp = bo as based.text.TextObjectTMP;
                if (tmp != null)
                    tmp.darkenText(false);
                else
                    EntityUtils.removeDarken(bo.getEntity());
                return true;
            }, true);
        }

        /// <summary>
        /// The saved hint-checkbox state is read with Configuration.GetShowHints() passed as the
        /// fallback value. The result both toggles tutorial scripts and is copied into
        /// OptionsWindow.lastTutorialScriptsState.
        /// </summary>
        public static void setTutorialsPermissions(){
            bool isTutorialScriptsEnable = Game2.Persistence.readBool("CURRENT_HINT_CHECKBOX_STATE", Configuration.GetShowHints());

            ManuscriptEngine.enableScriptsForType(SystemStrings.str_tutorial, isTutorialScriptsEnable);
            OptionsWindow.lastTutorialScriptsState = isTutorialScriptsEnable;
        }

        /// <summary>
        /// Filled on the first call to getMainResourcesNames and never reset here, so resource
        /// variables added to MainLogic afterwards are not listed; every caller receives this same
        /// list instance.
        /// </summary>
        static List<Str> _mainResourcesNamesList = null;

        public static List<Str> getMainResourcesNames()
        {
            if (_mainResourcesNamesList == null)
            {
                _mainResourcesNamesList = new List<Str>();
                List<CalcVarBase> list = Game2.MainLogic.getVariables(SystemStrings.str_resource);
                for (int i = 0; i < list.Count; i++)
                {
                    _mainResourcesNamesList.Add(list[i].getName());
                }
            }
            return _mainResourcesNamesList;
        }

        /// <summary>
        /// An empty name means there is no switch, so the check passes; a named but unknown
        /// variable fails; otherwise any non-zero value passes.
        /// </summary>
        public static bool checkSwitchVar(Str switchVarName)
        {
            if (Str.isNullOrEmpty(switchVarName))
                return true;

            CalcVarBase varSwitch = Game2.MainLogic.tryGetVariable(switchVarName);
            if (varSwitch == null)
                return false;

            return TypeConvert.asInt(varSwitch.getValue()) != 0;
        }

        /// <summary>
        /// Unlike checkSwitchVar, an unknown variable passes here, so only an existing variable
        /// whose value is 0 blocks.
        /// </summary>
        public static bool checkRepeatsVar(Str repeatsVarName)
        {
            if (Str.isNullOrEmpty(repeatsVarName))
                return true;

            CalcVarBase varRepeats = Game2.MainLogic.tryGetVariable(repeatsVarName);
            if (varRepeats == null)
                return true;

            return TypeConvert.asInt(varRepeats.getValue()) != 0;
        }
    }
}
