/*
 * Runs a list of variable expressions parsed from a text setting when the action's conditions
 * hold. loadFromJson and setCustomVariables both clear and refill the shared expression and
 * variable lists through SerializerHelper, and process commits the stored expressions in list
 * order. setCustomVariables lets a level string named by customVar replace the configured text.
 * ChangeVariablesActionEvent pairs an entity with one of these actions.
 */
using ni.utils;
using System.Collections.Generic;
using App.Trees;
using Callbacks;
using EditorEvents;
using ni.events;
using ni.game;
using ni.game.based;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;

namespace ni.game.logic.actions
{
	public class ChangeVariablesAction : ActionBase
	{
		override public ActionBase createInstance()
		{
			return new ChangeVariablesAction();
		}

		private ICalcVarExpression createAddOperation(CalcVarBase varyResult, VariableExpression left, VariableExpression right)
		{
			return new AddExpression(varyResult, left, right);
		}

		private ICalcVarExpression createMinusOperation(CalcVarBase varyResult, VariableExpression left, VariableExpression right)
		{
			return new MinusExpression(varyResult, left, right);
		}

		private ICalcVarExpression createMulOperation(CalcVarBase varyResult, VariableExpression left, VariableExpression right)
		{
			return new MulExpression(varyResult, left, right);
		}

		private ICalcVarExpression createAssignmentOperation(CalcVarBase varyResult, VariableExpression left, VariableExpression right)
		{
			// The left operand is ignored; only the right side feeds the assignment.
			return new AssignmentExpression(varyResult, right);
		}

		private delegate ICalcVarExpression OPDelegate(CalcVarBase varyResult, VariableExpression left, VariableExpression right);

		protected string myVariablesString;
		/// <summary>
		/// Parsed expressions, committed in index order by process.
		/// </summary>
		protected IndexedList<CalcVarOperation> myExpressions = new IndexedList<CalcVarOperation>(8);
		public List<CalcVarBase> myVariables = new List<CalcVarBase>();
		public Str myCustomVar;

		public override void loadFromJson(ni.serialization.JsonSerializer json)
		{
			base.loadFromJson(json);

			myCustomVar = json.getStr("customVar", Str.Empty);
			myVariablesString = json.getString("variables", "");
			// An empty or missing variables string keeps any previously parsed expressions instead
			// of clearing them.
			if (!string.IsNullOrEmpty(myVariablesString))
			{
				myExpressions.reset();
				myVariables.Clear();

				SerializerHelper.createExpressionsAndVariablesFromString(myVariablesString,
				                                                         myExpressions, myVariables);
			}
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			if (checkAllConditions(entity))
			{
				for (int i = 0; i < myExpressions.length(); i++)
				{
					myExpressions.item(i).commit();
				}
			}
			// complete is called whether or not the conditions held.
			complete();
		}

		/// <summary>
		/// Returns the live list, so a later rebuild by setCustomVariables changes what callers
		/// hold.
		/// </summary>
		public List<CalcVarBase> getVariables()
		{
			return myVariables;
		}

		public bool hasCustomVariable()
		{
			return !Str.isNullOrEmpty(myCustomVar);
		}

		public virtual void setCustomVariables(LevelObject lo)
		{
			// Falls back to the configured variables text when the level string is empty.
			var variableValue = lo.getLevelString(myCustomVar).ToString();
			if (string.IsNullOrEmpty(variableValue))
			{
				variableValue = myVariablesString;
			}

			myExpressions.reset();
			myVariables.Clear();

			SerializerHelper.createExpressionsAndVariablesFromString(variableValue, myExpressions, myVariables);
		}
	}

	public class ChangeVariablesActionEvent : AbstractEvent
	{
		public readonly GameEntity entity;
		public readonly ChangeVariablesAction action;

		public ChangeVariablesActionEvent(GameEntity entity, ChangeVariablesAction action)
		{
			this.entity = entity;
			this.action = action;
		}
	}
}
