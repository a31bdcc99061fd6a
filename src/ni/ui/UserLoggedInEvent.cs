using ni.events;

namespace ni.ui
{
    /// <summary>Fired when a player profile has been logged in (chosen as the current player).</summary>
    public class UserLoggedInEvent : AbstractEvent
    {
    }
}
