/*
 * Holds named calc variables, each registered once under a tag, and builds calc rules that connect
 * source variables to a target. Variables live in one dictionary keyed by name, plus a tag-to-name
 * index filled when they are created. getVariables(tag) and isVariableTagged read that index,
 * while the other lookups read the main dictionary. getVariable never fails: it logs an unknown
 * name and creates a float variable for it with value 0 under the empty tag. Rules built without a
 * target name point at a shared int stub variable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game;
using ni.utils.str;
using ni.utils.calc;
using ni.utils.math;

namespace ni.game.logic {
    public class LogicManager {
        private static readonly List<CalcVarBase> emptyVariables = new List<CalcVarBase>();
        private static readonly Str stub = Str.create("stub");

        /// <summary>
        /// Keeps the missing name in myVarName so a handler can tell which variable was absent.
        /// </summary>
        public class VariableNotFoundException : ValidationException {
            public Str myVarName;

            public VariableNotFoundException(Str varName) : 
                base("Variable not found: " + varName.String) {
                myVarName = varName;
            }
        }

        private readonly Dictionary<Str, CalcVarBase>
            myVariables = new Dictionary<Str, CalcVarBase>();

        /// <summary>
        /// Index from tag to that tag's variables by name; a variable is listed only under the tag
        /// it was created with, because later add calls for the same name skip registration.
        /// </summary>
        private readonly Dictionary<Str, Dictionary<Str, CalcVarBase>>
            myVariablesByTags = new Dictionary<Str, Dictionary<Str, CalcVarBase>>();

        /// <summary>
        /// Target for rules created by the first two addRule overloads without a target name; all
        /// such rules share this one variable.
        /// </summary>
        private readonly CalcVarBase myStubVar = new CalcVarInt(stub, 0, 0, "");

        /// <summary>
        /// Creates the tag's set on first use. Dictionary.Add throws on a duplicate name, so this
        /// is called only for newly created variables.
        /// </summary>
        private void addVariableByTag(Str tag, CalcVarBase calcVar) {
            Dictionary<Str, CalcVarBase> varSet;

            if(myVariablesByTags.ContainsKey(tag)) {
                varSet = myVariablesByTags[tag];
            } else {
                varSet = new Dictionary<Str, CalcVarBase>();
                myVariablesByTags.Add(tag, varSet);
            }

            varSet.Add(calcVar.getName(), calcVar);
        }

        /// <summary>
        /// When the name is already taken, returns the existing variable unchanged, keeping its
        /// type, value, range and tag, so a second call with other arguments has no effect.
        /// </summary>
        public CalcVarBase addVariableInt(Str name, Str tag, int value, string range = "") {
            CalcVarBase calcVar;

            myVariables.TryGetValue(name, out calcVar);
            if (calcVar == null) {
                calcVar = new CalcVarInt(name, value, value, range);
                myVariables.Add(name, calcVar);
                addVariableByTag(tag, calcVar);
            }

            return calcVar;
        }

        /// <summary>
        /// Follows the same get-or-create rule as addVariableInt, so a name that already holds an
        /// int variable stays an int.
        /// </summary>
        public CalcVarBase addVariableFloat(Str name, Str tag, float value, string range = "") {
            CalcVarBase calcVar;

            myVariables.TryGetValue(name, out calcVar);
            if (calcVar == null) {            
                calcVar = new CalcVarFloat(name, value, value, range);
                myVariables.Add(name, calcVar);
                addVariableByTag(tag, calcVar);
            }
       
            return calcVar;
        }

        /// <summary>
        /// Indexes the dictionary directly, so unlike getVariable, an unknown name throws
        /// KeyNotFoundException instead of being created.
        /// </summary>
        public void setVariableValue(Str name, int value) {
            myVariables[name].setValue(value);
        }

        public void setVariableValue(Str name, float value) {
            myVariables[name].setValue(value);
        }

        /// <summary>
        /// Goes through getVariable, so an unknown name is logged, created, and its new value
        /// converted.
        /// </summary>
        public int getVariableValueAsInt(Str varName) {
            return TypeConvert.asInt(getVariable(varName).getValue());
        }

        public float getVariableValueAsFloat(Str varName) {
            return TypeConvert.asFloat(getVariable(varName).getValue());
        }
        public IComparable getVariableDefaultValue(Str name) {
            return getVariable(name).getDefaultValue();
        }

        public IComparable getVariableValue(Str name) {
            return getVariable(name).getValue();
        }

        /// <summary>
        /// Plain lookup that returns null for an unknown name, without logging or creating
        /// anything.
        /// </summary>
        public CalcVarBase tryGetVariable(Str name)
        {
            CalcVarBase calcVar;
            myVariables.TryGetValue(name, out calcVar);
            return calcVar;
        }

        /// <summary>
        /// Creates a missing variable so callers always get a non-null result; the new variable is
        /// a float with the empty tag and remains for later lookups.
        /// </summary>
        public CalcVarBase getVariable(Str name)
        {
            if (!myVariables.ContainsKey(name)) {
                Debug.LogError("Variable not found: " + name);
                addVariableFloat(name, Str.Empty, 0.0f);
            }       

            return myVariables[name];
        }

        /// <summary>
        /// Returns a fresh copy on each call, so callers can change the list without affecting the
        /// manager.
        /// </summary>
        public List<CalcVarBase> getVariables() {
            return new List<CalcVarBase>(myVariables.Values);
        }

        /// <summary>
        /// An unknown tag returns the one shared static empty list, so adding to it would change
        /// the result that every later caller gets for an unknown tag.
        /// </summary>
        public List<CalcVarBase> getVariables(Str tag) {
            Dictionary<Str, CalcVarBase> varSet;

            myVariablesByTags.TryGetValue(tag, out varSet);
            if(varSet != null) {
                return new List<CalcVarBase>(varSet.Values);
            } else {
                return emptyVariables;
            }
        }

        /// <summary>
        /// Every name goes through getVariable, so unknown source or target names are created as
        /// float variables rather than failing; a null targetVarName uses the stub.
        /// </summary>
        public CalcRule addRule(Str name, Str[] srcVars, Str targetVarName = null)
        {
            CalcVarBase targetVar = myStubVar;
            if (targetVarName != null)
                targetVar = getVariable(targetVarName);

            CalcRule rule = new CalcRule(name, targetVar);
            for(int i=0; i < srcVars.Length; ++i) {
               Str srcVarName = srcVars[i];
               rule.addSourceValue(getVariable(srcVarName));
            }

            return rule;
        }

        /// <summary>
        /// Source variables are used as given and are not registered in this manager; only the
        /// target name is looked up.
        /// </summary>
        public CalcRule addRule(Str name, CalcVarBase[] srcVars, Str targetVarName = null)
        {
            CalcVarBase targetVar = myStubVar;
            if (targetVarName != null)
                targetVar = getVariable(targetVarName);
            CalcRule rule = new CalcRule(name, targetVar);
            for (int i = 0; i < srcVars.Length; ++i)
                rule.addSourceValue(srcVars[i]);
            return rule;
        }

        /// <summary>
        /// Uses targetVar exactly as passed, with no stub fallback.
        /// </summary>
        public CalcRule addRule(Str name, CalcVarBase[] srcVars, CalcVarBase targetVar)
        {
            CalcRule rule = new CalcRule(name, targetVar);
            for (int i = 0; i < srcVars.Length; ++i)
                rule.addSourceValue(srcVars[i]);
            return rule;
        }

        /// <summary>
        /// True only when varName was created under that tag.
        /// </summary>
        public bool isVariableTagged(Str varName, Str tag)
        {
            return myVariablesByTags.ContainsKey(tag) && myVariablesByTags[tag].ContainsKey(varName);
        }
    }
}
