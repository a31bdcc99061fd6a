using System;
using System.Collections.Generic;
using Application;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using taltedex;
using taltedex.ui;
using Tests.Game;
using Tests.Level;
using Tests.Play;

namespace Tests.Actions
{
    // The way a player comes to the action yard (level 4, Data/Levels/level004): levels 1 to 3 passed, the map's level 4
    // button, the start window, the first click on the ground. Its stations are found by their level names and clicked
    // as a hand does (PlaySession).
    internal static class ActionsSession
    {
        /// <summary>
        /// Throws if the entity has no mesh animator component. Every test reads cameras and
        /// sequences through this.
        /// </summary>
        public static MeshAnimator Mesh(GameEntity entity)
        {
            return entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator;
        }

        /// <summary>
        /// Level 4 opens only from the map after levels 1 to 3 count as passed. Progress is reset
        /// first so earlier tests leave no marks.
        /// </summary>
        public static TaltedexLevel StartLevelFour()
        {
            LevelSession.ResetProgress();
            for (int passed = 1; passed <= 3; passed++)
            {
                Game2.Persistence.SetValue(LevelSession.Mode + "_COMPLETED_LEVEL_" + passed, true);
            }
            Game2.Persistence.SetValue(LevelSession.Mode + "_LAST_PLAYED_LEVEL", 2);
            Game2.Persistence.SetValue(LevelSession.Mode + "_WAS_LAST_PLAYED_LEVEL_COMPLETED", true);
            LevelSession.OpenMap();
            BootedGame.Click("PlayLevelButton4");
            BootedGame.Frames(200);
            TaltedexLevel level = LevelObject.getLevelObject() as TaltedexLevel;
            // (the passed levels are no one else's: back to none)
            Game2.Persistence.SetValue(LevelSession.Mode + "_COMPLETED_LEVEL_3", null);
            // Fail here rather than let a test run against whatever level the button loaded.
            if (level == null || level.getLevelNum() != 4)
            {
                throw new InvalidOperationException("the map's level 4 button did not load level 4");
            }
            LevelSession.Start();
            // Drops the errors logged while loading, so a test's closing Assert.Empty sees only
            // its own.
            BootedGame.TakeErrors();
            return level;
        }

        /// <summary>
        /// Every entity with that role. Callers take [0] and expect at least one.
        /// </summary>
        public static List<GameEntity> Role(string role)
        {
            return Game2.Descriptors.getEntitiesWithRole(ni.utils.str.Str.create(role));
        }
    }
}
