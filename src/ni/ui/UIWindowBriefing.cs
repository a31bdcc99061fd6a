/*
 * Runs a briefing window whose name is set through a static field. The first UIWindowLoadedEvent
 * after construction makes it load its scenarios and start the boot manager's foreword for that
 * name. The handler then unregisters itself. When the foreword completes, the briefing-completed
 * delegate is invoked and then cleared.
 */
using ni.events;
using ni.utils.str;

namespace ni.ui
{
	public class UIWindowBriefing : UIWindowBaseObject
	{
		/// <summary>
		/// Static, so every instance shares it; set it before the load event fires.
		/// </summary>
		private static Str brifingName;
		private IListenerHolder listener;
		
		public UIWindowBriefing() : base()
		{
			// The handler reacts to any UIWindowLoadedEvent, whatever its path or window.
			listener = Application.Game2.Events.registerListener<UIWindowLoadedEvent>(onWindowLoadedHandler);
		}

		private void onWindowLoadedHandler(UIWindowLoadedEvent anEvent)
		{
			this.unSerializeScenarios();
			Application.Game2.GetBootManager().processForeword(brifingName, () =>
			{
				Application.Game2.GetBootManager().getBriefingCompletedDelegate()();
				Application.Game2.GetBootManager().setBriefingCompletedDelegate(null);
			});
			// Unlistening makes the handler run only once per instance.
			listener.unlisten();
		}
		
		public static void setBriefingName(Str name)
		{
			brifingName = name;
		}

		public override Str getWindowName()
		{
			return brifingName;
		}
	}
}
