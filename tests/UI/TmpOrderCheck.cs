using Xunit;
namespace Tests.UI
{
    public class TmpOrderCheck
    {
        [Fact]
        public void StartThenUi()
        {
            new Tests.Start.BootTests().FirstStartCreatesThePlayerThenShowsTheMainMenuForHim();
            new ButtonTests().ClickOverTheButtonFiresItsListenersAndActionUnlessDisabled();
            new CheckboxTests().ClickTogglesTheCheckBeforeItsListenersAndShowsTheCheckedFrame();
            new ScrollTests().TrackClickAndThumbDragSetThePercentageAndTellTheDelegates();
            new WindowTests().ReopenedWindowGetsBackTheMeshesOfItsClosedCopy();
        }
    }
}
