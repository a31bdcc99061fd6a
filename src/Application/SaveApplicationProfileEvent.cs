using ni.events;

namespace Application
{
    /// <summary>
    /// Fired by PersistentStorage just before it writes the logged-in player's profile, so that listeners put their
    /// last state into it (the boot manager stores the gameplay coefficients of the current mode).
    /// </summary>
    public class SaveApplicationProfileEvent : AbstractEvent
    {
    }
}
