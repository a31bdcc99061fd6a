using ni.serialization;

namespace ni.manuscript.expressions
{
    /// <summary>
    /// One command of a manuscript (scenario/tutorial script). The engine keeps one prototype per function name
    /// (ManuscriptEngine.registerFunction) and makes each script command with create() + unSerialize(); library commands
    /// are copied into scripts with clone().
    /// </summary>
    public interface IManuscriptExpression
    {
        /// <summary>The function name the command is written with in script files ("tutorialBox", "wait", ...).</summary>
        string getName();

        /// <summary>A new, empty command of the same function.</summary>
        IManuscriptExpression create();

        /// <summary>A copy of the command with its arguments.</summary>
        IManuscriptExpression clone();

        void unSerialize(JsonSerializer serializer);

        /// <summary>Runs the command for one frame; true when it has finished (the script goes on to the next command).</summary>
        bool execute(Manuscript script, float deltaTime);

        /// <summary>Resets the run state (timers...) so that the command can run again.</summary>
        void clear();
    }
}
