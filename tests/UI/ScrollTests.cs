using System.Collections.Generic;
using ni.game.based.ui;
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    public class ScrollTests
    {
        [Fact]
        public void TrackClickAndThumbDragSetThePercentageAndTellTheDelegates()
        {
            using (UiScene scene = new UiScene())
            {
                // loaded from the window file, as the options window gets its sound and music scrolls:
                // the track is 8 wide (x -4..4 around the scroll), the thumb its first button child
                NIScrollMesh scroll = scene.Child<NIScrollMesh>("Scroll");
                NIButtonMesh thumb = scene.Child<NIButtonMesh>("Thumb");
                List<string> told = new List<string>();
                // Percentages are logged with two decimals, so the expected lists compare text,
                // not floats.
                scroll.setChangeScrollDelegate(() => told.Add("change " + scroll.getPercentage().ToString("0.00")));
                scroll.setChangeCompletedScrollDelegate(() => told.Add("completed"));
                Vector3 centre = scroll.transform.position;

                // by code: clamped, the thumb placed at its point of the track, told only on a change
                scroll.setPercentage(1.5f);
                // 1.5 clamps to 1. The thumb sits at the track's right end, centre + 4.
                Assert.Equal(1f, scroll.getPercentage());
                Assert.Equal(centre.x + 4f, thumb.transform.position.x, 3);
                // Setting 1 again is not a change and adds nothing to the log. Only the move to 0
                // is logged.
                scroll.setPercentage(1f);
                scroll.setPercentage(0f);
                Assert.Equal(centre.x - 4f, thumb.transform.position.x, 3);
                Assert.Equal(new List<string> { "change 1.00", "change 0.00" }, told);
                told.Clear();

                // a click on the track jumps the thumb there; the release completes the change
                UiScene.Click(UiScene.ScreenPoint(centre + new Vector3(2f, 0f, 0f)));
                // A click at centre + 2 gives (2 + 4) / 8 = 0.75.
                Assert.Equal(0.75f, scroll.getPercentage(), 3);
                Assert.Equal(centre.x + 2f, thumb.transform.position.x, 3);
                Assert.Equal(new List<string> { "change 0.75", "completed" }, told);
                told.Clear();

                // dragging the thumb, grabbed off its centre, moves it by the mouse's move
                Vector3 grab = thumb.transform.position + new Vector3(0.1f, 0f, 0f);
                PlayerHost.SetMousePosition(UiScene.ScreenPoint(grab).x, UiScene.ScreenPoint(grab).y);
                PlayerHost.SetMouseButton(0, true);
                // The press needs its own frame over the thumb before the mouse moves, or no drag
                // starts.
                UiScene.Frame();
                UiScene.MoveTo(UiScene.ScreenPoint(grab + new Vector3(-1f, 0f, 0f)));
                UiScene.MoveTo(UiScene.ScreenPoint(grab + new Vector3(-4f, 0f, 0f)));
                Assert.True(scroll.isDragged());
                Assert.Equal(0.25f, scroll.getPercentage(), 3);
                Assert.Equal(centre.x - 2f, thumb.transform.position.x, 3);
                PlayerHost.SetMouseButton(0, false);
                UiScene.Frame();
                Assert.False(scroll.isDragged());
                Assert.Equal("completed", told[told.Count - 1]);
                // One release completes the change exactly once, despite the several moves.
                Assert.Single(told.FindAll(t => t == "completed"));
                Assert.True(thumb.isEnabled());
            }
        }

        [Fact]
        public void TheRightButtonHeldOffTheControlsStartsNoDrag()
        {
            using (UiScene scene = new UiScene())
            {
                NIScrollMesh scroll = scene.Child<NIScrollMesh>("Scroll");
                NIButtonMesh thumb = scene.Child<NIButtonMesh>("Thumb");
                scroll.setPercentage(0.5f);
                Vector3 thumbAt = thumb.transform.position;

                // held over the empty screen and moved along, over the scroll: no object was pressed, none is dragged
                Vector3 from = scroll.transform.position + new Vector3(-2f, 3f, 0f);
                PlayerHost.SetMousePosition(UiScene.ScreenPoint(from).x, UiScene.ScreenPoint(from).y);
                UiScene.Frame();
                // The button is released even if an assertion fails. Otherwise it would stay held
                // in the booted game shared by later tests.
                try
                {
                    PlayerHost.SetMouseButton(1, true);
                    UiScene.Frame();
                    UiScene.MoveTo(UiScene.ScreenPoint(from + new Vector3(1f, -1f, 0f)));
                    UiScene.MoveTo(UiScene.ScreenPoint(from + new Vector3(2f, -3f, 0f)));
                    UiScene.MoveTo(UiScene.ScreenPoint(from + new Vector3(4f, -3f, 0f)));
                    Assert.Null(ni.game.based.BaseObject.DraggedObject);
                    Assert.False(scroll.isDragged());
                }
                finally
                {
                    PlayerHost.SetMouseButton(1, false);
                    UiScene.Frame();
                }
                // Holding the right button over the thumb leaves the percentage at 0.5.
                Assert.Equal(thumbAt.x, thumb.transform.position.x, 3);
            }
        }
    }
}
