/*
 * Crafting action that loads cost and result lists of resource-name and amount pairs from JSON.
 * When it runs on a valid entity, it spends the costs and grants the results only if checkCost
 * finds every cost variable holding enough; otherwise no variable changes. After a successful
 * craft it fires CheckCraftActionEvent, which is given the action's own list instances.
 */
using System;
using System.Collections.Generic;
using App.Trees;
using Application;
using Callbacks;
using EditorEvents;
using ni.events;
using ni.game.based;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using Str = ni.utils.str.Str;

namespace taltedex.logic.actions
{
	public class CheckCraftAction : ActionBase
	{
		private List<AlphaPair<Str, int>> myCost = new List<AlphaPair<Str, int>>();
		private List<AlphaPair<Str, int>> myResult = new List<AlphaPair<Str, int>>();

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			// The format is name=amount pairs separated by semicolons, e.g. "wood=3;stone=2" gives
			// (wood, 3) and (stone, 2); a leading # makes the rest a key looked up among the boot
			// manager's string constants.
			string cost = json.getString(nameof(cost), "");
			if (cost.StartsWith("#"))
				cost = Game2.GetBootManager().getStrSourceConstant(cost.Substring(1)).String;
			if (!string.IsNullOrEmpty(cost))
			{
				string[] costArray = cost.Split(';');
				foreach (string costStr in costArray)
				{
					string[] costStrArray = costStr.Split('=');
					// Pieces without exactly one '=' or with an empty name are skipped, so a
					// trailing ';' adds nothing.
					if (costStrArray.Length == 2 && !string.IsNullOrEmpty(costStrArray[0]))
						myCost.Add(new AlphaPair<Str, int>(Str.create(costStrArray[0]),
							NIMathUtils.ParseToInt(costStrArray[1])));
				}
			}
			// The result string uses the same format and # lookup as cost.
			string result = json.getString(nameof(result), "");
			if (result.StartsWith("#"))
				result = Game2.GetBootManager().getStrSourceConstant(result.Substring(1)).String;
			if (!string.IsNullOrEmpty(result))
			{
				string[] resultArray = result.Split(';');
				foreach (string resultStr in resultArray)
				{
					string[] resultStrArray = resultStr.Split('=');
					if (resultStrArray.Length == 2 && !string.IsNullOrEmpty(resultStrArray[0]))
						myResult.Add(new AlphaPair<Str, int>(Str.create(resultStrArray[0]),
							NIMathUtils.ParseToInt(resultStrArray[1])));
				}
			}
		}

		public override ActionBase createInstance()
		{
			return new CheckCraftAction();
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			// An invalid entity ends the action at once without touching any variable.
			if (!EntityUtils.isEntityValid(entity))
			{
				complete();
				return;
			}
			
			if (checkCost())
			{
				// Costs are subtracted before results are added, and both happen only after
				// checkCost has confirmed all amounts.
				for (int i = 0; i < myCost.Count; i++)
				{
					var resource = myCost[i];
					Game2.MainLogic.getVariable(resource.GetFirst()).dec(resource.GetSecond());
				}
				for (int i = 0; i < myResult.Count; i++)
				{
					var result = myResult[i];
					Game2.MainLogic.getVariable(result.GetFirst()).inc(result.GetSecond());
				}
				Game2.Events.fireEvent(new CheckCraftActionEvent(myCost, myResult));
			}
			complete();
		}

		private bool checkCost()
		{
			// Fails on the first variable whose integer value is below its required amount; an
			// empty cost list passes.
			for (int i = 0; i < myCost.Count; i++)
			{
				var resource = myCost[i];
				if (Game2.MainLogic.getVariableValueAsInt(resource.GetFirst()) < resource.GetSecond())
					return false;
			}
			return true;
		}
	}
	/// <summary>
	/// Carries the cost and result lists of a successful craft to event listeners.
	/// </summary>
	public class CheckCraftActionEvent : AbstractEvent
	{
		public readonly List<AlphaPair<Str, int>> cost;
		public readonly List<AlphaPair<Str, int>> result;

		public CheckCraftActionEvent(List<AlphaPair<Str, int>> cost, List<AlphaPair<Str, int>> result)
		{
			this.cost = cost;
			this.result = result;
		}
	}
}
