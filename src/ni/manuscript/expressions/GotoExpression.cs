using ni.serialization;

namespace ni.manuscript.expressions
{
    /// <summary>
    /// Engine function "goto": the script goes on after the label (a label name, or a variable holding one).
    /// {"function":"goto","label":"loop"}
    /// </summary>
    public class GotoExpression : BaseFunctionExpression
    {
        private string myLabel;

        public GotoExpression() : base("goto")
        {
        }

        public override IManuscriptExpression create()
        {
            return new GotoExpression();
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("label", myLabel);
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            myLabel = serializer.getString("label", "");

            base.unSerialize(serializer);
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            return script.gotoLabel(script.getVar(myLabel).getValue());
        }
    }
}
