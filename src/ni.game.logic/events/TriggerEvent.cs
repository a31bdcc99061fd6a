/*
 * Event published by Trigger each time its condition's listener callback runs, carrying the
 * sub-condition that reported and the whole condition.
 */
using ni.events;
using ni.utils.calc;

namespace ni.game.logic
{
	/// <summary>
	/// Тригрырующее событие
	/// </summary>
	public class TriggerEvent : AbstractEvent
	{
		public string TRIGGER_ACTION;
		public ICalcCondition TRIGGER_SUB_CONDITION;
		public ICalcCondition TRIGGER_CONDITION;

		public TriggerEvent(string triggerAction, ICalcCondition subCondition, ICalcCondition condition)
		{
			TRIGGER_ACTION = triggerAction;
			TRIGGER_SUB_CONDITION = subCondition;
			TRIGGER_CONDITION = condition;
		}
	}
}
