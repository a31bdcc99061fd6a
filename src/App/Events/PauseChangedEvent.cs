/*
 * Fires one shared PauseChangedEvent instance through Game2's event dispatcher, and every Raise
 * sends that same object.
 */
namespace App.Events
{

public class PauseChangedEvent : ni.events.AbstractEvent
{
    private static readonly PauseChangedEvent Instance = new PauseChangedEvent();

    public static void Raise()
    {
        global::Application.Game2.Events.fireEvent(Instance);
    }
}
}
