using ni.game.briefings;
using ni.serialization;
using Xunit;

namespace Tests.UI
{
    // The dialog's window comes from the boot manager (createDialogWindow); these drive the dialog through the calls
    // its window makes: on a click cancelJob + startNextFrame, on the skip button finish.
    public class DialogTests
    {
        // one item of Common/Config/Dialogs, read as DataModel reads it
        private static Dialog load(string frames)
        {
            Dialog dialog = new Dialog();
            // Frames are spliced into the array as given, so an empty string yields a dialog with
            // no frames. The level is a string, as in the config file.
            dialog.unSerialize(JsonSerializer.createFromText("{ \"level\": \"3\", \"name\": \"foreword\", \"frames\": [" + frames + "] }"));
            return dialog;
        }

        [Fact]
        public void AdvancesFrameByFrameAndCallsItsFinishDelegateOnceAfterTheLast()
        {
            Dialog dialog = load(
                "{ \"backgroundRes\": \"dialogback\", \"leftRes\": \"chief\", \"leftText\": \"%dialog_3_1%\" }," +
                "{ \"leftRes\": \"chief\", \"rightRes\": \"worker\", \"rightText\": \"%dialog_3_2%\", \"time\": 4000 }," +
                "{ \"rightRes\": \"worker\", \"rightText\": \"%dialog_3_3%\" }");
            Assert.Equal("foreword", dialog.getName().String);
            int finished = 0;
            dialog.addFinishDelegate(() => finished++);
            // Puts the dialog on frame 0 before the first click. The loop then expects 1 and 2
            // after the first two clicks.
            dialog.resetCurrentFrame();

            for (int frame = 1; frame <= 2; frame++)
            {
                dialog.cancelJob();
                dialog.startNextFrame();
                Assert.Equal(frame, dialog.getCurrentFrame());
                Assert.False(dialog.myIsFinished);
                Assert.Equal(0, finished);
            }
            // the click on the last frame ends it
            dialog.cancelJob();
            dialog.startNextFrame();
            Assert.True(dialog.myIsFinished);
            Assert.Equal(1, finished);
            Assert.False(dialog.canStartNextFrame());

            // after the end: no more frames, and the delegates are not run again (skip, level unload)
            dialog.startNextFrame();
            dialog.finish();
            // The frame stays on the last index after the end. The late startNextFrame moved
            // nothing.
            Assert.Equal(2, dialog.getCurrentFrame());
            Assert.Equal(1, finished);

            // started again by the boot manager: from its first frame, with the delegate it is given then
            int finishedAgain = 0;
            dialog.addFinishDelegate(() => finishedAgain++);
            dialog.resetCurrentFrame();
            Assert.Equal(0, dialog.getCurrentFrame());
            // Only the delegate added for this run fires. The first delegate is not kept across
            // runs, so finished stays at 1.
            dialog.finish();
            Assert.Equal(1, finishedAgain);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void DialogWithoutFramesFinishesAtOnceOnStart()
        {
            // as the boot manager starts it: its completion goes on at once, no window is opened
            Dialog dialog = load(string.Empty);
            int finished = 0;
            dialog.addFinishDelegate(() => finished++);
            dialog.resetCurrentFrame();
            // With zero frames, start finishes immediately and runs the delegate exactly once.
            dialog.start();
            Assert.True(dialog.myIsFinished);
            Assert.Equal(1, finished);
        }
    }
}
