using Application;

namespace App.Events
{
    /// <summary>
    /// The locale-changed signal.
    /// </summary>
    public static class LocaleChangedSignal
    {
        /// <summary>
        /// Fires GameLangLoadedEvent.
        /// </summary>
        public static void fire()
        {
            // A fresh event on every call; listeners never share one instance.
            Game2.Events.fireEvent(new GameLangLoadedEvent());
        }
    }
}
