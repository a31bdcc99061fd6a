/*
 * Each test builds scripts from JSON in place and steps ManuscriptEngine by hand with a fixed
 * delta, reading the order of the recorded texts to see what ran on which frame. The engine is
 * static, so the constructor, which xUnit runs before each test, clears its scripts, turns
 * execution on, registers the recording function and empties the shared record.
 */
using System.Collections.Generic;
using ni.manuscript;
using ni.manuscript.expressions;
using ni.serialization;
using ni.utils.str;
using Xunit;

namespace Tests.Logic
{
    // Scripts loaded as SceneBaseObject loads a window's scenarios (ManuscriptEngine.loadScript on an element of the
    // "scenarios" array) and run as BaseBootManager.Update runs them (ManuscriptEngine.update once a frame).
    public class ManuscriptTests
    {
        /// <summary>
        /// Static so that every RecordExpression instance writes to the one list the tests read.
        /// </summary>
        private static readonly List<string> ourRecord = new List<string>();

        // A game function registered the way TaltedexBootManager registers its own ones: notes its "text" when run.
        private class RecordExpression : BaseFunctionExpression
        {
            private string myText;

            public RecordExpression() : base("tests.record")
            {
            }

            public override IManuscriptExpression create()
            {
                return new RecordExpression();
            }

            public override void unSerialize(JsonSerializer serializer)
            {
                // The text goes through script.getVar: "word" yields the value set into it,
                // "first", while "second" comes out as written.
                myText = serializer.getString("text", "");
            }

            public override bool execute(Manuscript script, float deltaTime)
            {
                ourRecord.Add(script.getVar(myText).getValue());
                // True ends the command on this frame, so the next command runs on the next
                // update.
                return true;
            }
        }

        public ManuscriptTests()
        {
            ManuscriptEngine.removeAll();
            ManuscriptEngine.allowExecution(true);
            ManuscriptEngine.registerFunction(new RecordExpression());
            ourRecord.Clear();
        }

        private static Manuscript load(string name, string type, string commands)
        {
            return ManuscriptEngine.loadScript(JsonSerializer.createFromText(
                "{\"name\":\"" + name + "\",\"type\":\"" + type + "\",\"commands\":[" + commands + "]}"));
        }

        [Fact]
        public void ScriptRunsCommandsInOrderThroughGotoAndWait()
        {
            Manuscript script = load("tutorial_1", "tutorial",
                "{\"function\":\"set\",\"var1\":\"first\",\"result\":\"word\"},"
                + "{\"function\":\"tests.record\",\"text\":\"word\"},"
                + "{\"function\":\"goto\",\"label\":\"after\"},"
                + "{\"function\":\"tests.record\",\"text\":\"skipped\"},"
                + "{\"function\":\"label\",\"label\":\"after\"},"
                + "{\"function\":\"wait\",\"delay\":\"500\"},"
                + "{\"function\":\"tests.record\",\"text\":\"second\"}");
            int completed = 0;
            script.addCompletedListener(() => completed++);

            var perFrame = new List<string>();
            // Seven updates of 0.25 s; the last one finds the script finished, and it must neither
            // record nor complete again.
            for (int frame = 0; frame < 7; frame++)
            {
                ManuscriptEngine.update(0.25f);
                perFrame.Add(string.Join(",", ourRecord));
            }

            // one command per frame: set, record, goto (to after the label), wait 0.5 s over two frames, record
            Assert.Equal(new List<string> { "", "first", "first", "first", "first", "first,second", "first,second" }, perFrame);
            Assert.Equal(1, completed);
            Assert.True(script.isCompleted());
        }

        [Fact]
        public void UnknownFunctionIsSkippedAndPausedTypesWait()
        {
            Manuscript tutorial = load("tutorial_2", "tutorial",
                "{\"function\":\"tests.record\",\"text\":\"t1\"},"
                + "{\"function\":\"noSuchFunction\",\"text\":\"x\"},"
                + "{\"function\":\"tests.record\",\"text\":\"t2\"}");
            load("scenario", "",
                "{\"function\":\"tests.record\",\"text\":\"s1\"},"
                + "{\"function\":\"tests.record\",\"text\":\"s2\"}");
            // The unknown function is dropped at load, which leaves two commands.
            Assert.Equal(2, tutorial.getCommandsCount());

            ManuscriptEngine.enableScriptsForType(Str.create("tutorial"), false);
            try
            {
                ManuscriptEngine.update(0.1f);
                Assert.Equal(new List<string> { "s1" }, ourRecord);
            }
            finally
            {
                // Re-enabled in finally so that a failed assertion cannot leave tutorials paused
                // for later tests, since the engine is static.
                ManuscriptEngine.enableScriptsForType(Str.create("tutorial"), true);
            }

            ManuscriptEngine.update(0.1f);
            ManuscriptEngine.update(0.1f);
            // Each update advances both scripts by one command, the tutorial (loaded first) before
            // the scenario.
            Assert.Equal(new List<string> { "s1", "t1", "s2", "t2" }, ourRecord);
            Assert.True(tutorial.isCompleted());
        }
    }
}
