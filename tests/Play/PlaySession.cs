using System;
using System.Collections.Generic;
using Application;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.game.achievements;
using ni.game.based;
using ni.game.logic;
using ni.utils.calc;
using ni.utils.str;
using taltedex;
using Tests.Game;
using Tests.Level;
using UnityEngine;

namespace Tests.Play
{
    // The way a player comes to the gameplay level (level 2: a worker hut with its worker, a log pile, a workshop with a
    // menu, a stone on the path, a field, a bakery) in the booted game: level 1 passed, the map's Play, the start
    // window, the first click on the ground. The objects are found by their role, clicked as a hand does.
    internal static class PlaySession
    {
        public static readonly Str Worker = Str.create("worker");

        public static TaltedexLevel StartLevelTwo()
        {
            // These three keys make the map's Play choose level 2.
            LevelSession.ResetProgress();
            // level 1 passed: the map's Play plays the one after the last played and completed
            Game2.Persistence.SetValue(LevelSession.Mode + "_COMPLETED_LEVEL_1", true);
            Game2.Persistence.SetValue(LevelSession.Mode + "_LAST_PLAYED_LEVEL", 1);
            Game2.Persistence.SetValue(LevelSession.Mode + "_WAS_LAST_PLAYED_LEVEL_COMPLETED", true);
            LevelSession.OpenMap();
            // (off any level: no work left running adds to the counters)
            ResetAchievements();
            TaltedexLevel level = LevelSession.PlayFromMap();
            if (level.getLevelNum() != 2)
            {
                throw new InvalidOperationException("the map's Play did not load level 2");
            }
            LevelSession.Start();
            // Discards errors logged while booting and loading, so each test's final check sees
            // only its own.
            BootedGame.TakeErrors();
            return level;
        }

        // No achievement found and no counter yet for the player, as for a new one: the saved ones cleared, then what
        // the game does when he logs in (TaltedexBootManager.onChangePlayerHandler).
        public static void ResetAchievements()
        {
            BootedGame.Ensure();
            foreach (CalcVarBase variable in Game2.MainLogic.getVariables())
            {
                // Each variable's counter is stored under "achieve_userprofile.<name>".
                Game2.Persistence.SetValue("achieve_userprofile." + variable.getName().String, null);
            }
            // Achievement ids run from 1 to the count inclusive.
            for (int id = 1; id <= AchieveManager.getAchievesCount(); id++)
            {
                Game2.Persistence.SetValue("achieve_ACHIEVE_COMPLETED_" + id, null);
            }
            // The config is loaded first, so the reset works on a fresh set.
            AchieveManager.loadConfig("achieve");
            AchieveManager.reset("achieve");
        }

        // frames until the condition holds, at most that many seconds of play; whether it held
        public static bool WaitUntil(Func<bool> condition, float seconds)
        {
            // One frame per 1/60 s, for example 150 frames for 2.5 s. The condition is checked
            // once more after the last frame, so a wait of 0 still checks once.
            for (int frame = 0; frame < seconds * 60f; frame++)
            {
                if (condition())
                {
                    return true;
                }
                BootedGame.Frames(1);
            }
            return condition();
        }

        // the level object named so in the level file ("nameComponentData"), else the first made for the role of that
        // name, while it is bound to its descriptor
        public static GameEntity Entity(string name)
        {
            // TrimEnd maps "logs2" to the role "logs" by removing every trailing '2'.
            List<GameEntity> entities = Game2.Descriptors.getEntitiesWithRole(Str.create(name.TrimEnd('2')));
            foreach (GameEntity entity in entities)
            {
                if (entity.get<NameComponent>(NameComponent.TypeId).NameKey.String == name)
                {
                    return entity;
                }
            }
            // A name ending in '2' never falls back to the first entity, so "logs2" cannot return
            // the plain "logs". An unknown role gives null.
            return entities.Count > 0 && !name.EndsWith("2") ? entities[0] : null;
        }

        public static BaseObject View(GameEntity entity)
        {
            return entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId).Target;
        }

        public static Vector3 Centre(string name)
        {
            return BootedGame.Centre(View(Entity(name)).gameObject);
        }

        // the pointer brought over the object, then a click on it
        public static void Click(string name)
        {
            Vector3 centre = Centre(name);
            BootedGame.MoveTo(centre);
            BootedGame.Click(centre);
            BootedGame.Frames(2);
        }

        public static void RightClick(string name)
        {
            Vector3 centre = Centre(name);
            BootedGame.MoveTo(centre);
            // The right click is sent straight through PlayerHost: pressed for one frame, then
            // released.
            Vector2 screen = BootedGame.ScreenPoint(centre);
            PlayerHost.SetMousePosition(screen.x, screen.y);
            PlayerHost.SetMouseButton(1, true);
            BootedGame.Frames(1);
            PlayerHost.SetMouseButton(1, false);
            BootedGame.Frames(2);
        }

        public static int Var(string name)
        {
            return Game2.MainLogic.getVariableValueAsInt(Str.create(name));
        }

        public static void SetVar(string name, int value)
        {
            Game2.MainLogic.getVariable(Str.create(name)).setValue(value);
        }

        public static float Seconds(float seconds)
        {
            // Truncates to whole frames: 0.5 s gives 30 frames and 1.5 s gives 90.
            BootedGame.Frames((int)(seconds * 60f));
            return seconds;
        }

        // the level's worker (hidden while parked at the base)
        public static GameEntity TheWorker()
        {
            // Throws if the level has no worker; with more than one, the first is returned.
            return Game2.Descriptors.getEntitiesWithRole(Worker)[0];
        }
    }
}
