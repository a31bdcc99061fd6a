/*
 * Conditional action that runs one of two nested action lists depending on whether any target
 * entity stands at the same spot as one of this entity's dots. Targets are found by a role,
 * optionally replaced through the level's string lookup, or else by a label. Two positions match
 * when SpotManager.findNearestSpot returns the same spot for the target's dot position and for the
 * dot's world position.
 */
using System.Collections.Generic;
using App.Trees;
using Application;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.game;
using ni.game.based;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.spots;
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace taltedex.logic.actions
{
	public class CheckNearestAction : ActionBase
	{
		private IndexedList<ActionBase> myTrueActions = new IndexedList<ActionBase>(8);
		private IndexedList<ActionBase> myFalseActions = new IndexedList<ActionBase>(8);
		private Str myLabel;
		private Str myRole;
		private Str myCustomRole;
		private Str myDot;

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			// Each entry of trueActions and falseActions is built by ActionFabric; a missing array
			// leaves that list empty.
			JsonSerializer.Array trueActions = json.getArray("trueActions");
			if (trueActions != null)
				for (int i = 0; i < trueActions.size(); ++i)
					myTrueActions.Add(ActionFabric.loadFromJson(trueActions.getItem(i)));
			
			JsonSerializer.Array falseActions = json.getArray("falseActions");
			if (falseActions != null)
				for (int i = 0; i < falseActions.size(); ++i)
					myFalseActions.Add(ActionFabric.loadFromJson(falseActions.getItem(i)));

			myLabel = json.getStr("label");
			myRole = json.getStr("role");
			myCustomRole = json.getStr("customRole");
			myDot = json.getStr("dot");
		}

		public override ActionBase createInstance()
		{
			return new CheckNearestAction();
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			if (checkAllConditions(entity))
			{
				List<GameEntity> objects;
				// A resolved role takes priority; the label is used only when the role, after the
				// level lookup, is empty.
				var tryLevelString = tryGetLevelString(myCustomRole, myRole);
				if (!Str.isNullOrEmpty(tryLevelString))
					objects = Game2.Descriptors.getEntitiesWithRole(tryLevelString);
				else
					objects = LabelComponent.GetEntitiesForLabel(myLabel);
				// With no targets the false actions run and are handed complete.
				if (objects == null || objects.Count == 0)
				{
					processAllActions(feature, myFalseActions, entity, complete);
					return;
				}
				IndexedList<Dot> dots = new IndexedList<Dot>(8);
				// Gathers this entity's dots whose data matches myDot; with none, the false
				// actions run.
				entity.GetComponent<DotManager>(DotManager.TypeId).CollectByData(myDot, dots);
				if (dots.Count() > 0)
				{
					// Every dot is tried against every target; the first match runs the true
					// actions and stops.
					for (int j = 0; j < dots.Count(); j++)
					{
						for (int i = 0; i < objects.Count; i++)
						{
							SpotNode nearestSpot = SpotManager.findNearestSpot(DotManager.GetDotPosition((EntityHandle)objects[i], null));

							if (nearestSpot != null && isSpotsEquals(entity, dots.Get(j), nearestSpot))
							{
								processAllActions(feature, myTrueActions, entity, complete);
								return;
							}
						}
					}
				}
				processAllActions(feature, myFalseActions, entity, complete);
				return;
			}
			// When the conditions fail, neither list runs and the action completes directly.
			complete.Invoke();
		}
		
		/// <summary>
		/// Returns the level's string for levelString when that key is set and maps to a non-empty
		/// value; otherwise it returns defaultValue, e.g. an unset customRole gives role unchanged.
		/// </summary>
		public Str tryGetLevelString(Str levelString, Str defaultValue)
		{
			if (!Str.isNullOrEmpty(levelString))
			{
				Str levelStr = LevelObject.getLevelObject().getLevelString(levelString);
				if (levelStr != Str.Empty)
					return levelStr;
			}

			return defaultValue;
		}
		
		private static bool isSpotsEquals(GameEntity entity, Dot dot, SpotNode spotNode)
		{
			SpotNode nearestDotSpot = SpotManager.findNearestSpot((Vector2)DotManager.ComputeWorldPosition((EntityHandle)entity, dot, null, false));
			// True only when both positions resolve to the same nearest spot; a missing spot
			// counts as no match.
			return null != nearestDotSpot && nearestDotSpot == spotNode;
		}
	}
}
