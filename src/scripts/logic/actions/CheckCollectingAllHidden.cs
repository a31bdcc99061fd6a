/*
 * Increments the collectAllHiddenObjects variable when a per-mode count kept in persistence plus a
 * count from the boot manager adds up to exactly the hidden object total.
 */
using Application;
using Callbacks;
using EditorEvents;
using ni.game;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;

namespace taltedex.logic.actions
{
	public class CheckCollectingAllHidden : ActionBase
	{
		private const int hiddenObjectsCount = 90;
		
		public override ActionBase createInstance()
		{
			return new CheckCollectingAllHidden();
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			// The persistence key embeds the current mode name, so each mode keeps its own tally.
			int collectedEggsCount = Game2.Persistence.GetInt($"{Game2.GetCurrentModeName()}_TOTAL_EGGS_COUNT_");
			int collectedBoneChestsCount = TaltedexBootManager.getCollectedEggsCount();
			// Equality must be exact: 60 + 30 triggers, but a sum of 91 does not.
			if (collectedEggsCount + collectedBoneChestsCount == hiddenObjectsCount)
			{
				var variable = Game2.MainLogic.getVariable(Str.create("collectAllHiddenObjects"));
				variable?.inc();
			}
			complete();
		}
	}
}
