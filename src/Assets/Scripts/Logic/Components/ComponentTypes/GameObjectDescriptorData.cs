/*
 * Holds one settable Str indicator; the descriptor manager keeps these keyed by binding key.
 */
using ni.utils.str;

namespace ni.game.logic {
	public class GameObjectDescriptorData {
		public Str Indicator { get; set; }
	}
}
