using System;
using System.Collections.Generic;
using System.Reflection;
using Application;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.serialization;
using taltedex;
using taltedex.logic;
using taltedex.ui;
using Tests.Game;
using Tests.Level;

namespace Tests.Extra
{
    // The ways a player comes to the extra content in the booted game (tests/Game/BootedGame.cs): the collector's
    // edition switched on as the game reads it, the Olympic village from the map, the items of a slide area.
    internal static class ExtraSession
    {
        /// <summary>
        /// The saved keys are the mode, then "questbuilding1", then a suffix such as "_LEVEL".
        /// </summary>
        public static readonly ni.utils.str.Str Building = ni.utils.str.Str.create("questbuilding1");

        // The collector's edition as the game reads it: the "CollectorsEdition" key of the loaded sysConfig (shipped
        // false), Configuration.LoadSettings reading the keys again; off again when disposed.
        public static IDisposable CollectorsEdition()
        {
            // The game is booted first, so the switch writes into the configuration the game has
            // loaded.
            BootedGame.Ensure();
            SetCollectorsEdition(true);
            return new Restore();
        }

        private static void SetCollectorsEdition(bool on)
        {
            // The private static field is read by reflection: if it is renamed, GetField returns
            // null and GetValue throws a NullReferenceException.
            JsonSerializer sysConfig = (JsonSerializer)typeof(Configuration).GetField("serializer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            sysConfig.add("CollectorsEdition", on);
            // The keys are read again, so Configuration's getters see the new value.
            Configuration.LoadSettings();
        }

        /// <summary>
        /// Dispose always sets false, not the value from before, which matches the shipped false.
        /// </summary>
        private sealed class Restore : IDisposable
        {
            public void Dispose()
            {
                SetCollectorsEdition(false);
            }
        }

        // Progress up to the Olympic village: every standard level but the last passed, the last played completed.
        public static void PassLevelsBeforeTheLast()
        {
            LevelSession.ResetProgress();
            int levels = Configuration.GetLevelsNumber();
            // The bound is strictly below levels, so the last level stays unpassed.
            for (int level = 1; level < levels; level++)
            {
                Game2.Persistence.SetValue(LevelSession.Mode + "_COMPLETED_LEVEL_" + level, true);
            }
            // With 20 levels, the last played is 19, saved as completed.
            Game2.Persistence.SetValue(LevelSession.Mode + "_LAST_PLAYED_LEVEL", levels - 1);
            Game2.Persistence.SetValue(LevelSession.Mode + "_WAS_LAST_PLAYED_LEVEL_COMPLETED", true);
        }

        // The village as a new player has it: the building at level 0, no upgrade under way, that much faith.
        public static void ResetVillage(int faith)
        {
            string mode = LevelSession.Mode;
            Game2.Persistence.SetValue(mode + Building.String + "_LEVEL", null);
            Game2.Persistence.SetValue(mode + Building.String + "_REMAINING_TIME", null);
            Game2.Persistence.SetValue(mode + "_OLYMP_COMPLETED", null);
            TaltedexLogicHelper.setFaithInGodsAmount(faith);
        }

        // the map's Olympic village button: the village level and its UI
        public static OlympicVillageLevel OpenVillage()
        {
            LevelSession.OpenMap();
            BootedGame.Click("OlympicVillageButton");
            // 200 frames, about 3.3 s, give the village level time to load.
            BootedGame.Frames(200);
            // The as-cast gives null for any other level, and that becomes the clear exception
            // below.
            OlympicVillageLevel village = LevelObject.getLevelObject() as OlympicVillageLevel;
            if (village == null)
            {
                throw new InvalidOperationException("the map's Olympic village button did not load the village");
            }
            return village;
        }

        // a click on the village's building, then on the upgrade's button of its menu
        public static void Upgrade()
        {
            UnityEngine.Vector3 building = BootedGame.Centre(BootedGame.FindByName("MA: questbuilding1"));
            // The mouse rests over the building for a frame before the press, as a player's does.
            BootedGame.MoveTo(building);
            BootedGame.Click(building);
            BootedGame.Frames(30);
            Tests.Play.MenuTests.ClickMenuButton("olympupgradeico");
        }

        // the items of a slide area's grid, in order
        public static List<BaseObject> Items(BaseObject window)
        {
            List<BaseObject> items = new List<BaseObject>();
            NISlideAreaNew slider = window.getChildByName<NISlideAreaNew>("NISlideAreaNew");
            // The loop stops at the first index without a view, so items after a gap are not
            // listed.
            for (int i = 0; slider.getContentContainer().getVisibleItemView(i) != null; i++)
            {
                items.Add((BaseObject)slider.getContentContainer().getVisibleItemView(i));
            }
            return items;
        }

        /// <summary>
        /// This reads the first child of that name, which must be a TextObjectTMP.
        /// </summary>
        public static string Text(BaseObject window, string name)
        {
            return window.getChildByName<TextObjectTMP>(name).getTextMesh().text;
        }
    }
}
