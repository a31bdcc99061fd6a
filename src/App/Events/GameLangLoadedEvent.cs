using Application;
using ni.events;

namespace App.Events
{
    /// <summary>
    /// Fired when the current locale has been set (LocaleManager.SetLocale, through LocaleChangedSignal.fire()):
    /// texts that were localized earlier must be localized again.
    /// </summary>
    public class GameLangLoadedEvent : AbstractEvent
    {
        /// <summary>
        /// Registers on Game2.Events, where LocaleChangedSignal.fire raises this event, so the
        /// callback runs on every locale change.
        /// </summary>
        public static IListenerHolder registerListener(EventCallback<GameLangLoadedEvent> callback)
        {
            return Game2.Events.registerListener(callback);
        }
    }
}
