/*
 * Keeps the "label" string that unSerialize reads and serialize writes back, and exposes it
 * through getLabel. Running the command does nothing and finishes at once, so the script passes
 * straight over the mark.
 */
using ni.serialization;

namespace ni.manuscript.expressions
{
    /// <summary>
    /// Engine function "label": marks a place in the script for Manuscript.gotoLabel. Does nothing when run.
    /// {"function":"label","label":"loop"}
    /// </summary>
    public class LabelExpression : BaseFunctionExpression
    {
        private string myLabel;

        public LabelExpression() : base("label")
        {
        }

        public string getLabel()
        {
            return myLabel;
        }

        public override IManuscriptExpression create()
        {
            return new LabelExpression();
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("label", myLabel);
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            // A missing key gives an empty label rather than null.
            myLabel = serializer.getString("label", "");

            base.unSerialize(serializer);
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            // The command finishes on its first run, so reaching a label never holds the script
            // for extra frames.
            return true;
        }
    }
}
