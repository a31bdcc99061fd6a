/*
 * Adds a circles effect to a live entity, using colour, count and stop-on-click settings from
 * JSON, then completes immediately.
 */
using Callbacks;
using EditorEvents;
using taltedex.ui;
using ni.game.based;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;

namespace taltedex.logic.actions
{
	public class CirclesEffectAction : ActionBase
	{
		private Str myColor;
		private int myCirclesCount;
		private bool myStopOnClick;
		
		public override ActionBase createInstance()
		{
			return new CirclesEffectAction();
		}

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			// Defaults are green, a count of 100500, and no stop on click.
			myColor = json.getStr("color", ni.game.logic.SystemStrings.str_green);
			myCirclesCount = json.getInt("circlesCount", 100500);
			myStopOnClick = json.getBool("stopOnClick", false);
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			// A null or dead entity gets no effect, but complete is still called; base.process is
			// not invoked here.
			if (null != entity && entity.isAlive())
				TaltedexUIHelper.addCirclesEffect(entity, myColor, myCirclesCount, myStopOnClick);
			complete();
		}
	}
}
