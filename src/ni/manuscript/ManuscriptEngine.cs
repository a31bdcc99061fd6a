using System.Collections.Generic;
using Application;
using Callbacks;
using ni.manuscript.expressions;
using ni.manuscript.expressions.functions;
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace ni.manuscript
{
    /// <summary>
    /// Runs the manuscripts: scenario and tutorial scripts of the levels/windows (loaded by SceneBaseObject from
    /// DataModel.getLevelScenarios) and keeps the engine library scripts (loadEngineScripts).
    ///
    /// Script format (one JSON object; an element of a "scenarios" array of Config/scenarios, Dialogs, Comics,
    /// MusicScenarios):
    ///   {
    ///     "name": "tutorial_1",              script name ("dialog_*" scripts are skipped in debug when
    ///                                        ShowComicsAndDialogs is off)
    ///     "type": "tutorial",                script type, for enableScriptsForType / removeScriptsByType /
    ///                                        addCompletedDelegateForScriptsByType ("" when absent)
    ///     "commands": [                      run in order, one step per frame
    ///       {"function": "set", "var1": "3", "result": "count"},
    ///       {"function": "label", "label": "again"},
    ///       {"function": "wait", "delay": "500"},
    ///       {"function": "tutorialBox", "text": "%tut1%", "target": "obj", "delay": "2000"},
    ///       {"function": "goto", "label": "again"},
    ///       {"function": "library", "name": "endTutorial"}
    ///     ]
    ///   }
    /// Each command names its function under "function"; the other keys are the function's own (see each
    /// IManuscriptExpression.unSerialize). Functions based on BinaryFunctionExpression read "var1", "var2" (variable
    /// names or literal values) and "result" (variable name). A command runs every frame until its execute returns
    /// true; then the script goes on with the next command. Variables belong to the script; a name never assigned
    /// reads as its own text. "goto" (and the "goto" key of the findBy* functions) continues after the "label"
    /// command with that label.
    /// {"function": "library", "name": N} is replaced at load time by copies of the commands of the library script N.
    ///
    /// Engine library scripts: Config/engineScripts (Assets/Resources/Common/Config/engineScripts.txt):
    ///   { "scripts": [ {"name": "endTutorial", "commands": [ ... ]}, ... ] }
    /// "endTutorial" holds the commands that close a tutorial; Manuscript.getLibraryEndTutorialCommandFirstIndex
    /// gives where they start in a script that includes them.
    ///
    /// Functions: a name maps to a prototype (registerFunction); commands are made with prototype.create() +
    /// unSerialize. The engine registers its own functions (label, goto, wait, set) and the ni.manuscript
    /// functions; a game registers its own ones (e.g. taltedex "faceTutorialBox") from its boot manager.
    /// </summary>
    public static class ManuscriptEngine
    {
        public const string LIBRARY_FUNCTION = "library";
        public const string LIBRARY_END_TUTORIAL = "endTutorial";

        private static readonly Str str_engineScriptsPath = Str.create("Config/engineScripts");

        private static readonly Dictionary<string, IManuscriptExpression> myFunctions = new Dictionary<string, IManuscriptExpression>();
        private static readonly Dictionary<string, Manuscript> myLibrary = new Dictionary<string, Manuscript>();
        private static readonly List<Manuscript> myScripts = new List<Manuscript>();
        private static readonly List<Manuscript> myUpdatedScripts = new List<Manuscript>();
        private static readonly HashSet<Str> myDisabledTypes = new HashSet<Str>();
        private static bool myIsExecutionAllowed = true;

        static ManuscriptEngine()
        {
            registerFunction(new LabelExpression());
            registerFunction(new GotoExpression());
            registerFunction(new WaitExpression());
            registerFunction(new SetVarExpression());

            registerFunction(new CreateMeshAnimatorExpression());
            registerFunction(new CreateSelector());
            registerFunction(new DarkenAllObjects());
            registerFunction(new RemoveDarkenAllObjects());
            registerFunction(new DestroyExpression());
            registerFunction(new DestroyExpressionMA());
            registerFunction(new FindByLabelComponentExpression());
            registerFunction(new FindByNameComponentExpression());
            registerFunction(new FindByNameExpression());
            registerFunction(new FindByTagsComponentExpression());
            registerFunction(new GetCalcVar());
            registerFunction(new GetFirstNotPassedLevel());
            registerFunction(new GetLevelToPlay());
            registerFunction(new OpenDialogBox());
            registerFunction(new OpenTransparentFogScreen());
            registerFunction(new CloseTransparentFogScreen());
            registerFunction(new OpenTutorialBox());
            registerFunction(new OpenWindow());
            registerFunction(new PauseGameplayExpression());
            registerFunction(new PlayMusicExpression());
            registerFunction(new WaitForClick());
        }

        /// <summary>Registers (or replaces) the prototype of the function named prototype.getName().</summary>
        public static void registerFunction(IManuscriptExpression prototype)
        {
            myFunctions[prototype.getName()] = prototype;
        }

        /// <summary>A new command of the named function, or null when no such function is registered.</summary>
        public static IManuscriptExpression createFunction(string name)
        {
            IManuscriptExpression prototype;
            if (name != null && myFunctions.TryGetValue(name, out prototype))
            {
                return prototype.create();
            }

            return null;
        }

        /// <summary>The engine library script with that name, or null.</summary>
        public static Manuscript getLibraryScript(string name)
        {
            Manuscript script;
            if (name != null && myLibrary.TryGetValue(name, out script))
            {
                return script;
            }

            return null;
        }

        /// <summary>(Re)loads the engine library scripts from Config/engineScripts.</summary>
        public static void loadEngineScripts()
        {
            myLibrary.Clear();

            JsonSerializer serializer = JsonSerializer.createFromTextFile(str_engineScriptsPath, false);
            if (serializer == null)
            {
                Game2.GetWindowLogger(LogCategories.Manuscript)?.p("red", "file " + str_engineScriptsPath + " not found: no engine library scripts");
                return;
            }

            JsonSerializer.Array scripts = serializer.getArray("scripts");
            if (scripts == null)
            {
                return;
            }

            for (int i = 0; i < scripts.size(); ++i)
            {
                Manuscript script = new Manuscript();
                script.unSerialize(scripts.getItem(i));
                myLibrary[script.getName().String] = script;
            }
        }

        /// <summary>Makes a script from its JSON and starts running it.</summary>
        public static Manuscript loadScript(JsonSerializer serializer)
        {
            Manuscript script = new Manuscript();
            script.unSerialize(serializer);
            myScripts.Add(script);
            return script;
        }

        /// <summary>Runs one frame of every running script whose type is enabled; drops the completed ones.</summary>
        public static void update()
        {
            update(Time.deltaTime);
        }

        public static void update(float deltaTime)
        {
            if (!myIsExecutionAllowed || myScripts.Count == 0)
            {
                return;
            }

            myUpdatedScripts.Clear();
            myUpdatedScripts.AddRange(myScripts);
            for (int i = 0; i < myUpdatedScripts.Count; ++i)
            {
                Manuscript script = myUpdatedScripts[i];
                // a command or listener may have removed scripts, disabled their type or stopped execution
                if (!myIsExecutionAllowed)
                {
                    break;
                }

                if (!myScripts.Contains(script) || myDisabledTypes.Contains(script.getType()))
                {
                    continue;
                }

                script.update(deltaTime);

                if (script.isCompleted())
                {
                    myScripts.Remove(script);
                }
            }
            myUpdatedScripts.Clear();
        }

        /// <summary>Stops and drops all running scripts.</summary>
        public static void removeAll()
        {
            myScripts.Clear();
        }

        /// <summary>Stops and drops the running scripts of that type.</summary>
        public static void removeScriptsByType(Str type)
        {
            myScripts.RemoveAll(script => script.getType() == type);
        }

        /// <summary>Pauses (false) or resumes (true) the scripts of that type, the ones loaded later included.</summary>
        public static void enableScriptsForType(Str type, bool enable)
        {
            if (enable)
            {
                myDisabledTypes.Remove(type);
            }
            else
            {
                myDisabledTypes.Add(type);
            }
        }

        /// <summary>Adds the listener to the completion of every running script of that type.</summary>
        public static void addCompletedDelegateForScriptsByType(Str type, Callback listener)
        {
            for (int i = 0; i < myScripts.Count; ++i)
            {
                if (myScripts[i].getType() == type)
                {
                    myScripts[i].addCompletedListener(listener);
                }
            }
        }

        /// <summary>Pauses (false) or resumes (true) all scripts.</summary>
        public static void allowExecution(bool allow)
        {
            myIsExecutionAllowed = allow;
        }
    }
}
