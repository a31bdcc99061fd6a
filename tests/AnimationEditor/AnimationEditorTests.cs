using System.Collections.Generic;
using System.IO;
using Application;
using EditorWindows;
using Game;
using Gameplay;
using ni.animation;
using ni.animation.mesh;
using ni.utils.str;
using taltedex.ui;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.AnimationEditor
{
    // The mesh animation editor reached from the main menu (F3 with cheat mode on): a composite made, parts added,
    // key frames set on the timeline, played, saved and opened again.
    public class AnimationEditorTests
    {
        /// <summary>
        /// One arrow key press moves the selected part this far along x (the positions asserted
        /// below).
        /// </summary>
        private const float Step = 0.01f;

        // Job: a new composite, a part added from the palette, the part moved at three key frames, the length set (at
        // the last one, just edited), saved (the composite's file and the animation index written, which a next start
        // reads), opened again (Reload) with its part, key frames and length; Exit gives the main menu back, the game no
        // longer paused.
        [Fact]
        public void AddedPartAndKeyFramesAreSavedAndOpenedAgain()
        {
            AnimationEditorSession session = new AnimationEditorSession();
            try
            {
                // The editor pauses the game while it is open; Exit unpauses it (asserted at the
                // end).
                Assert.True(Game2.IsPaused());
                AnimationEditorSession.NewObject("hutdance");
                AnimationEditorSession.Choose("decor", "hut");
                // Main first, then the part added.
                Assert.Equal(new[] { "Main", "hut" }, names(AnimationEditorSession.Editor.GetPartNames()));

                AnimationEditorSession.Frame(0);
                AnimationEditorSession.TimelineButton("Add Key");
                AnimationEditorSession.SelectPart("hut");
                // Key frame 0: x = 3 steps.
                AnimationEditorSession.Keys(KeyCode.RightArrow, 3);
                AnimationEditorSession.Frame(10);
                AnimationEditorSession.TimelineButton("Add Key");
                AnimationEditorSession.SelectPart("hut");
                // Key frame 10: 3 + 10 = 13 steps (the part starts at frame 0's place).
                AnimationEditorSession.Keys(KeyCode.RightArrow, 10);
                AnimationEditorSession.Frame(20);
                AnimationEditorSession.TimelineButton("Add Key");
                AnimationEditorSession.SelectPart("hut");
                // Key frame 20: 13 + 5 = 18 steps.
                AnimationEditorSession.Keys(KeyCode.RightArrow, 5);
                // the length set at the key frame just edited keeps the edit
                AnimationEditorSession.TimelineButton("Set Length");
                Assert.Equal(18 * Step, AnimationEditorSession.PartPosition("hut").x, 3);
                AnimationEditorSession.Frame(5);
                // Frame 5 lies halfway between key 0 (3) and key 10 (13), so (3 + 13) / 2 = 8.
                Assert.Equal(8 * Step, AnimationEditorSession.PartPosition("hut").x, 3);

                AnimationEditorSession.Toolbar("SaveButton");
                // The saved file goes under custom/, named after the composite with "MA.txt".
                string saved = Path.Combine(session.Folder, "Assets/Resources/Common/Animation/custom/hutdanceMA.txt");
                Assert.True(File.Exists(saved));
                Assert.Contains("\"hutdance\"", File.ReadAllText(saved));
                Assert.Contains("Animation/custom/hutdance", File.ReadAllText(Path.Combine(session.Folder, "Assets/Resources/Common/Animation/meshAnimator.txt")));
                // the next start reads that index: the menu's animations are still there (and the composite, below)
                AnimatorRegistry.loadRegistry();
                AnimatorRegistry.loadObjectsData();
                Assert.True(AnimatorRegistry.isObjectExists(Str.create("menubutton")));

                // a change not saved, then Reload: the saved part, key frames and length come back
                AnimationEditorSession.Frame(10);
                AnimationEditorSession.SelectPart("hut");
                // 20 steps at key frame 10 are left unsaved; Reload must give 13 back.
                AnimationEditorSession.Keys(KeyCode.RightArrow, 20);
                AnimationEditorSession.Toolbar("ReloadButton");
                Assert.Equal(new[] { "Main", "hut" }, names(AnimationEditorSession.Editor.GetPartNames()));
                // 21 frames: the length set at frame 20 counts frames 0 to 20.
                Assert.Equal(21, AnimationEditorSession.Composite.getCurrentSequence().myFramesCountForComposite);
                // After Reload, the part stands at key frame 0's place (3 steps).
                Assert.Equal(3 * Step, AnimationEditorSession.PartPosition("hut").x, 3);
                AnimationEditorSession.Frame(5);
                Assert.Equal(8 * Step, AnimationEditorSession.PartPosition("hut").x, 3);
                AnimationEditorSession.Frame(10);
                Assert.Equal(13 * Step, AnimationEditorSession.PartPosition("hut").x, 3);
                AnimationEditorSession.Frame(20);
                Assert.Equal(18 * Step, AnimationEditorSession.PartPosition("hut").x, 3);
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                // The asserts after the finally check what the Exit did.
                session.Dispose();
            }
            Assert.Null(AnimationEditorSession.Window);
            Assert.Null(DebugTools.GetKeyboardEditor());
            Assert.False(Game2.IsPaused());
            Assert.NotNull(BootedGame.Find<MainMenuWindow>());
        }

        // Job: the timeline. A frame clicked is the editor's frame; the parts are moved only at key frames (the layers
        // window's rows take clicks there only); Add Key and Remove Key set and drop the key frames of the frame; Play
        // runs the composite through its frames and Pause holds it where it is, the key frames as they were.
        [Fact]
        public void TimelineSelectsFramesSetsAndRemovesKeysAndPlays()
        {
            using (new AnimationEditorSession())
            {
                AnimationEditorSession.NewObject("hutplay");
                AnimationEditorSession.Choose("decor", "hut");
                AnimationEditorSession.Frame(0);
                AnimationEditorSession.TimelineButton("Add Key");
                AnimationEditorSession.SelectPart("hut");
                // Key frame 0: x = 5 steps.
                AnimationEditorSession.Keys(KeyCode.RightArrow, 5);

                AnimationEditorSession.Frame(10);
                Assert.Equal(10, AnimationEditorSession.Editor.GetCurrentFrame());
                Assert.False(AnimationEditorSession.Window.IsKeyFrame(10));
                // Frame 10 is not yet a key frame, so the part's row takes no click there.
                Assert.False(rowEnabled("hut"));
                AnimationEditorSession.TimelineButton("Add Key");
                Assert.True(AnimationEditorSession.Window.IsKeyFrame(10));
                Assert.True(rowEnabled("hut"));
                AnimationEditorSession.SelectPart("hut");
                // Key frame 10: 5 + 5 = 10 steps.
                AnimationEditorSession.Keys(KeyCode.RightArrow, 5);
                AnimationEditorSession.Frame(20);
                AnimationEditorSession.TimelineButton("Set Length");

                AnimationEditorSession.Frame(0);
                AnimationEditorSession.TimelineButton("Play");
                BootedGame.Frames(12);
                AnimationEditorSession.TimelineButton("Pause");
                int held = AnimationEditorSession.Editor.GetCurrentFrame();
                // Playing moved the composite, but not past key frame 10, so the straight line
                // between the two keys below holds.
                Assert.InRange(held, 1, 10);
                Assert.Equal(held, AnimationEditorSession.Composite.getCurrentSequenceFrame());
                // Between key 0 (5) and key 10 (10) each frame adds half a step. Held at 4, the
                // part is at 5 + 2 = 7 steps.
                Assert.Equal((5 + 0.5f * held) * Step, AnimationEditorSession.PartPosition("hut").x, 3);
                BootedGame.Frames(12);
                // Paused: twelve more game frames do not move it.
                Assert.Equal(held, AnimationEditorSession.Composite.getCurrentSequenceFrame());
                AnimationEditorSession.Frame(0);
                Assert.Equal(5 * Step, AnimationEditorSession.PartPosition("hut").x, 3);

                AnimationEditorSession.Frame(10);
                AnimationEditorSession.TimelineButton("Remove Key");
                Assert.False(AnimationEditorSession.Window.IsKeyFrame(10));
                Assert.False(rowEnabled("hut"));
                AnimationEditorSession.Frame(5);
                // With key 10 gone, frame 5 keeps key 0's place (5 steps), not halfway to 10.
                Assert.Equal(5 * Step, AnimationEditorSession.PartPosition("hut").x, 3);
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        // Job: a part's sequence at key frames. An object typed in (worker, not a composite) opens as a composite of
        // that object with its sequences; at each key frame the parts window's sequence list gives the part a
        // sequence, which the part plays from that frame on. (Not saved: the composite would replace the worker.)
        [Fact]
        public void PartSequenceSetAtKeyFramesPlaysFromThem()
        {
            using (new AnimationEditorSession())
            {
                // An object name (worker) that is not a composite opens as a composite with Main
                // and that object as its parts.
                AnimationEditorSession.NewObject("worker");
                Assert.Equal(new[] { "Main", "worker" }, names(AnimationEditorSession.Editor.GetPartNames()));
                AnimationEditorSession.ShowWindow<SequencePartsWindow>("PartsButton");
                setSequenceAt(0, "run0");
                setSequenceAt(10, "work0");
                // The editor is still at frame 10, the last key set.
                Assert.Equal("work0", partSequence());

                AnimationEditorSession.Frame(3);
                // Frame 3 takes the sequence of the key before it (0).
                Assert.Equal("run0", partSequence());
                AnimationEditorSession.Frame(12);
                // Frame 12 takes key 10's.
                Assert.Equal("work0", partSequence());
                AnimationEditorSession.Frame(0);
                Assert.Equal("run0", partSequence());
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        // Job: the sequences window's list of the worker's sequences, longer than its view (five rows), scrolled down by a
        // row: the rows move up, the first one out of the view at the top, the sixth one shown at the bottom.
        [Fact]
        public void SequenceListScrolledDownShowsTheRowBelowTheView()
        {
            using (new AnimationEditorSession())
            {
                AnimationEditorSession.NewObject("worker");
                AnimationEditorSession.ShowWindow<SequencesWindow>("SequencesButton");
                SequencesWindow window = AnimationEditorSession.Shown<SequencesWindow>();
                J list = window.getChildByName<J>("SequenceContainerScroll");
                List<DetailPanels.SequenceRow> rows = window.GetSequenceItems();
                // More rows than the five the view shows; the sixth starts hidden.
                Assert.True(rows.Count > 5);
                Assert.True(rows[0].isActive());
                Assert.False(rows[5].isActive());

                // Scrolled by this amount, one row down as the asserts below show.
                list.scroll(0.45f);
                Assert.False(rows[0].isActive());
                for (int i = 1; i < 6; i++)
                {
                    Assert.True(rows[i].isActive());
                }
                // Row 1 is above row 5: y goes down the list.
                Assert.True(rows[1].transform.localPosition.y > rows[5].transform.localPosition.y);
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        // Job: two parts selected in the layers window, Delete: both parts are gone, Main left.
        [Fact]
        public void DeleteRemovesEverySelectedPart()
        {
            using (new AnimationEditorSession())
            {
                AnimationEditorSession.NewObject("hutpair");
                AnimationEditorSession.Choose("decor", "hut");
                AnimationEditorSession.Choose("decor", "tree");
                // The newest part comes right after Main: tree before hut.
                Assert.Equal(new[] { "Main", "tree", "hut" }, names(AnimationEditorSession.Editor.GetPartNames()));
                AnimationEditorSession.Frame(0);
                // A key frame is set first, since the rows take clicks only at key frames.
                AnimationEditorSession.TimelineButton("Add Key");
                AnimationEditorSession.SelectPart("hut");
                // The second click adds to the selection; Delete then removes both.
                AnimationEditorSession.SelectPart("tree");

                AnimationEditorSession.Keys(KeyCode.Delete, 1);
                Assert.Equal(new[] { "Main" }, names(AnimationEditorSession.Editor.GetPartNames()));
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        // a key frame at the frame, the part selected, its sequence chosen in the parts window
        private static void setSequenceAt(int frame, string sequence)
        {
            AnimationEditorSession.Frame(frame);
            AnimationEditorSession.TimelineButton("Add Key");
            AnimationEditorSession.SelectPart("worker");
            AnimationEditorSession.ChooseInList(AnimationEditorSession.Shown<SequencePartsWindow>(), "PartSequenceList", sequence);
        }

        private static string partSequence()
        {
            // The cast throws if the worker part is not a MeshAnimator.
            MeshAnimator part = (MeshAnimator)AnimationEditorSession.Composite.getPart(Str.create("worker"));
            return part.getCurrentSequenceName(false).String;
        }

        private static bool rowEnabled(string part)
        {
            // Active rows only. A part with no shown row throws.
            foreach (SelectableItemRow row in AnimationEditorSession.Shown<LayersWindow>().gameObject.GetComponentsInChildren<SelectableItemRow>(false))
            {
                if (row.GetItemName().String == part)
                {
                    return row.GetItemCheckbox().isEnabled();
                }
            }
            throw new System.InvalidOperationException("no row of " + part);
        }

        private static string[] names(List<Str> parts)
        {
            return parts.ConvertAll(p => p.String).ToArray();
        }
    }
}
