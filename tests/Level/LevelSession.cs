using System;
using System.Collections.Generic;
using Application;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.utils.str;
using taltedex;
using taltedex.ui;
using Tests.Game;
using UnityEngine;

namespace Tests.Level
{
    // The way a player goes to level 1 in the booted game (tests/Game/BootedGame.cs): main menu, map, the map's Play,
    // the level's start window, the first click on the ground; and the berries he gathers there by clicking the bushes.
    internal static class LevelSession
    {
        // a point of the level's ground, off the windows and the objects (where player/play-level.txt clicks first)
        public static readonly Vector3 Ground = new Vector3(0f, 2.6f, 0f);

        /// <summary>
        /// Read on every use, because SetGameplayMode changes it; every persistence key below is
        /// prefixed with it.
        /// </summary>
        public static string Mode
        {
            get { return Game2.GetCurrentModeName().String; }
        }

        // A timed gameplay mode (newbie) and no progress on the levels for the current player: level 1 is the one to
        // play. Other tests may have changed the mode or played.
        public static void ResetProgress()
        {
            BootedGame.Ensure();
            // The mode is set first, since the keys cleared below are built from Mode.
            Game2.SetGameplayMode(Game2.GetGameplayName(0), false);
            foreach (string key in new[] { "_LAST_PLAYED_LEVEL", "_WAS_LAST_PLAYED_LEVEL_COMPLETED" })
            {
                Game2.Persistence.SetValue(Mode + key, null);
            }
            // From 1 through the regular plus the extra levels, both ends included.
            for (int level = 1; level <= Configuration.GetLevelsNumber() + Configuration.GetExtraLevelsNumber(); level++)
            {
                foreach (string key in new[] { "_COMPLETED_LEVEL_", "_STARS_LEVEL_", "_BEST_TIME_LEVEL_", "_PLAY_TIMES_LEVEL_" })
                {
                    Game2.Persistence.SetValue(Mode + key + level, null);
                }
            }
        }

        // the main menu's Play: the map
        public static TaltedexMapWindow OpenMap()
        {
            BootedGame.BackToMainMenu();
            BootedGame.Click("PlayButton");
            BootedGame.Frames(60);
            TaltedexMapWindow map = BootedGame.Find<TaltedexMapWindow>();
            // Fails here with a message, rather than on a null map further on.
            if (map == null)
            {
                throw new InvalidOperationException("the main menu's Play did not open the map");
            }
            return map;
        }

        // the map's Play: the level to play loads and shows its start window
        public static TaltedexLevel PlayFromMap()
        {
            BootedGame.Click("PlayButton");
            // 200 frames for the level to load and its start window to open.
            BootedGame.Frames(200);
            TaltedexLevel level = LevelObject.getLevelObject() as TaltedexLevel;
            if (level == null || BootedGame.Find<LevelStartWindow>() == null)
            {
                throw new InvalidOperationException("the map's Play did not load a level");
            }
            return level;
        }

        // the start window's Start, then the first click off the windows: the level plays
        public static void Start()
        {
            BootedGame.Click("StartButton");
            BootedGame.Frames(30);
            // The pointer is moved before the click, as with the bushes. Start alone leaves the
            // level paused; only this click off the windows starts it.
            BootedGame.MoveTo(Ground);
            BootedGame.Click(Ground);
            BootedGame.Frames(30);
        }

        public static TaltedexLevel StartLevelOne()
        {
            ResetProgress();
            OpenMap();
            TaltedexLevel level = PlayFromMap();
            Start();
            return level;
        }

        // the level's berry bushes from left to right
        public static List<GameEntity> Bushes()
        {
            // A copy, so sorting it leaves the descriptors' own collection in its order.
            List<GameEntity> bushes = new List<GameEntity>(Game2.Descriptors.getEntitiesWithRole(Str.create("berrybush")));
            // Sorted by x, so index 0 is the leftmost bush. The list is rebuilt on every ClickBush
            // call.
            bushes.Sort((a, b) => a.get<TransformComponent>(TransformComponent.TransformComponentTypeId).PosX
                .CompareTo(b.get<TransformComponent>(TransformComponent.TransformComponentTypeId).PosX));
            return bushes;
        }

        // a click on a berry bush, the pointer brought over it first as a hand does
        public static void ClickBush(int index)
        {
            // An index past the bushes found throws ArgumentOutOfRangeException from the list.
            Vector3 centre = BootedGame.Centre(Bushes()[index].get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator().gameObject);
            BootedGame.MoveTo(centre);
            BootedGame.Click(centre);
            // Two frames for the click to be handled before the caller checks its effect.
            BootedGame.Frames(2);
        }

        public static int Berries()
        {
            return Game2.MainLogic.getVariableValueAsInt(Str.create("berries"));
        }

        public static string Text(BaseObject window, string name)
        {
            return window.getChildByName<TextObjectTMP>(name).getTextMesh().text;
        }
    }
}
