namespace Game
{
    /// <summary>
    /// A dot of an entity together with the spot that stands on it (what an ISpotDotHandler attaches and detaches).
    /// </summary>
    public class SpotDot
    {
    }
}
