using Application;

namespace App.Events
{
    /// <summary>
    /// The locale-changed signal.
    /// </summary>
    public static class y
    {
        /// <summary>
        /// Fires GameLangLoadedEvent.
        /// </summary>
        public static void A()
        {
            Game2.Events.fireEvent(new GameLangLoadedEvent());
        }
    }
}
