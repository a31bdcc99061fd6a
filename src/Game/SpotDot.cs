namespace Game
{
    /// <summary>
    /// A dot of an entity together with the spot that stands on it (what an ISpotDotHandler attaches and detaches).
    /// </summary>
    public class SpotDot
    {
        public SpotDot(EntityHandle entity, ni.game.based.Spot spot, ni.game.spots.Dot dot)
        {
            Entity = entity;
            Spot = spot;
            Dot = dot;
        }

        public EntityHandle Entity { get; private set; }

        public ni.game.based.Spot Spot { get; private set; }

        public ni.game.spots.Dot Dot { get; private set; }
    }
}
