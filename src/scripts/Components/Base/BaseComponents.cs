/*
 * Wraps a Spot and saves its myType under "t", after the base fields and the "spot" type tag.
 * Loading reads "t" back, using 0 when the key is missing. Both directions need Spot to be set.
 */
using ni.game.based;
using ni.serialization;
using EditorEvents;
using Game;

namespace Gameplay
{
	public class SpotComponent : ComponentKey
	{
		public static readonly int SpotComponentTypeId = TypeRegistry.A(typeof(SpotComponent)).A();

		public Spot Spot;

		public override void A()
		{
			Spot = null;
		}

		public override void serialize(JsonSerializer json)
		{
			base.serialize(json);
			json.add("type", "spot");
			json.add("t", Spot.myType);
		}

		public override void unSerialize(JsonSerializer json)
		{
			base.unSerialize(json);
			Spot.myType = json.getInt("t", 0);
		}
	}
}
