using System;
using System.IO;
using Application;
using Gameplay;
using ni.game.based;
using ni.animation;
using ni.animation.mesh;
using ni.serialization;
using ni.utils.str;
using UnityEngine;
using Xunit;

namespace Tests.Animation
{
    public class MeshAnimatorTests : IDisposable
    {
        private static readonly string Data = Path.Combine(TestSetup.RepositoryRoot, "tests", "Animation", "Data");

        // The registry reads its files through Resources: load it from the test data, as the boot jobs do.
        public MeshAnimatorTests()
        {
            // the game's config and locale come from the game's data, as the boot sets them before loading the registry
            Game2.Platform.setLocale(Configuration.GetLocale());
            PlayerHost.ResourcesPath = Data;
            UnityEngine.Resources.UnloadUnusedAssets();
            AnimatorRegistry.loadRegistry();
            AnimatorRegistry.loadObjectsData();
        }

        public void Dispose()
        {
            PlayerHost.ResourcesPath = TestSetup.GameResources;
            UnityEngine.Resources.UnloadUnusedAssets();
            AnimatorRegistry.loadRegistry();
            AnimatorRegistry.loadObjectsData();
        }

        private static MeshAnimator create(string name)
        {
            return (MeshAnimator)AnimatorRegistry.createFromResource(Str.create(name));
        }

        [Fact]
        public void PlaysFramesAtTheirFpsAndSignalsTheEndOfTheSequence()
        {
            MeshAnimator walker = create("walker");
            walker.setSequence(Str.create("walk"));
            int ends = 0;
            walker.setEndAnimationHook(() => ends++);

            // walk: 4 frames at 10 fps; frame i has pivot x = i and u = i / 4
            int[] expected = { 0, 1, 2, 2, 3 };
            for (int step = 0; step < expected.Length; step++)
            {
                // what the RenderSystem does for each animator every frame
                walker.Animation.update(0.07f, 0.07f);
                Assert.Equal(expected[step], walker.getCurrentSequenceFrame());
                Assert.Equal(-expected[step], walker.getMesh().vertices[0].x, 4);
                Assert.Equal(expected[step] * 0.25f, walker.getMesh().uv[0].x, 4);
                Assert.Equal(0, ends);
            }

            walker.Animation.update(0.07f, 0.07f);
            Assert.Equal(1, ends);
            Assert.Equal(0, walker.getCurrentSequenceFrame());
            Assert.Equal(0f, walker.getMesh().vertices[0].x, 4);
            walker.destroy();
        }

        [Fact]
        public void SettingTheFpsOfThePlayingSequenceSetsItsFrameRate()
        {
            // as a worker's work animation is sped up (UnitWorkNode) or a level object given its own fps
            MeshAnimator walker = create("walker");
            walker.setSequence(Str.create("walk"));
            walker.setCurrentSequenceFPS(20);

            // one second: the frame shown keeps its 0.1 s, then a new frame every 0.05 s
            int advances = 0;
            int frame = walker.getCurrentSequenceFrame();
            for (int step = 0; step < 100; step++)
            {
                walker.Animation.update(0.01f, 0.01f);
                if (walker.getCurrentSequenceFrame() != frame)
                {
                    advances++;
                    frame = walker.getCurrentSequenceFrame();
                }
            }
            Assert.InRange(advances, 18, 19);
            walker.destroy();
        }

        [Fact]
        public void CompositeMovesItsPartAlongTheKeyFramesAndRunsTheirCommands()
        {
            // roll: 5 frames; the wheel goes from (0, 0) at key frame 0 to (2, 1), alpha 0.5, hidden, at key frame 4
            MeshAnimator cart = create("cart");
            cart.setSequence(Str.create("roll"));
            MeshAnimator wheel = (MeshAnimator)cart.getPart(Str.create("wheel"));
            Assert.Equal("walk", wheel.getCurrentSequenceName().String);

            bool reachedEnd = false;
            bool looped = false;
            for (int step = 0; step < 12; step++)
            {
                cart.Animation.update(0.02f, 0.02f);
                int frame = cart.getCurrentSequenceFrame();
                Assert.Equal(frame * 0.5f, wheel.transform.localPosition.x, 4);
                Assert.Equal(frame * 0.25f, wheel.transform.localPosition.y, 4);
                Assert.Equal(frame != 4, wheel.Visible);
                if (frame == 4)
                {
                    Assert.Equal(0.5f, wheel.rendererHolder.getHSBA().w, 4);
                    reachedEnd = true;
                }
                looped |= reachedEnd && frame == 0;
            }
            Assert.True(looped);
            cart.destroy();
        }

        [Fact]
        public void UnknownNameGivesTheErrorAnimatorOrNothingWhenSafe()
        {
            MeshAnimator error = create("nosuchanimator");
            Assert.NotNull(error);
            Assert.Equal("nosuchanimator", error.getName().String);
            Assert.NotNull(error.getCurrentSequence());
            Assert.Null(AnimatorRegistry.createFromResource(Str.create("nosuchanimator"), false, true));
            error.destroy();
        }

