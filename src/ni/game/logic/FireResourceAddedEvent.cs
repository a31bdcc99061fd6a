/*
 * Turns a list of "name+value" operations into calculation variables and fires a
 * ResourcesAddedEvent with them and the entity's world position. loadFromJson splits the
 * "variables" string into operations once. process rebuilds the variables on every call, so any
 * "$"-prefixed value reads the current main-logic variable at processing time rather than at load
 * time.
 */
using ni.game.logic.actions;
using ni.game.based;
using ni.serialization;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.utils.calc;
using System.Collections.Generic;
using System.Linq;
using System;
using ni.utils.str;
using ni.utils.math;
using ni.game.gameresources;
using UnityEngine;
using ni.ui;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;

namespace ni.game.logic
{
    public class FireResourceAddedEvent : ActionBase
    {
        private Str[] myOperations;

        public override ActionBase createInstance()
        {
            return new FireResourceAddedEvent();
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            Str variables = json.getStr("variables");
            // Example: "gold+5;wood+$stock" gives two operations, "gold+5" and "wood+$stock".
            myOperations = variables.split(';');
        }

        public List<CalcVarBase> myLogicManagerVariables = new List<CalcVarBase>();
        public List<CalcVarBase> myVariables = new List<CalcVarBase>();

        private void createMyVariables()
        {
            // Cleared first so that processing the same action again does not accumulate variables
            // from earlier runs.
            myVariables.Clear();
            for (int i = 0; i < myOperations.Length; i++)
            {
                Str o = myOperations[i];
                // Operations without a '+' are skipped silently and add no variable.
                if (o.String.Contains("+"))
                {
                    CalcVarBase clacVar;
                    Str[] keyValue = o.split('+');
                    if (keyValue[1].String.StartsWith("$"))
                    {
                        // "wood+$stock" looks up the main-logic variable "stock" and stores its
                        // value as a float variable named "wood". Other values go through
                        // createFromStringValue instead.
                        CalcVarBase var = Game2.MainLogic.getVariable(Str.create(keyValue[1].String.Substring(1)));
                        clacVar = new CalcVarFloat(keyValue[0], TypeConvert.asFloat(var.getValue()), 0, Str.Empty);
                    }
                    else
                    {
                        clacVar = CalcVarBase.createFromStringValue(keyValue[0], keyValue[1].String);
                    }
                    myVariables.Add(clacVar);
                }
            }
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);

            if (entity.isAlive())
            {
                createMyVariables();
                // No event is fired when no operation contained a '+'.
                if (myVariables.Count > 0)
                {
                    Game2.Events.fireEvent(new ResourcesAddedEvent(myVariables, entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId).Target().transform.position));
                }
            }
            // Invoked whether or not the entity is alive, so the calling chain always continues.
            complete.Invoke();
        }
    }
}
