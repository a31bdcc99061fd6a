/*
 * Event payload classes fired through the event router. Each one carries public fields set in its
 * constructor, and some offer a check method that compares a stored name.
 */
namespace ni.game.gameresources.events {
	using ni.events;
	using ni.game.based;
	using ni.utils.calc;
	using ni.utils.str;

	public class ActionEvent : AbstractEvent {
		public BaseObject myTarget;
		public string ACTION = string.Empty;

		public ActionEvent(string action) {
			this.ACTION = action;
		}

		public ActionEvent(string action, BaseObject target) {
			this.ACTION = action;
			myTarget = target;
		}

		/// <summary>
		/// Compares with string equality, so a match is exact and case-sensitive.
		/// </summary>
		public bool check(string action) {
			return ACTION == action;
		}
	}

	public class ProducedItemRemovedEvent : AbstractEvent {
		public global::EditorEvents.GameEntity myBuilding;

		public ProducedItemRemovedEvent(global::EditorEvents.GameEntity building) {
			myBuilding = building;
		}
	}

	public class ResourceProducedEvent : AbstractEvent {
		public Str RESOURCE_NAME;
		public BaseObject RESOURCE_PRODUCER;
		public float AMOUNT;

		/// <summary>
		/// The producer is optional and stays null when the event is not tied to an object.
		/// </summary>
		public ResourceProducedEvent(Str resourceName, float amount, BaseObject producer = null) {
			RESOURCE_NAME = resourceName;
			RESOURCE_PRODUCER = producer;
			AMOUNT = amount;
		}
	}
	
	public class ResourceSetEvent : AbstractEvent {
		public Str RESOURCE_NAME = Str.Empty;
		public float AMOUNT;
		
		public ResourceSetEvent(Str resourceName, float amount) {
			RESOURCE_NAME = resourceName;
			AMOUNT = amount;
		}
	}
	
	public class BoosterEvent : AbstractEvent {
		public readonly Str boosterName = Str.Empty;
		public bool isStarted;
		public bool isBoosterUsed;
		
		/// <summary>
		/// Both flags default to true, so BoosterEvent(name) reports a started, used booster.
		/// </summary>
		public BoosterEvent(Str boosterName, bool isStarted = true, bool isBoosterUsed = true) {
			this.boosterName = boosterName;
			this.isStarted = isStarted;
			this.isBoosterUsed = isBoosterUsed;
		}

		/// <summary>
		/// Uses Str's == operator to match the booster name against the given action.
		/// </summary>
		public bool check(Str action) {
			return boosterName == action;
		}
	}

	/// <summary>
	/// Carries no data; receiving this type is the whole signal.
	/// </summary>
	public class BoosterAvailableEvent : AbstractEvent {
		public BoosterAvailableEvent() {
		}
	}
	
	public class BoosterAddEvent: AbstractEvent {
		public Str boosterName = Str.Empty;
		public int group;
		
		public BoosterAddEvent(Str boosterName, int group) {
			this.boosterName = boosterName;
			this.group = group;
		}
	}
}
