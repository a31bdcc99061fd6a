/*
 * Feature whose doActions substitutes an empty callback when none is given, so the base always
 * receives a callable completion.
 */
using Callbacks;
using EditorEvents;
using ni.game;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;

namespace taltedex.logic.features
{
	public class WorkCompletedFeature : FeatureBase
	{
		public override void doActions(GameEntity entity, Callback completed = null)
		{
			if (completed == null)
				completed = () => { };
			base.doActions(entity, completed);
		}
	}
}
