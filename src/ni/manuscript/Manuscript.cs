using System.Collections.Generic;
using Application;
using Callbacks;
using ni.manuscript.expressions;
using ni.serialization;
using ni.utils.str;

namespace ni.manuscript
{
    /// <summary>Called after a command of the script has finished, before the script moves to the next command.</summary>
    public delegate void ManuscriptCommandDelegate(Manuscript script, IManuscriptExpression command);

    /// <summary>
    /// A loaded scenario/tutorial script: its commands, labels, variables and the index of the command being run.
    /// The file format is described in ManuscriptEngine. Run by ManuscriptEngine.update, one command step per frame.
    /// </summary>
    public class Manuscript
    {
        private Str myName = Str.Empty;
        private Str myType = Str.Empty;

        private readonly List<IManuscriptExpression> myCommands = new List<IManuscriptExpression>();
        private readonly Dictionary<string, int> myLabels = new Dictionary<string, int>();
        // library name -> index of its first command copied into this script
        private readonly Dictionary<string, int> myLibraryFirstIndexes = new Dictionary<string, int>();
        private readonly Dictionary<string, VarExpression> myVars = new Dictionary<string, VarExpression>();

        private readonly List<ManuscriptCommandDelegate> myAfterCommandExecuteDelegates = new List<ManuscriptCommandDelegate>();
        private readonly List<Callback> myCompletedListeners = new List<Callback>();

        private int myCurrentCommand;
        private bool myIsCompleted;

        public Str getName()
        {
            return myName;
        }

        public Str getType()
        {
            return myType;
        }

        public void setType(Str type)
        {
            myType = type ?? Str.Empty;
        }

        public int getCommandsCount()
        {
            return myCommands.Count;
        }

        /// <summary>
        /// The variable with that name, made on first use; a variable never assigned holds its own name as text,
        /// so arguments may be variable names or literal values. An empty name gives a throw-away empty variable.
        /// </summary>
        public VarExpression getVar(string nameOrLiteral)
        {
            if (string.IsNullOrEmpty(nameOrLiteral))
            {
                return new VarExpression("");
            }

            VarExpression result;
            if (!myVars.TryGetValue(nameOrLiteral, out result))
            {
                result = new VarExpression(nameOrLiteral);
                myVars.Add(nameOrLiteral, result);
            }

            return result;
        }

        /// <summary>
        /// Moves to the label: the command that follows it runs next (the caller's command must report itself finished).
        /// False when the script has no such label.
        /// </summary>
        public bool gotoLabel(string label)
        {
            int index;
            if (label != null && myLabels.TryGetValue(label, out index))
            {
                myCurrentCommand = index;
                return true;
            }

            Game2.GetErrorLogger(LogCategories.Manuscript)?.p("red", "Manuscript '" + myName + "': no label '" + label + "'");
            return false;
        }

        /// <summary>Index of the command being run.</summary>
        public int getCurrentCommand()
        {
            return myCurrentCommand;
        }

        /// <summary>
        /// Sets the index of the current command. Called from an after-command delegate, the script then goes on
        /// with the command after it (so index - 1 makes the command at index run next).
        /// </summary>
        public void setCurrentCommand(int index)
        {
            myCurrentCommand = index;
        }

        /// <summary>Ends the script: no more commands run and the completed listeners are called.</summary>
        public void endOfScript()
        {
            myCurrentCommand = myCommands.Count;
        }

        public bool isCompleted()
        {
            return myIsCompleted;
        }

        /// <summary>
        /// Index of the first command copied from the engine library script "endTutorial" (the tutorial's closing
        /// commands), or -1 when the script does not include it.
        /// </summary>
        public int getLibraryEndTutorialCommandFirstIndex()
        {
            return getLibraryFirstIndex(ManuscriptEngine.LIBRARY_END_TUTORIAL);
        }

        public int getLibraryFirstIndex(string libraryName)
        {
            int index;
            return myLibraryFirstIndexes.TryGetValue(libraryName, out index) ? index : -1;
        }

