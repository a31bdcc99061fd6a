using System.Reflection;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.ai.b3;
using ni.ai.steering;
using ni.animation.mesh;
using ni.utils.str;
using Tests.Game;
using Tests.Play;
using UnityEngine;
using Xunit;

namespace Tests.Actions
{
    // The level's dog (a character the kennel makes at its door, "createObject"): the signpost's chain keeps its reader
    // in its blackboard ("writeBlackboard", "checkBlackboard") and, while the dog is not at its door ("checkNearest"),
    // sends him there over the spots ("sendCharacter"); the kennel turns him toward itself and calls him back
    // ("rotateBlackboardObjectToTargetDot", "sendAllCharacters"). Petting the dog swaps his brain ("insertBrain"), keeps
    // his dots' places ("saveDotPositionsToBlackBoard"), turns him to the well ("rotateToTarget") and plays his idle;
    // the vane and the rooster turn to what they watch ("limitedRotateToTarget", "birdOrientation").
    public class CharacterTests
    {
        /// <summary>
        /// The first dog entity, the one the kennel made at its door.
        /// </summary>
        private static GameEntity dog()
        {
            return ActionsSession.Role("dog")[0];
        }

        private static Vector3 at(GameEntity entity)
        {
            return entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition();
        }

        private static float heading(GameEntity entity)
        {
            return entity.get<SteeringHeading>(SteeringHeading.SteeringHeadingTypeId).GetHeading();
        }

        /// <summary>
        /// The orientation from the entity to the named dot of the first entity with that role. It
        /// is compared with the steering heading to 3 decimals.
        /// </summary>
        private static float headingTo(GameEntity from, string role, string dot)
        {
            Vector3 target = DotManager.GetDotPosition(ActionsSession.Role(role)[0], Str.create(dot));
            return SteeringVelocityUtils.vectorToOrientation(target - at(from));
        }

        [Fact]
        public void TheSignpostSendsTheDogToItsDoorAndCountsHisVisitOnceHeStandsThere()
        {
            ActionsSession.StartLevelFour();
            GameEntity theDog = dog();
            Vector3 signpostDoor = DotManager.GetDotPosition(PlaySession.Entity("signpost"), Str.create("door"));
            Vector3 kennelDoor = DotManager.GetDotPosition(PlaySession.Entity("kennel"), Str.create("door"));
            // Compared in x and y only, so the dots' z plays no part. The dog starts at the kennel
            // door.
            Assert.Equal((Vector2)kennelDoor, (Vector2)at(theDog));

            PlaySession.Click("signpost");
            PlaySession.Seconds(0.5f);
            // its reader found in its blackboard (+1), "nobody" not (+10)
            Assert.Equal(11, PlaySession.Var("notes"));
            // He has only been sent, not arrived, so no visit yet.
            Assert.Equal(0, PlaySession.Var("visits"));
            // He has already left the kennel door, moving right.
            Assert.True(at(theDog).x > kennelDoor.x);
            // (the door where it was when he was sent: the clicked signpost pulses)
            Assert.True(PlaySession.WaitUntil(() => ((Vector2)at(theDog) - (Vector2)signpostDoor).magnitude < 0.1f, 5));

            // Clicked again while he stands at its door: the visit is counted, and the same checks
            // add 11 notes again (11 to 22).
            PlaySession.Click("signpost");
            PlaySession.Seconds(0.5f);
            Assert.Equal(1, PlaySession.Var("visits"));
            Assert.Equal(22, PlaySession.Var("notes"));

            // the kennel: the dog turned toward its door, then back there, "home" on arrival
            float toKennel = headingTo(theDog, "kennel", "door");
            PlaySession.Click("kennel");
            PlaySession.Seconds(0.2f);
            Assert.Equal(toKennel, heading(theDog), 3);
            // Still on his way after 0.2 seconds; the label comes only on arrival.
            Assert.False(LabelComponent.HasLabel(theDog, Str.create("home")));
            Assert.True(PlaySession.WaitUntil(() => LabelComponent.HasLabel(theDog, Str.create("home")), 5));
            Assert.True(((Vector2)at(theDog) - (Vector2)kennelDoor).magnitude < 0.1f);
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void PettingTheDogEmptiesHisBrainTurnsHimToTheWellAndPlaysHisIdle()
        {
            ActionsSession.StartLevelFour();
            GameEntity theDog = dog();
            PlaySession.Click("dog");
            PlaySession.Seconds(0.2f);

            Blackboard brain = theDog.get<BlackboardComponent>(BlackboardComponent.BlackboardTypeId).Blackboard;
            // The root task is a private field read by reflection. Renaming "myRootTask" breaks
            // this test.
            FieldInfo root = typeof(Blackboard).GetField("myRootTask", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Same(AIEngine.getBTree(Str.create("emptyBrain")), root.GetValue(brain));
            // his "nose" dot's place kept in his blackboard (where it was then: the clicked dog pulses)
            Vector3 nose = DotManager.GetDotPosition(theDog, Str.create("nose"));
            Vector3 kept = (Vector3)ni.utils.EntityUtils.getObjectFromBlackboard(theDog, Str.create("nosePosition"));
            Assert.True(((Vector2)nose - (Vector2)kept).magnitude < 0.05f);
            // turned to the well: his heading, and his camera that follows it
            Assert.Equal(headingTo(theDog, "well", "spawn"), heading(theDog), 3);
            // The camera index is the heading's sector out of 8.
            Assert.Equal(SteeringHeading.HeadingToSectorIndex(heading(theDog), 8), ActionsSession.Mesh(theDog).getCameraIndex());
            // his idle for half a second, then what he played before
            Assert.Equal("idle1", ActionsSession.Mesh(theDog).getCurrentSequenceName(true).String);
            // The idle lasts half a second, so idle0 is back within one.
            Assert.True(PlaySession.WaitUntil(() => ActionsSession.Mesh(theDog).getCurrentSequenceName(true).String == "idle0", 1));
            // The pat is counted right after the idle ends.
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("pats") == 1, 0.2f));
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void TheVaneTurnsTowardTheDogAndTheRoosterTowardTheWell()
        {
            ActionsSession.StartLevelFour();
            GameEntity vane = PlaySession.Entity("vane");
            GameEntity rooster = PlaySession.Entity("rooster");
            // Both start on camera 0 before being clicked.
            Assert.Equal(0, ActionsSession.Mesh(vane).getCameraIndex());
            Assert.Equal(0, ActionsSession.Mesh(rooster).getCameraIndex());

            // the dog is left of the vane and below it: its camera 5 of the limited set
            PlaySession.Click("vane");
            PlaySession.Seconds(0.2f);
            Assert.Equal(5, ActionsSession.Mesh(vane).getCameraIndex());
            // the well is right of the rooster: camera 7 (6 is left)
            PlaySession.Click("rooster");
            PlaySession.Seconds(0.2f);
            Assert.Equal(7, ActionsSession.Mesh(rooster).getCameraIndex());
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