        [Fact]
        public void EditorSaveKeepsTheKeyFramesOfASequence()
        {
            // the editor loads the composite and saves it under a new name, without writing a file (as the importer does)
            MeshAnimationEditor editor = new MeshAnimationEditor(null);
            editor.LoadAnimator(Str.create("cart"));
            AnimatorObjectSerializer saved = editor.SaveAnimator(Str.create("cartcopy"), null, false);
            AnimatorRegistry.registerNewObject(JsonSerializer.createFromText(saved.Serializer.serialize()));
            editor.ClearEditor();
            editor.destroy();

            MeshAnimator copy = create("cartcopy");
            Assert.NotNull(copy.getPart(Str.create("wheel")));
            Sequence roll = copy.getSequence(Str.create("roll"));
            Assert.Equal(5, roll.myFramesCountForComposite);
            Assert.Equal(2, roll.myKeyFrames.getSize());

            KeyFrame first = roll.myKeyFrames.get(0);
            Assert.Equal(0, first.myFrame);
            Assert.Equal("wheel", first.myPartName.String);
            Assert.Equal("walk", first.mySequence.String);
            Assert.Equal(6, first.myCamera);
            KeyParameter.TransformParameter start = Assert.IsType<KeyParameter.TransformParameter>(Assert.Single(first.myTweenParameters));
            Assert.Equal(0f, start.X);
            Assert.True(Assert.IsType<VisibleCommand>(first.myCommands.get(0)).IsVisible);

            KeyFrame last = roll.myKeyFrames.get(1);
            Assert.Equal(4, last.myFrame);
            Assert.Equal(2, last.myTweenParameters.Count);
            KeyParameter.TransformParameter end = Assert.IsType<KeyParameter.TransformParameter>(last.myTweenParameters[0]);
            Assert.Equal(2f, end.X);
            Assert.Equal(1f, end.Y);
            Assert.Equal(0.5f, Assert.IsType<KeyParameter.ColorParameter>(last.myTweenParameters[1]).Alpha);
            Assert.False(Assert.IsType<VisibleCommand>(last.myCommands.get(0)).IsVisible);
            copy.destroy();
        }

        [Fact]
        public void EditorSaveOverAnObjectKeepsItsAtlas()
        {
            // the editor saves the walker under its own name: the registered object keeps the walker's atlas
            MeshAnimationEditor editor = new MeshAnimationEditor(null);
            editor.LoadAnimator(Str.create("walker"));
            AnimatorObjectSerializer saved = editor.SaveAnimator(Str.create("walker"), null, false);
            AnimatorRegistry.registerNewObject(JsonSerializer.createFromText(saved.Serializer.serialize()));
            editor.ClearEditor();
            editor.destroy();

            Assert.Equal("Animation/test/walker", AnimatorRegistry.getJson(Str.create("walker")).getString("atlas", ""));
        }

        [Fact]
        public void PlacedObjectSavedWithFogOfWarLoadsItsFogGrid()
        {
            // a placed object reads its own data before the resource gives it a mesh and sequences
            MeshAnimator fog = BaseObject.createObject<MeshAnimator>();
            fog.unSerialize(JsonSerializer.createFromText(
                "{\"class\":\"ni.animation.mesh.MeshAnimator\",\"resName\":\"walker\",\"sequenceName\":\"walk\",\"isFOW\":true}"));
            Assert.Equal(MeshAnimator.Mode.FOW, fog.getMode());
            // the fog grid: 250 cells a side
            Assert.Equal(251 * 251, fog.getMesh().vertices.Length);
            fog.destroy();
        }

        [Fact]
        public void HidingTweenFadesTheShadowInAnOutSequenceWithoutKeyFrames()
        {
            // rollOut: 5 frames and no key frames of its own
            MeshAnimator cart = create("shadedcart");
            cart.setSequence(Str.create("roll"));
            cart.addHidingTweenForShadow();

            cart.setSequence(Str.create("rollOut"));
            MeshAnimator shade = (MeshAnimator)cart.getPart(Str.create("shade"));
            for (int step = 0; step < 4; step++)
            {
                cart.Animation.update(0.034f, 0.034f);
            }
            Assert.Equal(4, cart.getCurrentSequenceFrame());
            Assert.Equal(0f, shade.rendererHolder.getHSBA().w, 4);
            cart.destroy();
        }

        [Fact]
        public void RemovingAPartSkipsTheEmptyCameraSlots()
        {
            // roll/6: the part's key frames live in camera 6 only, slots 0-5 stay empty
            MeshAnimator cart = create("sidecart");
            cart.removePart(cart.getPart(Str.create("wheel")));
            Assert.Null(cart.getPart(Str.create("wheel")));
            Assert.Equal(0, cart.getSequence(Str.create("roll")).myCameras.get(6).myKeyFrames.getSize());
            cart.destroy();
        }
    }
}
