/*
 * Component that stores an entity's layer number, -1 meaning unset, and announces changes.
 * SetLayerNumber fires LayerChangedEvent with the owner before storing a different value, so
 * listeners get both numbers; an equal value fires nothing. The number is saved and loaded as
 * layerNumber, reading -1 when missing, and loading fires no event.
 */
using Application;
using EditorEvents;
using Game;
using ni.game.based;
using ni.serialization;

namespace Gameplay
{
    public class LayerComponent : ComponentKey
    {
        public static readonly int LayerTypeId = TypeRegistry.Get(typeof(LayerComponent)).GetId();

        public BaseObject owner;

        private int layerNumber = -1;

        public int GetLayerNumber()
        {
            return layerNumber;
        }

        public void SetLayerNumber(int value)
        {
            if (layerNumber != value)
            {
                Game2.Events.fireEvent(new LayerChangedEvent(owner, layerNumber, value));
            }
            layerNumber = value;
        }

        public override void Reset()
        {
            layerNumber = -1;
            owner = null;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("layerNumber", layerNumber);
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
            layerNumber = serializer.getInt("layerNumber", -1);
        }
    }
}
