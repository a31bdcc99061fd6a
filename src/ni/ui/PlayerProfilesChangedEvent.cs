using ni.events;

namespace ni.ui
{
    /// <summary>Fired when the list of player profiles has changed (a player created or deleted).</summary>
    public class PlayerProfilesChangedEvent : AbstractEvent
    {
    }
}
