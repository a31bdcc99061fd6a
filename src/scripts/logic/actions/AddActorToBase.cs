/*
 * Game action that, once its conditions pass, either bumps a first-spawn counter variable or
 * registers the default number of workers for a role at the base and announces the new count.
 * Complete is called whether or not the conditions pass.
 */
using Application;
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
using ni.utils.str;

namespace taltedex.logic.actions
{
	public class AddActorToBase : ActionBase
	{
		private Str myActorRole;
		private Str myFirstSpawnVar;
		
		public override ActionBase createInstance()
		{
			return new AddActorToBase();
		}

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			myActorRole = json.getStr("actorRole");
			myFirstSpawnVar = json.getStr("firstSpawnVar");
		}
		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			if (checkAllConditions(entity))
			{
				// The first-spawn variable is incremented only when no workers of the role exist
				// yet and a variable name was configured; otherwise, including the zero-worker
				// case with no variable set, the default amount is registered.
				if (UnitWorkQueue.getTotalWorkersCount(myActorRole) == 0
				    && !Str.Empty.Equals(myFirstSpawnVar))
				{
					Game2.MainLogic.getVariable(myFirstSpawnVar).inc();
				}
				else
				{
					UnitWorkQueue.registerWorkersAmount(myActorRole, BalanceValues.GetDefaultWorkersAmount());
					// The at-base count is read after registration, so listeners receive the
					// updated figure.
					Game2.Events.fireEvent(new WorkersAmountAtBaseChangedEvent(myActorRole, UnitWorkQueue.getWorkersAtBaseCount(myActorRole)));
				}
			}
			complete();
		}
	}
}