        public void addAfterCommandExecuteDelegate(ManuscriptCommandDelegate handler)
        {
            myAfterCommandExecuteDelegates.Add(handler);
        }

        public void addCompletedListener(Callback listener)
        {
            myCompletedListeners.Add(listener);
        }

        /// <summary>
        /// Reads "name", "type" and the "commands" array. A command {"function":"library","name":N} is replaced by
        /// copies of the commands of the engine library script N.
        /// </summary>
        public void unSerialize(JsonSerializer serializer)
        {
            myName = serializer.getStr("name", Str.Empty);
            myType = serializer.getStr("type", Str.Empty);

            myCommands.Clear();
            myLabels.Clear();
            myLibraryFirstIndexes.Clear();
            myVars.Clear();
            myCurrentCommand = 0;
            myIsCompleted = false;

            JsonSerializer.Array commands = serializer.getArray("commands");
            if (commands != null)
            {
                for (int i = 0; i < commands.size(); ++i)
                {
                    JsonSerializer commandSerializer = commands.getItem(i);
                    string function = commandSerializer.getString(BaseExpression.FUNCTION_KEY, "");

                    if (function == ManuscriptEngine.LIBRARY_FUNCTION)
                    {
                        addLibraryCommands(commandSerializer.getString("name", ""));
                        continue;
                    }

                    IManuscriptExpression command = ManuscriptEngine.createFunction(function);
                    if (command == null)
                    {
                        Game2.GetErrorLogger(LogCategories.Manuscript)?.p("red",
                            "Manuscript '" + myName + "': unknown function '" + function + "' (command " + i + ")");
                        continue;
                    }

                    command.unSerialize(commandSerializer);
                    myCommands.Add(command);
                }
            }

            for (int i = 0; i < myCommands.Count; ++i)
            {
                LabelExpression label = myCommands[i] as LabelExpression;
                if (label != null && !myLabels.ContainsKey(label.getLabel()))
                {
                    myLabels.Add(label.getLabel(), i);
                }
            }
        }

        private void addLibraryCommands(string libraryName)
        {
            Manuscript library = ManuscriptEngine.getLibraryScript(libraryName);
            if (library == null)
            {
                Game2.GetErrorLogger(LogCategories.Manuscript)?.p("red",
                    "Manuscript '" + myName + "': no engine library script '" + libraryName + "'");
                return;
            }

            if (!myLibraryFirstIndexes.ContainsKey(libraryName))
            {
                myLibraryFirstIndexes.Add(libraryName, myCommands.Count);
            }

            for (int i = 0; i < library.myCommands.Count; ++i)
            {
                myCommands.Add(library.myCommands[i].clone());
            }
        }

        /// <summary>
        /// One frame: runs the current command; when it finishes, calls the after-command delegates and moves to the
        /// next command. Past the last command the completed listeners are called once.
        /// </summary>
        public void update(float deltaTime)
        {
            if (myIsCompleted)
            {
                return;
            }

            if (myCurrentCommand >= 0 && myCurrentCommand < myCommands.Count)
            {
                IManuscriptExpression command = myCommands[myCurrentCommand];
                if (command.execute(this, deltaTime))
                {
                    command.clear();

                    if (myAfterCommandExecuteDelegates.Count > 0)
                    {
                        ManuscriptCommandDelegate[] delegates = myAfterCommandExecuteDelegates.ToArray();
                        for (int i = 0; i < delegates.Length; ++i)
                        {
                            delegates[i](this, command);
                        }
                    }

                    ++myCurrentCommand;
                }
            }

            if (myCurrentCommand < 0 || myCurrentCommand >= myCommands.Count)
            {
                complete();
            }
        }

        private void complete()
        {
            myIsCompleted = true;

            Callback[] listeners = myCompletedListeners.ToArray();
            myCompletedListeners.Clear();
            for (int i = 0; i < listeners.Length; ++i)
            {
                listeners[i]();
            }
        }
    }
}
