/*
 * Asks the work queue to cancel whatever item the entity is working on, then completes at once
 * without waiting for or checking the outcome.
 */
using Callbacks;
using EditorEvents;
using ni.game;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;

namespace taltedex.logic.features
{
	public class TryCancelWorkAction : ActionBase
	{
		public override void loadFromJson(JsonSerializer json)
		{
			// The action has no fields of its own; only the base settings are loaded.
			base.loadFromJson(json);
		}

		public override ActionBase createInstance()
		{
			return new TryCancelWorkAction();
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			UnitWorkQueue.tryCancelWorkOnItem(entity);
			complete();
		}
	}
}
